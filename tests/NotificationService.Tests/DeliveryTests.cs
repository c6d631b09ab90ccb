using System.Text.Json;
using Xunit;

namespace NotificationService.Tests
{
    /// <summary>
    /// Events from the analytics stand-in through the worker's bus to the channels.
    /// </summary>
    public class DeliveryTests : IDisposable
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
        private readonly HostProcess _server = HostProcess.AnalyticsServer();
        private readonly ServiceFactory _factory = new();
        private HttpClient _client;
        private string _sourceId;

        public void Dispose()
        {
            _factory.Dispose();
            _server.Dispose();
        }

        private string LogFolder(string repository) => Path.Combine(_factory.ConfigFolder, "Logs", repository);

        private string Log(string repository) => Api.ReadShared(Path.Combine(LogFolder(repository), "messages.log"));

        /// <summary>
        /// A source of channels 1 and 2 linked to a Logs channel writing to the repository.
        /// </summary>
        private async Task<string> SetUp(string repository, params object[] filters)
        {
            _client = await _factory.CreateAuthorizedClient();
            var endPoint = await _client.AddEndPoint(_server.Url);
            _sourceId = await _client.AddSource(new
            {
                Name = "Gate",
                EndPointId = endPoint,
                Channels = new[]
                {
                    new { Channel = 1, Events = new[] { "Motion", "LineCrossedIn", "LicensePlateRecognition", "Face" } },
                    new { Channel = 2, Events = new[] { "Motion", "FaceIdentified" } }
                },
                Filters = filters
            });
            var channel = await _client.AddChannel("Logs", "Journal", new { Repository = repository });
            await _client.Link(_sourceId, "Logs", channel);
            return channel;
        }

        private Task Raise(string eventClass, object analyticsEvent, byte[] scene = null) => _server.Raise(eventClass, analyticsEvent, scene);

        /// <summary>The marker event, raised last: once it is logged, every earlier event has been handled.</summary>
        private async Task<string> LogAfterMarker(string repository)
        {
            await Raise("MotionDetectedEvent", new { Event = "Motion", ChannelID = 2 });
            HostProcess.WaitUntil(() => Log(repository).Contains("Motion detected"));
            return Log(repository);
        }

        [Fact]
        public async Task Events_of_a_linked_source_reach_the_logs_channel_with_their_images()
        {
            await SetUp("gate");

            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 3 }, Jpeg);
            Assert.Equal(0, await _server.PostEvent(new { Class = "ObjectLeftEvent", Event = new { Event = "ObjectLeft", ChannelID = 1 } }));
            Assert.Equal(0, await _server.PostEvent(new { Class = "MotionDetectedEvent", Event = new { Event = "Motion", ChannelID = 3 } }));
            var log = await LogAfterMarker("gate");

            Assert.Contains("Line 3 crossed in (image file: ", log);
            Assert.Single(log.Split('\n'), l => l.Contains("Motion detected"));
            Assert.DoesNotContain("Object left", log);
            var image = Directory.GetFiles(LogFolder("gate"), "*_LineCrossedIn.jpg").Single();
            Assert.Equal(Jpeg, File.ReadAllBytes(image));
            var statuses = await _client.Get("Status/GetStatuses");
            Assert.Equal("Ok", statuses.GetProperty("Providers")[0].GetProperty("Status").GetProperty("State").GetString());
            Assert.Equal("Ok", statuses.GetProperty("Consumers")[0].GetProperty("Status").GetProperty("State").GetString());
        }

        [Theory]
        [InlineData(false, "Line 1 crossed in", "Line 2 crossed in")]
        [InlineData(true, "Line 2 crossed in", "Line 1 crossed in")]
        public async Task A_line_filter_lets_through_only_its_lines_or_with_exclude_only_the_others(bool exclude, string passed, string stopped)
        {
            await SetUp("lines", new { Type = "LineCrossedIn", Condition = new { Exclude = exclude, Lines = new[] { new { Channel = 1, Index = 1 } } } });

            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 1 });
            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 2 });
            var log = await LogAfterMarker("lines");

            Assert.Contains(passed, log);
            Assert.DoesNotContain(stopped, log);
        }

        [Fact]
        public async Task A_person_filter_passes_only_the_faces_of_that_person()
        {
            await SetUp("faces", new { Type = "FaceIdentifiedByPerson", Condition = new { Persones = new[] { "p2" } } });

            await Raise("FaceIdentifiedEvent", new { Event = "FaceIdentified", ChannelID = 2, PersonID = "p1", Groups = new[] { "staff" } });
            await Raise("FaceIdentifiedEvent", new { Event = "FaceIdentified", ChannelID = 2, PersonID = "p2", Groups = new[] { "staff", "visitors" } });
            var log = await LogAfterMarker("faces");

            Assert.Contains("Face identified: Anna Smirnova (groups: Staff; Visitors)", log);
            Assert.DoesNotContain("Sidorov", log);
        }

        [Fact]
        public async Task Plates_name_number_owner_and_groups_and_unknown_events_take_the_fallback()
        {
            await SetUp("plates");

            await Raise("LicensePlateRecognitionEvent", new { Event = "LicensePlateRecognition", ChannelID = 1, CarID = "c1", Number = "A123BC77", Groups = new[] { "white" } });
            await Raise("LicensePlateRecognitionEvent", new { Event = "LicensePlateRecognition", ChannelID = 1, CarID = "zz", Number = "B000BB00", Groups = Array.Empty<string>() });
            await Raise("AnalyticsEvent", new { Event = "Face", ChannelID = 1 });
            var log = await LogAfterMarker("plates");

            Assert.Contains("License plate recognized: A123BC77 ( owner: Ivan Petrovich Sidorov, groups: White list)", log);
            Assert.Contains("License plate recognized: B000BB00 ( owner: unknown owner, groups: )", log);
            Assert.Contains($"Unhandled Event Face from {_sourceId} (channel: 1)", log);
        }

        [Fact]
        public async Task Links_added_and_removed_while_running_take_effect_at_once()
        {
            var first = await SetUp("first");
            var second = await _client.AddChannel("Logs", "Second", new { Repository = "second" });
            await _client.Link(_sourceId, "Logs", second);
            await LogAfterMarker("second");

            var links = await _client.Get("Notifications/GetLinksByConsumer?descriptor=Logs&id=" + first);
            await _client.Post("Notifications/Unlink", new { LinkId = links[0].GetProperty("Id").GetString() });
            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 7 });
            HostProcess.WaitUntil(() => Log("second").Contains("Line 7"));

            Assert.DoesNotContain("Line 7", Log("first"));
        }
    }
}
