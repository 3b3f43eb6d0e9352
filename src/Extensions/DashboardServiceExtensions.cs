/*
 * Wires the dashboard module into dependency injection. The caller's callback runs against the
 * builder first, so any repository or option it registers is already present when the defaults are
 * added. Each default then goes through a try-add and is skipped for a scoped service type the
 * callback already registered. Every default is scoped except the lock provider, which is a
 * singleton, so one instance and its lock state are shared across all scopes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using LANDANIX.Module.Dashboard.Provider;
using LANDANIX.Module.Dashboard.Repositories;
using LANDANIX.Module.Dashboard.Service;

namespace LANDANIX.Module.Dashboard.Extensions
{
    public static class DashboardServiceExtensions
    {
        public static IServiceCollection AddReportDashboard(this IServiceCollection services, Action<DashboardServiceBuilder> action)
        {
            DashboardServiceBuilder builder = new DashboardServiceBuilder(services);
            // Delegates to the generic overload, which also accepts subclasses of the builder.
            services.AddReportDashboard(action, builder);
            return services;
        }
        /// <summary>
        /// 添加报表服务
        /// 使用TryAdd的方式注入，确保自定义的内容优先
        /// </summary>
        public static IServiceCollection AddReportDashboard<T>(this IServiceCollection services, Action<T> action, T builder) where T : DashboardServiceBuilder
        {
            //构造
            action.Invoke(builder);
            // Must run after the callback: try-add only checks registrations that already exist,
            // so running the defaults first would leave them in place next to the caller's
            // registrations.
            AddDefaultService(services);

            return services;
        }

        private static void AddDefaultService(IServiceCollection services)
        {
            //Provider
            services.TryAddScoped<IDbConnectionProvider, DbConnectionProvider>();
            services.TryAddScoped<IDashboardManager, DefaultDashboardManager>(); 
            services.TryAddScoped<IParameterManager, DefaultParameterManager>();
            //Service
            services.TryAddScoped<IDashboardViewServie, DashboardViewServie>();
            //DataFactory
            services.TryAddScoped<IDataQueryFactory, DefaultDataQueryFactory>();
            services.TryAddScoped<IQueryDataConvert, DefaultQueryDataConvert>();
            //Repositories
            services.TryAddScoped<IDashboardRepository, DefaultDashboardRepository>();
            services.TryAddScoped<IDashboardParameterRepository, DefaultDashboardParameterRepository>();
            services.TryAddScoped<IDashboardCategoryRepository, DefaultDashboardCategoryRepository>();
            services.TryAddScoped<ICategotyManager, DefaultCategotyManager>();
            // Singleton, unlike the rest, so locks keyed by DashboardLockKey are held in one
            // instance shared by every request scope.
            services.TryAddSingleton<IDashboardLockProvider<Model.Common.DashboardLockKey>, DashboardLockProvider<Model.Common.DashboardLockKey>>();
        }

    }
}
