using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.Tests
{
    /// <summary>
    /// The REST calls a user makes to set up servers, sources, channels and links.
    /// </summary>
    public static class Api
    {
        public const string Analytics = "NetVideo.Analytics";

        public static async Task<string> Post(this HttpClient client, string path, object body)
        {
            // Null members are left out of the body, so optional arguments such as AddChannel's
            // TimeInterval are omitted rather than sent as null.
            var response = await client.PostAsJsonAsync("api/" + path, body, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{path}: {(int)response.StatusCode} {text}", null, response.StatusCode);
            return text.Length > 0 && text[0] == '"' ? JsonSerializer.Deserialize<string>(text)! : text;
        }

        public static Task<string> AddEndPoint(this HttpClient client, string address, string password = "admin") =>
            client.Post("Providers/Add", new { Descriptor = Analytics, Data = new { Type = "EndPoint", Settings = new { Address = address, Login = "admin", Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) } } });

        public static Task<string> AddSource(this HttpClient client, object settings) =>
            client.Post("Providers/Add", new { Descriptor = Analytics, Data = new { Type = "Source", Settings = settings } });

        public static Task<string> AddChannel(this HttpClient client, string descriptor, string name, object settings, object timeInterval = null, int maxSizeAttachment = 0) =>
            client.Post("Consumers/Add", new { Descriptor = descriptor, Name = name, TimeInterval = timeInterval, MaxSizeAttachment = maxSizeAttachment, Settings = settings });

        public static Task<string> Link(this HttpClient client, string sourceId, string descriptor, string channelId) =>
            client.Post("Notifications/Link", new { ProviderDescriptor = Analytics, ProviderId = sourceId, ConsumerDescriptor = descriptor, ConsumerId = channelId });

        public static async Task<JsonElement> Get(this HttpClient client, string path) =>
            await client.GetFromJsonAsync<JsonElement>("api/" + path);

        /// <summary>
        /// Posts an event to the analytics stand-in once a stream of the service listens.
        /// </summary>
        public static async Task Raise(this HostProcess server, string eventClass, object analyticsEvent, byte[] scene = null)
        {
            var body = new { Class = eventClass, Event = analyticsEvent, SceneImage = scene == null ? null : Convert.ToBase64String(scene) };
            // PostEvent gives 0 while no stream takes the event, so the post is retried every 200
            // ms. Because the check follows a failed post, i reaches 101 after 102 posts and about
            // 20 seconds, and the wait then throws.
            for (var i = 0; await server.PostEvent(body) == 0; i++)
            {
                if (i > 100)
                    throw new TimeoutException("No stream of the service listens to the analytics server: " + server.Output);
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Makes a change through the API and waits until the rebuilt bus has opened its event
        /// stream on the analytics stand-in.
        /// </summary>
        public static async Task<T> Rebuilding<T>(this HostProcess server, Func<Task<T>> change)
        {
            // Split yields one more piece than there are occurrences, which is enough for
            // comparing the counts before and after. Taking the count first keeps streams opened
            // earlier from satisfying the wait.
            int Opened() => server.Output.Split("Event stream opened").Length;
            var before = Opened();
            var result = await change();
            HostProcess.WaitUntil(() => Opened() > before);
            return result;
        }

        public static string ReadShared(string path)
        {
            if (!File.Exists(path))
                return "";
            // FileShare.ReadWrite lets a log be read while the service holds it open for writing.
            // A missing file reads as empty, so polling callers simply keep waiting.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }
    }
}
