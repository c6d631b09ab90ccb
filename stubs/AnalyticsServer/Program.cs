// Stand-in for the NetVideo analytics server (not available): serves the data file over the REST API the SDK
// stand-in calls (HTTP Basic auth) and relays events posted to POST /api/events (no auth) to open event streams.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;
using NetVideo.Analytics.SDK;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.AllowOutOfOrderMetadataProperties = true;
    o.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
});
var app = builder.Build();
var json = app.Services.GetRequiredService<IOptions<JsonOptions>>().Value.SerializerOptions;
var dataFile = app.Configuration["data"] ?? throw new ArgumentException("Usage: --data <data file.json>");
var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(dataFile), json);
foreach (var group in data.Cars.SelectMany(c => c.Groups))
    group.Name ??= data.CarGroups.FirstOrDefault(g => g.ID == group.ID)?.Name;
var basicAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{data.Login}:{data.Password}"));
var streams = new ConcurrentDictionary<Channel<string>, EventsStreamFilter>();

var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
    context.HttpContext.Request.Headers.Authorization == basicAuth ? await next(context) : Results.Unauthorized());
api.MapGet("/status", () => data.Status);
api.MapGet("/channels", () => data.Channels.Select(c => new AnalyticsChannelInfo
    { Index = c.Index, Name = c.Name, IsEnabled = c.IsEnabled, Detectors = c.Detectors }));
api.MapGet("/channels/{index:int}", (int index) => Found(data.Channels.FirstOrDefault(c => c.Index == index), $"channel {index}"));
api.MapGet("/persons", () => data.Persons);
api.MapGet("/persons/groups", () => data.PersonGroups);
api.MapGet("/persons/{id}", (string id) => Found(data.Persons.FirstOrDefault(p => p.PersonID == id), $"person {id}"));
api.MapGet("/cars", (string fields = null) =>
{
    var names = fields?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? [];
    bool Has(string name) => names.Length == 0 || names.Contains(name, StringComparer.OrdinalIgnoreCase);
    return data.Cars.Select(c => new GetCarProperties
    {
        ID = c.ID, Number = Has("Number") ? c.Number : null, Model = Has("Model") ? c.Model : null,
        Owner = Has("Owner") ? c.Owner : null, Groups = Has("Groups") ? c.Groups : [],
    });
});
api.MapGet("/cars/groups", () => data.CarGroups);
api.MapGet("/cars/find", (string number) =>
    Found(data.Cars.FirstOrDefault(c => string.Equals(c.Number, number, StringComparison.OrdinalIgnoreCase)), $"car number {number}"));
api.MapGet("/cars/{id}", (string id) => Found(data.Cars.FirstOrDefault(c => c.ID == id), $"car {id}"));

// The stream: one JSON line per event that the posted filter wants; ends when the client leaves or the server stops.
api.MapPost("/events/stream", async (EventsStreamFilter filter, HttpContext context) =>
{
    var queue = Channel.CreateUnbounded<string>();
    streams[queue] = filter;
    using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, app.Lifetime.ApplicationStopping);
    app.Logger.LogInformation("Event stream opened ({Count} open)", streams.Count);
    try
    {
        context.Response.ContentType = "application/x-ndjson";
        await context.Response.StartAsync(stop.Token);
        await foreach (var line in queue.Reader.ReadAllAsync(stop.Token))
        {
            await context.Response.WriteAsync(line + "\n", stop.Token);
            await context.Response.Body.FlushAsync(stop.Token);
        }
    }
    catch (OperationCanceledException) { }
    finally
    {
        streams.TryRemove(queue, out _);
        app.Logger.LogInformation("Event stream closed ({Count} open)", streams.Count);
    }
});

// Posts an event: {"Class":"LineCrossedInEvent","Event":{...},"SceneImage":"<base64>","SceneMediaType":"image/jpeg"}.
// Answers the number of streams it was sent to.
app.MapPost("/api/events", (EventPost post) =>
{
    var type = typeof(AnalyticsEvent).Assembly.GetType(typeof(AnalyticsEvent).Namespace + "." + post.Class);
    if (type == null || type.IsAbstract || !type.IsAssignableTo(typeof(AnalyticsEvent)) || post.Event.ValueKind != JsonValueKind.Object)
        return Results.BadRequest($"Unknown event class '{post.Class}' or no Event object");
    AnalyticsEvent ev;
    try { ev = (AnalyticsEvent)post.Event.Deserialize(type, json); }
    catch (JsonException e) { return Results.BadRequest(e.Message); }
    ev.Event ??= post.Class.EndsWith("Event") ? post.Class[..^5] : post.Class;
    if (ev.Timestamp == default)
        ev.Timestamp = DateTime.UtcNow;
    ev.ImageID = null; // object pictures are not supported; SceneID pairs the event with SceneImage
    ev.SceneID = post.SceneImage == null ? null : ev.SceneID ?? Guid.NewGuid().ToString("N");
    var line = JsonSerializer.Serialize(new { post.Class, Event = (object)ev, post.SceneImage, post.SceneMediaType }, json);
    var sent = 0;
    if (Enum.TryParse<EventType>(ev.Event, out var eventType))
        foreach (var (queue, filter) in streams)
            if (filter.ChannelFilters?.Any(c => c.ChannelID == ev.ChannelID && c.Events?.Any(e => e.EventType == eventType) == true) == true
                && queue.Writer.TryWrite(line))
                sent++;
    app.Logger.LogInformation("Event {Event} on channel {Channel} sent to {Sent} stream(s)", ev.Event, ev.ChannelID, sent);
    return Results.Ok(sent);
});

app.Run();

static IResult Found(object item, string what) => item == null ? Results.NotFound($"No {what}") : Results.Ok(item);

class ServerData
{
    public string Login { get; set; }
    public string Password { get; set; }
    public ServerStatus Status { get; set; }
    public List<AnalyticsChannel> Channels { get; set; } = [];
    public List<PersonData> Persons { get; set; } = [];
    public List<PersonGroup> PersonGroups { get; set; } = [];
    public List<GetCarProperties> Cars { get; set; } = [];
    public List<CarGroup> CarGroups { get; set; } = [];
}

record EventPost(string Class, JsonElement Event, byte[] SceneImage, string SceneMediaType);
