/*
 * Data-source summaries and query requests. A query names a data-source ID and command text, a
 * data query adds named parameters, and a schema query reuses the data-query shape unchanged.
 */
using LANDANIX.Module.Dashboard.Model.Enums;
using System.ComponentModel.DataAnnotations;

namespace LANDANIX.Module.Dashboard.Model.Dto
{
    public class DataSourceBase
    {
        public string ID { get; set; }
        /// <summary>
        /// 连接类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 数据源名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Adds nothing beyond the base fields.
    /// </summary>
    public class DataSourceAbstractOutput : DataSourceBase
    {
    }

    public class QueryInput
    {
        /// <summary>
        /// Command text and the ID of the data source it targets.
        /// </summary>
        public string Command { get; set; }
        public string DataSourceId { get; set; }
    }

    public class QueryDataInput : QueryInput
    {
        /// <summary>
        /// 查询动态参数
        /// </summary>
        public Dictionary<string, object>? Parameters { get; set; }
    }

    public class QuerySchemasInput : QueryDataInput
    {
    }
}
