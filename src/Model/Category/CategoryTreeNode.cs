/*
 * Node shapes for the category tree built by ArrayHelper.ToTree. Category nodes carry a
 * description and may have children, while dashboard leaves carry a type and have IsLeaf set.
 */
namespace LANDANIX.Module.Dashboard.Model.Category
{
    public class CategoryTreeNode
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public bool IsLeaf { get; set; }
        /// <summary>
        /// Left null, not empty, on nodes that have no children.
        /// </summary>
        public List<CategoryTreeNode> Children { get; set; }
    }
    /// <summary>
    /// 分类组
    /// </summary>
    public class CategoryNode : CategoryTreeNode
    {
        /// <summary>
        /// 分类描述
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// 看板叶子节点
    /// </summary>
    public class CategoryDashboardNode : CategoryTreeNode
    {
        /// <summary>
        /// 看板类型
        /// </summary>
        public string Type { get; set; }
    }
}
