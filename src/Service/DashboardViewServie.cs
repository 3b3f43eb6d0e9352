/*
 * Acts as the facade the dashboard controller talks to: it holds the dashboard, parameter and
 * category managers and the connection provider, and exposes them as read-only properties. SQL
 * schema and data requests first resolve a data source id through the connection provider. The
 * matching connection item is then turned into an IDataQuery by the query factory, and the request
 * is run on that query. The tree view combines the dashboard abstracts of one type with the
 * category list through the ToTree helper. All state is set once in the constructor and never
 * changes afterwards.
 */
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Helper;
using LANDANIX.Module.Dashboard.Model.Category;
using LANDANIX.Module.Dashboard.Model.Schemas;
using LANDANIX.Module.Dashboard.Provider;
using LANDANIX.Module.Dashboard.Temple;


namespace LANDANIX.Module.Dashboard.Service
{
    /// <summary>
  /// 默认的DashboardView操作方式
  /// </summary>
    public class DashboardViewServie : IDashboardViewServie
    {
        /// <summary>
        /// These fields are assigned only in the constructor. _queryFactory has no public property
        /// and is used only by GetDataQueryAsync.
        /// </summary>
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IDashboardManager _manager;
        private readonly IDataQueryFactory _queryFactory;
        private readonly ICategotyManager _categotyManager;
        private readonly IParameterManager _parameterManager;

        /// <summary>
        /// 获取用于操作报表对象集合
        /// </summary>
        public IDashboardManager DashboardManager
        {
            get
            {
                return _manager;
            }
        }

        /// <summary>
        /// 获取参数对象集合
        /// </summary>
        public IParameterManager ParameterManager
        {
            get
            {
                return _parameterManager;
            }
        }

        /// <summary>
        /// 获取数据库链接
        /// </summary>
        public IDbConnectionProvider ConnectionProvider
        {
            get
            {
                return _connectionProvider;
            }
        }

        /// <summary>
        /// 目录管理对象
        /// </summary>
        public ICategotyManager CategotyManager
        {
            get
            {
                return _categotyManager;
            }
        }



        /// <summary>
        /// 初始化DashboardViewServie的实例
        /// </summary>
        /// <param name="connectionProvider">数据库连接提供程序</param>
        /// <param name="manager">用于处理报表对象集合</param>
        /// <param name="parameterManager">用于处理报表对象参数集合</param>
        /// <param name="categotyManager">用于管理目录对象集合</param>
        /// <param name="queryFactory">用于管理数据库查询</param>
        public DashboardViewServie(
                IDbConnectionProvider connectionProvider,
                IDashboardManager manager,
                IParameterManager parameterManager,
                ICategotyManager categotyManager,
                IDataQueryFactory queryFactory)
        {
            // Arguments are stored as given, with no null checks, so a missing dependency shows up
            // only when the member that uses it is called.
            _connectionProvider = connectionProvider;
            _manager = manager;
            _parameterManager = parameterManager;
            _queryFactory = queryFactory;
            _categotyManager = categotyManager;
        }

        /// <summary>
        /// 获取指定的Sql排序列表
        /// </summary>
        /// <param name="dataSourceId">指定在数据库中的数据源ID</param>
        /// <param name="sqlCommand">Sql语句</param>
        /// <param name="parameters">参数信息</param>
        /// <returns></returns>
        public async Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string dataSourceId, string sqlCommand, Dictionary<string, object>? parameters)
        {
            // The inner await resolves the data source to an IDataQuery, and the outer await runs
            // the column lookup on it. Parameters is nullable here, unlike in QueryDataAsync.
            return  await (await GetDataQueryAsync(dataSourceId)).GetSqlColumnSchemasAsync(sqlCommand, parameters);
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="dataSourceId">指定在数据库中的数据源ID</param>
        /// <param name="sqlCommand">Sql语句</param>
        /// <param name="parameters">参数信息</param>
        /// <returns></returns>
        public async Task<ICollection<dynamic>> QueryDataAsync(string dataSourceId, string sqlCommand, Dictionary<string, object> parameters)
        {
            // Same two-step path as the schema lookup; the rows come back as dynamic objects from
            // the query created for this data source.
            return await (await GetDataQueryAsync(dataSourceId)).QueryDataAsync(sqlCommand, parameters);
        }

        /// <summary>
        /// 获取指定的数据查询接口
        /// </summary>
        /// <param name="dataSourceId">指定在数据库中的数据源ID</param>
        /// <returns></returns>
        /// <exception cref="DashboardHandleException"></exception>
        private async Task<IDataQuery> GetDataQueryAsync(string dataSourceId)
        {

            // A null connect item becomes a DashboardHandleException with
            // ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION. Its message is the fixed prefix
            // followed by the id, so an id of "ds1" ends the message with "ds1".
            var connectItem = await _connectionProvider.GetConnectItemAsync(dataSourceId) ?? throw new DashboardHandleException(ResultCode.DASHBOARD_ITEM_NOT_FOUND_EXCEPTION, "未找到数据源" + dataSourceId);
            // A new query object is created on every call from the item's Type and ConnectString;
            // this method keeps no cache.
            return _queryFactory.CreateQuery(connectItem.Type, connectItem.ConnectString);
        }

        /// <summary>
        /// 获取树形结构化的报表
        /// </summary>
        /// <returns></returns>
        public async Task<IList<CategoryTreeNode>> GetDashboardTreeAsync(string type)
        {
            // The abstracts are fetched first and filtered by type; ToTree then places them under
            // the category items it builds the tree from.
            var abstracts = await DashboardManager.GetAbstractsAsync(type);
            return (await CategotyManager.GetCategoryItems()).ToTree(abstracts);
        }


    }
}
