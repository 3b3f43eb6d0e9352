/*
 * Runs the example host's SQL Server query actions against TdsServer, which serves a SQLite file
 * over a local port. The fixture seeds a temporary SQLite file with three sales rows and starts
 * the server on it. It then points the host's ConnectionStrings:Default at the server's port. The
 * tests send base64-encoded SQL to QuerySchemas and QueryData through one helper. They check
 * column schemas, bound parameters, @ and $ marks, duplicate column names, error codes and the
 * data-source list.
 */
using System.Text;
using LANDANIX.Module.Dashboard.SqlServerStandIn;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANDANIX.Module.Dashboard.Tests
{
    /// <summary>
    /// The example host with ConnectionStrings:Default pointed at the SQL Server stand-in over a SQLite file.
    /// </summary>
    public sealed class StandInHost : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as a new database.
        /// </summary>
        public readonly string DatabaseFile = Path.GetTempFileName();
        private readonly TdsServer _server;
        private readonly WebApplicationFactory<Program> _factory;

        public StandInHost()
        {
            using (var db = new SqliteConnection("Data Source=" + DatabaseFile))
            {
                db.Open();
                var create = db.CreateCommand();
                // Declared column types let the schema action report day as date. Values are
                // inserted as text.
                create.CommandText = "create table sales(id INTEGER, region TEXT, day DATE, at DATETIME)";
                create.ExecuteNonQuery();
                foreach (var (id, region, day) in new[] { (1, "north", "2024-03-01"), (2, "south", "2024-03-02"), (3, "north", "2024-03-03") })
                {
                    var insert = db.CreateCommand();
                    insert.CommandText = "insert into sales values (@id, @region, @day, @at)";
                    insert.Parameters.AddWithValue("@id", id);
                    insert.Parameters.AddWithValue("@region", region);
                    insert.Parameters.AddWithValue("@day", day);
                    // "at" is the day plus a fixed time, so row 1 holds "2024-03-01 08:30:15",
                    // which QueryData later returns.
                    insert.Parameters.AddWithValue("@at", day + " 08:30:15");
                    insert.ExecuteNonQuery();
                }
            }
            // Port 0 is passed, and the port actually used is read back from _server.Port.
            _server = new TdsServer(0, DatabaseFile);
            // Only the Default connection string is overridden. Encrypt=false stops the client
            // from requiring TLS on this connection.
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Default",
                $"Server=127.0.0.1,{_server.Port};User ID=test;Password=test;Encrypt=false"));
            Client = _factory.CreateClient();
        }

        public HttpClient Client { get; }

        public void Dispose()
        {
            // The host goes down before the server it connects to.
            _factory.Dispose();
            _server.Dispose();
        }
    }

    public class SqlServerQueryTests : IClassFixture<StandInHost>
    {
        private readonly StandInHost _host;

        public SqlServerQueryTests(StandInHost host)
        {
            _host = host;
        }

        /// <summary>
        /// The SQL travels base64-encoded as "command". The data source defaults to "Default", and
        /// parameters stay null when omitted.
        /// </summary>
        private Task<JObject> Query(string action, string sql, object? parameters = null, string dataSourceId = "Default")
        {
            return _host.Client.PostAsync(action, new { command = Convert.ToBase64String(Encoding.UTF8.GetBytes(sql)), dataSourceId, parameters });
        }

        [Fact]
        public async Task QuerySchemasDescribesTheColumns()
        {
            // SQLite's INTEGER is reported as bigint, TEXT as nvarchar and DATE as date. Indexes
            // are zero-based in select order.
            var schema = (JArray)(await Query("QuerySchemas", "select id, region, day from sales where region = @region"))["data"]!;
            Assert.Equal(new[] { "id:0:bigint", "region:1:nvarchar", "day:2:date" },
                schema.Select(m => $"{m["name"]}:{m["index"]}:{m["storeType"]}"));
        }

        [Fact]
        public async Task QueryDataBindsParametersAndMarks()
        {
            // Ids come back as 64-bit numbers. day and at come back as date-only and date-time
            // strings.
            var rows = (JArray)(await Query("QueryData", "select id, day, at from sales where region = @region order by id", new { region = "north" }))["data"]!;
            Assert.Equal(new long[] { 1, 3 }, rows.Select(m => (long)m["id"]!));
            Assert.Equal("2024-03-01", (string)rows[0]["day"]!);
            Assert.Equal("2024-03-01 08:30:15", (string)rows[0]["at"]!);

            // @ids holding "1,3" expands into a quoted list, which matches rows 1 and 3.
            rows = (JArray)(await Query("QueryData", "select id from sales where id in @ids order by id", new { ids = "1,3" }))["data"]!;
            Assert.Equal(new long[] { 1, 3 }, rows.Select(m => (long)m["id"]!));

            // Ordering by n puts south (1) before north (2).
            rows = (JArray)(await Query("QueryData", "select $grp, count(*) n from sales group by $grp order by n", new { grp = "region" }))["data"]!;
            Assert.Equal(new[] { "south:1", "north:2" }, rows.Select(m => $"{m["region"]}:{m["n"]}"));

            // The duplicate id column comes back as "id1", the same as with the MySQL provider.
            rows = (JArray)(await Query("QueryData", "select a.id, b.id from sales a join sales b on b.id = a.id + 1 order by a.id"))["data"]!;
            Assert.Equal(new[] { "1-2", "2-3" }, rows.Select(m => $"{m["id"]}-{m["id1"]}"));
        }

        [Fact]
        public async Task QueryErrorsAnswerWithTheirCodes()
        {
            // The delete is refused with 50040. A count of 3 afterwards shows no row was removed.
            Assert.Equal(50040, (int)(await Query("QueryData", "delete from sales"))["code"]!);
            Assert.Equal(3, (long)(await Query("QueryData", "select count(*) n from sales"))["data"]![0]!["n"]!);

            // An unknown dataSourceId answers 50010 before any SQL runs.
            Assert.Equal(50010, (int)(await Query("QueryData", "select 1", dataSourceId: "Missing"))["code"]!);

            // A database error answers 60010 and passes SQLite's own "no such table" text through
            // in "message".
            var missingTable = await Query("QueryData", "select * from missing_table");
            Assert.Equal(60010, (int)missingTable["code"]!);
            Assert.Contains("no such table", (string)missingTable["message"]!);
        }

        [Fact]
        public async Task DataSourcesListTheConnectionStrings()
        {
            // Only Default is configured, so the list holds exactly one entry, of type SqlServer.
            var sources = (JArray)(await _host.Client.PostAsync("GetDataSourceAbstracts"))["data"]!;
            Assert.Equal("Default:SqlServer", sources.Select(m => $"{m["id"]}:{m["type"]}").Single());
        }
    }
}
