/*
 * Repository contract over one entity type: add, remove and update change entities, GetQueryable
 * returns them with an optional filter, and the two SaveChanges methods return an int.
 */
using System.Linq.Expressions;

namespace LANDANIX.Module.Dashboard.Repositories
{
    /// <summary>
    /// 数据仓储
    /// </summary>
    public interface IRepositoryBase<T>
    {
        void Add(T entity);

        void AddRange(IEnumerable<T> entities);

        IQueryable<T> GetQueryable(Expression<Func<T, bool>> query);

        IQueryable<T> GetQueryable();

        void Remove(T entity);

        int SaveChanges();

        Task<int> SaveChangesAsync();

        void Update(T entity);
    }
}
