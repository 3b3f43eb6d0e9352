/*
 * Looks up database connection entries as DBConnectItem, either one by ID or all of them.
 */
using LANDANIX.Module.Dashboard.Model.DB;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 数据库连接提供程序
    /// </summary>
    public interface IDbConnectionProvider
    {
        Task<DBConnectItem> GetConnectItemAsync(string id);

        Task<List<DBConnectItem>> GetConnectItemsAsync();
    }
}
