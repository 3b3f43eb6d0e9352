/*
 * Dashboard storage contract: add returns the new ID as a string, save and delete return a bool,
 * and GetAbstractsAsync lists summaries for a type string.
 */
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 报表管理
    /// </summary>
    public interface IDashboardManager
    {
        Task<string> AddDashboardAsync(DashboardSource item);

        Task<bool> DeleteDashboardAsync(string dashboardId);

        Task<IList<DashboardItemAbstract>> GetAbstractsAsync(string type);

        Task<DashboardItem> LoadDashboardAsync(string dashboardId);

        Task<bool> SaveDashboardAsync(string dashboardId, DashboardSource item);
    }
}
