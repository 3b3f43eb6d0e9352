/*
 * Status code enum whose single member shares 50010 with ResultCode's not-found constant.
 */
namespace LANDANIX.Module.Dashboard.Exceptions
{
    /// <summary>
    /// 状态码
    /// </summary>
    public enum DashboardStatusCodes
    {
        Error_NotFind = 50010
    }
}
