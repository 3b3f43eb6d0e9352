/*
 * Parameter storage contract, shaped like IDashboardManager: add returns the new ID, save and
 * delete return a bool, and GetAbstractsAsync takes no filter.
 */
using LANDANIX.Module.Dashboard.Temple;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 参数管理
    /// </summary>
    public interface IParameterManager
    {
        Task<ParameterItem> LoadParameterAsync(string parameterId);

        Task<string> AddParameterAsync(ParameterSource item);

        Task<bool> SaveParameterAsync(string parameterId, ParameterSource item);

        Task<bool> DeleteParameterAsync(string parameterId);

        Task<IList<ParameterItemAbstract>> GetAbstractsAsync();
    }
}
