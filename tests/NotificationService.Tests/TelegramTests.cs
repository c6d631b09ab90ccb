/*
 * Exercises the Telegram channel kind against two processes: a Bot API server, which the service
 * reaches through the TelegramApiUrl setting, and the analytics server whose events feed a linked
 * source. Sent asks the Bot API server which requests it recorded for the test token and keeps
 * only those for one chat, so each test checks messages per chat. SetUp builds the chain of
 * endpoint, source, Telegram channel and link. The event tests then raise motion on channel 1 and
 * wait for the channel state or for the recorded messages.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace NotificationService.Tests
{
    /// <summary>
    /// The Telegram Explore queries and Telegram channels, through the Bot API stand-in.
    /// </summary>
    public class TelegramTests : IDisposable
    {
        private const string Token = "424242:AAGateWatchToken";
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6, 0xFF, 0xD9 };
        private readonly HostProcess _telegram = HostProcess.TelegramBotApi();
        private readonly HostProcess _server = HostProcess.AnalyticsServer();
        private readonly ServiceFactory _factory = new();
        private HttpClient _client;

        /// <summary>
        /// Set in the constructor, before the first client builds the service's host.
        /// </summary>
        public TelegramTests() => _factory.Settings["TelegramApiUrl"] = _telegram.Url;

        public void Dispose()
        {
            _factory.Dispose();
            _server.Dispose();
            _telegram.Dispose();
        }

        private async Task<JsonElement> Explore(object query) =>
            JsonSerializer.Deserialize<JsonElement>(await _client.Post("Consumers/Explore", new { Descriptor = "Telegram", Query = query }));

        private async Task<JsonElement[]> Sent(long chat)
        {
            using var http = new HttpClient();
            var sent = await http.GetFromJsonAsync<JsonElement>($"{_telegram.Url}/test/{Token}/sent");
            // chat_id is compared as a 64-bit number, since ids such as -1002000000002 do not fit
            // in an int.
            return sent.GetProperty("result").EnumerateArray().Where(m => m.GetProperty("chat_id").GetInt64() == chat).ToArray();
        }

        private async Task<string> ConsumerState() =>
            (await _client.Get("Status/GetStatuses")).GetProperty("Consumers")[0].GetProperty("Status").GetProperty("State").GetString();

        /// <summary>A Telegram channel of the given users linked to a source of motion on channel 1.</summary>
        private async Task SetUp(string interval, params object[] users)
        {
            _client = await _factory.CreateAuthorizedClient();
            var endPoint = await _client.AddEndPoint(_server.Url);
            var source = await _client.AddSource(new { Name = "Gate", EndPointId = endPoint, Channels = new[] { new { Channel = 1, Events = new[] { "Motion" } } } });
            // interval becomes the channel's TimeInterval; the test names rely on it as the wait
            // before sending.
            var channel = await _client.AddChannel("Telegram", "Guards", new { BotToken = Token, TelegramUsers = users }, new { TimeSpan = interval });
            await _client.Link(source, "Telegram", channel);
        }

        [Fact]
        public async Task Explore_names_the_bot_lists_and_describes_its_chats_sends_and_refuses_a_wrong_token()
        {
            _client = await _factory.CreateAuthorizedClient();
            using var http = new HttpClient();
            // Each chat sends /start to the bot first, so both chats are expected back from
            // GetStartedChannels in this order.
            foreach (var chat in new[] { 7001, -1002000000002 })
                (await http.PostAsJsonAsync($"{_telegram.Url}/test/{Token}/incoming", new { chat_id = chat, text = "/start" })).EnsureSuccessStatusCode();

            var me = await Explore(new { Type = "WhoAmI", Token });
            var started = await Explore(new { Type = "GetStartedChannels", Token });
            // The message is addressed by channel name but must be recorded under the numeric id
            // -1002000000002.
            var sent = await Explore(new { Type = "SendMessage", Token, Channel = "@gate_alerts", Message = "Shift starts" });
            var info = await Explore(new { Type = "GetChannelsInfo", Token, Chats = new[] { new { Id = -5002 } } });

            Assert.Equal("gate_watch_bot Gate Watch", $"{me.GetProperty("Username")} {me.GetProperty("Name")}");
            Assert.Equal(new[] { "7001 Oleg Petrov Private", "-1002000000002 Gate Alerts Channel" },
                started.EnumerateArray().Select(c => $"{c.GetProperty("Id")} {c.GetProperty("Name")} {c.GetProperty("Type")}"));
            Assert.True(sent.GetBoolean());
            Assert.Equal("Shift starts", (await Sent(-1002000000002)).Single().GetProperty("text").GetString());
            Assert.Equal("-5002 Night shift Group", $"{info[0].GetProperty("Id")} {info[0].GetProperty("Name")} {info[0].GetProperty("Type")}");
            // A token the server rejects makes WhoAmI answer false rather than fail the request.
            Assert.False((await Explore(new { Type = "WhoAmI", Token = "424242:WrongToken" })).GetBoolean());
        }

        [Fact]
        public async Task An_event_reaches_the_active_users_as_a_photo_with_its_caption_after_the_interval()
        {
            // A one-second interval; only the active user 7001 may receive anything.
            await SetUp("00:00:01", new { Id = 7001, IsActive = true }, new { Id = -5002, IsActive = false });

            await _server.Raise("MotionDetectedEvent", new { Event = "Motion", ChannelID = 1 }, Jpeg);
            HostProcess.WaitUntil(() => ConsumerState().Result == "Ok");

            var photo = (await Sent(7001)).Single();
            Assert.Equal("sendPhoto", photo.GetProperty("method").GetString());
            Assert.EndsWith("Gate [Main gate]: Motion detected\n", photo.GetProperty("caption").GetString());
            // The recorded file size must equal the nine bytes of the raised image, so the image
            // is sent unchanged.
            Assert.Equal(Jpeg.Length, photo.GetProperty("file_sizes")[0].GetInt32());
            Assert.Empty(await Sent(-5002));
        }

        [Fact]
        public async Task A_retry_after_a_failing_user_does_not_send_again_to_the_users_served()
        {
            // Both users are marked active; 4004 is the one whose send fails.
            await SetUp("00:00:01", new { Id = 7001, IsActive = true }, new { Id = 4004, IsActive = true });

            await _server.Raise("MotionDetectedEvent", new { Event = "Motion", ChannelID = 1 }, Jpeg);
            HostProcess.WaitUntil(() => Sent(7001).Result.Length == 1);
            // The first retry of the batch comes 5 s after the unknown chat 4004 failed it.
            await Task.Delay(TimeSpan.FromSeconds(8));

            // Eight seconds cover the first retry, and a single message for 7001 shows that the
            // retry skipped that user.
            Assert.Single(await Sent(7001));
        }

        [Fact]
        public async Task Ten_waiting_events_go_at_once_as_a_summary_and_an_album_of_ten()
        {
            // With a one-hour interval nothing is due by time during the test, so the two messages
            // must be triggered by the number of waiting events.
            await SetUp("01:00:00", new { Id = -1002000000002, IsActive = true });

            for (var i = 0; i < 11; i++)
                await _server.Raise("MotionDetectedEvent", new { Event = "Motion", ChannelID = 1 }, Jpeg);
            HostProcess.WaitUntil(() => Sent(-1002000000002).Result.Length == 2);

            var sent = await Sent(-1002000000002);
            // Splitting on the event line and subtracting one counts its occurrences: a text with
            // ten of them splits into eleven parts.
            Assert.Equal(10, sent[0].GetProperty("text").GetString().Split("Gate [Main gate]: Motion detected").Length - 1);
            // The second message is an album whose recorded photo count is ten, and every caption
            // names the event.
            Assert.Equal(10, sent[1].GetProperty("photos").GetInt32());
            Assert.All(sent[1].GetProperty("captions").EnumerateArray(), c => Assert.Contains("Motion detected", c.GetString()));
        }
    }
}
