/*
 * Creates, reads, updates and deletes dashboard categories through the category repository,
 * mapping between storage entities and the CategoryItem and CategoryItemSource shapes. Lookups by
 * id load the matching rows and take the first one. Every write is committed with
 * SaveChangesAsync, whose result the delete and save methods return. A missing id makes get, save
 * and delete throw a DashboardHandleException with the not-found status code.
 */
using LANDANIX.Module.Dashboard.Entity;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Extensions;
using LANDANIX.Module.Dashboard.Repositories;
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Provider
{
    public class DefaultCategotyManager : ICategotyManager
    {
        private readonly IDashboardCategoryRepository _categoryRepository;
        public DefaultCategotyManager(IDashboardCategoryRepository categoryRepository)
        {
            _categoryRepository = categoryRepository;
        }

        public async Task<string> AddCategoryItem(CategoryItemSource source)
        {
            // A new GUID string becomes the id, the project is fixed to DASHBOARD_ITEM, and both
            // timestamps use local time.
            DASHBOARD_CATEGORY category = new DASHBOARD_CATEGORY()
            {
                ID = Guid.NewGuid().ToString(),
                NAME = source.CategoryName,
                PROJECT = "DASHBOARD_ITEM",
                DESCRIPTION = source.Description,
                PARENT_ID = source.ParentId,
                SORT = source.Sort,
                CREATE_AT = DateTime.Now,
                MODIFIED_AT = DateTime.Now,
            };
            _categoryRepository.Add(category);
            // Add alone does not commit; the id is returned only after the save completes.
            await _categoryRepository.SaveChangesAsync();
            return category.ID;
        }

        public async Task<int> DeleteCategoryItem(string categoryId)
        {
            // The query is materialized before FirstOrDefault, so an unknown id yields null and
            // the throw below.
            var category = (await _categoryRepository.GetQueryable(m => m.ID == categoryId).ToListAsync()).FirstOrDefault();
            if (category == null) throw new DashboardHandleException((int)DashboardStatusCodes.Error_NotFind, "删除,未找到分类" + categoryId);
            _categoryRepository.Remove(category);
            return await _categoryRepository.SaveChangesAsync();

        }

        public async Task<CategoryItem> GetCategoryItem(string categoryId)
        {
            var category = (await _categoryRepository.GetQueryable(m => m.ID == categoryId).ToListAsync()).FirstOrDefault();
            if (category == null) throw new DashboardHandleException((int)DashboardStatusCodes.Error_NotFind, "未找到分类" + categoryId);
            return new CategoryItem()
            {
                ID = category.ID,
                CategoryName = category.NAME,
                Description = category.DESCRIPTION,
                ParentId = category.PARENT_ID,
                Sort = category.SORT,
                CreateAt = category.CREATE_AT,
            };
        }

        public async Task<List<CategoryItem>> GetCategoryItems()
        {
            // All categories are returned with no filtering or ordering; MODIFIED_AT is not
            // carried into the result.
            return (await _categoryRepository.GetQueryable().ToListAsync()).Select(m => new CategoryItem()
            {
                ID = m.ID,
                CategoryName = m.NAME,
                Description = m.DESCRIPTION,
                ParentId = m.PARENT_ID,
                Sort = m.SORT,
                CreateAt = m.CREATE_AT,
            }).ToList();
        }

        public async Task<int> SaveCategoryItem(string categoryId, CategoryItemSource source)
        {
            var category = (await _categoryRepository.GetQueryable(m => m.ID == categoryId).ToListAsync()).FirstOrDefault();
            if (category == null) throw new DashboardHandleException((int)DashboardStatusCodes.Error_NotFind, "无法保存,未找到分类" + categoryId);
            // Fields are set on the fetched entity and committed by SaveChangesAsync with no
            // separate update call; CREATE_AT is left unchanged.
            category.NAME = source.CategoryName;
            category.PARENT_ID = source.ParentId;
            category.DESCRIPTION = source.Description;
            category.SORT = source.Sort;
            category.MODIFIED_AT = DateTime.Now;
            return await _categoryRepository.SaveChangesAsync();
        }
    }
}
