/*
 * Updates every entity that the filter's specification matches, applying the API data to each one
 * and saving it in turn.
 */
using Microsoft.Extensions.Logging;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Back.Services.Implementations
{
    public abstract partial class AbstractUpdateService<TApiData, TEntity, TFilter>
    {
        public virtual async Task<CRUDResult> Update(TFilter filter, TApiData data, ClaimsPrincipal? identifiant = null)
        {
            var spec = filter.GetSpecification();
            try
            {
                // With no match this still returns Success. On an exception the error is logged
                // and returned, and entities saved earlier in the loop are not rolled back here.
                foreach (TEntity entity in await _dao.ListAsync(spec))
                {
                    await data.UpdateEntity(entity);
                    await _dao.UpdateAsync(entity);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return CRUDResult.Error(ex.Message);
            }
            return CRUDResult.Success();
        }
    }
}
