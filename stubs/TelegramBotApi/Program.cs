// Stand-in for the Telegram Bot API host (api.telegram.org, not reachable here): answers /bot{token}/{method} for the
// bots of the data file in the wire format Telegram.Bot expects, queues chat messages posted to /test/{token}/incoming
// as updates, and prints and lists (GET /test/{token}/sent) what each bot sent.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

// Both per-token stores, updates and sent, are lists locked on their own instance. Message ids and
// update ids come from two counters shared by every bot and chat, so ids rise across the whole
// process rather than per chat.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var dataFile = app.Configuration["data"] ?? throw new ArgumentException("Usage: --data <data file.json>");
var data = JsonNode.Parse(File.ReadAllText(dataFile));
var bots = data["bots"].AsArray().ToDictionary(b => (string)b["token"], b => b.AsObject());
var chats = data["chats"].AsArray().Select(c => c.AsObject()).ToList();
var updates = new ConcurrentDictionary<string, List<JsonObject>>();
var sent = new ConcurrentDictionary<string, List<JsonObject>>();
int nextId = 0, nextUpdateId = 0;

IResult Ok(JsonNode result) => Results.Text(new JsonObject { ["ok"] = true, ["result"] = result }.ToJsonString(), "application/json");
IResult Fail(int code, string description) => Results.Text(
    new JsonObject { ["ok"] = false, ["error_code"] = code, ["description"] = description }.ToJsonString(), "application/json", statusCode: code);
long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

// chat_id is a number or "@username", as a JSON value or a form field.
JsonObject FindChat(JsonNode chatId)
{
    var id = chatId?.ToString() ?? "";
    return chats.FirstOrDefault(c => id.StartsWith('@') ? (string)c["username"] == id[1..] : c["id"].ToString() == id);
}

JsonObject Message(JsonObject chat, JsonObject extra)
{
    extra["message_id"] = Interlocked.Increment(ref nextId);
    extra["date"] = Now();
    extra["chat"] = chat.DeepClone();
    return extra;
}

JsonObject Record(string token, string method, JsonObject chat, JsonObject item)
{
    item["chat_id"] = chat["id"].DeepClone();
    item["method"] = method;
    var list = sent.GetOrAdd(token, _ => new List<JsonObject>());
    lock (list) list.Add(item);
    Console.WriteLine($"[sent] bot {bots[token]["username"]} -> chat {chat["id"]}: {item.ToJsonString()}");
    return item;
}

// "attach://N" names a file part; anything else is a file_id or URL, whose size is unknown here.
JsonNode FileSize(IFormFileCollection files, string media) =>
    media != null && media.StartsWith("attach://") ? files?[media["attach://".Length..]]?.Length : null;

