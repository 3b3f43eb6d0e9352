/*
 * Exposes the dashboard module over HTTP as POST actions for dashboards, parameters, categories,
 * data sources and ad-hoc SQL. Each action copies its input DTO into a Temple model where needed
 * and calls the matching manager or query method on the one injected IDashboardViewServie. It then
 * wraps the result with DashboardResult.GetSuccess. Only success results are built here; any
 * exception leaves the action and reaches the ReportExceptionFilter attached to the class. SQL
 * text arrives Base64-encoded and is decoded and passed through Check.CheckSafeSql before it
 * reaches the service.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using LANDANIX.Module.Dashboard.Filters;
using LANDANIX.Module.Dashboard.Helper;
using LANDANIX.Module.Dashboard.Model.Category;
using LANDANIX.Module.Dashboard.Model.Common;
using LANDANIX.Module.Dashboard.Model.Dto;
using LANDANIX.Module.Dashboard.Model.Schemas;
using LANDANIX.Module.Dashboard.Service;
using LANDANIX.Module.Dashboard.Temple;
using System.Text;

namespace LANDANIX.Module.Dashboard.Views
{

    /// <summary>
    /// Every action is routed as api/dashboard/ followed by its own route name. Because the class
    /// is abstract, the host must derive a concrete controller for these routes to be served.
    /// </summary>
    [Route("api/dashboard")]
    [ApiController]
    [TypeFilter(typeof(ReportExceptionFilter))]
    public abstract class DashboardControllerBase : ControllerBase
    {

        /// <summary>
        /// This is the only dependency; every action reaches the managers, the connection provider
        /// or the query methods through it.
        /// </summary>
        private readonly IDashboardViewServie _service;

        public DashboardControllerBase(IDashboardViewServie service)
        {
            _service = service;
        }

        /// <summary>
        /// 添加报表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("AddDashboard"), HttpPost]
        public async Task<DashboardResult<string>> AddDashboard(CreateDashboardInput input)
        {
            #region 模型转换
            // Load is called separately below because DashboardSource.Data has a private setter
            // and cannot be set in the initializer.
            var item = new DashboardItem()
            {
                Name = input.Name,
                DisplayName = input.DisplayName,
                Version = input.Version,
                Type = input.Type,
                Category = input.Category
            };
            // Load(string) stores the text as given, with no parsing or validation.
            item.Load(input.Data);
            #endregion
            // The id string returned by AddDashboardAsync becomes the Data of the success result.
            return DashboardResult<string>.GetSuccess(await _service.DashboardManager.AddDashboardAsync(item));
        }

        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("GetDashboard"), HttpPost]
        public async Task<DashboardResult<DashboardItem>> GetDashboard(SingleDashboardInput input)
        {
            // Whatever LoadDashboardAsync returns is wrapped as a success; this action does no
            // lookup check of its own.
            return DashboardResult<DashboardItem>.GetSuccess(await _service.DashboardManager.LoadDashboardAsync(input.ID));
        }

        /// <summary>
        /// 获取报表摘要信息列表
        /// </summary>
        /// <returns></returns>
        [Route("GetDashboardAbstracts"), HttpPost]
        public async Task<DashboardResult<IList<DashboardItemAbstract>>> GetDashboardAbstracts(GetDashboardAbstract input)
        {
            // input.Type is passed through as the filter for the abstract list.
            return DashboardResult<IList<DashboardItemAbstract>>.GetSuccess(await _service.DashboardManager.GetAbstractsAsync(input.Type));
        }

        /// <summary>
        /// 获取树形结构化的报表
        /// </summary>
        /// <returns></returns>
        [Route("GetDashboardTree"), HttpPost]
        public async Task<DashboardResult<IList<CategoryTreeNode>>> GetDashboardTree(GetDashboardAbstract input)
        {
            // The service combines dashboard abstracts of this type with the category list into
            // the tree.
            return DashboardResult<IList<CategoryTreeNode>>.GetSuccess(await _service.GetDashboardTreeAsync(input.Type));
        }


        /// <summary>
        /// 保存报表信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("SaveDashboard"), HttpPost]
        public async Task<DashboardResult<bool>> SaveDashboard(UpdateDashboardInput input)
        {
            // Unlike AddDashboard, Type is not copied here; the dashboard id travels separately as
            // input.ID.
            var item = new DashboardItem()
            {
                Name = input.Name,
                DisplayName = input.DisplayName,
                Version = input.Version,
                Category = input.Category
            };
            // Data again goes through Load because of its private setter.
            item.Load(input.Data);
            return DashboardResult<bool>.GetSuccess(await _service.DashboardManager.SaveDashboardAsync(input.ID, item));
        }

        /// <summary>
        /// 移除报表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("RemoveDashboard"), HttpPost]
        public async Task<DashboardResult<bool>> RemoveDashboard(SingleDashboardInput input)
        {
            return DashboardResult<bool>.GetSuccess(await _service.DashboardManager.DeleteDashboardAsync(input.ID));
        }


        /// <summary>
        ///  添加的参数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("AddParameter"), HttpPost]
        public async Task<DashboardResult<string>> AddParameter(CreateParameterInput input)
        {
            // ID and CreateAt are left unset; only the descriptive fields and DataSourceId come
            // from the input.
            var item = new ParameterItem
            {
                Label = input.Label,
                DefaultValue = input.DefaultValue,
                Remark = input.Remark,
                Type = input.Type,
                ValueType = input.ValueType,
                DataSourceId = input.DataSourceId,
                ParamType = input.ParamType,
            };
            // Load(string) assigns Source directly. Later, ParameterSource.ToBytes returns null
            // when Source is null or empty.
            item.Load(input.Source);
            return DashboardResult<string>.GetSuccess(await _service.ParameterManager.AddParameterAsync(item));

        }

        /// <summary>
        /// 删除指定参数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("RemoverParameter"), HttpPost]
        public async Task<DashboardResult<bool>> RemoverParameter(SingleParameterInput input)
        {
            // The bool returned by DeleteParameterAsync is passed through as the result data.
            return DashboardResult<bool>.GetSuccess(await _service.ParameterManager.DeleteParameterAsync(input.ID));
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("GetParameter"), HttpPost]
        public async Task<DashboardResult<ParameterItem>> GetParameter(SingleParameterInput input)
        {
            return DashboardResult<ParameterItem>.GetSuccess(await _service.ParameterManager.LoadParameterAsync(input.ID));
        }


        /// <summary>
        /// 获取参数列表
        /// </summary>
        /// <returns></returns>
        [Route("GetParameterAbstracts"), HttpPost]
        public async Task<DashboardResult<IList<ParameterItemAbstract>>> GetParameterAbstracts()
        {
            // This action takes no input and returns every parameter abstract the manager gives
            // back.
            return DashboardResult<IList<ParameterItemAbstract>>.GetSuccess(await _service.ParameterManager.GetAbstractsAsync());
        }


        /// <summary>
        /// 保存参数设置
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("SaveParameter"), HttpPost]
        public async Task<DashboardResult<bool>> SaveParameter(UpdateParameterInput input)
        {
            var item = new ParameterItem()
            {
                Label = input.Label,
                Type = input.Type,
                DefaultValue = input.DefaultValue,
                Remark = input.Remark,
                ValueType = input.ValueType,
                DataSourceId = input.DataSourceId,
                ParamType = input.ParamType
            };
            item.Load(input.Source);
            // The parameter id is passed separately from the item, which carries no ID.
            return DashboardResult<bool>.GetSuccess(await _service.ParameterManager.SaveParameterAsync(input.ID, item));
        }






        /// <summary>
        /// 添加目录
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("AddCategory"), HttpPost]
        public async Task<DashboardResult<string>> AddCategory(CreateCategoryInput input)
        {
            // Sort is not copied from the input, and ID and CreateAt exist only on CategoryItem,
            // so none of them are set here.
            var item = new CategoryItemSource
            {
                CategoryName = input.CategoryName,
                Description = input.Description,
                ParentId = input.ParentId,
            };
            return DashboardResult<string>.GetSuccess(await _service.CategotyManager.AddCategoryItem(item));
        }

        /// <summary>
        /// 移除指定目录项
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("RemoveCategory"), HttpPost]
        public async Task<DashboardResult<bool>> RemoveCategory(SingleCategoryInput input)
        {
            // Nothing from the delete call is used, so the result is true whenever the call
            // completes without throwing.
            await _service.CategotyManager.DeleteCategoryItem(input.ID);
            return DashboardResult<bool>.GetSuccess(true);
        }

        /// <summary>
        /// 获取指定目录项
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("GetCategory"), HttpPost]
        public async Task<DashboardResult<CategoryItem>> GetCategory(SingleCategoryInput input)
        {
            return DashboardResult<CategoryItem>.GetSuccess(await _service.CategotyManager.GetCategoryItem(input.ID));
        }

        /// <summary>
        /// 获取所有目录
        /// </summary>
        /// <returns></returns>
        [Route("GetCategoryTree"), HttpPost]
        public async Task<DashboardResult<List<CategoryTreeNode>>> GetCategoryTree()
        {
            // Passing null to ToTree builds the tree from categories alone, with no dashboards
            // attached. ToList turns the IList into the List the result type declares.
            return DashboardResult<List<CategoryTreeNode>>.GetSuccess(
                                    (await _service.CategotyManager.GetCategoryItems()).ToTree(null).ToList());
        }


        /// <summary>
        /// 保存目录
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("SaveCategory"), HttpPost]
        public async Task<DashboardResult<bool>> SaveCategory(UpdateCategoryInput input)
        {
            // This is the same mapping as AddCategory; the category id goes separately to
            // SaveCategoryItem.
            var curItem = new CategoryItemSource
            {
                CategoryName = input.CategoryName,
                Description = input.Description,
                ParentId = input.ParentId,
            };
            await _service.CategotyManager.SaveCategoryItem(input.ID, curItem);
            // As with RemoveCategory, true means only that the save call completed.
            return DashboardResult<bool>.GetSuccess(true);
        }

        /// <summary>
        /// 查询查询服务器里对应的Sql表
        /// </summary>
        /// <returns></returns>
        [Route("QuerySchemas"), HttpPost]
        public async Task<DashboardResult<List<ColumnsSchema>>> QuerySchemas(QuerySchemasInput input)
        {
            // Command is Base64 of UTF-8 text; for example "U0VMRUNUIDE=" becomes "SELECT 1". Text
            // that is not valid Base64 makes Convert.FromBase64String throw a FormatException,
            // which reaches the exception filter.
            string command = Encoding.UTF8.GetString(Convert.FromBase64String(input.Command));
            // The decoded text must pass Check.CheckSafeSql before it reaches the service;
            // QueryData repeats the same two steps.
            Check.CheckSafeSql(command);
            return DashboardResult<List<ColumnsSchema>>.GetSuccess(
                  await _service.GetSqlColumnSchemasAsync(input.DataSourceId, command, input.Parameters));
        }

        /// <summary>
        /// 查询指定的数据列
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("QueryData"), HttpPost]
        public async Task<DashboardResult<IEnumerable<object>>> QueryData(QueryDataInput input)
        {
            string command = Encoding.UTF8.GetString(Convert.FromBase64String(input.Command));
            Check.CheckSafeSql(command);
            // The ICollection of dynamic rows from the service is returned as an IEnumerable of
            // object.
            return DashboardResult<IEnumerable<object>>.GetSuccess(
                   await _service.QueryDataAsync(input.DataSourceId, command, input.Parameters));
        }

        /// <summary>
        /// 获取数据连接信息
        /// </summary>
        /// <returns></returns>
        [Route("GetDataSourceAbstracts"), HttpPost]
        public async Task<DashboardResult<IList<DataSourceAbstractOutput>>> GetDataSourceAbstracts()
        {
            // Only ID, Name and Type are copied into each output item, with Type turned into text
            // by ToString.
            return DashboardResult<IList<DataSourceAbstractOutput>>.GetSuccess((await _service.ConnectionProvider.GetConnectItemsAsync())
                   .Select(m => new DataSourceAbstractOutput()
                   {
                       ID = m.ID,
                       Name = m.Name,
                       Type = m.Type.ToString()
                   }).ToList());
        }


    }
}
