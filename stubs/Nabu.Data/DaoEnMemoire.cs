// Remplaçant de Nabu.Data (aucun registre ne le sert) : un IDao qui garde les entités en mémoire, par type.
using Nabu.Data.Models;
using Nabu.Data.Querying;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Nabu.Data
{
    public class DaoEnMemoire : IDao
    {
        private readonly Dictionary<Type, List<IEntity>> _tables = new();

        private List<IEntity> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out List<IEntity>? table))
            {
                table = new List<IEntity>();
                _tables.Add(type, table);
            }
            return table;
        }

        private List<TEntity> Filtrer<TEntity>(Specification<TEntity> spec)
        {
            IEnumerable<TEntity> resultat = Table(typeof(TEntity)).Cast<TEntity>();
            if (spec.Critere != null)
            {
                resultat = resultat.Where(spec.Critere.Compile());
            }
            if (spec.IsPagingEnabled)
            {
                resultat = resultat.Skip(spec.Saut).Take(spec.Taille);
            }
            return resultat.ToList();
        }

        /// <summary>
        /// Comme une clé étrangère : la référence X prend l'entité stockée dont l'Id est la valeur de XId
        /// </summary>
        private void Relier(IEntity entity)
        {
            foreach (PropertyInfo reference in entity.GetType().GetProperties().Where(p => typeof(IEntity).IsAssignableFrom(p.PropertyType)))
            {
                PropertyInfo? cle = entity.GetType().GetProperty(reference.Name + "Id");
                if (cle != null)
                {
                    reference.SetValue(entity, Table(reference.PropertyType).FirstOrDefault(e => Equals(e.Id, cle.GetValue(entity))));
                }
            }
        }

        public Task AddAsync<TEntity>(TEntity entity) where TEntity : class, IEntity
        {
            List<IEntity> table = Table(typeof(TEntity));
            if (table.Any(e => e.Id == entity.Id))
            {
                throw new InvalidOperationException($"Une entité {typeof(TEntity).Name} d'Id {entity.Id} existe déjà.");
            }
            Relier(entity);
            table.Add(entity);
            return Task.CompletedTask;
        }

        public Task UpdateAsync<TEntity>(TEntity entity) where TEntity : class, IEntity
        {
            List<IEntity> table = Table(typeof(TEntity));
            Relier(entity);
            table[table.FindIndex(e => e.Id == entity.Id)] = entity;
            return Task.CompletedTask;
        }

        public Task DeleteAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity
        {
            foreach (TEntity entity in Filtrer(spec))
            {
                Table(typeof(TEntity)).Remove(entity);
            }
            return Task.CompletedTask;
        }

        public Task<IEnumerable<TEntity>> ListAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity
        {
            return Task.FromResult<IEnumerable<TEntity>>(Filtrer(spec));
        }

        public Task<int> CountAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity
        {
            return Task.FromResult(Filtrer(spec).Count);
        }

        public Task<IEnumerable<TApiData>> SelectAsync<TEntity, TApiData>(Specification<TEntity> spec)
            where TEntity : class, IEntity
            where TApiData : ISelectMapper<TEntity, TApiData>, new()
        {
            TApiData mapper = new();
            return Task.FromResult<IEnumerable<TApiData>>(Filtrer(spec).Select(e => mapper.Convertir(e)).ToList());
        }

        public Task<IEnumerable<TApiData>> SelectAsync<TEntity, TApiData, TContext>(Specification<TEntity> spec, TContext contexte)
            where TEntity : class, IEntity
            where TApiData : ISelectMapperWithContext<TEntity, TApiData, TContext>, new()
        {
            TApiData mapper = new();
            return Task.FromResult<IEnumerable<TApiData>>(Filtrer(spec).Select(e => mapper.Convertir(e, contexte)).ToList());
        }
    }
}
