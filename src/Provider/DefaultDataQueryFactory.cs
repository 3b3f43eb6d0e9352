/*
 * Builds the query object for a database server type, creating SqlDataQuery or MySqlDataQuery
 * through the service provider with the given connection string.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Repositories;
using LANDANIX.Module.Dashboard.Provider.MySql;
using LANDANIX.Module.Dashboard.Provider.Sql;
using System;

namespace LANDANIX.Module.Dashboard.Provider
{
    public class DefaultDataQueryFactory : IDataQueryFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public DefaultDataQueryFactory(IServiceProvider provider)
        {
            _serviceProvider = provider;
        }

        public IDataQuery CreateQuery(DBServerType type, string connectString)
        {
            switch (type)
            {
                case DBServerType.SqlServer:
                    // ActivatorUtilities fills constructor parameters from the service provider
                    // and takes connectString as an extra argument, so the connection string does
                    // not have to be a registered service.
                    return ActivatorUtilities.CreateInstance<SqlDataQuery>(_serviceProvider, connectString);
                case DBServerType.MySql:
                    return ActivatorUtilities.CreateInstance<MySqlDataQuery>(_serviceProvider, connectString);
                default:
                    // Any other server type raises a DashboardHandleException naming that type.
                    throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, $"暂未支持{type}类型的数据库");
            }
        }
    }


}
