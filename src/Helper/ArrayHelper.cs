/*
 * Builds trees from flat records that are linked through parent IDs. The generic ToTree compiles
 * the member selectors once, treats records with a null parent ID as roots, and groups the rest
 * into a dictionary keyed by parent ID. AddChildren then walks down from each root, looking up
 * each node's ID in that dictionary. The category overload does the same for CategoryItem,
 * treating null or empty parents as roots and ordering siblings by creation time. It also records
 * every category node by ID so dashboards can then be hung under their category as leaves;
 * dashboards with no matching category become roots after all the category roots.
 */
using System.Linq.Expressions;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Model.Category;
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Helper
{
    public static class ArrayHelper
    {
        /// <summary>
        /// 源数据成树结构
        /// </summary>
        /// <typeparam name="TSource">数据类型</typeparam>
        /// <typeparam name="TNode">节点类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="idMember">ID的字段</param>
        /// <param name="parentIdMember">父ID</param>
        /// <param name="nameMember">名称字段</param>
        /// <param name="nodeSet">额外的字段设置</param>
        public static IList<TNode> ToTree<TSource, TNode>(this IEnumerable<TSource> source,
            Expression<Func<TSource, string>> idMember,
            Expression<Func<TSource, string>> parentIdMember,
            Expression<Func<TSource, string>> nameMember,
            Action<TSource, TNode>? nodeSet = null)
             where TNode:TreeNode,new()
        {
            // Compiled once here and reused for every record, rather than being compiled for each
            // call.
            var getParentMember = parentIdMember.Compile();
            var getIdMember = idMember.Compile();
            var getNameMember = nameMember.Compile();
            //取顶级节点
            List<TSource> topSources = source.Where(m => getParentMember(m) == null).ToList();
            //取非级节点
            Dictionary<string,IGrouping<string,TSource>> childrenSource = source.Where(m => getParentMember(m) != null)
                .GroupBy(getParentMember)
                .ToDictionary(m=>m.Key,m=>m);
            // Only root nodes go into this list; deeper nodes are reached through Children.
            List<TNode> allNodes = new List<TNode>();

            // A record whose parent ID matches no record's ID is never reached from a root, so it
            // is left out of the result.
            foreach (TSource top in topSources)
            {
                TNode node = new TNode();
                node.ID = getIdMember(top);
                node.Name = getNameMember(top);
                // Optional hook that copies extra fields from the record onto the node after ID
                // and Name are set.
                if (nodeSet != null)
                {
                    nodeSet(top, node);
                }
                AddChildren(top, node, getIdMember, getNameMember, nodeSet, childrenSource);

                allNodes.Add(node);
            }
            return allNodes;
        }

        /// <summary>
        /// Recursive step that finds the node's own ID among the parent groups. A node with no
        /// group keeps Children unset rather than getting an empty list. Example: A (no parent), B
        /// (parent A) and C (parent B) give the dictionary {A:[B], B:[C]}, and the recursion
        /// produces A→B→C.
        /// </summary>
        static void AddChildren<TSource,TNode>(TSource source,TNode node,
            Func<TSource,string> idMember,
            Func<TSource,string> nameMember,
            Action<TSource,TNode> nodeSet,
            Dictionary<string, IGrouping<string, TSource>> sourceGroup)
             where TNode:TreeNode,new()
        {
            string id=idMember(source);
            IGrouping<string,TSource> currentChildren;
            // The dictionary already holds every record grouped by parent, so each lookup takes
            // constant time and no list is rescanned.
            if (sourceGroup.TryGetValue(id, out currentChildren))
            {
                node.Children = new ();
                foreach (TSource child in currentChildren)
                {
                    TNode childNode = new TNode();
                    childNode.ID = idMember(child);
                    childNode.Name=nameMember(child);
                    if(nodeSet!=null) { nodeSet(child, childNode); }
                    AddChildren(child, childNode, idMember, nameMember, nodeSet, sourceGroup);
                    node.Children.Add(childNode);
                }
            }
        }


        /// <summary>
        /// Category overload: a null or empty ParentId marks a root here, whereas the generic
        /// version treats only null as a root.
        /// </summary>
        public static IList<CategoryTreeNode> ToTree(this IEnumerable<CategoryItem> sources, IEnumerable<DashboardItemAbstract> dashboards)
        {
            List<CategoryItem> topNodes = sources.Where(m => string.IsNullOrEmpty(m.ParentId)).ToList();

            Dictionary<string, IGrouping<string, CategoryItem>> childrenSource = sources.Where(m => !string.IsNullOrEmpty(m.ParentId))
               .GroupBy(m=>m.ParentId)
               .ToDictionary(m => m.Key, m => m);
            Dictionary<string, CategoryTreeNode> allDict = new Dictionary<string, CategoryTreeNode>();
            List<CategoryTreeNode> allNodes = new List<CategoryTreeNode>();
            // Roots are ordered by CreateAt; an entry with no CreateAt sorts as a fixed fallback
            // date, so it lands among the dated ones at that point rather than first or last.
            foreach (CategoryItem top in topNodes.OrderBy(m=>m.CreateAt??new DateTime(2023,1,1)))
            {
                // Created as CategoryNode so the description travels with the node.
                CategoryTreeNode node = new CategoryNode()
                {
                    Key = top.ID,
                    Title = top.CategoryName,
                    Description = top.Description
                };
                AddChildren(top, node, childrenSource, allDict);
                allNodes.Add(node);
                // Added to the lookup after its subtree, so dashboards can find a category node of
                // any depth by ID; with duplicate IDs, TryAdd keeps the first node stored.
                allDict.TryAdd(top.ID, node);
            }

            //看板分组
            if(dashboards != null) 
            {
                // Groups dashboards by Category. A group whose key is empty, or names no category
                // in the lookup, goes to the root container instead.
                var dashboardGroups = dashboards.GroupBy(m=>m.Category);
                var dashboardTopNodesContainer = new List<DashboardItemAbstract>();
                foreach(var dashboardGroup in dashboardGroups)
                {
                    if (!string.IsNullOrEmpty(dashboardGroup.Key) 
                        && allDict.TryGetValue(dashboardGroup.Key, out var categoryTreeNode))
                    {
                        // A category with no subcategories still has null Children, so the list is
                        // created here. For a category that has subcategories, dashboards are
                        // appended after them.
                        if (categoryTreeNode.Children == null)
                        {
                            categoryTreeNode.Children = new List<CategoryTreeNode>();
                        }
                        var childDashboards = dashboardGroup.OrderBy(m => m.CreateAt ?? new DateTime(2023, 1, 1))
                            .Select(dashboard => new CategoryDashboardNode()
                            {
                                Key = dashboard.ID,
                                Title = dashboard.Name,
                                Type = dashboard.Type,
                                IsLeaf = true
                            });
                        categoryTreeNode.Children.AddRange(childDashboards);
                    }
                    else
                    {
                        // These dashboards become top-level leaves below.
                        dashboardTopNodesContainer.AddRange(dashboardGroup);
                    }
                }

                //没有归类的所有看板放置到根节点
                var noCategoryTopDashboards = dashboardTopNodesContainer.OrderBy(m => m.CreateAt ?? new DateTime(2023, 1, 1)).Select(
                    dashboard => new CategoryDashboardNode()
                    {
                        Key = dashboard.ID,
                        Title = dashboard.Name,
                        Type = dashboard.Type,
                        IsLeaf = true
                    });
                // Uncategorized dashboards are sorted by creation time and follow every category
                // root in the result.
                allNodes.AddRange(noCategoryTopDashboards);
            }
            return allNodes;
        }

        /// <summary>
        /// Orders the children by CreateAt using the same fallback date, recurses into each one,
        /// and adds it to nodeDict with TryAdd, so a duplicate category ID keeps the first node
        /// stored.
        /// </summary>
        private static void AddChildren(CategoryItem source, CategoryTreeNode node, Dictionary<string, IGrouping<string, CategoryItem>> sourceGroup, Dictionary<string, CategoryTreeNode> nodeDict)
        {
            if (sourceGroup.TryGetValue(source.ID, out var currentChildren))
            {
                node.Children = new List<CategoryTreeNode>();
                foreach (CategoryItem child in currentChildren.OrderBy(m => m.CreateAt ?? new DateTime(2023, 1, 1)))
                {
                    CategoryTreeNode childNode = new CategoryNode()
                    {
                        Key = child.ID,
                        Title = child.CategoryName,
                        Description=child.Description
                    };
                    AddChildren(child, childNode, sourceGroup, nodeDict);
                    node.Children.Add(childNode);
                    nodeDict.TryAdd(child.ID,childNode);
                }
            }
        }
    }
}
