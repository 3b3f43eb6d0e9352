/*
 * Database connection record: an ID, a display name, a server type and a connection string.
 */
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Model.DB
{
    public class DBConnectItem
    {
        public string ID { get; set; }
        public DBServerType Type { get; set; }
        public string Name { get; set; }
        public string ConnectString { get; set; }
    }
}
