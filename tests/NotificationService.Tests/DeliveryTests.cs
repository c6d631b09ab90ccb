using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Xunit;

namespace NotificationService.Tests
{
    /// <summary>
    /// Events from the analytics stand-in through the worker's bus to the channels.
    /// </summary>
    public class DeliveryTests : IDisposable
    {
        /// <summary>
        /// The array is nine bytes long, so the mail test's attachment limit of 2 * Jpeg.Length is
        /// 18 bytes.
        /// </summary>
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

        /// <summary>
        /// The Logs channel's Repository setting names a folder under the service's config folder,
        /// which holds messages.log and the saved scene images.
        /// </summary>
        private string LogFolder(string repository) => Path.Combine(_factory.ConfigFolder, "Logs", repository);

        private string Log(string repository) => Api.ReadShared(Path.Combine(LogFolder(repository), "messages.log"));

        /// <summary>
        /// A source of channels 1 and 2 linked to a Logs channel writing to the repository.
        /// </summary>
        private async Task<string> SetUp(string repository, params object[] filters)
        {
            _client = await _factory.CreateAuthorizedClient();
            var endPoint = await _client.AddEndPoint(_server.Url);
            // Only these channel and event pairs are subscribed. Later tests rely on ObjectLeft
            // and channel 3 being absent, and on Face being listed for channel 1.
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
            // Linking makes the service rebuild its bus, so Rebuilding waits for the new event
            // stream before any event is raised.
            await _server.Rebuilding(() => _client.Link(_sourceId, "Logs", channel));
            return channel;
        }

        private Task Raise(string eventClass, object analyticsEvent, byte[] scene = null) => _server.Raise(eventClass, analyticsEvent, scene);

        /// <summary>The marker event, raised last: once it is logged, every earlier event has been handled.</summary>
        private async Task<string> LogAfterMarker(string repository)
        {
            await Raise("MotionDetectedEvent", new { Event = "Motion", ChannelID = 2 });
            // The marker is channel 2 motion, and the wait matches any "Motion detected" line. A
            // test must not raise another motion event it expects to be dropped, or the wait could
            // pass early.
            HostProcess.WaitUntil(() => Log(repository).Contains("Motion detected"));
            return Log(repository);
        }

        private async Task<string> AddEmailChannel(int smtpPort, string interval, int maxSizeAttachment)
        {
            var channel = await _client.AddChannel("Email", "Guards", new
            {
                Server = new { SmtpServer = "127.0.0.1", SmtpPort = smtpPort, UseSSL = false, Login = "bot", Password = Convert.ToBase64String("secret"u8.ToArray()) },
                From = new { Email = "bot@example.org", Name = "Bot" },
                To = new { Email = "guard@example.org", Name = "Guard" },
                Copies = new[] { new { Email = "chief@example.org", Name = "Chief" } },
                Subject = "Gate events"
            }, new { TimeSpan = interval }, maxSizeAttachment);
            await _server.Rebuilding(() => _client.Link(_sourceId, "Email", channel));
            return channel;
        }

        private async Task<string> ChannelState(string id)
        {
            var statuses = await _client.Get("Status/GetStatuses");
            return statuses.GetProperty("Consumers").EnumerateArray().Single(p => p.GetProperty("Id").GetString() == id)
                .GetProperty("Status").GetProperty("State").GetString();
        }

