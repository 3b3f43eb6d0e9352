/*
 * Backs the dashboard, parameter and category repositories with one in-memory MemoryStore per
 * entity type, each received through the constructor. Every call goes straight to the store. Adds
 * and removes change the shared list under its lock. Each query reads a copy of the list taken at
 * call time, so a query made before an add does not see the new item. Update does nothing, since
 * the store holds the entity objects themselves: an entity read from a query and then changed is
 * the same object the store keeps.
 */
using LANDANIX.Module.Dashboard.Entity;
using LANDANIX.Module.Dashboard.Repositories;
using System.Linq.Expressions;

namespace LANDANIX.Module.Dashboard.Example
{
    // Changes reach the shared store at once, so a save has nothing pending and counts no rows.

    public class MemoryDashboardRepository : DefaultDashboardRepository
    {
        /// <summary>
        /// Program.cs registers MemoryStore as a singleton, so every repository of one entity type
        /// uses this same store.
        /// </summary>
        private readonly MemoryStore<DASHBOARD_ITEM> _store;
        public MemoryDashboardRepository(MemoryStore<DASHBOARD_ITEM> store) { _store = store; }
        public override void Add(DASHBOARD_ITEM entity) => _store.Add(entity);
        public override void AddRange(IEnumerable<DASHBOARD_ITEM> entities) => _store.AddRange(entities);
        /// <summary>
        /// The filter runs on the copy's AsyncQueryable, so the returned query can still be
        /// enumerated asynchronously.
        /// </summary>
        public override IQueryable<DASHBOARD_ITEM> GetQueryable(Expression<Func<DASHBOARD_ITEM, bool>> query) => _store.Query().Where(query);
        public override IQueryable<DASHBOARD_ITEM> GetQueryable() => _store.Query();
        /// <summary>
        /// List.Remove goes by the entity's Equals, so under reference equality a separate object
        /// carrying the same ID is not removed and no error is raised.
        /// </summary>
        public override void Remove(DASHBOARD_ITEM entity) => _store.Remove(entity);
        public override int SaveChanges() => 0;
        public override Task<int> SaveChangesAsync() => Task.FromResult(0);
        public override void Update(DASHBOARD_ITEM entity) { }
    }

    public class MemoryDashboardParameterRepository : DefaultDashboardParameterRepository
    {
        private readonly MemoryStore<DASHBOARD_PARAMETER_ITEM> _store;
        public MemoryDashboardParameterRepository(MemoryStore<DASHBOARD_PARAMETER_ITEM> store) { _store = store; }
        public override void Add(DASHBOARD_PARAMETER_ITEM entity) => _store.Add(entity);
        public override void AddRange(IEnumerable<DASHBOARD_PARAMETER_ITEM> entities) => _store.AddRange(entities);
        public override IQueryable<DASHBOARD_PARAMETER_ITEM> GetQueryable(Expression<Func<DASHBOARD_PARAMETER_ITEM, bool>> query) => _store.Query().Where(query);
        public override IQueryable<DASHBOARD_PARAMETER_ITEM> GetQueryable() => _store.Query();
        public override void Remove(DASHBOARD_PARAMETER_ITEM entity) => _store.Remove(entity);
        public override int SaveChanges() => 0;
        public override Task<int> SaveChangesAsync() => Task.FromResult(0);
        public override void Update(DASHBOARD_PARAMETER_ITEM entity) { }
    }

    public class MemoryDashboardCategoryRepository : DefaultDashboardCategoryRepository
    {
        private readonly MemoryStore<DASHBOARD_CATEGORY> _store;
        public MemoryDashboardCategoryRepository(MemoryStore<DASHBOARD_CATEGORY> store) { _store = store; }
        public override void Add(DASHBOARD_CATEGORY entity) => _store.Add(entity);
        public override void AddRange(IEnumerable<DASHBOARD_CATEGORY> entities) => _store.AddRange(entities);
        public override IQueryable<DASHBOARD_CATEGORY> GetQueryable(Expression<Func<DASHBOARD_CATEGORY, bool>> query) => _store.Query().Where(query);
        public override IQueryable<DASHBOARD_CATEGORY> GetQueryable() => _store.Query();
        public override void Remove(DASHBOARD_CATEGORY entity) => _store.Remove(entity);
        public override int SaveChanges() => 0;
        public override Task<int> SaveChangesAsync() => Task.FromResult(0);
        public override void Update(DASHBOARD_CATEGORY entity) { }
    }
}
