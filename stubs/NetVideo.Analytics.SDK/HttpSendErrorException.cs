// Stand-in for the NetVideo Analytics SDK (not available): error thrown when the server answers a non-success status.
namespace NetVideo.Analytics.SDK.Http;

public class HttpSendErrorException(string message) : Exception(message);
