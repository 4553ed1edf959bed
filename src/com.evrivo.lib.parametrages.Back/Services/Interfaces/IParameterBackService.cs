using com.evrivo.lib.parametrages.Commons.DataObjects;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Back.Services.Interfaces
{
    /// <summary>
    /// Actions de l'écran de paramétrage sur un type désigné par son nom complet et celui de son assembly
    /// </summary>
    public interface IParameterBackService
    {
        ParameterHeaderData GetParameterHeader(string entityTypeFullName, string AssemblyName, ClaimsPrincipal? identifiant = null);
        Task<object> GetParameterEntities(string entityTypeFullName, string AssemblyName, ClaimsPrincipal? identifiant = null);
        Task<Dictionary<string, string>> GetSelectValues(string entityTypeFullName, string AssemblyName, string displayName, ClaimsPrincipal? identifiant = null);
        Task AddOrUpdate(string entityTypeFullName, string AssemblyName, string serializedData, ClaimsPrincipal? identifiant = null);
        Task Delete(string entityName, string assemblyName, string entityId, ClaimsPrincipal? identifiant = null);
    }
}
