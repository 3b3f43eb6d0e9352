namespace LANDANIX.Module.Dashboard.Temple
{
    public class CategoryItemBase
    {
        /// <summary>
        /// 父目录
        /// </summary>
        public String? ParentId { get; set; }

        /// <summary>
        /// 目录的名字
        /// </summary>
        public String? CategoryName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public String? Description { get; set; }

        /// <summary>
        /// 目录的排序
        /// </summary>
        public int? Sort { get; set; }
    }

}
