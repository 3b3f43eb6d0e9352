using LANDANIX.Module.Dashboard.Entity;
using System.Linq.Expressions;

namespace LANDANIX.Module.Dashboard.Repositories
{
    public abstract class DefaultRepository<T> : IRepositoryBase<T>
    {
        /// <summary>
        /// 添加报表信息
        /// </summary>
        /// <param name="entity"></param>
        public abstract void Add(T entity);

        /// <summary>
        /// 添加报表信息
        /// </summary>
        /// <param name="entities"></param>
        public abstract void AddRange(IEnumerable<T> entities);

        /// <summary>
        /// 获取查询
        /// </summary>
        /// <returns></returns>
        public abstract IQueryable<T> GetQueryable(Expression<Func<T, bool>> query);

        /// <summary>
        /// 获取查询
        /// </summary>
        /// <returns></returns>
        public abstract IQueryable<T> GetQueryable();

        /// <summary>
        /// 移除指定的数据
        /// </summary>
        /// <param name="entity"></param>
        public abstract void Remove(T entity);

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public abstract int SaveChanges();

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public abstract Task<int> SaveChangesAsync();

        /// <summary>
        /// 更新报表信息
        /// </summary>
        /// <param name="entity"></param>
        public abstract void Update(T entity);
    }

    public abstract class DefaultDashboardRepository : DefaultRepository<DASHBOARD_ITEM>, IDashboardRepository
    {

    }

    public abstract class DefaultDashboardParameterRepository : DefaultRepository<DASHBOARD_PARAMETER_ITEM>, IDashboardParameterRepository
    {

    }

    public abstract class DefaultDashboardCategoryRepository : DefaultRepository<DASHBOARD_CATEGORY>, IDashboardCategoryRepository
    {

    }
}
