/*
 * Tests the parameter back service and the city read service against the example data that
 * ExempleServices.Creer builds. Each test starts from Demarrer or calls Creer itself, and expects
 * the seed state: three cities (lyon, nice, milan) and two countries (fr, it). Writes go through
 * the back service, and their effect is checked through the read service. Error cases are checked
 * by the exception type the back service throws, or by the CRUDResult that the create service
 * returns.
 */
using com.evrivo.lib.parametrages.Back.Services.Interfaces;
using com.evrivo.lib.parametrages.Commons.DataObjects;
using com.evrivo.lib.parametrages.Commons.Enums;
using com.evrivo.lib.parametrages.Commons.Exceptions;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using com.evrivo.lib.parametrages.Exemple;
using Microsoft.Extensions.DependencyInjection;
using Nabu.Data.Querying;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace com.evrivo.lib.parametrages.Back.Tests
{
    /// <summary>
    /// A CityParam that can also act as the contextual select mapper. Convertir copies only Id and
    /// Name and stores the context string, so LireAvecUnContexte can check that the context reached
    /// every row.
    /// </summary>
    public class CityParamContexte : CityParam, ISelectMapperWithContext<City, CityParamContexte, string>
    {
        public string? Contexte { get; set; }

        public CityParamContexte Convertir(City entite, string contexte)
        {
            return new CityParamContexte { Id = entite.Id, Name = entite.Name, Contexte = contexte };
        }
    }

    public class ParameterBackServiceTests
    {
        /// <summary>
        /// This full name and the assembly's simple name below are the two strings the back service
        /// needs to resolve CityParam by reflection.
        /// </summary>
        private static readonly string Type = typeof(CityParam).FullName!;
        private static readonly string Assembly = typeof(CityParam).Assembly.GetName().Name!;

        /// <summary>
        /// The back service comes from the root provider and the read service from a new scope of
        /// the same provider. The write tests rely on changes made through the first being visible
        /// to the second.
        /// </summary>
        private static async Task<(IParameterBackService back, IReadService<CityParam, City, CityParam> lecture)> Demarrer()
        {
            ServiceProvider services = await ExempleServices.Creer();
            return (services.GetRequiredService<IParameterBackService>(), services.CreateScope().ServiceProvider.GetRequiredService<IReadService<CityParam, City, CityParam>>());
        }

        /// <summary>
        /// An empty filter sets no page, so this returns every city and serves as the full list in
        /// the assertions.
        /// </summary>
        private static async Task<List<CityParam>> Villes(IReadService<CityParam, City, CityParam> lecture)
        {
            return (await lecture.Read(new CityParam())).ToList();
        }

        [Fact]
        public async Task DecrireUnType()
        {
            var (back, _) = await Demarrer();
            ParameterHeaderData entete = back.GetParameterHeader(Type, Assembly);

            // The expected header has three columns in declaration order. Only Nom is required,
            // and "*" stands for a column with no document type restriction; otherwise the types
            // are joined with commas. Pays is the single-entity foreign field, and the District
            // child is linked through CityId.
            Assert.True(entete.Addable);
            Assert.True(entete.Deletable);
            Assert.Equal("CityId", entete.ChildsData["com.evrivo.lib.parametrages.Exemple.District"]);
            Assert.Equal(new[] { "Nom", "Pays", "Plan" }, entete.EntityHeaders.Select(c => c.Name));
            Assert.Equal(new[] { true, false, false }, entete.EntityHeaders.Select(c => c.IsRequired));
            Assert.Equal(new[] { "*", "*", "pdf,png" }, entete.EntityHeaders.Select(c => c.DocTypes));
            Assert.Equal(EParameterType.ForeignTS, entete.EntityHeaders[1].EParameterType);
        }

        [Fact]
        public async Task ListerLesEntrees()
        {
            var (back, _) = await Demarrer();
            // GetParameterEntities returns object, so the caller casts to the generic result for
            // the type it asked for.
            var entrees = (ParameterEntitiesData<CityParam>)await back.GetParameterEntities(Type, Assembly);

            var lyon = entrees.Datas.Single(d => d.Data!.Id == "lyon");
            var milan = entrees.Datas.Single(d => d.Data!.Id == "milan");
            Assert.Equal(3, entrees.Datas.Count);
            // ForeignData is keyed by the column's display name and holds the linked country's
            // name rather than its id.
            Assert.Equal("France", lyon.ForeignData["Pays"]);
            Assert.Equal("Italie", milan.ForeignData["Pays"]);
            Assert.False(lyon.CanBeDeleted);
            Assert.True(milan.CanBeDeleted);
        }

        [Fact]
        public async Task ListerLesChoixDuChampEtranger()
        {
            var (back, _) = await Demarrer();

            // The choices for a foreign column, looked up by its display name, map each country id
            // to its name.
            var choix = await back.GetSelectValues(Type, Assembly, "Pays");

            Assert.Equal(new Dictionary<string, string> { ["fr"] = "France", ["it"] = "Italie" }, choix);
        }

        [Fact]
        public async Task AjouterUneEntree()
        {
            var (back, lecture) = await Demarrer();

            // The JSON has no Id, so this is an add. The count goes from the three seeded cities
            // to 4, and the new city must have received a non-empty Id.
            await back.AddOrUpdate(Type, Assembly, "{\"Name\":\"Turin\",\"CountryId\":\"it\"}");

            var villes = await Villes(lecture);
            Assert.Equal(4, villes.Count);
            Assert.False(string.IsNullOrEmpty(villes.Single(v => v.Name == "Turin").Id));
        }

        [Fact]
        public async Task MettreAJourUneEntree()
        {
            var (back, lecture) = await Demarrer();

            // The Id "nice" already exists, so this updates that city in place and the count stays
            // at 3.
            await back.AddOrUpdate(Type, Assembly, "{\"Id\":\"nice\",\"Name\":\"Nizza\",\"CountryId\":\"fr\"}");

            var villes = await Villes(lecture);
            Assert.Equal(3, villes.Count);
            Assert.Equal("Nizza", villes.Single(v => v.Id == "nice").Name);
        }

        [Fact]
        public async Task SupprimerUneEntree()
        {
            var (back, lecture) = await Demarrer();

            await back.Delete(Type, Assembly, "nice");

            Assert.Equal(new[] { "lyon", "milan" }, (await Villes(lecture)).Select(v => v.Id));
        }

        [Fact]
        public async Task LireUnePageEtCompterLeTotal()
        {
            var (_, lecture) = await Demarrer();
            // With Page 1 and TaillePage 2, skipping 1 × 2 = 2 cities leaves only the third one,
            // milan. Total ignores paging and still counts all 3.
            var filtre = new CityParam { Page = 1, TaillePage = 2 };

            Assert.Equal(new[] { "milan" }, (await lecture.Read(filtre)).Select(v => v.Id));
            Assert.Equal(3, await lecture.Total(filtre));
        }

        [Fact]
        public async Task LireAvecUnContexte()
        {
            var (_, lecture) = await Demarrer();

            var villes = (await lecture.Read<CityParamContexte, string>(new CityParam(), "écran")).ToList();

            Assert.Equal(3, villes.Count);
            Assert.All(villes, v => Assert.Equal("écran", v.Contexte));
        }

        [Fact]
        public async Task RefuserUnChampObligatoireVideOuUneValeurUniqueDejaPrise()
        {
            var (back, lecture) = await Demarrer();

            // An empty required Name is refused, and so is "Lyon" sent without an Id because it
            // duplicates an existing city. The same name sent with Id "lyon" is that city itself,
            // so the update goes through and sets Plan.
            await Assert.ThrowsAsync<ParametrableRequiredException>(() => back.AddOrUpdate(Type, Assembly, "{\"Name\":\"\",\"CountryId\":\"fr\"}"));
            await Assert.ThrowsAsync<ParametrableUniqueFieldException>(() => back.AddOrUpdate(Type, Assembly, "{\"Name\":\"Lyon\",\"CountryId\":\"fr\"}"));
            await back.AddOrUpdate(Type, Assembly, "{\"Id\":\"lyon\",\"Name\":\"Lyon\",\"CountryId\":\"fr\",\"Plan\":\"lyon.pdf\"}");

            Assert.Equal("lyon.pdf", (await Villes(lecture)).Single(v => v.Id == "lyon").Plan);
        }

        [Fact]
        public async Task RefuserUneSuppressionInterdite()
        {
            var (back, lecture) = await Demarrer();

            // lyon is marked non-deletable, and deleting a Country is refused as a configuration
            // error. Neither call removes anything, so 3 cities remain.
            await Assert.ThrowsAsync<ParametrableDeleteException>(() => back.Delete(Type, Assembly, "lyon"));
            await Assert.ThrowsAsync<ParametrableConfigurationException>(() => back.Delete(typeof(Country).FullName!, Assembly, "fr"));
            Assert.Equal(3, (await Villes(lecture)).Count);
        }

        [Fact]
        public async Task RefuserUnNomAfficheInconnu()
        {
            var (back, _) = await Demarrer();

            // A display name that matches no column is reported as a configuration error, not as
            // an empty result.
            await Assert.ThrowsAsync<ParametrableConfigurationException>(() => back.GetSelectValues(Type, Assembly, "Inconnu"));
        }

        [Fact]
        public async Task RendreUneErreurDuDaoCommeResultat()
        {
            ServiceProvider services = await ExempleServices.Creer();
            var creation = services.CreateScope().ServiceProvider.GetRequiredService<ICreateService<CityParam, City>>();

            // Id "lyon" is already stored, and the in-memory DAO throws InvalidOperationException
            // on a duplicate Id. The create service is expected to turn that exception into a
            // failed CRUDResult with details rather than let it propagate.
            CRUDResult resultat = await creation.Create(new CityParam { Id = "lyon", Name = "Lyon bis" });

            Assert.False(resultat.Succeed);
            Assert.False(string.IsNullOrEmpty(resultat.ErrorDetails));
        }
    }
}
