/*
 * Gathers what DashboardController is given: the dashboard, parameter, category and connection
 * managers, the queries that take a data source ID in place of a connection, and a category tree
 * for a type string. Of the two queries, only GetSqlColumnSchemasAsync accepts null parameters.
 */
using LANDANIX.Module.Dashboard.Model.Category;
using LANDANIX.Module.Dashboard.Model.Schemas;
using LANDANIX.Module.Dashboard.Provider;

namespace LANDANIX.Module.Dashboard.Service
{
    /// <summary>
    /// DashboardView操作方式
    /// </summary>
    public interface IDashboardViewServie
    {
        IDashboardManager DashboardManager { get; }

        IParameterManager ParameterManager { get; }

        IDbConnectionProvider ConnectionProvider { get; }

        ICategotyManager CategotyManager { get; }

        Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string dataSourceId, string sqlCommand, Dictionary<string, object>? parameters);

        Task<ICollection<dynamic>> QueryDataAsync(string dataSourceId, string sqlCommand, Dictionary<string, object> parameters);

        Task<IList<CategoryTreeNode>> GetDashboardTreeAsync(string type);
    }
}
