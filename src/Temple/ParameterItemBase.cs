namespace LANDANIX.Module.Dashboard.Temple
{
    public class ParameterItemBase
    {
        /// <summary>
        /// 别名
        /// </summary>
        public String Label { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// 参数类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 值类型
        /// </summary>
        public string ValueType { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }


        /// <summary>
        /// 参数类型
        /// </summary>
        public String ParamType { get; set; }
    }
}
