using LANDANIX.Module.Dashboard.Entity;

namespace LANDANIX.Module.Dashboard.Repositories
{
    /// <summary>
    /// 报表仓储
    /// </summary>
    public interface IDashboardRepository : IRepositoryBase<DASHBOARD_ITEM>
    {
    }

    /// <summary>
    /// 参数仓储
    /// </summary>
    public interface IDashboardParameterRepository : IRepositoryBase<DASHBOARD_PARAMETER_ITEM>
    {
    }

    /// <summary>
    /// 目录仓储
    /// </summary>
    public interface IDashboardCategoryRepository : IRepositoryBase<DASHBOARD_CATEGORY>
    {
    }
}
