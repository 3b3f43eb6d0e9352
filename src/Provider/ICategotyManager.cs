/*
 * Category storage contract: add returns the new ID, save and delete return an int, and the
 * lookups give one or all categories as CategoryItem.
 */
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 目录管理
    /// </summary>
    public interface ICategotyManager
    {
        Task<string> AddCategoryItem(CategoryItemSource source);

        Task<int> DeleteCategoryItem(string categoryId);

        Task<CategoryItem> GetCategoryItem(string categoryId);

        Task<List<CategoryItem>> GetCategoryItems();

        Task<int> SaveCategoryItem(string categoryId, CategoryItemSource source);
    }
}
