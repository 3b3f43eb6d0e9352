/*
 * Drives the dashboard module's HTTP actions end to end through the in-memory server that
 * WebApplicationFactory builds, covering dashboards, their abstracts and tree, parameters and
 * categories. Each test posts anonymous objects through a PostAsync helper that yields a JObject.
 * On success its "data" holds the result; on refusal its "code" holds a numeric code. A test reads
 * ids from one reply and feeds them into the next call. All tests in the class share one factory.
 * Each test filters replies down to the names, types and keys it adds itself.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANDANIX.Module.Dashboard.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one WebApplicationFactory for the whole class and hand that
    /// same instance to every test's constructor.
    /// </summary>
    public class DashboardApiTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;

        public DashboardApiTests(WebApplicationFactory<Program> factory)
        {
            // The helper is given bare action names, while the raw HttpClient.PostAsync call
            // further down needs the full api/dashboard route.
            _client = factory.CreateClient();
        }

        [Fact]
        public async Task DashboardIsAddedLoadedSavedAndRemoved()
        {
            // The data field carries JSON text inside a string. GetDashboard must hand back
            // exactly the same characters.
            var input = new { name = "Sales", data = "{\"w\":1}", type = "report", displayName = "Sales", category = "c1" };
            // AddDashboard replies with the new record's id in "data". Every later call in this
            // test is keyed by that id.
            var id = (string)(await _client.PostAsync("AddDashboard", input))["data"]!;

            var loaded = (await _client.PostAsync("GetDashboard", new { id }))["data"]!;
            Assert.Equal("{\"w\":1}", (string)loaded["data"]!);
            Assert.Equal("c1", (string)loaded["category"]!);
            Assert.Equal("report", (string)loaded["type"]!);

            // Re-adding identical input is refused with code 50030. The abstracts test adds "AbsA"
            // under two types, so a shared name alone is not what clashes.
            var duplicate = await _client.PostAsync("AddDashboard", input);
            Assert.Equal(50030, (int)duplicate["code"]!);

            // SaveDashboard takes the id plus the full field set and replies true. The reload then
            // shows that displayName and category were overwritten.
            var saved = await _client.PostAsync("SaveDashboard", new { id, name = "Sales", data = "{}", type = "report", displayName = "Sales 2", category = "c2" });
            Assert.True((bool)saved["data"]!);
            loaded = (await _client.PostAsync("GetDashboard", new { id }))["data"]!;
            Assert.Equal("Sales 2", (string)loaded["displayName"]!);
            Assert.Equal("c2", (string)loaded["category"]!);

            // Once removed, the same id makes GetDashboard answer code 50010 instead of data.
            await _client.PostAsync("RemoveDashboard", new { id });
            Assert.Equal(50010, (int)(await _client.PostAsync("GetDashboard", new { id }))["code"]!);
        }

        [Fact]
        public async Task AbstractsPreferTheRequestedTypeOverSystem()
        {
            // "AbsA" exists under both the requested type and "system". "AbsB" exists only under
            // "system", and "AbsC" only under an unrelated type.
            await _client.PostAsync("AddDashboard", new { name = "AbsA", data = "{}", type = "absType", displayName = "A" });
            await _client.PostAsync("AddDashboard", new { name = "AbsA", data = "{}", type = "system", displayName = "A" });
            await _client.PostAsync("AddDashboard", new { name = "AbsB", data = "{}", type = "system", displayName = "B" });
            await _client.PostAsync("AddDashboard", new { name = "AbsC", data = "{}", type = "elsewhere", displayName = "C" });

            // The expected map has AbsA once with type absType, because the requested type wins
            // over system. AbsB falls back to system, and AbsC is left out. ToDictionary would
            // throw on a repeated name, so this also proves there is one entry per name.
            var abstracts = (JArray)(await _client.PostAsync("GetDashboardAbstracts", new { type = "absType" }))["data"]!;
            var found = abstracts.Where(m => ((string)m["name"]!).StartsWith("Abs")).ToDictionary(m => (string)m["name"]!, m => (string)m["type"]!);
            Assert.Equal(new Dictionary<string, string> { ["AbsA"] = "absType", ["AbsB"] = "system" }, found);
        }

        [Fact]
        public async Task ParameterIsAddedListedSavedAndRemoved()
        {
            // Source is given here but omitted for "area", so it is optional on add.
            var id = (string)(await _client.PostAsync("AddParameter", new { label = "zone", type = "single", defaultValue = "n", valueType = "string", paramType = "Common", source = "[1]" }))["data"]!;
            await _client.PostAsync("AddParameter", new { label = "area", type = "multi", defaultValue = "", valueType = "string", paramType = "Query" });

            var loaded = (await _client.PostAsync("GetParameter", new { id }))["data"]!;
            Assert.Equal("zone", (string)loaded["label"]!);
            Assert.Equal("[1]", (string)loaded["source"]!);
            // "area" is added after "zone" yet must be listed first. That matches an ascending
            // order by label, not insertion order.
            var labels = ((JArray)(await _client.PostAsync("GetParameterAbstracts"))["data"]!).Select(m => (string)m["label"]!).ToList();
            Assert.True(labels.IndexOf("area") < labels.IndexOf("zone"));

            // A second parameter with an existing label is refused with code 50030.
            var duplicate = await _client.PostAsync("AddParameter", new { label = "zone", type = "single", defaultValue = "", valueType = "string", paramType = "Common" });
            Assert.Equal(50030, (int)duplicate["code"]!);
            // Raw JSON without a label is sent outside the helper so the HTTP status can be read.
            // The missing label is rejected with 400, not with a code in the body.
            var missingLabel = await _client.PostAsync("api/dashboard/AddParameter",
                new StringContent("{\"type\":\"single\",\"defaultValue\":\"\",\"valueType\":\"string\",\"paramType\":\"Common\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, missingLabel.StatusCode);

            // Saving under the same id renames the label and replaces the default value, which the
            // reload confirms.
            await _client.PostAsync("SaveParameter", new { id, label = "region", type = "single", defaultValue = "s", valueType = "string", paramType = "Common" });
            loaded = (await _client.PostAsync("GetParameter", new { id }))["data"]!;
            Assert.Equal("region", (string)loaded["label"]!);
            Assert.Equal("s", (string)loaded["defaultValue"]!);

            await _client.PostAsync("RemoverParameter", new { id });
            Assert.Equal(50010, (int)(await _client.PostAsync("GetParameter", new { id }))["code"]!);
        }

        [Fact]
        public async Task CategoriesFormATree()
        {
            // A category without parentId becomes a root. Its returned id is then used as the
            // child's parentId.
            var parent = (string)(await _client.PostAsync("AddCategory", new { categoryName = "Finance", description = "money" }))["data"]!;
            var child = (string)(await _client.PostAsync("AddCategory", new { parentId = parent, categoryName = "Tax", description = "t" }))["data"]!;

            await _client.PostAsync("SaveCategory", new { id = child, parentId = parent, categoryName = "Taxes", description = "t" });
            Assert.Equal("Taxes", (string)(await _client.PostAsync("GetCategory", new { id = child }))["data"]!["categoryName"]!);

            // Tree nodes carry key for the id, title for the category name, the description, and
            // nested children.
            var tree = (JArray)(await _client.PostAsync("GetCategoryTree"))["data"]!;
            var node = tree.Single(m => (string)m["key"]! == parent);
            Assert.Equal("money", (string)node["description"]!);
            Assert.Equal("Taxes", (string)node["children"]!.Single()["title"]!);

            // Removing an unknown id answers 50010, and removing an existing one answers true.
            // Afterwards GetCategory on that id answers 50010.
            Assert.Equal(50010, (int)(await _client.PostAsync("RemoveCategory", new { id = "unknown" }))["code"]!);
            Assert.True((bool)(await _client.PostAsync("RemoveCategory", new { id = child }))["data"]!);
            Assert.Equal(50010, (int)(await _client.PostAsync("GetCategory", new { id = child }))["code"]!);
        }

        [Fact]
        public async Task DashboardTreePutsDashboardsUnderTheirCategory()
        {
            // "Uptime" is filed under this new category, while "Loose" is given none.
            var category = (string)(await _client.PostAsync("AddCategory", new { categoryName = "Ops", description = "" }))["data"]!;
            await _client.PostAsync("AddDashboard", new { name = "Uptime", data = "{}", type = "treeType", displayName = "U", category });
            await _client.PostAsync("AddDashboard", new { name = "Loose", data = "{}", type = "treeType", displayName = "L" });

            // Dashboards of the requested type become leaf nodes (title = name, type, isLeaf true)
            // under their category's node. A dashboard with no category sits at the top level.
            var tree = (JArray)(await _client.PostAsync("GetDashboardTree", new { type = "treeType" }))["data"]!;
            var leaf = tree.Single(m => (string)m["key"]! == category)["children"]!.Single();
            Assert.Equal("Uptime", (string)leaf["title"]!);
            Assert.Equal("treeType", (string)leaf["type"]!);
            Assert.True((bool)leaf["isLeaf"]!);
            Assert.Contains(tree, m => (string)m["title"]! == "Loose");
        }
    }
}
