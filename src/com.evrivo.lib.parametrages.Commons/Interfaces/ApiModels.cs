using Nabu.Data.Querying;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Commons.Interfaces
{
    public interface ICreateApiModel<TEntity>
    {
        /// <summary>
        /// L'entité à créer à partir de cette donnée
        /// </summary>
        Task<TEntity> GetEntity();
    }

    public interface IReadApiModel<TEntity>
    {
    }

    public interface IUpdateApiModel<TEntity>
    {
        /// <summary>
        /// Reporte les valeurs de cette donnée sur l'entité
        /// </summary>
        Task UpdateEntity(TEntity entity);
    }

    public interface IFilterApi<TEntity>
    {
        Specification<TEntity> GetSpecification();
    }
}
