// Remplaçant de Nabu.Data (aucun registre ne le sert) : conversion d'une entité en donnée d'API.
namespace Nabu.Data.Querying
{
    public interface ISelectMapper<TEntity, TApiData>
    {
        TApiData Convertir(TEntity entite);
    }

    public interface ISelectMapperWithContext<TEntity, TApiData, TContext>
    {
        TApiData Convertir(TEntity entite, TContext contexte);
    }
}
