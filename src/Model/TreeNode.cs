/*
 * A recursive tree node: each node carries its own Children list of the same type.
 */
namespace LANDANIX.Module.Dashboard.Model;

public class TreeNode
{
    public string ID { get; set; }

    public string Name { get; set; }

    public bool IsLeaf { get; set; }

    public List<TreeNode> Children { get; set; }
}
