// Stand-in for the NetVideo Analytics SDK (not available): HTTP client of the analytics server's REST API.
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using NetVideo.Analytics.SDK.Http;

namespace NetVideo.Analytics.SDK;

/// <summary>Entry point of the REST API; all calls share one HttpClient.</summary>
public sealed class AnalyticServiceHttp
{
    internal static readonly HttpClient Http = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowOutOfOrderMetadataProperties = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static AnalyticServiceHttp Instance { get; } = new();
    private AnalyticServiceHttp() { }

    public StatusApi Status { get; } = new();
    public ChannelsApi Channels { get; } = new();
    public FaceRecognitionApi FaceRecognition { get; } = new();
    public LicensePlateRecognitionApi LicensePlateRecognition { get; } = new();

    internal static Uri Url(Uri server, string path) => new(server.ToString().TrimEnd('/') + "/" + path);

    internal static AuthenticationHeaderValue Auth(ServerUser user) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Login + ":" + user.Password)));

    internal static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken token)
    {
        if (response.IsSuccessStatusCode)
            return;
        var body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
        var request = response.RequestMessage;
        throw new HttpSendErrorException($"{request?.Method} {request?.RequestUri} answered {(int)response.StatusCode} {response.StatusCode}: {body}");
    }

    /// <summary>GET path and read the JSON answer; a 404 gives null when <paramref name="nullIfNotFound"/>.
    /// The request's own timeout raises TimeoutException, the caller's token OperationCanceledException.</summary>
    internal static async Task<T> GetAsync<T>(string path, RequestParameters parameters, CancellationToken token, bool nullIfNotFound = false)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        if (parameters.Timeout > TimeSpan.Zero)
            cts.CancelAfter(parameters.Timeout);
        using var request = new HttpRequestMessage(HttpMethod.Get, Url(parameters.ServerAddress, path));
        if (parameters.User != null)
            request.Headers.Authorization = Auth(parameters.User);
        try
        {
            using var response = await Http.SendAsync(request, cts.Token).ConfigureAwait(false);
            if (nullIfNotFound && response.StatusCode == HttpStatusCode.NotFound)
                return default;
            await EnsureSuccessAsync(response, cts.Token).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<T>(Json, cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new TimeoutException($"GET {request.RequestUri} timed out after {parameters.Timeout}");
        }
    }

    internal static string Escape(string value) => Uri.EscapeDataString(value ?? "");
}

public sealed class StatusApi
{
    internal StatusApi() { }

    public Task<ServerStatus> GetServerStatusAsync(RequestParameters parameters, CancellationToken token) =>
        AnalyticServiceHttp.GetAsync<ServerStatus>("api/status", parameters, token);
}

public sealed class ChannelsApi
{
    internal ChannelsApi() { }

    public async Task<IReadOnlyList<AnalyticsChannelInfo>> GetAnalyticsChannelsInfoAsync(RequestParameters parameters, CancellationToken token) =>
        await AnalyticServiceHttp.GetAsync<List<AnalyticsChannelInfo>>("api/channels", parameters, token).ConfigureAwait(false);

    public Task<AnalyticsChannel> GetAnalyticsChannelAsync(int channelIndex, RequestParameters parameters, CancellationToken token) =>
        AnalyticServiceHttp.GetAsync<AnalyticsChannel>($"api/channels/{channelIndex}", parameters, token);
}

public sealed class FaceRecognitionApi
{
    internal FaceRecognitionApi() { }

    /// <summary>Null if the server has no such person.</summary>
    public Task<PersonData> GetPersonAsync(string personId, RequestParameters parameters, CancellationToken token) =>
        AnalyticServiceHttp.GetAsync<PersonData>("api/persons/" + AnalyticServiceHttp.Escape(personId), parameters, token, true);

    public async Task<IReadOnlyList<PersonData>> GetAllPersonsAsync(RequestParameters parameters, CancellationToken token) =>
        await AnalyticServiceHttp.GetAsync<List<PersonData>>("api/persons", parameters, token).ConfigureAwait(false);

    public async Task<IReadOnlyList<PersonGroup>> GetAllGroupsAsync(RequestParameters parameters, CancellationToken token) =>
        await AnalyticServiceHttp.GetAsync<List<PersonGroup>>("api/persons/groups", parameters, token).ConfigureAwait(false);
}

public sealed class LicensePlateRecognitionApi
{
    internal LicensePlateRecognitionApi() { }

    /// <summary>Null if the server has no such car.</summary>
    public Task<GetCarProperties> GetCarAsync(string carId, RequestParameters parameters, CancellationToken token) =>
        AnalyticServiceHttp.GetAsync<GetCarProperties>("api/cars/" + AnalyticServiceHttp.Escape(carId), parameters, token, true);

    /// <summary>All cars with only the given fields filled (ID always); no fields means all.</summary>
    public async Task<IReadOnlyList<GetCarProperties>> GetAllCarsAsync(string[] fields, RequestParameters parameters, CancellationToken token) =>
        await AnalyticServiceHttp.GetAsync<List<GetCarProperties>>(
            "api/cars" + (fields?.Length > 0 ? "?fields=" + AnalyticServiceHttp.Escape(string.Join(",", fields)) : ""),
            parameters, token).ConfigureAwait(false);

    public async Task<IReadOnlyList<CarGroup>> GetAllCarGroupsAsync(RequestParameters parameters, CancellationToken token) =>
        await AnalyticServiceHttp.GetAsync<List<CarGroup>>("api/cars/groups", parameters, token).ConfigureAwait(false);

    /// <summary>Throws HttpSendErrorException (404) if no car has this number.</summary>
    public Task<GetCarProperties> FindCarByNumberAsync(FindCarByNumberRequest request, RequestParameters parameters, CancellationToken token) =>
        AnalyticServiceHttp.GetAsync<GetCarProperties>("api/cars/find?number=" + AnalyticServiceHttp.Escape(request.Number), parameters, token);
}