// Not "/bot{token}/...": routing matches a literal in a segment case-insensitively from the right, so a token
// holding "Bot" would not match.
app.Map("/{botToken:regex(^bot)}/{method}", async (string botToken, string method, HttpRequest request) =>
{
    var token = botToken[3..];
    if (!bots.TryGetValue(token, out var bot))
        return Fail(401, "Unauthorized");

    // Telegram.Bot posts JSON, or multipart/form-data when files go along; a call without arguments has no body.
    var args = new JsonObject();
    IFormFileCollection files = null;
    if (request.HasFormContentType)
    {
        var form = await request.ReadFormAsync();
        foreach (var field in form)
            args[field.Key] = field.Key == "media" ? JsonNode.Parse(field.Value.ToString()) : field.Value.ToString();
        files = form.Files;
    }
    else if (request.ContentLength > 0 || request.Headers.TransferEncoding.Count > 0)
        args = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())?.AsObject() ?? args;

    JsonObject chat = null;
    if (method is "getChat" or "sendMessage" or "sendPhoto" or "sendMediaGroup" or "sendChatAction"
        && (chat = FindChat(args["chat_id"])) == null)
        return Fail(400, "Bad Request: chat not found");

    switch (method)
    {
        case "getMe":
            return Ok(new JsonObject { ["id"] = bot["id"].DeepClone(), ["is_bot"] = true,
                ["first_name"] = bot["first_name"].DeepClone(), ["username"] = bot["username"].DeepClone() });
        case "getUpdates":
        {
            // An offset confirms (drops) every earlier update, as on the real API.
            var queue = updates.GetOrAdd(token, _ => new List<JsonObject>());
            // This returns at once and ignores a timeout argument, unlike the real getUpdates,
            // which long-polls until an update arrives or the timeout ends.
            var offset = args["offset"] == null ? 0 : (int)args["offset"];
            var allowed = args["allowed_updates"]?.AsArray().Select(a => (string)a).ToList();
            lock (queue)
            {
                queue.RemoveAll(u => (int)u["update_id"] < offset);
                var limit = args["limit"] == null ? 100 : (int)args["limit"];
                return Ok(new JsonArray(queue.Where(u => allowed == null || allowed.Count == 0 || allowed.Any(u.ContainsKey))
                    .Take(limit).Select(u => u.DeepClone()).ToArray()));
            }
        }
        case "getChat":
            return Ok(chat.DeepClone());
        case "sendChatAction":
            return Ok(true);
        case "sendMessage":
            // Arguments other than chat_id and text, such as parse_mode or reply_markup, are
            // ignored here. The real API applies them to the message it returns.
            Record(token, method, chat, new JsonObject { ["text"] = args["text"]?.ToString() });
            return Ok(Message(chat, new JsonObject { ["text"] = args["text"]?.ToString() }));
        case "sendPhoto":
            Record(token, method, chat, new JsonObject { ["caption"] = args["caption"]?.ToString(), ["photos"] = 1,
                ["file_sizes"] = new JsonArray(FileSize(files, args["photo"]?.ToString())) });
            // The returned photo is one fixed 1×1 size with a random file_id. The real API returns
            // the sizes Telegram made from the uploaded image, with their own dimensions.
            return Ok(Message(chat, new JsonObject { ["caption"] = args["caption"]?.ToString(),
                ["photo"] = new JsonArray(new JsonObject { ["file_id"] = Guid.NewGuid().ToString("N"), ["file_unique_id"] = "u", ["width"] = 1, ["height"] = 1 }) }));
        case "sendMediaGroup":
        {
            var media = args["media"]?.AsArray() ?? new JsonArray();
            if (media.Count is < 2 or > 10)
                return Fail(400, "Bad Request: wrong number of media in the album");
            Record(token, method, chat, new JsonObject {
                ["captions"] = new JsonArray(media.Select(m => (JsonNode)m["caption"]?.ToString()).ToArray()),
                ["photos"] = media.Count,
                ["file_sizes"] = new JsonArray(media.Select(m => FileSize(files, m["media"]?.ToString())).ToArray()) });
            var groupId = Guid.NewGuid().ToString("N");
            return Ok(new JsonArray(media.Select(m => (JsonNode)Message(chat, new JsonObject { ["media_group_id"] = groupId,
                ["caption"] = m["caption"]?.ToString() })).ToArray()));
        }
        default:
            return Fail(404, "Not Found");
    }
});

// A chat writes to the bot: {"chat_id":..,"text":".."} becomes a "message" update (a "channel_post" for a channel).
app.MapPost("/test/{token}/incoming", (string token, JsonObject body) =>
{
    if (!bots.ContainsKey(token))
        return Fail(401, "Unauthorized");
    var chat = FindChat(body["chat_id"]);
    if (chat == null)
        return Fail(400, "Bad Request: chat not found");
    var message = Message(chat, new JsonObject { ["text"] = body["text"]?.ToString() });
    if ((string)chat["type"] == "private")
        message["from"] = new JsonObject { ["id"] = chat["id"].DeepClone(), ["is_bot"] = false,
            ["first_name"] = chat["first_name"]?.DeepClone(), ["username"] = chat["username"]?.DeepClone() };
    var queue = updates.GetOrAdd(token, _ => new List<JsonObject>());
    lock (queue)
    {
        var update = new JsonObject { ["update_id"] = Interlocked.Increment(ref nextUpdateId),
            [(string)chat["type"] == "channel" ? "channel_post" : "message"] = message };
        queue.Add(update);
        return Ok(update.DeepClone());
    }
});

app.MapGet("/test/{token}/sent", (string token) =>
{
    var items = sent.GetOrAdd(token, _ => new List<JsonObject>());
    lock (items) return Ok(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
});

app.Run();
