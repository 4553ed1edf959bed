/*
 * Wires the example together. Four thin services hand the DAO and a logger to the library's
 * abstract CRUD bases. CityDataChecker reports which cities still have districts, and Creer seeds
 * rows and registers everything. Each service is registered under the interface type that
 * CityParam returns from its Get*ServiceType methods. The DAO is a single singleton instance, so
 * every scope and the back service read and write the same rows; seeding happens before the
 * provider is built.
 */
using com.evrivo.lib.parametrages.Back.Services.Implementations;
using com.evrivo.lib.parametrages.Back.Services.Interfaces;
using com.evrivo.lib.parametrages.Commons.DataChecker;
using com.evrivo.lib.parametrages.Commons.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Querying;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace com.evrivo.lib.parametrages.Exemple
{
    public class CityCreateService : AbstractCreateService<CityParam, City>
    {
        public CityCreateService(IDao dao, ILogger<AbstractCreateService<CityParam, City>> logger) : base(dao, logger)
        {
        }
    }

    public class CityReadService : AbstractReadService<CityParam, City, CityParam>
    {
        public CityReadService(IDao dao, ILogger<AbstractReadService<CityParam, City, CityParam>> logger) : base(dao, logger)
        {
        }
    }

    public class CityUpdateService : AbstractUpdateService<CityParam, City, CityParam>
    {
        public CityUpdateService(IDao dao, ILogger<AbstractUpdateService<CityParam, City, CityParam>> logger) : base(dao, logger)
        {
        }
    }

    public class CityDeleteService : AbstractDeleteService<CityParam, City>
    {
        public CityDeleteService(IDao dao, ILogger<AbstractDeleteService<CityParam, City>> logger) : base(dao, logger)
        {
        }
    }

    /// <summary>
    /// Une ville qui a encore des quartiers ne peut pas être supprimée
    /// </summary>
    public class CityDataChecker : IDataChecker<CityParam>
    {
        private readonly IDao _dao;

        public CityDataChecker(IDao dao)
        {
            _dao = dao;
        }

        public async Task<List<string>> GetNonDeletable(List<string>? ids)
        {
            // A null ids list matches every district, so the result is every city that has one;
            // otherwise membership is tested with List.Contains.
            var districts = await _dao.ListAsync(new Specification<District>(d => ids == null || ids.Contains(d.CityId)));
            // Distinct keeps one entry per city: with the seed data and ids ["lyon", "nice"], the
            // single district gives ["lyon"].
            return districts.Select(d => d.CityId).Distinct().ToList();
        }
    }

    public static class ExempleServices
    {
        /// <summary>
        /// Le côté application : les lignes de départ dans le DAO en mémoire, les services et le ParameterBackService
        /// </summary>
        public static async Task<ServiceProvider> Creer()
        {
            var dao = new DaoEnMemoire();
            await dao.AddAsync(new Country { Id = "fr", Name = "France" });
            await dao.AddAsync(new Country { Id = "it", Name = "Italie" });
            await dao.AddAsync(new City { Id = "lyon", Name = "Lyon", CountryId = "fr" });
            await dao.AddAsync(new City { Id = "nice", Name = "Nice", CountryId = "fr", Plan = "nice.pdf" });
            await dao.AddAsync(new City { Id = "milan", Name = "Milan", CountryId = "it" });
            // The only district belongs to Lyon, which makes Lyon the seeded city that cannot be
            // deleted.
            await dao.AddAsync(new District { Id = "presquile", Name = "Presqu'île", CityId = "lyon" });

            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IDao>(dao);
            // These four service types must stay identical, generic arguments included, to the
            // ones CityParam returns.
            services.AddScoped<ICreateService<CityParam, City>, CityCreateService>();
            services.AddScoped<IReadService<CityParam, City, CityParam>, CityReadService>();
            services.AddScoped<IUpdateService<CityParam, City, CityParam>, CityUpdateService>();
            services.AddScoped<IDeleteService<CityParam, City>, CityDeleteService>();
            // Registered as transient, so each resolution gets a new checker that shares the
            // singleton DAO.
            services.AddTransient<IDataChecker<CityParam>, CityDataChecker>();
            services.AddSingleton<IParameterBackService, ParameterBackService>();
            return services.BuildServiceProvider();
        }
    }
}
