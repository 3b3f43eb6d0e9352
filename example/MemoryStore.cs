/*
 * Keeps one list per entity type in memory and hands out LINQ queries over it that can also be
 * enumerated asynchronously. MemoryStore locks its list for every change and every copy. Query
 * copies the list inside that lock and wraps the copy in AsyncQueryable, so later adds and removes
 * leave a query already handed out unchanged. AsyncQueryable is its own query provider, so Where
 * or Select on it yield another AsyncQueryable, and the result still supports async enumeration.
 */
using System.Linq.Expressions;

namespace LANDANIX.Module.Dashboard.Example
{
    /// <summary>
    /// 内存中的数据表，每种实体一个，跨请求共享
    /// </summary>
    public class MemoryStore<T>
    {
        private readonly List<T> _items = new();

        public void Add(T entity)
        {
            lock (_items)
            {
                _items.Add(entity);
            }
        }

        public void AddRange(IEnumerable<T> entities)
        {
            lock (_items)
            {
                _items.AddRange(entities);
            }
        }

        public void Remove(T entity)
        {
            lock (_items)
            {
                _items.Remove(entity);
            }
        }

        /// <summary>
        /// 当前数据的快照，可异步枚举
        /// </summary>
        public IQueryable<T> Query()
        {
            lock (_items)
            {
                return new AsyncQueryable<T>(_items.ToList());
            }
        }
    }

    /// <summary>
    /// 组合查询后仍可异步枚举的内存查询
    /// </summary>
    public class AsyncQueryable<T> : EnumerableQuery<T>, IAsyncEnumerable<T>, IQueryable<T>, IQueryProvider
    {
        public AsyncQueryable(IEnumerable<T> items) : base(items)
        {
        }

        public AsyncQueryable(Expression expression) : base(expression)
        {
        }

        IQueryProvider IQueryable.Provider => this;

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
        {
            return ((IEnumerable<T>)this).ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
        }

        IQueryable<TElement> IQueryProvider.CreateQuery<TElement>(Expression expression)
        {
            return new AsyncQueryable<TElement>(expression);
        }

        IQueryable IQueryProvider.CreateQuery(Expression expression)
        {
            // Builds AsyncQueryable of the first generic argument of the expression's type; for
            // example, IQueryable<DASHBOARD_ITEM> gives AsyncQueryable<DASHBOARD_ITEM>.
            return (IQueryable)Activator.CreateInstance(typeof(AsyncQueryable<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), expression)!;
        }
    }
}
