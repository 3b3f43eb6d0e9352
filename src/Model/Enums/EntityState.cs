namespace LANDANIX.Module.Dashboard.Model.Enums
{
    /// <summary>
    /// 数据状态
    /// </summary>
    public enum EntityState
    {
        Enable = 1
    }
}
