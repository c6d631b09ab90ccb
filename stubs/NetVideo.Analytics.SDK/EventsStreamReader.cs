// Stand-in for the NetVideo Analytics SDK (not available): reader of the analytics server's live event stream.
using System.Net.Http.Json;
using System.Text.Json;

namespace NetVideo.Analytics.SDK;

/// <summary>
/// Reads POST api/events/stream: one JSON object per line,
/// {"Class":"LineCrossedInEvent","Event":{...},"SceneImage":"base64","SceneMediaType":"image/jpeg"}.
/// Each event is raised first, then its scene picture (if any) with EventSceneImageID = the event's SceneID.
/// </summary>
public class EventsStreamReader(Uri server, ServerUser user, EventsStreamFilter filter)
{
    public event EventHandler<AnalyticsEvent> EventReceived;
    public event EventHandler<EventImage> EventImageReceived;

    /// <summary>Runs until cancelled (OperationCanceledException) or the connection fails or closes (exception).</summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, AnalyticServiceHttp.Url(server, "api/events/stream"))
        {
            Content = JsonContent.Create(filter, options: AnalyticServiceHttp.Json),
        };
        request.Headers.Authorization = AnalyticServiceHttp.Auth(user);
        using var response = await AnalyticServiceHttp.Http
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        await AnalyticServiceHttp.EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false));
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            var message = JsonSerializer.Deserialize<StreamLine>(line, AnalyticServiceHttp.Json);
            var type = typeof(AnalyticsEvent).Assembly.GetType(typeof(AnalyticsEvent).Namespace + "." + message.Class);
            if (type == null || type.IsAbstract || !type.IsAssignableTo(typeof(AnalyticsEvent)))
                type = typeof(AnalyticsEvent);
            var analyticsEvent = (AnalyticsEvent)message.Event.Deserialize(type, AnalyticServiceHttp.Json);
            EventReceived?.Invoke(this, analyticsEvent);
            if (message.SceneImage != null)
                EventImageReceived?.Invoke(this, new EventImage
                {
                    EventSceneImageID = analyticsEvent.SceneID,
                    MediaType = message.SceneMediaType ?? "image/jpeg",
                    Data = new ArraySegment<byte>(message.SceneImage),
                });
        }
        cancellationToken.ThrowIfCancellationRequested();
        throw new IOException($"The analytics server {server} closed the event stream");
    }

    private sealed class StreamLine
    {
        public string Class { get; set; }
        public JsonElement Event { get; set; }
        public byte[] SceneImage { get; set; }
        public string SceneMediaType { get; set; }
    }
}
