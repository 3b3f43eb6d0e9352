/*
 * Dashboard request bodies. Create and update share the fields of DashboardInputBase, with update
 * adding the ID; the single lookup takes only an ID, and the abstract query takes an optional type
 * filter.
 */
using System.ComponentModel.DataAnnotations;

namespace LANDANIX.Module.Dashboard.Model.Dto
{
    public class DashboardInputBase
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public string? Category { get; set; }
        /// <summary>
        /// 报表展示名称
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string? Version { get; set; }
    }
    /// <summary>
    /// Adds nothing to the base; it exists as a separate create type.
    /// </summary>
    public class CreateDashboardInput : DashboardInputBase
    {

    }

    public class UpdateDashboardInput : DashboardInputBase
    {
        /// <summary>
        /// Identifies which existing dashboard the shared fields apply to.
        /// </summary>
        public string ID { get; set; }
    }

    public class SingleDashboardInput 
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// Type is nullable, so the filter can be left out of the request.
    /// </summary>
    public class GetDashboardAbstract
    {
        /// <summary>
        /// 看板类型Report,Display,Form
        /// </summary>
        public string? Type { get; set; }
    }
}
