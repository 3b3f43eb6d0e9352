/*
 * The two database kinds that IDataQueryFactory and IQueryDataConvert take.
 */
namespace LANDANIX.Module.Dashboard.Model.Enums
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DBServerType
    {
        SqlServer,
        MySql
    }
}
