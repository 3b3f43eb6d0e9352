/*
 * Manages stored dashboards through a repository: it adds, deletes, saves, loads one by ID, and
 * lists one summary per enabled name. Add and delete serialize on a lock keyed by the dashboard
 * name. The lock is taken before the repository call and released in a finally block, so
 * concurrent operations on the same name wait rather than interleave. Add and rename both pass
 * through CheckDashboardNotExist, which rejects a name already used by an enabled dashboard of the
 * same type. Layout content is stored as bytes: DashboardSource.ToBytes produces them on write and
 * DashboardItem.Load consumes them on read.
 */
using LANDANIX.Module.Dashboard.Entity;
using LANDANIX.Module.Dashboard.Extensions;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Model.Common;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Repositories;
using LANDANIX.Module.Dashboard.Temple;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LANDANIX.Module.Dashboard.Provider
{
    public class DefaultDashboardManager : IDashboardManager
    {
        private IDashboardRepository _dashboardRepository;

        /// <summary>
        /// Every successful wait on this provider is paired with a Release of the same key in a
        /// finally block.
        /// </summary>
        private readonly IDashboardLockProvider<DashboardLockKey> _lockProvider;

        public DefaultDashboardManager(IDashboardRepository dashboardRepository, IDashboardLockProvider<DashboardLockKey> lockProvider)
        {
            _dashboardRepository = dashboardRepository;
            _lockProvider = lockProvider;
        }

        /// <summary>
        /// 添加一个新的报表
        /// </summary>
        /// <param name="item">报表信息</param>
        public async Task<string> AddDashboardAsync(DashboardSource item)
        {

            // The key combines the item kind with the name only, so dashboards with the same name
            // but different types share one lock.
            var dashboardItemLockKey = new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, item.Name);
            // If the wait reports failure within the 10000 limit, the caller gets a lock-busy
            // error and nothing is written; the lock was not taken, so there is nothing to
            // release.
            if (!(await _lockProvider.WaitAsync(dashboardItemLockKey, 10000)))
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_COMMON_LOCK_EXCEPTION, "多个用户操作同一个报表，导致系统繁忙，请稍后操作");
            }
            try
            {
                // Running the check inside the lock means a second add of the same name cannot
                // pass it before the first add has saved.
                CheckDashboardNotExist(item.Type, item.Name);
                // New rows start enabled with a fresh GUID as ID, and both timestamps are set from
                // local time.
                var dashboardItem = new DASHBOARD_ITEM
                {
                    ID = Guid.NewGuid().ToString(),
                    NAME = item.Name,
                    LAYOUT_DATA = item.ToBytes(),
                    DASHBOARD_TYPE = item.Type,
                    VERSION = item.Version,
                    DISPLAY_NAME = item.DisplayName,
                    CATEGORY = item.Category,
                    STATE = EntityState.Enable,
                    CREATE_AT = DateTime.Now,
                    MODIFIED_AT = DateTime.Now,
                };
                _dashboardRepository.Add(dashboardItem);
                _dashboardRepository.SaveChanges();
                // The generated ID is the handle later passed to delete, load and save.
                return dashboardItem.ID;
            }
            finally
            {
                // Released in finally so a duplicate-name exception or a failed save does not
                // leave the name locked.
                _lockProvider.Release(dashboardItemLockKey);
            }

        }

        /// <summary>
        /// 删除一个报表
        /// </summary>
        public async Task<bool> DeleteDashboardAsync(string dashboardId)
        {
            // The row is looked up by ID before locking because the lock key needs its stored
            // name.
            var dashboardItem = (await _dashboardRepository.GetQueryable(m => m.ID == dashboardId).ToListAsync()).FirstOrDefault();
            if (dashboardItem is not null)
            {
                var dashboardItemLockKey = new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, dashboardItem.NAME);
                if (!_lockProvider.Wait(dashboardItemLockKey, 10000))
                {
                    throw new DashboardHandleException(ResultCode.DASHBOARD_COMMON_LOCK_EXCEPTION, "多个用户操作同一个报表，导致系统繁忙，请稍后操作");
                }
                try
                {
                    _dashboardRepository.Remove(dashboardItem);
                    _dashboardRepository.SaveChanges();
                }
                finally
                {
                    _lockProvider.Release(dashboardItemLockKey);
                }
            }
            // Returns true whether or not a row matched, so deleting an unknown ID is not an
            // error.
            return true;
        }

        /// <summary>
        /// 获取报表的概要
        /// </summary>
        /// <param name="type">报表类型</param>
        public async Task<IList<DashboardItemAbstract>> GetAbstractsAsync(string type)
        {
            // Distinct names across all enabled rows, regardless of type.
            var gps = _dashboardRepository.GetQueryable(m => m.STATE == EntityState.Enable).Select(m => m.NAME).Distinct();
            // For each name, at most one enabled row is taken whose type is either the requested
            // one or "system", and the requested type sorts first. For example, name A has rows of
            // type sales and system: with type sales the sales row sorts 0 and is taken, while
            // with type report only the system row matches. A name with neither type yields no
            // entry.
            var occurDatas = await gps.SelectMany(
                gp => _dashboardRepository.GetQueryable(m => m.STATE == EntityState.Enable
                        && ((m.DASHBOARD_TYPE == type) || (m.DASHBOARD_TYPE == "system")) && m.NAME == gp)
                            .OrderBy(m => (m.DASHBOARD_TYPE == type) ? 0 : 1)
                            .ThenBy(m => (m.DASHBOARD_TYPE == "system") ? 1 : 2)
                            .Take(1)
                , (gp, data) => new DashboardItemAbstract()
                {
                    ID = data.ID,
                    Name = data.NAME,
                    Type = data.DASHBOARD_TYPE,
                    Version = data.VERSION,
                    Category = data.CATEGORY,
                    CreateAt = data.CREATE_AT
                }).ToListAsync();

            return occurDatas;
        }

        /// <summary>
        /// 加载报表数据
        /// </summary>
        /// <exception cref="DashboardHandleException"></exception>
        public async Task<DashboardItem> LoadDashboardAsync(string dashboardId)
        {
            // The lookup ignores STATE, so a disabled row still loads.
            var dashboardData = (await _dashboardRepository.GetQueryable(m => m.ID == dashboardId).ToListAsync()).FirstOrDefault();
            if (dashboardData is null)
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, "未找到报表" + dashboardId);
            }

            var result = new DashboardItem
            {
                Name = dashboardData.NAME,
                DisplayName = dashboardData.DISPLAY_NAME,
                Version = dashboardData.VERSION,
                Type = dashboardData.DASHBOARD_TYPE,
                Category = dashboardData.CATEGORY,
                CreateAt = dashboardData.CREATE_AT
            };
            // Rebuilds the layout from the bytes that DashboardSource.ToBytes wrote during add or
            // save.
            result.Load(dashboardData.LAYOUT_DATA);
            return result;
        }

        /// <summary>
        /// 保存报表
        /// </summary>
        /// <exception cref="DashboardHandleException"></exception>
        public async Task<bool> SaveDashboardAsync(string dashboardId, DashboardSource item)
        {
            // Save takes no name lock; a rename gets the same duplicate check that add performs.
            var dashboard = _dashboardRepository.GetQueryable(m => m.ID == dashboardId).FirstOrDefault();
            if (dashboard is null)
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, "无法保存,未找到报表" + dashboardId);
            }
            // The check runs only when the name changes; otherwise the row would find itself and
            // fail. It uses the stored type because save never changes DASHBOARD_TYPE.
            if (dashboard.NAME != item.Name)
            {
                CheckDashboardNotExist(dashboard.DASHBOARD_TYPE, item.Name);
            }
            // ID, type, state and CREATE_AT are kept; everything else is overwritten from item.
            dashboard.NAME = item.Name;
            dashboard.LAYOUT_DATA = item.ToBytes();
            dashboard.CATEGORY = item.Category;
            dashboard.DISPLAY_NAME = item.DisplayName;
            dashboard.VERSION = item.Version;
            dashboard.MODIFIED_AT = DateTime.Now;
            _dashboardRepository.Update(dashboard);
            await _dashboardRepository.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// 检查同类型下是否已有同名的启用报表
        /// </summary>
        /// <exception cref="DashboardHandleException"></exception>
        private void CheckDashboardNotExist(string type, string name)
        {
            // Only enabled rows count, so a disabled row with the same type and name does not
            // block reuse of the name.
            if (_dashboardRepository.GetQueryable(m => m.DASHBOARD_TYPE == type && m.NAME == name && m.STATE == EntityState.Enable).Any())
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_EXIST, "已经存在相同的报表 报表类型" + type + " 报表名称" + name);
            }
        }
    }
}
