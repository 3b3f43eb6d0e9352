/*
 * Stores dashboard parameter definitions as repository rows and maps them to and from the
 * ParameterItem, ParameterSource and ParameterItemAbstract models. The parameter source travels as
 * bytes: writes serialize it with ToBytes and reads rebuild it with Load. Adding and deleting hold
 * a lock keyed on the label. They wait at most 10 seconds before raising a busy error, so calls on
 * one label run one at a time.
 */
using LANDANIX.Module.Dashboard.Entity;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Extensions;
using LANDANIX.Module.Dashboard.Model.Common;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Repositories;
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Provider;

public class DefaultParameterManager : IParameterManager
{
    private readonly IDashboardParameterRepository _parameterRepository;
    /// <summary>
    /// Each Wait or WaitAsync must be matched by Release in a finally block, or the label stays
    /// locked for later callers.
    /// </summary>
    private readonly IDashboardLockProvider<DashboardLockKey> _lockProvider;

    public DefaultParameterManager(IDashboardParameterRepository parameterRepository,
        IDashboardLockProvider<DashboardLockKey> lockProvider)
    {
        _parameterRepository = parameterRepository;
        _lockProvider = lockProvider;
    }

    /// <summary>
    /// Reads the row by ID whatever its STATE; the ID is not copied onto the result, and a missing
    /// row throws not-found.
    /// </summary>
    public async Task<ParameterItem> LoadParameterAsync(string parameterId)
    {
        var item = (await _parameterRepository.GetQueryable(m => m.ID == parameterId).ToListAsync())
            .FirstOrDefault();

        if (item == default)
        {
            throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, "未找到参数" + parameterId);
        }

        var param = new ParameterItem()
        {
            Label = item.LABEL,
            DefaultValue = item.DEFAULT_VALUE,
            Remark = item.REMARK,
            Type = item.TYPE,
            ValueType = item.VALUE_TYPE,
            DataSourceId = item.DATA_SOURCE_ID,
            ParamType = item.PARAM_TYPE,
            CreateAt = item.CREATE_AT
        };

        param.Load(item.SOURCE); //绑定数据源信息


