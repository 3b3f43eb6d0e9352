/*
 * Makes an IDataQuery for a database kind and a connection string.
 */
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 数据查询工厂
    /// </summary>
    public interface IDataQueryFactory
    {
        IDataQuery CreateQuery(DBServerType type, string connectString);
    }
}
