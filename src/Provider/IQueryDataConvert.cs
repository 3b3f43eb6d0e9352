/*
 * Converts a value read from the database, given the server kind and the column's store type name.
 */
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 查询结果转换
    /// </summary>
    public interface IQueryDataConvert
    {
        object Convert(DBServerType serverType, string storeType, object value);
    }
}