        return param;
    }

    /// <summary>
    /// Returns the new row's GUID string; the lock spans both the duplicate check and the insert,
    /// so two callers adding one label cannot both pass the check.
    /// </summary>
    public async Task<string> AddParameterAsync(ParameterSource item)
    {
        var key = new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, item.Label);
        // On timeout the lock was never taken, so the throw happens before the try and nothing is
        // released.
        if (!await _lockProvider.WaitAsync(key, 10000))
        {
            throw new DashboardHandleException(ResultCode.DASHBOARD_COMMON_LOCK_EXCEPTION, "多个用户操作同一个参数，导致系统繁忙，请稍后操作");
        }

        try
        {
            // Only enabled rows count, so a label held only by rows in another state does not
            // block the insert.
            var isExisted = _parameterRepository
                            .GetQueryable(m => m.LABEL == item.Label && m.STATE == EntityState.Enable).Count() > 0;

            //检查是否存在相同的编码
            if (isExisted)
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_EXIST, "已经存在相同的参数 报表名称" + item.Label);
            }

            //添加数据库
            var entity = new DASHBOARD_PARAMETER_ITEM()
            {
                ID = Guid.NewGuid().ToString(),
                LABEL = item.Label,
                SOURCE = item.ToBytes(),
                DATA_SOURCE_ID = item.DataSourceId,
                TYPE = item.Type,
                DEFAULT_VALUE = item.DefaultValue,
                REMARK = item.Remark,
                PARAM_TYPE = item.ParamType,
                VALUE_TYPE = item.ValueType,
                STATE = EntityState.Enable,
                CREATE_AT = DateTime.Now,
                MODIFIED_AT = DateTime.Now
            };
            _parameterRepository.Add(entity);
            _parameterRepository.SaveChanges();

            return entity.ID;
        }
        finally
        {
            // Runs even when the duplicate check throws or the save fails, freeing the label for
            // waiting callers.
            _lockProvider.Release(key);
        }
    }

    /// <summary>
    /// Overwrites the editable columns and MODIFIED_AT, leaving ID, STATE and CREATE_AT as stored;
    /// it always returns true, since a missing ID throws instead.
    /// </summary>
    public async Task<bool> SaveParameterAsync(string parameterId, ParameterSource item)
    {
        var entity = _parameterRepository.GetQueryable(m => m.ID == parameterId).FirstOrDefault();
        if (entity == default)
        {
            throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, "无法保存,未找到参数" + parameterId);
        }

        entity.LABEL = item.Label;
        entity.SOURCE = item.ToBytes();
        entity.DATA_SOURCE_ID = item.DataSourceId;
        entity.REMARK = item.Remark;
        entity.DEFAULT_VALUE = item.DefaultValue;
        entity.TYPE = item.Type;
        entity.VALUE_TYPE = item.ValueType;
        entity.PARAM_TYPE = item.ParamType;
        entity.MODIFIED_AT = DateTime.Now;

        _parameterRepository.Update(entity);
        await _parameterRepository.SaveChangesAsync();

        return true;
    }

    /// <summary>
    /// Removes the row outright rather than changing STATE; an unknown ID skips the lock and still
    /// returns true.
    /// </summary>
    public async Task<bool> DeleteParameterAsync(string parameterId)
    {
        var entity = (await _parameterRepository.GetQueryable(m => m.ID == parameterId).ToListAsync())
            .FirstOrDefault();
        if (entity != default)
        {
            // Keyed on the stored LABEL, the same key AddParameterAsync builds, so an add and a
            // delete of one label are serialized.
            var key = new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, entity.LABEL);
            if (!_lockProvider.Wait(key, 10000))
            {
                throw new DashboardHandleException(ResultCode.DASHBOARD_COMMON_LOCK_EXCEPTION, "多个用户操作同一个参数，导致系统繁忙，请稍后操作");
            }

            try
            {
                _parameterRepository.Remove(entity);
                _parameterRepository.SaveChanges();
            }
            finally
            {
                _lockProvider.Release(key);
            }
        }

        return true;
    }

    /// <summary>
    /// Lists every enabled parameter, with its ID, sorted by Label; an empty store gives an empty
    /// list.
    /// </summary>
    public async Task<IList<ParameterItemAbstract>> GetAbstractsAsync()
    {
        // The projection leaves out STATE and MODIFIED_AT so they are not loaded; mapping and Load
        // then run in memory.
        var list = (await _parameterRepository.GetQueryable(m => m.STATE == EntityState.Enable)
            .Select(m => new
            {
                m.ID,
                m.LABEL,
                m.DEFAULT_VALUE,
                m.REMARK,
                m.TYPE,
                m.VALUE_TYPE,
                m.SOURCE,
                m.DATA_SOURCE_ID,
                m.PARAM_TYPE,
                m.CREATE_AT
            }).ToListAsync());
            
        List<ParameterItemAbstract> parameters = new List<ParameterItemAbstract>();

        foreach (var x in list)
        {
            var param = new ParameterItemAbstract()
            {
                ID = x.ID,
                Label = x.LABEL,
                DefaultValue = x.DEFAULT_VALUE,
                Remark = x.REMARK,
                Type = x.TYPE,
                ValueType = x.VALUE_TYPE,
                ParamType = x.PARAM_TYPE,
                DataSourceId = x.DATA_SOURCE_ID,
                CreateAt = x.CREATE_AT
            };

            param.Load(x.SOURCE);
            
            parameters.Add(param);
        }

        // Sorting runs after mapping, using the default string comparison on Label.
        return parameters.OrderBy(m=>m.Label).ToList();
    }
}
