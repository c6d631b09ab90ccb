/*
 * Drives the management API end to end through one signed-in client that Post creates on first use
 * and then reuses. Every successful POST counts as a change in _rebuilds. WaitForBus waits until
 * the service log, which LogTo points at a file in the configuration folder, shows that many
 * restart lines, then checks the log for errors and the source's status. The helpers wrap the
 * Providers, Consumers and Notifications routes and return the new object's id through P. The
 * restart test swaps in a second factory and client mid-test and resets the count with a new log
 * file.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using NotificationService.Core.Contracts;
using Xunit;
using static System.Net.HttpStatusCode;

namespace NotificationService.Tests
{
    public class ManagementApiTests : IDisposable
    {
        private const string Analytics = "NetVideo.Analytics";
        /// <summary>
        /// Lists the stored sources of the analytics provider; the array length is the source
        /// count.
        /// </summary>
        private const string Sources = "Providers/GetSettings?descriptor=NetVideo.Analytics&objectType=Source";
        /// <summary>
        /// Kept as raw text so the channel theory can compare the stored settings with it character
        /// for character.
        /// </summary>
        private const string EmailSettings = "{\"Server\":{\"SmtpServer\":\"127.0.0.1\",\"SmtpPort\":25,\"UseSSL\":false,\"Login\":\"m\",\"Password\":\"c210cC1wdw==\"},"
            + "\"From\":{\"Email\":\"ns@x.org\",\"Name\":\"NS\"},\"Subject\":\"S\",\"To\":{\"Email\":\"g@x.org\",\"Name\":\"G\"},\"Copies\":null}";
        /// <summary>
        /// Base64 of the SHA-1 hash of s3cret, the form in which the Identity routes take a
        /// password.
        /// </summary>
        private static readonly string NewHash = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes("s3cret")));
        /// <summary>
        /// The TimeInterval that every channel is added or changed with.
        /// </summary>
        private static readonly object Minute = new { TimeSpan = "00:01:00" };

        private readonly ServiceFactory _factory = new();
        private HttpClient _c;
        private string _log;
        /// <summary>
        /// Successful POSTs since the current log file was set; WaitForBus waits for at least this
        /// many restart lines.
        /// </summary>
        private int _rebuilds;

        /// <summary>
        /// The log settings must be in place before the host is first built, either by the first
        /// client or by the first Services access.
        /// </summary>
        public ManagementApiTests() => LogTo(_factory, "service.log");

        public void Dispose() => _factory.Dispose();

        [Fact]
        public async Task Pass_replaces_the_admin_password_for_a_signed_in_caller_only()
        {
            var anonymous = _factory.CreateClient();
            // An anonymous caller is refused, so only the authorized call that follows can change
            // the password.
            Assert.Equal(Unauthorized, (await anonymous.PutAsJsonAsync("api/Identity/Pass", new { Password = NewHash })).StatusCode);
            var client = await _factory.CreateAuthorizedClient();

            Assert.Equal(OK, (await client.PutAsJsonAsync("api/Identity/Pass", new { Password = NewHash })).StatusCode);

            // Once the new hash is set, the old hash no longer yields a token;
            // CreateAuthorizedClient throws if NewHash fails to sign in.
            var old = await anonymous.PostAsJsonAsync("api/Identity/Token", new { Username = "admin", Password = ServiceFactory.EmptyPasswordHash });
            Assert.Equal(Unauthorized, old.StatusCode);
            await _factory.CreateAuthorizedClient(NewHash);
        }

        [Fact]
        public async Task Servers_and_sources_are_managed()
        {
            Assert.Equal($"[\"{Analytics}\"]", P(await Get("Providers/GetProviderTypes")));
            var e1 = await EndPoint("one");
            var e2 = await EndPoint("two");
            var s1 = await AddSource("Gate", e1);
            var s2 = await AddSource("Lobby", e2);

            Assert.Equal(2, (await Get($"Providers/GetSettings?descriptor={Analytics}&objectType=EndPoint")).GetArrayLength());
            Assert.Equal(e2, await Setting("Source", s2, "EndPointId"));
            var channels = new[] { new { Channel = 2, Events = new[] { "Fire", "MotionDetection" } } };
            // Update rewrites every setting of s2: a new name, endpoint e1, and channel 2 with
            // other events.
            await Provider("Update", new { Type = "Source", Id = s2, Settings = new { Name = "Hall", EndPointId = e1, Channels = channels } });
            await Post("Providers/Rename", new { Descriptor = Analytics, Id = s1, Name = "Main gate" });

            var all = (await Get("Providers/GetAllProviders")).EnumerateArray().Select(p => P(p, "Name") + ":" + string.Join(",", p.GetProperty("Icons").EnumerateArray()));
            // Icons follow each source's events in order, each name followed by Detector, so
            // Motion and CrossLine give MotionDetector,CrossLineDetector. The providers are
            // expected in creation order under their current names.
            Assert.Equal("Main gate:MotionDetector,CrossLineDetector|Hall:FireDetector,MotionDetectionDetector", string.Join("|", all));
            await Provider("Remove", new { Type = "Source", Id = s2 });
            Assert.Equal(1, (await Get(Sources)).GetArrayLength());
        }

        [Theory]
        [InlineData("Other", "Source", "Descriptor 'Other' not found")]
        [InlineData(Analytics, "Camera", "Object type 'Camera' is not specified")]
        [InlineData(Analytics, "Source", "EndPoint 'nope' not found")]
        public async Task Adding_with_an_unknown_kind_or_server_is_refused(string descriptor, string type, string message)
        {
            // The same body is sent in all three cases, so the message shows which check refuses
            // it first. An unknown descriptor or object type is reported ahead of the unknown
            // endpoint nope.
            var error = await Post("Providers/Add", new { Descriptor = descriptor, Data = new { Type = type, Settings = new { Name = "Ghost", EndPointId = "nope" } } }, BadRequest);

            Assert.Equal(message, P(error, "Message"));
        }

        [Fact]
        public async Task Passwords_are_stored_protected()
        {
            var protector = _factory.Services.GetRequiredService<IPasswordProtectionService>();
            var endPoint = await EndPoint("one");
            var source = await AddSource("Gate", endPoint);
            await Link(source, await AddConsole("Screen"));
            // An Email channel is added so that its stored password can be read back from
            // Email.config below.
            await Consumer("Add", "Email", null, "Guards", JsonDocument.Parse(EmailSettings).RootElement);
            // The endpoint was added with the base64 of one, and the stored value must decode back
            // to it through the protector.
            Assert.Equal("one", protector.Decode(await Setting("EndPoint", endPoint, "Password")));

            await EndPoint("two", endPoint);

            Assert.Equal("two", protector.Decode(await Setting("EndPoint", endPoint, "Password")));
            var email = JsonDocument.Parse(File.ReadAllText(Path.Combine(_factory.ConfigFolder, "Email.config"))).RootElement;
            Assert.Equal("smtp-pw", protector.Decode(P(email, "Destinations", 0, "Settings", "Server", "Password")));
            // Six successful changes were made in this test, so the wait expects six restart
            // lines.
            await WaitForBus(source);
        }

        [Fact]
        public async Task Removing_a_server_takes_its_sources_and_links()
        {
            var e1 = await EndPoint("one");
            var s1 = await AddSource("Gate", e1);
            var s2 = await AddSource("Lobby", await EndPoint("two"));
            var screen = await AddConsole("Screen");
            await Link(s1, screen);
            var kept = await Link(s2, screen);

            // Removing e1 must take s1 and the link from s1 with it, leaving s2 and its link.
            await Provider("Remove", new { Type = "EndPoint", Id = e1 });

            Assert.Equal(s2, P((await Get(Sources)).EnumerateArray().Single(), "Id"));
            Assert.Equal(kept, P((await Get("Notifications/GetLinks")).EnumerateArray().Single(), "Id"));
        }

        [Theory]
        [InlineData("Console", "{\"Color\":\"Green\"}")]
        [InlineData("Logs", "{\"Repository\":\"gate\"}")]
        [InlineData("Email", EmailSettings)]
        [InlineData("Telegram", "{\"BotToken\":\"1:abc\",\"TelegramUsers\":[{\"Id\":42,\"IsActive\":true}]}")]
        public async Task Channels_of_each_kind_are_managed(string kind, string settings)
        {
            Assert.Contains($"\"{kind}\"", P(await Get("Consumers/GetConsumersTypes")));
            var json = JsonDocument.Parse(settings).RootElement;
            // Two channels of the kind exist, so the count of 2 below also shows that Update added
            // none.
            var id = P(await Consumer("Add", kind, null, "First", json));
            await Consumer("Add", kind, null, "Second", json);

            await Consumer("Update", kind, id, "Updated", json);
            Assert.Equal(2, (await Get($"Consumers/GetSettings?descriptor={kind}")).GetArrayLength());
            var setting = await Get($"Consumers/GetSetting?descriptor={kind}&id={id}");
            // The stored settings come back as the exact input text, so property order and
            // formatting must survive the round trip.
            Assert.Equal("Updated" + settings, P(setting, "Name") + P(setting, "Settings"));

            await Consumer("Rename", kind, id, "Renamed");
            // The Descriptor, Id, Name order inside each entry is part of what is matched.
            Assert.Contains($"{{\"Descriptor\":\"{kind}\",\"Id\":\"{id}\",\"Name\":\"Renamed\"}}", P(await Get("Consumers/GetAllConsumers")));
            await Consumer("Remove", kind, id);
            Assert.DoesNotContain(id, P(await Get("Consumers/GetAllConsumers")));
        }

        [Fact]
        public async Task Links_join_sources_to_channels()
        {
            var endPoint = await EndPoint("one");
            var gate = await AddSource("Gate", endPoint);
            var lobby = await AddSource("Lobby", endPoint);
            var screen = await AddConsole("Screen");
            var first = await Link(gate, screen);
            var second = await Link(lobby, screen);

            // A second link between the same source and channel is refused, as is a link naming an
            // unknown source or channel; the link count stays at 2.
            await Link(gate, screen, BadRequest);
            await Link("nope", screen, BadRequest);
            await Link(gate, "nope", BadRequest);
            Assert.Equal(2, (await Get("Notifications/GetLinks")).GetArrayLength());
            var detail = await Get($"Notifications/GetLinkDetail?id={first}");
            Assert.Equal("Gate/Green", P(detail, "SourceSettings", "Name") + "/" + P(detail, "TargetSettings", "Color"));
            var byProvider = await Get($"Notifications/GetLinksByProvider?descriptor={Analytics}&id={gate}");
            Assert.Equal("1:Gate->Screen", byProvider.GetArrayLength() + ":" + P(byProvider, 0, "SourceName") + "->" + P(byProvider, 0, "TargetName"));
            var byConsumer = await Get($"Notifications/GetLinksByConsumer?descriptor=Console&id={screen}");
            Assert.Equal("Gate,Lobby", string.Join(",", byConsumer.EnumerateArray().Select(p => P(p, "SourceName"))));
            await WaitForBus(gate);

            await Post("Notifications/Unlink", new { LinkId = second });
            await Post("Notifications/Unlink", new { LinkId = second }, BadRequest);
            // Removing the channel also removes its remaining link, the one from gate, so no links
            // are left.
            await Consumer("Remove", "Console", screen);
            Assert.Equal(0, (await Get("Notifications/GetLinks")).GetArrayLength());
        }

        [Fact]
        public async Task Settings_survive_a_restart()
        {
            var source = await AddSource("Gate", await EndPoint("one"));
            var link = await Link(source, await AddConsole("Screen"));
            // The password change goes through the client directly, not through Post, so it is not
            // counted as a change.
            await _c.PutAsJsonAsync("api/Identity/Pass", new { Password = NewHash });
            await WaitForBus(source);
            // The first service stops before a second host starts on the same configuration
            // folder.
            _factory.Dispose();

            using var restarted = new ServiceFactory(_factory.ConfigFolder);
            LogTo(restarted, "restarted.log");
            // Only the new hash can sign in, which shows the changed password was kept as well.
            _c = await restarted.CreateAuthorizedClient(NewHash);

            Assert.Equal("Gate", await Setting("Source", source, "Name"));
            Assert.Equal(link, P(await Get("Notifications/GetLinks"), 0, "Id"));
            // LogTo reset the count, so this wait only checks the new log for errors and the
            // source status.
            await WaitForBus(source);
        }

        private void LogTo(ServiceFactory factory, string name)
        {
            factory.Settings["Serilog:WriteTo:1:Name"] = "File";
            // For the restarted factory this is the same folder, since that factory was created on
            // _factory's folder. A new log file starts with no restart lines, so the count
            // restarts at zero with it.
            factory.Settings["Serilog:WriteTo:1:Args:path"] = _log = Path.Combine(_factory.ConfigFolder, name);
            _rebuilds = 0;
        }

        // Follows names and indexes; a string comes back as its value, anything else as JSON.
        private static string P(JsonElement e, params object[] path) =>
            path.Aggregate(e, (x, key) => key is int i ? x[i] : x.GetProperty((string)key)).ToString();

        /// <summary>
        /// A null body turns Post into a GET, so reads never count as changes.
        /// </summary>
        private Task<JsonElement> Get(string url) => Post(url, null);

        // A body makes it a POST, a change that rebuilds the bus when it goes through.
        private async Task<JsonElement> Post(string url, object body, HttpStatusCode expected = OK)
        {
            // The client is created lazily, so a test may replace it with another factory's
            // client, as the restart test does.
            _c ??= await _factory.CreateAuthorizedClient();
            // A fresh JsonSerializerOptions keeps property names as written (Descriptor, Data and
            // so on), whereas the web defaults of PostAsJsonAsync would send them in camelCase.
            var response = body == null ? await _c.GetAsync("api/" + url) : await _c.PostAsJsonAsync("api/" + url, body, new JsonSerializerOptions());
            // Only a POST that succeeds counts; a refused one, as in the BadRequest cases, gives
            // no restart to wait for.
            _rebuilds += body != null && response.IsSuccessStatusCode ? 1 : 0;
            var text = await response.Content.ReadAsStringAsync();
            // The response text is the assertion message, so a wrong status shows what the service
            // said.
            Assert.True(expected == response.StatusCode, text);
            return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
        }

        private Task<JsonElement> Provider(string action, object data) => Post("Providers/" + action, new { Descriptor = Analytics, Data = data });

        /// <summary>
        /// Reads one property of a stored object's Settings; passwords come back in their stored,
        /// protected form.
        /// </summary>
        private async Task<string> Setting(string type, string id, string name) =>
            P(await Get($"Providers/GetSetting?descriptor={Analytics}&objectType={type}&id={id}"), "Settings", name);

        // Adds a server, or updates the one with the id given.
        private async Task<string> EndPoint(string password, string id = null) => P(await Provider(id == null ? "Add" : "Update",
            new { Type = "EndPoint", Id = id, Settings = new { Address = "http://127.0.0.1:1", Login = "op", Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) } }));

        private async Task<string> AddSource(string name, string endPoint) => P(await Provider("Add", new { Type = "Source", Settings = new { Name = name, EndPointId = endPoint,
            Channels = new[] { new { Channel = 1, Events = new[] { "Motion", "CrossLine" } } }, Filters = new[] { new { Type = "LineCrossedIn", Condition = new { Lines = new[] { new { Index = 0 } } } } } } }));

        /// <summary>
        /// Every console channel is green, and the link detail test expects that color back.
        /// </summary>
        private async Task<string> AddConsole(string name) => P(await Consumer("Add", "Console", null, name, new { Color = "Green" }));

        /// <summary>
        /// Id is null for Add, and the id that Add returns is read from the response with P.
        /// </summary>
        private Task<JsonElement> Consumer(string action, string kind, string id, string name = null, object settings = null) =>
            Post("Consumers/" + action, new { Descriptor = kind, Id = id, Name = name, TimeInterval = Minute, Settings = settings });

        /// <summary>
        /// Links always go to a Console channel. When a non-OK status is expected, the refusal
        /// body's text is returned instead of an id.
        /// </summary>
        private async Task<string> Link(string source, string console, HttpStatusCode expected = OK) =>
            P(await Post("Notifications/Link", new { ProviderDescriptor = Analytics, ProviderId = source, ConsumerDescriptor = "Console", ConsumerId = console }, expected));

        private string ReadLog()
        {
            // ReadWrite sharing lets this read the file while the service's logger holds it open.
            // OpenOrCreate makes a log that has not been written yet read as empty.
            using var log = new FileStream(_log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(log).ReadToEnd();
        }

        /// <summary>
        /// Waits until the worker has ended one restart per change, then checks the log holds no error and the bus runs the source.
        /// </summary>
        private async Task WaitForBus(string source)
        {
            string text;
            // Polls every 100 ms for up to 100 rounds, about ten seconds, until the log has one
            // restart line per counted change, whether the restart succeeded or failed. After
            // EndPoint, AddSource, AddConsole and Link that is four lines.
            for (var i = 0; Regex.Matches(text = ReadLog(), "Service restarted|System restart failed").Count < _rebuilds && i < 100; i++)
                await Task.Delay(100);

            // Any error or fatal entry anywhere in the current log fails the test, including one
            // left by an earlier change.
            Assert.DoesNotMatch(@"\[(ERR|FTL)\]", text);
            // Single fails if the source is missing from the statuses, and its state may be
            // anything except Off.
            var status = (await Get("Status/GetStatuses")).GetProperty("Providers").EnumerateArray().Single(p => P(p, "Id") == source);
            Assert.NotEqual("Off", P(status, "Status", "State"));
        }
    }
}