        [Fact]
        public async Task Events_waiting_in_an_email_channel_reach_the_smtp_server_as_one_mail()
        {
            using var smtp = HostProcess.SmtpServer();
            await SetUp("mail");
            // An hour's interval keeps the timer from sending during the test, so the one mail
            // awaited after the rename does not come from a timer tick.
            var channel = await AddEmailChannel(smtp.Port, "01:00:00", 2 * Jpeg.Length);

            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 1 }, Jpeg);
            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 2 }, Jpeg);
            await Raise("FaceIdentifiedEvent", new { Event = "FaceIdentified", ChannelID = 2, PersonID = "p2" }, Jpeg);
            await LogAfterMarker("mail");
            await _client.Post("Consumers/Rename", new { Descriptor = "Email", Id = channel, Name = "Guards" });
            HostProcess.WaitUntil(() => smtp.Output.Contains("END MESSAGE"));

            var mail = smtp.Output;
            // Splitting on the end marker and dropping the tail leaves one piece per mail. The
            // test thus expects exactly one mail carrying all four events, the marker included.
            Assert.Single(mail.Split("END MESSAGE").SkipLast(1));
            Assert.Contains("From: Bot <bot@example.org>", mail);
            Assert.Contains("To: Guard <guard@example.org>", mail);
            Assert.Contains("Cc: Chief <chief@example.org>", mail);
            Assert.Contains("Subject: Gate events", mail);
            // Gate is the source name; Main gate and Lobby are the names the service shows for
            // channels 1 and 2, and p2 appears by the person's name rather than the id.
            Assert.Contains("Gate [Main gate]: Line 1 crossed in", mail);
            Assert.Contains("Gate [Main gate]: Line 2 crossed in", mail);
            Assert.Contains("Gate [Lobby]: Face identified: Anna Smirnova", mail);
            Assert.Contains("Gate [Lobby]: Motion detected", mail);
            // Three 9-byte scenes were raised, but two attachments are expected under the 18-byte
            // limit.
            Assert.Equal(2, mail.Split("Content-Disposition: attachment").Length - 1);
        }

        [Fact]
        public async Task An_email_channel_sends_by_its_timer_and_fails_when_the_smtp_server_is_down()
        {
            await SetUp("down");
            // Nothing is expected to listen on a free port, so the one-second timer's send fails
            // and the channel's state must turn Failed.
            var channel = await AddEmailChannel(HostProcess.FreePort(), "00:00:01", 0);

            await LogAfterMarker("down");

            // .Result blocks, because WaitUntil takes a synchronous condition.
            HostProcess.WaitUntil(() => ChannelState(channel).Result == "Failed");
        }

        [Fact]
        public async Task An_email_channel_without_ssl_starts_tls_where_the_server_offers_it()
        {
            var certificate = Path.Combine(_factory.ConfigFolder, "smtp.pem");
            var key = Path.Combine(_factory.ConfigFolder, "smtp.key");
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                File.WriteAllText(certificate, request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)).ExportCertificatePem());
                File.WriteAllText(key, rsa.ExportPkcs8PrivateKeyPem());
            }
            using var smtp = HostProcess.SmtpServer($"-d --tlscert \"{certificate}\" --tlskey \"{key}\"");
            await SetUp("tls");
            await AddEmailChannel(smtp.Port, "00:00:01", 0);

            await LogAfterMarker("tls");

            HostProcess.WaitUntil(() => smtp.Output.Contains(">> b'STARTTLS'"));
            // The client must issue STARTTLS, and no MAIL FROM command may appear in the server's
            // output.
            Assert.DoesNotContain(">> b'MAIL FROM", smtp.Output);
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
            // Only the marker may produce a motion line, which shows the channel 3 motion was
            // dropped.
            Assert.Single(log.Split('\n'), l => l.Contains("Motion detected"));
            Assert.DoesNotContain("Object left", log);
            // The scene is saved beside the log under a name ending in the event type, byte for
            // byte as raised.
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
        public async Task A_filter_of_an_unlisted_type_is_stored_and_filters_nothing()
        {
            // A filter of unknown type is kept in the settings in its given order, while the
            // LineCrossedIn filter after it still applies.
            await SetUp("unlisted", new { Type = "LineCrossedSideways", Condition = new { Lines = Array.Empty<object>() } },
                new { Type = "LineCrossedIn", Condition = new { Exclude = false, Lines = new[] { new { Channel = 1, Index = 1 } } } });

            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 1 });
            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 2 });
            var log = await LogAfterMarker("unlisted");

            Assert.Contains("Line 1 crossed in", log);
            Assert.DoesNotContain("Line 2 crossed in", log);
            var filters = (await _client.Get($"Providers/GetSetting?descriptor={Api.Analytics}&objectType=Source&id={_sourceId}")).GetProperty("Settings").GetProperty("Filters");
            Assert.Equal("LineCrossedSideways LineCrossedIn", string.Join(" ", filters.EnumerateArray().Select(f => f.GetProperty("Type").GetString())));
        }

        [Fact]
        public async Task A_person_filter_passes_only_the_faces_of_that_person()
        {
            // Only faces of p2 pass. Its group ids staff and visitors are shown by their names,
            // Staff; Visitors.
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
            // Car zz with no groups exercises both fallbacks: an unknown owner and an empty group
            // list.
            await Raise("LicensePlateRecognitionEvent", new { Event = "LicensePlateRecognition", ChannelID = 1, CarID = "zz", Number = "B000BB00", Groups = Array.Empty<string>() });
            // Face is listed for channel 1 but gets no message of its own, so the generic line
            // with the source id and channel is expected.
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
            await _server.Rebuilding(() => _client.Link(_sourceId, "Logs", second));
            // This confirms the second channel receives events before the first link is removed.
            await LogAfterMarker("second");

            var links = await _client.Get("Notifications/GetLinksByConsumer?descriptor=Logs&id=" + first);
            // The first Logs channel has only the link SetUp made, so links[0] is that link.
            await _server.Rebuilding(() => _client.Post("Notifications/Unlink", new { LinkId = links[0].GetProperty("Id").GetString() }));
            await Raise("LineCrossedInEvent", new { Event = "LineCrossedIn", ChannelID = 1, LineID = 7 });
            HostProcess.WaitUntil(() => Log("second").Contains("Line 7"));

            Assert.DoesNotContain("Line 7", Log("first"));
        }
    }
}
