/*
 * Exposes generic parameter administration for entity types implementing IParametrable: listing
 * entities, describing their editable columns, building select options, adding or updating, and
 * deleting, all driven by attributes on the type and its properties. Most public entry points take
 * a type name and an assembly name, resolve the type through ReflexionHelper, then close and
 * invoke the matching generic overload of this class by reflection, awaiting the returned Task and
 * reading its Result. The generic methods resolve read, create, update and delete services from an
 * async DI scope, using the service type that a throwaway T instance reports. Writes run the
 * required-field and unique-group checks before any service is called.
 */
using com.evrivo.lib.parametrages.Back.Services.Interfaces;
using com.evrivo.lib.parametrages.Commons.Attributes;
using com.evrivo.lib.parametrages.Commons.DataChecker;
using com.evrivo.lib.parametrages.Commons.DataObjects;
using com.evrivo.lib.parametrages.Commons.Enums;
using com.evrivo.lib.parametrages.Commons.Exceptions;
using com.evrivo.lib.parametrages.Commons.Helper;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using Nabu.Data;
using Nabu.Data.Models;
using Nabu.Data.Querying;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace com.evrivo.lib.parametrages.Back.Services.Implementations
{

    public class ParameterBackService : IParameterBackService
    {
        /// <summary>
        /// Root provider used to open the async scopes from which CRUD services are resolved, and
        /// from which Delete&lt;T&gt; resolves its data checker directly.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Used only by GetSelectValues2, outside any scope and without the caller's identity.
        /// </summary>
        private readonly IDao _dao;

        public ParameterBackService(IDao dao, IServiceProvider serviceProvider)
        {
            _dao = dao;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Finds a public instance method on the runtime type by name and exact parameter types,
        /// then closes it over the given type. The parameter list is what tells the generic
        /// overload apart from the string-based one of the same name, e.g. "Delete" with (string,
        /// ClaimsPrincipal) matches Delete&lt;T&gt;, not Delete(string, string, string,
        /// ClaimsPrincipal). MakeGenericMethod throws if the type breaks the overload's
        /// constraints.
        /// </summary>
        private MethodInfo GetGenericMethodInfo(Type type, string methodId, Type[]? types = null)
        {
            if (types == null)
            {
                // GetMethod needs a non-null array, so a missing list means "parameterless
                // overload".
                types = Array.Empty<Type>();
            }
            MethodInfo methodInfo = GetType().GetMethod(methodId, BindingFlags.Public | BindingFlags.Instance, null, types, null)?.MakeGenericMethod(new[] { type });
            if (methodInfo == null)
            {
                throw new Exception("Erreur interne lors de la récupération d'une methodInfo.");
            }
            return methodInfo;
        }
        public ParameterHeaderData GetParameterHeader(string entityTypeFullName, string AssemblyName, ClaimsPrincipal? identifiant = null)
        {
            // identifiant is not forwarded; the header depends only on the type's attributes.
            return GetParameterHeader(ReflexionHelper.GetTypeFromString(entityTypeFullName, AssemblyName));
        }

        public async Task<object> GetParameterEntities(string entityTypeFullName, string AssemblyName, ClaimsPrincipal? identifiant = null)
        {
            Type type = ReflexionHelper.GetTypeFromString(entityTypeFullName, AssemblyName);
            MethodInfo methodInfo = GetGenericMethodInfo(type, "GetParameterEntities", new Type[] { typeof(ClaimsPrincipal) });
            // Optional parameters still have to be supplied explicitly through Invoke, so a null
            // identifiant is passed as null; the null-forgiving operator only quiets the compiler.
            Task? task = methodInfo.Invoke(this, new object[] { identifiant! }) as Task;
            await task;
            // The closed Task<ParameterEntitiesData<X>> type isn't known at compile time, so
            // Result is read by reflection and returned boxed as object.
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        /// <summary>
        /// Collects the properties that carry ParameterEditAttribute once, reads the entities
        /// through the type's read service, asks the optional IDataChecker&lt;T&gt; which ids can't
        /// be removed, and hands all three to Build.
        /// </summary>
        public async Task<ParameterEntitiesData<T>> GetParameterEntities<T>(ClaimsPrincipal? identifiant = null) where T : class, IParametrable, new()
        {
            List<PropertyEditAttribute> parameterEditAttributes = new();
            foreach (var propertyInfo in typeof(T).GetProperties())
            {
                ParameterEditAttribute? editAttribute = propertyInfo.GetCustomAttribute<ParameterEditAttribute>();
                if (editAttribute != null)
                {
                    parameterEditAttributes.Add(new PropertyEditAttribute
                    {
                        PropertyInfo = propertyInfo,
                        EditAttribute = editAttribute
                    });
                }
            }
            // The scope lasts until this method returns, which is after Build has finished, so
            // scoped services stay alive while the entities are copied.
            await using var scope = _serviceProvider.CreateAsyncScope();
            // The read service is given a fresh T whose Id is null, whereas AddOrUpdate passes the
            // target Id and keeps the first result.
            IEnumerable<T> entities = await (scope.ServiceProvider.GetService(Activator.CreateInstance<T>().GetReadServiceType()) as IReadService ?? throw new Exception("Service " + Activator.CreateInstance<T>().GetReadServiceType().FullName + " non trouvé ")).Read<T>(new T { Id = null }, identifiant);
            IDataChecker<T>? dataChecker = scope.ServiceProvider.GetService<IDataChecker<T>>();
            List<string> cantRemove = new();
            // With no checker registered, cantRemove stays empty and every entity is reported as
            // deletable.
            if (dataChecker != null)
            {
                cantRemove = await dataChecker.GetNonDeletable(entities.Select(e => e.Id).ToList());
                
            }
            return await Build(entities, cantRemove, parameterEditAttributes);
        }

        /// <summary>
        /// For each entity, builds a new T holding only the Id and the edit-attributed properties,
        /// so any other property keeps its default. Foreign columns also get a display string in
        /// ForeignData keyed by DisplayName: with EntityAttributeName "Country" and
        /// EntityPropertyName "Label", ForeignData[DisplayName] becomes entity.Country.Label as a
        /// string. Two foreign columns sharing a DisplayName make Dictionary.Add throw.
        /// </summary>
        private async Task<ParameterEntitiesData<T>> Build<T>(IEnumerable<T> entities, List<string> cantRemove, IEnumerable<PropertyEditAttribute> parameterEditAttributes) where T : class, IParametrable, new()
        {
            var parameterEntities = new ParameterEntitiesData<T>();
            foreach (var entity in entities)
            {
                var data = new T();
                data.Id = entity.Id;
                var foreignData = new Dictionary<string, string>();
                foreach (var editAttribute in parameterEditAttributes)
                {
                    object? val = editAttribute.PropertyInfo.GetValue(entity);
                    editAttribute.PropertyInfo.SetValue(data, val);

                    // Only ForeignTS and ForeignTM columns look through a related object; other
                    // column types are just copied.
                    if (editAttribute.EditAttribute.EParameterType == EParameterType.ForeignTS || editAttribute.EditAttribute.EParameterType == EParameterType.ForeignTM)
                    {
                        var propertyInfo = typeof(T).GetProperties().FirstOrDefault(p => p.Name == editAttribute.EditAttribute.EntityAttributeName);
                        if (propertyInfo == null)
                        {
                            throw new ParametrableConfigurationException($"Le champ {editAttribute.PropertyInfo.Name} n'a pas été trouvé dans la liste des attributs de {typeof(T)}");
                        }
                        object foreignEntity = propertyInfo.GetValue(entity);
                        var fpropertyInfo = foreignEntity != null ? foreignEntity.GetType().GetProperties().FirstOrDefault(p => p.Name == editAttribute.EditAttribute.EntityPropertyName) : null;
                        // A null related object or a missing property both yield "", and a null
                        // property value also ends up as "" in the next line.
                        object? fval = fpropertyInfo != null ? fpropertyInfo.GetValue(foreignEntity) : "";
                        foreignData.Add(editAttribute.EditAttribute.DisplayName, fval != null ? fval.ToString() : "");
                    }

                }
                parameterEntities.Datas.Add(new ParameterEntityData<T>
                {
                    CanBeDeleted = !cantRemove.Contains(entity.Id),
                    Data = data,
                    ForeignData = foreignData
                });
            }
            return parameterEntities;
        }

        public async Task<Dictionary<string, string>> GetSelectValues(string entityTypeFullName, string AssemblyName, string displayName, ClaimsPrincipal? identifiant = null)
        {
            Type type = ReflexionHelper.GetTypeFromString(entityTypeFullName, AssemblyName);
            MethodInfo methodInfo = GetGenericMethodInfo(type, "GetSelectValues", new Type[] { typeof(string), typeof(ClaimsPrincipal) });
            Task? task = methodInfo.Invoke(this, new object[] { displayName, identifiant! }) as Task;
            await task;
            // A null Result becomes an empty dictionary, so this overload never returns null.
            return task.GetType().GetProperty("Result").GetValue(task) as Dictionary<string, string> ?? new Dictionary<string, string>();
        }
        /// <summary>
        /// Takes the first edit attribute whose DisplayName matches, uses the type of the property
        /// named by its EntityAttributeName as the related type, and lists that type through
        /// GetSelectValues2 keyed by Id with EntityPropertyName as the label. The related type must
        /// satisfy GetSelectValues2's constraints (class, IEntity, new()) or MakeGenericMethod
        /// throws.
        /// </summary>
        public async Task<Dictionary<string, string>?> GetSelectValues<T>(string displayName, ClaimsPrincipal? identifiant = null) where T : class, IParametrable, new()
        {
            ParameterEditAttribute? editAttribute = typeof(T).GetProperties()
                .SelectMany(att => att.GetCustomAttributes<ParameterEditAttribute>())
                .FirstOrDefault(p => p.DisplayName == displayName);
            if (editAttribute == null)
            {
                throw new ParametrableConfigurationException($"La propriété avec le displayName {displayName} n'est pas présente pour l'entitée {typeof(T)}");
            }
            Type entityPropertyType = typeof(T).GetProperty(editAttribute.EntityAttributeName).PropertyType;

            MethodInfo methodInfo = GetGenericMethodInfo(entityPropertyType, "GetSelectValues2", new Type[] { typeof(string), typeof(ClaimsPrincipal) });
            Task? task = methodInfo.Invoke(this, new object[] { editAttribute.EntityPropertyName, identifiant! }) as Task;
            await task;
            return task.GetType().GetProperty("Result").GetValue(task) as Dictionary<string, string>;
        }
        /// <summary>
        /// Lists every T through the DAO with an empty Specification and maps each Id to the named
        /// property's string value, with null shown as "". identifiant plays no part here, and a
        /// repeated Id would make Add throw.
        /// </summary>
        public async Task<Dictionary<string, string>?> GetSelectValues2<T>(string propertyName, ClaimsPrincipal? identifiant = null) where T : class, IEntity, new()
        {
            var all = await _dao.ListAsync(new Specification<T>());
            var ret = new Dictionary<string, string>();
            PropertyInfo propertyInfo = typeof(T).GetProperty(propertyName) ?? throw new ParametrableConfigurationException($"La propriété {propertyName} n'est pas présente pour l'entitée {typeof(T)}");
            foreach (var a in all)
            {
                ret.Add(a.Id, propertyInfo.GetValue(a)?.ToString() ?? "");
            }
            return ret;
        }
        /// <summary>
        /// Groups the properties marked ParameterUniqueAttribute by their Group number, with 0 when
        /// no group is given, and returns false if any other stored entity matches data on every
        /// property of one group. Values are compared as strings, with null read as "". Example:
        /// group 1 = {Code, Site}, data has Code "A" and Site "X"; another entity with "A"/"Y"
        /// passes, one with "A"/"X" fails. Separate groups are checked independently, and a type
        /// with no unique properties always passes.
        /// </summary>
        private async Task<bool> CheckUniqueRestrictions<T>(T data, string? exceptId = null, ClaimsPrincipal? identifiant = null) where T : class, IParametrable, new()
        {
            IEnumerable<PropertyInfo> properties = typeof(T).GetProperties().Where(p => p.GetCustomAttributes(typeof(ParameterUniqueAttribute)).Any());
            Dictionary<int, List<PropertyInfo>> groups = new();
            foreach (var property in properties)
            {
                int gId = property.GetCustomAttribute<ParameterUniqueAttribute>()?.Group ?? 0;
                if (!groups.ContainsKey(gId))
                {
                    groups.Add(gId, new List<PropertyInfo>());
                }
                groups[gId].Add(property);
            }
            await using var scope = _serviceProvider.CreateAsyncScope();
            IReadService readService = scope.ServiceProvider.GetService(new T().GetReadServiceType()) as IReadService;
            if (readService == null)
            {
                throw new Exception("Service " + new T().GetReadServiceType().FullName + " non trouvé ");
            }
            // Excluding data's own Id keeps an update from clashing with its stored version; a new
            // entity with a null Id is compared against all stored entities.
            IEnumerable<T> excepts = (await readService.Read<T>(new T { Id = null }, identifiant)).Where(e => e.Id != data.Id);

            // Nothing else is stored, so no conflict is possible.
            if (!excepts.Any())
            {
                return true;
            }

            foreach (KeyValuePair<int, List<PropertyInfo>> group in groups)
            {
                // Each group starts again from the full list, so one group's filtering doesn't
                // narrow the next.
                List<T> ret = excepts.ToList();
                foreach (var uniqueProperty in group.Value)
                {
                    string val = uniqueProperty.GetValue(data)?.ToString() ?? "";
                    // ToList runs the filter at once, so the lambda uses this iteration's property
                    // and value.
                    ret = ret.Where(e => (uniqueProperty.GetValue(e)?.ToString() ?? "") == val).ToList();
                }
                if (ret.Any())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses IsRequired from the header, so ParameterRequiredAttribute counts only on properties
        /// that also carry ParameterEditAttribute. A value fails when it is null or its ToString is
        /// empty; whitespace or 0 passes.
        /// </summary>
        private bool CheckRequiredRestrictions<T>(T data) where T : class, IParametrable, new()
        {
            var required = GetParameterHeader(typeof(T)).EntityHeaders.Where(h => h.IsRequired);
            foreach (var r in required)
            {
                PropertyInfo? pInfo = typeof(T).GetProperty(r.PropertyName);
                if (pInfo == null)
                {
                    throw new ParametrableInternalException("Erreur lors de la récupération de la propertyInfo dans la vérification du RequiredRestrictions.");
                }
                object? val = pInfo.GetValue(data);
                if (val == null || (string.IsNullOrEmpty(val.ToString())))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Addable and Deletable come from class-level attributes, and one column is added per
        /// property carrying ParameterEditAttribute. DocTypes is the comma-joined list from
        /// ParameterDocTypeAttribute, or "*" when there is none. identifiant is not used.
        /// </summary>
        public ParameterHeaderData GetParameterHeader(Type type, ClaimsPrincipal? identifiant = null)
        {
            ParameterHeaderData parameterHeader = new();
            parameterHeader.Addable = type.GetCustomAttribute<ParameterAddAttribute>() != null;
            parameterHeader.Deletable = type.GetCustomAttribute<ParameterDeleteAttribute>() != null;


            var props = type.GetProperties().Where(p => p.GetCustomAttributes<ParameterEditAttribute>().Any());
            foreach (var p in props)
            {
                ParameterEditAttribute? editAttribute = p?.GetCustomAttribute<ParameterEditAttribute>();
                if (editAttribute != null)
                {
                    ParameterDocTypeAttribute? docType = p?.GetCustomAttribute<ParameterDocTypeAttribute>();
                    var docTypes = docType != null ? string.Join(",", docType.Types) : "*";
                    var required = p?.GetCustomAttribute<ParameterRequiredAttribute>() != null;
                    parameterHeader.EntityHeaders.Add(new ParameterHeaderData.ParameterHeaderColumn
                    {
                        EParameterDisplayType = editAttribute.EParameterDisplayType,
                        EParameterType = editAttribute.EParameterType,
                        Name = editAttribute.DisplayName,
                        PropertyName = p.Name,
                        EntityAttributeName = editAttribute.EntityAttributeName,
                        IsRequired = required,
                        DocTypes = docTypes
                    });
                }
            }
            // Each ParameterHierarchyAttribute maps a child type name to its foreign key; a
            // repeated TypeName makes Add throw.
            var childs = type.GetCustomAttributes<ParameterHierarchyAttribute>().ToList();
            foreach (var p in childs)
            {
                parameterHeader.ChildsData.Add(p.TypeName, p.ForeignKey);
            }

            return parameterHeader;
        }
        public async Task AddOrUpdate(string entityTypeFullName, string AssemblyName, string serializedData, ClaimsPrincipal? identifiant = null)
        {
            Type type = ReflexionHelper.GetTypeFromString(entityTypeFullName, AssemblyName);
            MethodInfo methodInfo = GetGenericMethodInfo(type, "AddOrUpdate", new Type[] { typeof(string), typeof(ClaimsPrincipal) });
            // The generic overload's Task is awaited so its exceptions reach the caller.
            await (methodInfo.Invoke(this, new object[] { serializedData, identifiant! }) as Task);
        }
        /// <summary>
        /// Order: deserialize, check required fields, check unique groups, then look up the stored
        /// entity when an Id is given. With no stored entity, it creates one, provided the type
        /// carries ParameterAddAttribute. Otherwise it copies the edit-attributed values onto the
        /// stored entity and updates it. Service failures inside the inner try blocks, including a
        /// service that can't be found or a CRUDResult that didn't succeed, reach the caller as
        /// ParametrableDatabaseException. The earlier validation and add-permission exceptions are
        /// not wrapped.
        /// </summary>
        public async Task AddOrUpdate<T>(string serializedData, ClaimsPrincipal? identifiant = null) where T : class, IParametrable, new()
        {
            T data = JsonConvert.DeserializeObject<T>(serializedData);

            if (!CheckRequiredRestrictions(data))
            {
                throw new ParametrableRequiredException("Un champ obligatoire n'a pas été saisi.");
            }
            // The unique check is called without identifiant, so its read service receives null as
            // the identity.
            if (!await CheckUniqueRestrictions(data, data.Id))
            {
                throw new ParametrableUniqueFieldException("L'élément renseigné existe déjà.");
            }

            // Opened only after both checks, which use their own scope; it is disposed in the
            // finally below on every path.
            var scope = _serviceProvider.CreateAsyncScope();

            try
            {
                T? existing = default;
                if (data.Id != null)
                {
                    IReadService readService = scope.ServiceProvider.GetService(new T().GetReadServiceType()) as IReadService;
                    if (readService == null)
                    {
                        throw new Exception("Service " + new T().GetReadServiceType().FullName + " non trouvé ");
                    }
                    existing = (await readService.Read<T>(new T { Id = data.Id }, identifiant)).FirstOrDefault();
                }

                if (existing == null)
                {
                    if (typeof(T).GetCustomAttribute<ParameterAddAttribute>() == null)
                    {
                        throw new ParametrableConfigurationException("L'entité " + typeof(T).FullName + " n'est pas configuré pour autoriser l'ajout");
                    }
                    // An empty Id gets a new GUID string; a non-empty Id that matched nothing is
                    // kept as the client sent it.
                    if (string.IsNullOrEmpty(data.Id))
                    {
                        data.Id = Guid.NewGuid().ToString();
                    }
                    try
                    {
                        ICreateService? createService = scope.ServiceProvider.GetService(new T().GetCreateServiceType()) as ICreateService ?? throw new Exception("Service " + new T().GetCreateServiceType().FullName + " non trouvé ");
                        CRUDResult result = await createService.Create(data, identifiant);
                        if (!result.Succeed)
                        {
                            throw new Exception(result.ErrorDetails);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ParametrableDatabaseException(ex);
                    }
                }
                else
                {
                    // Only header columns are copied, so stored fields without
                    // ParameterEditAttribute keep their current values.
                    var properties = GetParameterHeader(typeof(T)).EntityHeaders;
                    foreach (var property in properties)
                    {
                        PropertyInfo? p = typeof(T).GetProperty(property.PropertyName);
                        object? val = p?.GetValue(data);
                        if (p == null)
                        {
                            continue;
                        }
                        p.SetValue(existing, val);
                    }
                    try
                    {
                        IUpdateService? updateService = scope.ServiceProvider.GetService(new T().GetUpdateServiceType()) as IUpdateService ?? throw new Exception("Service " + new T().GetUpdateServiceType().FullName + " non trouvé ");
                        // The update service receives both the merged stored entity and the entity
                        // as it was deserialized.
                        CRUDResult result = await updateService.Update(existing, data, identifiant);
                        if (!result.Succeed)
                        {
                            throw new Exception(result.ErrorDetails);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ParametrableDatabaseException(ex);
                    }
                }
            }
            finally
            {
                await scope.DisposeAsync();
            }
        }

        public async Task Delete(string entityName, string assemblyName, string entityId, ClaimsPrincipal? identifiant = null)
        {
            Type type = ReflexionHelper.GetTypeFromString(entityName, assemblyName);
            // The ParameterDeleteAttribute permission is checked here, before dispatch; Delete<T>
            // doesn't check it itself.
            if (type.GetCustomAttribute<ParameterDeleteAttribute>() == null)
            {
                throw new ParametrableConfigurationException("L'entité " + type.FullName + " n'est pas configuré pour autoriser la suppression");
            }
            // Invoke yielding something other than a Task is reported as an internal error rather
            // than awaited as null.
            await (GetGenericMethodInfo(type, "Delete", new Type[] { typeof(string), typeof(ClaimsPrincipal) }).Invoke(this, new object[] { entityId, identifiant! }) as Task
                ?? throw new ParametrableInternalException("Erreur interne lors de la suppression d'une entité."));

        }
        /// <summary>
        /// Requires an IDataChecker&lt;T&gt;, resolved from the root provider, and refuses ids it
        /// reports as non-deletable; here it is passed null instead of a list of ids. The delete
        /// service then receives a fresh T carrying only the Id. Errors inside the try, including a
        /// delete service that can't be found, are wrapped in ParametrableDatabaseException. The
        /// missing-checker and non-deletable exceptions are raised before the try and stay
        /// unwrapped.
        /// </summary>
        public async Task Delete<T>(string entityId, ClaimsPrincipal? identifiant = null) where T : class, IParametrable, new()
        {
            IDataChecker<T>? dataChecker = _serviceProvider.GetService<IDataChecker<T>>();
            if (dataChecker == null)
            {
                throw new ParametrableConfigurationException("Impossible de supprimer une entité sans avoir chargé l'assembly de l'implémentaition de son DataChecker");
            }

            if ((await dataChecker.GetNonDeletable(null)).Any(e => e == entityId))
            {
                throw new ParametrableDeleteException("Impossible de supprimer l'élément");
            }
            try
            {
                var p = new T();
                p.Id = entityId;
                await using var scope = _serviceProvider.CreateAsyncScope();
                CRUDResult result = await (scope.ServiceProvider.GetService(new T().GetDeleteServiceType()) as IDeleteService ?? throw new Exception("Service " + new T().GetDeleteServiceType().FullName + " non trouvé ")).Delete(p, identifiant);
                if (!result.Succeed)
                {
                    throw new Exception(result.ErrorDetails);
                }
            }
            catch (Exception e)
            {
                throw new ParametrableDatabaseException(e);
            }
        }
        /// <summary>
        /// Pairs a property with its edit attribute so Build doesn't read attributes again for each
        /// entity.
        /// </summary>
        private class PropertyEditAttribute
        {
            public PropertyInfo PropertyInfo { get; set; }
            public ParameterEditAttribute? EditAttribute { get; set; }
        }
    }
}
