namespace LANDANIX.Module.Dashboard.Temple
{
    /// <summary>
    /// 目录定义
    /// </summary>
    public class CategoryItemSource : CategoryItemBase
    {

    }

    /// <summary>
    /// 目录定义
    /// </summary>
    public class CategoryItem : CategoryItemSource
    {

        /// <summary>
        /// ID
        /// </summary>
        public String? ID { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateAt { get; set; }
    }
}
