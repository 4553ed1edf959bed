/*
 * Defines three plain entities and CityParam, a single class that the parametering screen uses in
 * every role. Its attributes describe the editable columns. GetSpecification turns it into a
 * filter, Convertir maps a City into it, GetEntity builds a City to create and UpdateEntity copies
 * its values onto an existing City. The Get*ServiceType methods return the exact interface types
 * that ExempleServices.Creer registers, so the two must change together. The DisplayName "Pays" is
 * also the key that Program reads in ForeignData and passes to GetSelectValues.
 */
using com.evrivo.lib.parametrages.Commons.Attributes;
using com.evrivo.lib.parametrages.Commons.Enums;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using Nabu.Data.Models;
using Nabu.Data.Querying;
using System;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Exemple
{
    public class Country : IEntity
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public class City : IEntity
    {
        public string Id { get; set; } = "";
        public string? Name { get; set; }
        public string? CountryId { get; set; }
        public Country? Country { get; set; }
        public string? Plan { get; set; }
    }

    public class District : IEntity
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string CityId { get; set; } = "";
    }

    /// <summary>
    /// La ville telle que l'écran de paramétrage l'édite ; elle sert aussi de filtre à ses services
    /// </summary>
    [ParameterAdd]
    [ParameterDelete]
    [ParameterHierarchy("com.evrivo.lib.parametrages.Exemple.District", "CityId")]
    public class CityParam : IParametrable, IFilterApi<City>, IReadApiModel<City>, ISelectMapper<City, CityParam>, ICreateApiModel<City>, IUpdateApiModel<City>
    {
        public string? Id { get; set; }

        [ParameterEdit(DisplayName = "Nom")]
        [ParameterRequired]
        [ParameterUnique]
        public string? Name { get; set; }

        [ParameterEdit(DisplayName = "Pays", EParameterType = EParameterType.ForeignTS, EntityAttributeName = "Country", EntityPropertyName = "Name")]
        public string? CountryId { get; set; }
        public Country? Country { get; set; }

        [ParameterEdit(DisplayName = "Plan")]
        [ParameterDocType("pdf", "png")]
        public string? Plan { get; set; }

        /// <summary>
        /// Pagination du filtre : toutes les lignes tant que TaillePage est null
        /// </summary>
        public int Page { get; set; }
        public int? TaillePage { get; set; }

        public Type GetReadServiceType() => typeof(IReadService<CityParam, City, CityParam>);
        public Type GetCreateServiceType() => typeof(ICreateService<CityParam, City>);
        public Type GetUpdateServiceType() => typeof(IUpdateService<CityParam, City, CityParam>);
        public Type GetDeleteServiceType() => typeof(IDeleteService<CityParam, City>);

        public Specification<City> GetSpecification()
        {
            string? id = Id;
            // Id is copied into a local, so later changes to the Id property do not alter this
            // filter. A null Id matches every city.
            var spec = new Specification<City>(c => id == null || c.Id == id);
            if (TaillePage != null)
            {
                // Called with Page × TaillePage and TaillePage: page 1 of size 2 gives (2, 2), and
                // page 0 gives (0, 2).
                spec.Paginer(Page * TaillePage.Value, TaillePage.Value);
            }
            return spec;
        }

        public CityParam Convertir(City entite)
        {
            // Unlike GetEntity, this also carries the loaded Country, which is the property the
            // foreign column names in EntityAttributeName.
            return new CityParam { Id = entite.Id, Name = entite.Name, CountryId = entite.CountryId, Country = entite.Country, Plan = entite.Plan };
        }

        public Task<City> GetEntity()
        {
            // Country is left unset; only the CountryId key goes to the new City.
            return Task.FromResult(new City { Id = Id!, Name = Name, CountryId = CountryId, Plan = Plan });
        }

        public Task UpdateEntity(City entity)
        {
            // Id and Country are not touched, and a null Name, CountryId or Plan overwrites the
            // stored value.
            entity.Name = Name;
            entity.CountryId = CountryId;
            entity.Plan = Plan;
            return Task.CompletedTask;
        }
    }
}
