using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANDANIX.Module.Dashboard.Tests
{
    internal static class ApiClient
    {
        /// <summary>
        /// POSTs the body as JSON to api/dashboard/{action} and reads the answer, which errors too give with HTTP 200.
        /// </summary>
        public static async Task<JObject> PostAsync(this HttpClient client, string action, object? body = null)
        {
            var response = await client.PostAsync("api/dashboard/" + action,
                new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
