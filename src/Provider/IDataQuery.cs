/*
 * Runs a SQL command with a parameter dictionary against one database, returning either the rows
 * as dynamic objects or the column schemas of its result.
 */
using LANDANIX.Module.Dashboard.Model.Schemas;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 数据查询
    /// </summary>
    public interface IDataQuery
    {
        Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string sqlCommand, Dictionary<string, object> parameters);

        Task<ICollection<dynamic>> QueryDataAsync(string sqlCommand, Dictionary<string, object> parameters);
    }
}
