/*
 * Request bodies for report parameter definitions. Create holds the label, types, default value
 * and where candidate values come from; update adds the target ID, and the single lookup takes
 * only an ID.
 */
using System.ComponentModel.DataAnnotations;

namespace LANDANIX.Module.Dashboard.Model.Dto
{
    /// <summary>
    /// Only Label and Type carry [Required], so model validation rejects a request missing either
    /// one, while every other field may be omitted.
    /// </summary>
    public class CreateParameterInput
    {
        /// <summary>
        /// 标签，显示给用户的名称
        /// </summary>
        [Required]
        public string Label { get; set; }

        /// <summary>
        /// 参数默认值
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// 参数类型，是单选、多选还是日期范围
        /// </summary>
        [Required]
        public string Type { get; set; }
        /// <summary>
        /// 参数最终替换时的类型，是字符串、数字、日期、日期时间、还是什么
        /// </summary>
        public string ValueType { get; set; }
        /// <summary>
        /// 参数候选值的数据来源，是来之系统中的dataset,library,还是sql,还是什么
        /// </summary>
        public string? Source { get; set; }
        /// <summary>
        /// 参数值的来源数据库查询数据的ID，当Source是SQL时才需要提供该参数，用于指定是那个数据库
        /// </summary>
        public string? DataSourceId { get; set; }

        /// <summary>
        /// 参数候选值的数据来源SQL，当Source是SQL时才需要提供该参数，用于说明如何查询候选值
        /// </summary>
        public string? Remark { get; set; }
        /// <summary>
        /// 参数类型Common,Query
        /// </summary>
        public string ParamType { get; set; }
    }

    /// <summary>
    /// Reuses the create fields and their validation, plus the ID of the parameter to change.
    /// </summary>
    public class UpdateParameterInput : CreateParameterInput
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// Carries only the ID of one parameter.
    /// </summary>
    public class SingleParameterInput
    {
        public string ID { get; set; }
    }
}
