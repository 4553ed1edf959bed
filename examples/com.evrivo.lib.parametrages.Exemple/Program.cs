/*
 * Runs the back service end to end on CityParam. It prints the column header and lists the cities
 * after each change. It adds Turin, renames it Torino through the Id it received, and shows two
 * refused operations. It then reads one page straight from the read service. Every back-service
 * call names CityParam by its full type name and assembly name, and each listing re-reads the
 * rows, so it shows the state left by the previous steps.
 */
using com.evrivo.lib.parametrages.Back.Services.Interfaces;
using com.evrivo.lib.parametrages.Commons.DataObjects;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Exemple
{
    internal static class Program
    {
        private static async Task Main()
        {
            await using ServiceProvider services = await ExempleServices.Creer();
            IParameterBackService back = services.GetRequiredService<IParameterBackService>();
            string type = typeof(CityParam).FullName!;
            string assembly = typeof(CityParam).Assembly.GetName().Name!;

            ParameterHeaderData entete = back.GetParameterHeader(type, assembly);
            Console.WriteLine($"Type {type} : ajout {entete.Addable}, suppression {entete.Deletable}, enfants {string.Join(", ", entete.ChildsData)}");
            foreach (var colonne in entete.EntityHeaders)
            {
                Console.WriteLine($"  colonne {colonne.Name} ({colonne.PropertyName}, {colonne.EParameterType}) obligatoire {colonne.IsRequired}, documents {colonne.DocTypes}");
            }

            async Task<ParameterEntitiesData<CityParam>> Lister(string titre)
            {
                // GetParameterEntities returns object, and this cast throws if the result is not a
                // ParameterEntitiesData<CityParam>.
                var entrees = (ParameterEntitiesData<CityParam>)await back.GetParameterEntities(type, assembly);
                Console.WriteLine(titre);
                foreach (var entree in entrees.Datas)
                {
                    // "Pays" must match the DisplayName on CityParam.CountryId, or the dictionary
                    // indexer throws.
                    Console.WriteLine($"  {entree.Data!.Id} : {entree.Data.Name}, pays {entree.ForeignData["Pays"]}, supprimable {entree.CanBeDeleted}");
                }
                return entrees;
            }
            await Lister("Entrées :");

            Console.WriteLine("Choix du champ Pays : " + string.Join(", ", await back.GetSelectValues(type, assembly, "Pays")));

            await back.AddOrUpdate(type, assembly, "{\"Name\":\"Turin\",\"CountryId\":\"it\"}");
            var apresAjout = await Lister("Après l'ajout de Turin :");
            // Single throws unless exactly one row is named Turin; that row's Id is then sent back
            // so the next call targets it.
            string turinId = apresAjout.Datas.Single(d => d.Data!.Name == "Turin").Data!.Id!;
            await back.AddOrUpdate(type, assembly, "{\"Id\":\"" + turinId + "\",\"Name\":\"Torino\",\"CountryId\":\"it\",\"Plan\":\"torino.png\"}");
            await Lister("Après la mise à jour de Turin en Torino :");

            try
            {
                // An empty Name is sent for the required Name field, and whatever exception comes
                // back is printed instead of ending the run.
                await back.AddOrUpdate(type, assembly, "{\"Name\":\"\",\"CountryId\":\"fr\"}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ajout sans nom refusé : {ex.GetType().Name} : {ex.Message}");
            }

            await back.Delete(type, assembly, "nice");
            await Lister("Après la suppression de Nice :");
            try
            {
                // Lyon is the only seeded city with a district, which CityDataChecker reports as
                // non-deletable.
                await back.Delete(type, assembly, "lyon");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Suppression de Lyon refusée : {ex.GetType().Name} : {ex.Message}");
            }

            // The CRUD services are registered as scoped, so the read service is taken from a
            // scope that is disposed with Main.
            await using var scope = services.CreateAsyncScope();
            var lecture = scope.ServiceProvider.GetRequiredService<IReadService<CityParam, City, CityParam>>();
            // Page 0 of size 2 makes GetSpecification call Paginer(0, 2).
            var filtre = new CityParam { Page = 0, TaillePage = 2 };
            var page = await lecture.Read(filtre);
            Console.WriteLine($"Page 1 de 2 villes : {string.Join(", ", page.Select(c => c.Name))} ; total {await lecture.Total(filtre)}");
        }
    }
}
