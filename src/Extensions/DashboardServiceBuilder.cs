/*
 * Builder handed to the registration callback so callers can register their own repository
 * implementations and options before the module's defaults are added.
 */
using Microsoft.Extensions.DependencyInjection;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Repositories;
using System;

namespace LANDANIX.Module.Dashboard.Extensions
{
    public  class DashboardServiceBuilder
    {
        protected readonly IServiceCollection _service;

        public DashboardServiceBuilder(IServiceCollection services)
        {
            this._service = services;
        }

        /// <summary>
        /// Registered as scoped before the defaults run; the later try-add of the default
        /// repository sees this service type already registered and skips it, so this
        /// implementation is the one resolved.
        /// </summary>
        public void RegisterDashboardRepository<T>() where T: class, IDashboardRepository
        {
            _service.AddScoped<IDashboardRepository, T>();
        }
        public void RegisterDashboardParameterRepository<T>() where T: class, IDashboardParameterRepository
        {
            _service.AddScoped<IDashboardParameterRepository, T>();
        }
        public void RegisterDashboardCategoryRepository<T>() where T: class, IDashboardCategoryRepository
        {
            _service.AddScoped<IDashboardCategoryRepository, T>();
        }
        /// <summary>
        /// Registers the callback as a configuration action for DashboardServiceConfigOption
        /// through the options system; it runs when those options are built.
        /// </summary>
        public void Config(Action<DashboardServiceConfigOption> action)
        {
            _service.Configure(action);
        }
    }

}
