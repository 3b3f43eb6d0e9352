/*
 * Holds the dashboard service connection string, which SetConnectString simply overwrites.
 */
namespace LANDANIX.Module.Dashboard.Model;

public class DashboardServiceConfigOption
{
    public string ConnectString { get; set; } = default;

    public void SetConnectString(string connectString)
    {
        ConnectString = connectString;
    }
}
