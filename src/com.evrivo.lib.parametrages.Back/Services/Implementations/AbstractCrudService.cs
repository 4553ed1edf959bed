/*
 * Provides base classes for create, read, update and delete services that work through a data
 * access object (DAO). Each class keeps the IDao and logger passed in by its derived class. The
 * typed methods turn an API model or a filter into an entity or a query specification and pass it
 * to the DAO. The object-typed overloads cast their arguments to the generic types and forward to
 * the typed ones, so callers must pass instances of those types or get an InvalidCastException.
 * Create and Delete log failures and return them as an error CRUDResult, while Read logs them and
 * rethrows.
 */
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Models;
using Nabu.Data.Querying;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;

namespace com.evrivo.lib.parametrages.Back.Services.Implementations
{
    /// <summary>
    /// Classe abstraite définissant l'implémentation des actions CRUD sur un service
    /// </summary>
    public abstract class AbstractCreateService<TApiData, TEntity> : ICreateService<TApiData, TEntity>
    where TEntity : class, IEntity, new()
    where TApiData : ICreateApiModel<TEntity>
    {
        private IDao _dao;
        private ILogger<AbstractCreateService<TApiData, TEntity>> _logger;

        protected AbstractCreateService(
            IDao dao, 
            ILogger<AbstractCreateService<TApiData, TEntity>> logger)
        {
            _dao = dao;
            _logger = logger;
        }

        public virtual async Task<CRUDResult> Create(TApiData data, ClaimsPrincipal identifiant = null)
        {
            // The entity is built before the try block, so an exception thrown by GetEntity
            // reaches the caller instead of becoming an error result.
            TEntity entity = await data.GetEntity();
            try { await _dao.AddAsync(entity); }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // The exception is logged with its stack, and only its message is carried back as
                // the error text of the result.
                return CRUDResult.Error(ex.Message);
            }
            return CRUDResult.Success();
        }

        /// <summary>
        /// Non-generic entry point: the cast fails with InvalidCastException when data is not a
        /// TApiData.
        /// </summary>
        public Task<CRUDResult> Create(object data, ClaimsPrincipal identifiant = null)
            => Create((TApiData)data, identifiant);
    }

    public abstract class AbstractReadService<TApiData, TEntity, TFilter> : IReadService<TApiData, TEntity, TFilter>
        where TEntity : class, IEntity, new()
        where TApiData : IReadApiModel<TEntity>, ISelectMapper<TEntity, TApiData>, new()
        where TFilter : IFilterApi<TEntity>
    {
        private IDao _dao;
        private ILogger<AbstractReadService<TApiData, TEntity, TFilter>> _logger;

        protected AbstractReadService(
            IDao dao,
            ILogger<AbstractReadService<TApiData, TEntity, TFilter>> logger)
        {
            _dao = dao;
            _logger = logger;
        }

        public virtual async Task<IEnumerable<TApiData>> Read(TFilter filter, ClaimsPrincipal identifiant = null)
        {
            var spec = filter.GetSpecification();
            // Unlike Create and Delete, a failure here is logged and then rethrown, so callers see
            // the original exception and not a result object.
            try { return await _dao.SelectAsync<TEntity, TApiData>(spec); }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Variant whose mapper receives mapperContext while building each item; the constraint
        /// makes TContextApiData derive from TApiData, so results still fit the service's model
        /// type.
        /// </summary>
        public virtual async Task<IEnumerable<TContextApiData>> Read<TContextApiData, TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal identifiant = null)
            where TContextApiData : TApiData, ISelectMapperWithContext<TEntity, TContextApiData, TContext>, new()
        {
            var spec = filter.GetSpecification();
            try { return await _dao.SelectAsync<TEntity, TContextApiData, TContext>(spec, mapperContext); }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                throw;
            }
        }

        public virtual async Task<int> Total(TFilter filter, ClaimsPrincipal identifiant = null)
        {
            var spec = filter.GetSpecification();
            // Paging is turned off on the specification so the count covers every matching row and
            // not just the requested page; for example, 45 matches with a page size of 20 give 45,
            // not 20.
            spec.IsPagingEnabled = false;
            return await _dao.CountAsync<TEntity>(spec);
        }

        public async Task<IEnumerable<T>> Read<T>(object filter, ClaimsPrincipal identifiant = null)
            => (await Read((TFilter)filter, identifiant)) as IEnumerable<T>;

        public Task<int> Total(object filter, ClaimsPrincipal identifiant = null)
            => Total((TFilter)filter, identifiant);

    }

    public abstract partial class AbstractUpdateService<TApiData, TEntity, TFilter> : IUpdateService<TApiData, TEntity, TFilter>
        where TEntity : class, IEntity, new()
        where TApiData : IUpdateApiModel<TEntity>
        where TFilter : IFilterApi<TEntity>
    {
        private IDao _dao;
        private ILogger<AbstractUpdateService<TApiData, TEntity, TFilter>> _logger;

        protected AbstractUpdateService(
            IDao dao,
            ILogger<AbstractUpdateService<TApiData, TEntity, TFilter>> logger)
        {
            _dao = dao;
            _logger = logger;
        }

        /// <summary>
        /// Casts both arguments and forwards to the typed Update overload.
        /// </summary>
        public Task<CRUDResult> Update(object filter, object data, ClaimsPrincipal identifiant = null)
            => Update((TFilter)filter, (TApiData)data, identifiant);

    }

    public abstract class AbstractDeleteService<TFilter, TEntity> : IDeleteService<TFilter, TEntity>
        where TEntity : class, IEntity, new()
        where TFilter : IFilterApi<TEntity>
    {
        private IDao _dao;
        private ILogger<AbstractDeleteService<TFilter, TEntity>> _logger;

        protected AbstractDeleteService(
            IDao dao,
            ILogger<AbstractDeleteService<TFilter, TEntity>> logger)
        {
            _dao = dao;
            _logger = logger;
        }

        public virtual async Task<CRUDResult> Delete(TFilter filter, ClaimsPrincipal identifiant = null)
        {
            var spec = filter.GetSpecification();
            try { await _dao.DeleteAsync<TEntity>(spec); }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // As in Create, the error is logged and returned as the result's message instead
                // of being thrown.
                return CRUDResult.Error(ex.Message);
            }
            return CRUDResult.Success();
        }

        /// <summary>
        /// Casts the filter and forwards to the typed Delete, which builds the specification from
        /// it.
        /// </summary>
        public Task<CRUDResult> Delete(object filter, ClaimsPrincipal identifiant = null)
            => Delete((TFilter)filter, identifiant);
    }
}
