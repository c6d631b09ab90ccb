/*
 * Checks the analytics Explore queries and the provider status against a separately running
 * analytics server process. Each test builds its own service through ServiceFactory, signs in and
 * registers that server as an endpoint. It then asks Providers/Explore about the endpoint, so
 * every answer comes from the server's data file. The status test instead links a source to a
 * console channel and watches the source's state change when the server process is killed
 * mid-test.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace NotificationService.Tests
{
    /// <summary>
    /// The analytics Explore queries and the source status, answered from the stand-in's data.
    /// </summary>
    public class ExploreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts its own server process on
        /// its own port and its own service with an empty configuration folder.
        /// </summary>
        private readonly HostProcess _server = HostProcess.AnalyticsServer();
        private readonly ServiceFactory _factory = new();

        public void Dispose()
        {
            _factory.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Every query is sent with the analytics descriptor. The query object carries Type and,
        /// for every kind except EndPoints, the endpoint id.
        /// </summary>
        private static Task<string> Explore(HttpClient client, object query) =>
            client.Post("Providers/Explore", new { Descriptor = Api.Analytics, Query = query });

        /// <summary>
        /// Parsing and reserializing drops whitespace, so two JSON texts compare equal when their
        /// values and property order match, whatever their formatting.
        /// </summary>
        private static string Json(string text) => JsonSerializer.Serialize(JsonDocument.Parse(text));

        [Fact]
        public async Task Each_query_kind_is_answered_from_the_servers_data()
        {
            var client = await _factory.CreateAuthorizedClient();
            var id = await client.AddEndPoint(_server.Url);
            // Merges the properties of more with Type and EndPointId into one dictionary. For
            // Query("Persones", new { Id = "p2" }) the body is { Id: p2, Type: Persones,
            // EndPointId: id }, and a Type or EndPointId inside more would be overwritten.
            Task<string> Query(string type, object more = null)
            {
                var query = JsonSerializer.SerializeToElement(more ?? new { }).EnumerateObject()
                    .ToDictionary(p => p.Name, p => (object)p.Value);
                query["Type"] = type;
                query["EndPointId"] = id;
                return Explore(client, query);
            }

            Assert.Contains(id, await Explore(client, new { Type = "EndPoints" }));
            var channels = await Query("Channels");
            Assert.Contains("\"Name\":\"Lobby\"", channels);
            Assert.DoesNotContain("Warehouse", channels);
            Assert.Contains("\"EventTypes\":[\"CrossLineDetection\",\"CrossLineDetectionBegin\",\"CrossLineDetectionEnd\"]", channels);
            Assert.Equal(2, JsonDocument.Parse(await Query("Persones")).RootElement.GetArrayLength());
            Assert.Contains("\"FullName\":\"Anna Smirnova\"", await Query("Persones", new { Id = "p2" }));
            // An unknown person id reaches the caller as an HttpRequestException whose StatusCode
            // is 400, not as an empty answer.
            var unknown = await Assert.ThrowsAsync<HttpRequestException>(() => Query("Persones", new { Id = "nobody" }));
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal(Json("""[{"Id":"staff","Name":"Staff"},{"Id":"visitors","Name":"Visitors"}]"""), Json(await Query("PersonesGroups")));
            Assert.Contains("\"Model\":\"Lada Vesta\"", await Query("Cars"));
            Assert.Contains("\"Groups\":[{\"Id\":\"white\",\"Name\":\"White list\"}]", await Query("Cars", new { Id = "c1" }));
            Assert.Contains("Black list", await Query("CarsGroups"));
            Assert.Contains("\"Id\":\"c2\"", await Query("FindNumber", new { Number = "X777XX99" }));
            // A number with no match answers with the JSON literal null, not an empty list or an
            // error.
            Assert.Equal("null", await Query("FindNumber", new { Number = "NONE" }));
            // The same two channels are asked for in all three queries below, and each result is
            // compared whole, so order and every Channel/Index pair matter.
            var channelsOneTwo = new { Channels = new[] { 1, 2 } };
            Assert.Equal(Json("""[{"Channel":1,"Index":0},{"Channel":1,"Index":1}]"""), Json(await Query("CrossingLines", channelsOneTwo)));
            Assert.Equal(Json("""[{"Channel":1,"Index":0}]"""), Json(await Query("IntrusionAreas", channelsOneTwo)));
            Assert.Equal(Json("""[{"Channel":2,"Index":0},{"Channel":2,"Index":1}]"""), Json(await Query("ActivityZones", channelsOneTwo)));
        }

        [Fact]
        public async Task A_wrong_server_password_fails_the_query_with_a_message()
        {
            var client = await _factory.CreateAuthorizedClient();
            // The endpoint is stored with a password the server rejects; the failure only shows
            // once a query reaches the server.
            var id = await client.AddEndPoint(_server.Url, "wrong");

            var error = await Assert.ThrowsAsync<HttpRequestException>(() => Explore(client, new { Type = "PersonesGroups", EndPointId = id }));

            // The server's 401 is expected to appear in the error message the service passes back.
            Assert.Contains("401", error.Message);
        }

        [Fact]
        public async Task A_linked_source_reports_ok_and_failed_while_its_server_is_down()
        {
            var client = await _factory.CreateAuthorizedClient();
            var source = await client.AddSource(new { Name = "Gate", EndPointId = await client.AddEndPoint(_server.Url), Channels = new[] { new { Channel = 1, Events = new[] { "Motion" } } } });
            await client.Link(source, "Console", await client.AddChannel("Console", "Screen", new { Color = "Green" }));
            async Task<string> State() => (await client.Get("Status/GetStatuses")).GetProperty("Providers")[0].GetProperty("Status").GetProperty("State").GetString();

            HostProcess.WaitUntil(() => State().Result == "Ok");
            // Killing the server process while the service keeps running is what must turn the
            // state from Ok to Failed; WaitUntil gives up after its default 30 seconds.
            _server.Dispose();

            HostProcess.WaitUntil(() => State().Result == "Failed");
        }
    }
}
