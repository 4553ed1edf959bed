// Remplaçant de Nabu.Data (aucun registre ne le sert) : accès aux données.
using Nabu.Data.Models;
using Nabu.Data.Querying;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nabu.Data
{
    public interface IDao
    {
        Task AddAsync<TEntity>(TEntity entity) where TEntity : class, IEntity;
        Task UpdateAsync<TEntity>(TEntity entity) where TEntity : class, IEntity;
        Task DeleteAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity;
        Task<IEnumerable<TEntity>> ListAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity;
        Task<int> CountAsync<TEntity>(Specification<TEntity> spec) where TEntity : class, IEntity;
        Task<IEnumerable<TApiData>> SelectAsync<TEntity, TApiData>(Specification<TEntity> spec)
            where TEntity : class, IEntity
            where TApiData : ISelectMapper<TEntity, TApiData>, new();
        Task<IEnumerable<TApiData>> SelectAsync<TEntity, TApiData, TContext>(Specification<TEntity> spec, TContext contexte)
            where TEntity : class, IEntity
            where TApiData : ISelectMapperWithContext<TEntity, TApiData, TContext>, new();
    }
}
