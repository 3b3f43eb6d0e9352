/*
 * Runs the MySQL data-query provider against a live MariaDB server named by the
 * DASHBOARD_MYSQL_CONNECTION variable. The test first seeds a sales table directly with
 * MySqlConnector. It then resolves IDataQueryFactory from the host's container and creates a MySql
 * query on the same connection string. That query is checked for parameter binding, $ group marks,
 * null parameters, duplicate column names and column schemas.
 */
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Provider;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace LANDANIX.Module.Dashboard.Tests
{
    public class MySqlQueryTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public MySqlQueryTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task MySqlDataQueryRunsOnMariaDb()
        {
            var connectString = Environment.GetEnvironmentVariable("DASHBOARD_MYSQL_CONNECTION");
            // An unset variable fails the test instead of skipping it, so a run without the
            // database reports the cause.
            Assert.False(string.IsNullOrEmpty(connectString),
                "DASHBOARD_MYSQL_CONNECTION is not set: run bash .ci/run, which installs and starts MariaDB and sets it (see README).");
            await using (var db = new MySqlConnection(connectString))
            {
                await db.OpenAsync();
                // Dropping and recreating the table makes every run start from the same three
                // rows.
                await new MySqlCommand("drop table if exists sales; create table sales (id int, region varchar(20))", db).ExecuteNonQueryAsync();
                foreach (var (id, region) in new[] { (1, "north"), (2, "south"), (3, "north") })
                {
                    var insert = new MySqlCommand("insert into sales values (@id, @region)", db);
                    insert.Parameters.AddWithValue("@id", id);
                    insert.Parameters.AddWithValue("@region", region);
                    await insert.ExecuteNonQueryAsync();
                }
            }
            // Resolving from a created scope works whatever lifetime the factory is registered
            // with.
            using var scope = _factory.Services.CreateScope();
            var query = scope.ServiceProvider.GetRequiredService<IDataQueryFactory>().CreateQuery(DBServerType.MySql, connectString!);

            // The dictionary key "name" binds @name without the @ sign. Rows come back as
            // dictionaries keyed by column name. Rows 1 and 3 are the north rows, in id order.
            var rows = (await query.QueryDataAsync("select id, region from sales where region = @name order by id", new() { ["name"] = "north" }))
                .Cast<Dictionary<string, object>>().ToList();
            Assert.Equal(new object[] { 1, 3 }, rows.Select(m => m["id"]));
            Assert.Equal("north", rows[0]["region"]);

            // $group is replaced in the text by "region" before execution, giving north with 2
            // rows and south with 1.
            var groups = (await query.QueryDataAsync("select region, count(*) n from sales group by $group order by region", new() { ["group"] = "region" }))
                .Cast<Dictionary<string, object>>().Select(m => $"{m["region"]}:{m["n"]}");
            Assert.Equal(new[] { "north:2", "south:1" }, groups);

            // A null parameter dictionary still runs the query and returns all three rows.
            Assert.Equal(3, (await query.QueryDataAsync("select id from sales", null!)).Count);

            // Both columns are named id, so the second comes back under "id1", giving the pairs
            // 1-2 and 2-3.
            var joined = (await query.QueryDataAsync("select a.id, b.id from sales a join sales b on b.id = a.id + 1 order by a.id", null!))
                .Cast<Dictionary<string, object>>().Select(m => $"{m["id"]}-{m["id1"]}");
            Assert.Equal(new[] { "1-2", "2-3" }, joined);

            // Schemas follow select-list order, not table order: region at index 0, id at index 1.
            var schema = await query.GetSqlColumnSchemasAsync("select region, id from sales where id = @id", new() { ["id"] = 1 });
            Assert.Equal(new[] { "region:0", "id:1" }, schema.Select(m => $"{m.Name}:{m.Index}"));
        }
    }
}
