namespace LANDANIX.Module.Dashboard.Model.Common;

/// <summary>
/// 锁的类型
/// </summary>
public enum DashboardLockType
{
    DASHBOARD_ITEM
}
