/*
 * Turns the application's configured connection strings into connection items, each marked as SQL
 * Server, either one looked up by name or all of them at once.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Model.DB;
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Provider;

public class DbConnectionProvider : IDbConnectionProvider
{
    private readonly DashboardServiceConfigOption _option;
    private readonly IConfiguration _configuration;
    public DbConnectionProvider(IOptions<DashboardServiceConfigOption> option, IConfiguration configuration) {
        _option = option.Value;
        _configuration = configuration;
    }
    public Task<DBConnectItem> GetConnectItemAsync(string id)
    {
        // An empty or null id falls back to the connection string named Default, while the item
        // still keeps the given id as its ID and name.
        string connectString = string.IsNullOrEmpty(id) ? _configuration.GetConnectionString("Default") : _configuration.GetConnectionString(id);
        // When no connection string is found, the task yields null instead of throwing.
        return Task.FromResult(!string.IsNullOrEmpty(connectString) ? new DBConnectItem()
        {
            ID = id,
            Name = id,
            ConnectString = connectString,
            Type = DBServerType.SqlServer,
        } : null);
    }

    public Task<List<DBConnectItem>> GetConnectItemsAsync()
    {
        Dictionary<string, string> connections = new();
        // Binds every entry under ConnectionStrings, including Default, keyed by its configuration
        // name.
        _configuration.GetSection("ConnectionStrings").Bind(connections);
        List<DBConnectItem> result = new List<DBConnectItem>();
        foreach (var connection in connections)
        {
            result.Add(new DBConnectItem
            {
                ID = connection.Key,
                Name = connection.Key,
                ConnectString = connection.Value,
                Type = DBServerType.SqlServer,
            });
        }
        return Task.FromResult(result);
    }
}
