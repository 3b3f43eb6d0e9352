/*
 * Integer return codes for a lock failure, an existing item and a missing item; the not-found
 * value equals DashboardStatusCodes.Error_NotFind.
 */
namespace LANDANIX.Module.Dashboard.Exceptions
{
    /// <summary>
    /// 返回码
    /// </summary>
    public static class ResultCode
    {
        public const int DASHBOARD_COMMON_LOCK_EXCEPTION = 60060;
        public const int DASHBOARD_ITEM_EXIST = 50030;
        public const int DASHBOARD_ITEM_NOT_FOUND_EXCEPTION = 50010;
    }
}
