namespace LANDANIX.Module.Dashboard.Temple
{
    public class DashboardItemAbstract
    {
        public String ID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 报表类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 目录
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateAt { get; set; }


    }
}
