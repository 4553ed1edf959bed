/*
 * Defines the result of write operations and the CRUD service contracts. Each generic interface
 * extends a non-generic one whose methods take object, so a caller that only knows the type at run
 * time can still call the service. The typed interfaces are the ones that CityParam's
 * Get*ServiceType methods name.
 */
using Nabu.Data.Querying;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Commons.Interfaces
{
    /// <summary>
    /// Properties have private setters, so instances come only from Success or Error.
    /// </summary>
    public class CRUDResult
    {
        public bool Succeed { get; private set; }
        public string? ErrorDetails { get; private set; }

        public static CRUDResult Success()
        {
            return new CRUDResult { Succeed = true };
        }

        public static CRUDResult Error(string details)
        {
            return new CRUDResult { Succeed = false, ErrorDetails = details };
        }
    }

    public interface ICreateService
    {
        Task<CRUDResult> Create(object data, ClaimsPrincipal? identifiant = null);
    }

    public interface ICreateService<TApiData, TEntity> : ICreateService
    {
        Task<CRUDResult> Create(TApiData data, ClaimsPrincipal? identifiant = null);
    }

    public interface IReadService
    {
        Task<IEnumerable<T>> Read<T>(object filter, ClaimsPrincipal? identifiant = null);
        Task<int> Total(object filter, ClaimsPrincipal? identifiant = null);
    }

    public interface IReadService<TApiData, TEntity, TFilter> : IReadService
    {
        Task<IEnumerable<TApiData>> Read(TFilter filter, ClaimsPrincipal? identifiant = null);
        /// <summary>
        /// TContextApiData must be a TApiData that has a public parameterless constructor and can
        /// map an entity using the given context.
        /// </summary>
        Task<IEnumerable<TContextApiData>> Read<TContextApiData, TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal? identifiant = null)
            where TContextApiData : TApiData, ISelectMapperWithContext<TEntity, TContextApiData, TContext>, new();
        Task<int> Total(TFilter filter, ClaimsPrincipal? identifiant = null);
    }

    public interface IUpdateService
    {
        Task<CRUDResult> Update(object filter, object data, ClaimsPrincipal? identifiant = null);
    }

    public interface IUpdateService<TApiData, TEntity, TFilter> : IUpdateService
    {
        Task<CRUDResult> Update(TFilter filter, TApiData data, ClaimsPrincipal? identifiant = null);
    }

    public interface IDeleteService
    {
        Task<CRUDResult> Delete(object filter, ClaimsPrincipal? identifiant = null);
    }

    /// <summary>
    /// Type arguments run filter first, then entity; the example registers
    /// IDeleteService&lt;CityParam, City&gt;.
    /// </summary>
    public interface IDeleteService<TFilter, TEntity> : IDeleteService
    {
        Task<CRUDResult> Delete(TFilter filter, ClaimsPrincipal? identifiant = null);
    }
}
