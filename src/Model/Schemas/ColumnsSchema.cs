/*
 * Describes one result column: its storage and data type names, its name and its position.
 */
namespace LANDANIX.Module.Dashboard.Model.Schemas
{
    public class ColumnsSchema
    {
        /// <summary>
        /// Store type and data type are kept as two separate strings.
        /// </summary>
        public string StoreType { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 列索引,从0开始
        /// </summary>
        public int Index { get; set; }
    }
}
