/*
 * Checks the host itself rather than stored settings: the Swagger document, how tokens are issued,
 * the auth requirement and empty start of the status route, the bus lock after cancelled calls,
 * and the production error page. Each test gets its own factory and folder.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace NotificationService.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly ServiceFactory _factory = new();

        public void Dispose() => _factory.Dispose();

        [Fact]
        public async Task Swagger_describes_the_api()
        {
            var json = await _factory.CreateClient().GetStringAsync("/swagger/v1/swagger.json");

            Assert.Contains("/api/Identity/Token", json);
            Assert.Contains("/api/Notifications/Link", json);
        }

        [Fact]
        public async Task Token_is_given_for_the_right_password_only()
        {
            var client = _factory.CreateClient();

            // A hash of twenty zero bytes is not the admin password, so no token is issued.
            var wrong = await client.PostAsJsonAsync("api/Identity/Token", new { Username = "admin", Password = Convert.ToBase64String(new byte[20]) });
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.True(await client.GetFromJsonAsync<bool>("api/Identity/Hash"));
            await _factory.CreateAuthorizedClient();
        }

        [Fact]
        public async Task Statuses_need_a_token_and_start_empty()
        {
            var anonymous = await _factory.CreateClient().GetAsync("api/Status/GetStatuses");
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

            var client = await _factory.CreateAuthorizedClient();
            var statuses = await client.GetFromJsonAsync<JsonElement>("api/Status/GetStatuses");

            Assert.Equal("{\"Providers\":[],\"Consumers\":[]}", statuses.GetRawText());

            // A caller that gives up while waiting for the bus leaves the bus to one holder at a time.
            var worker = _factory.Services.GetRequiredService<INotificationServiceWorker>();
            // Both calls get a token that is already cancelled and must end in cancellation. The
            // private field is read by its name, _msgBusSync, so renaming it breaks this check.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => worker.GetActiveMessageBus(new CancellationToken(true)));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => worker.StartAsync(new CancellationToken(true)));
            var busLock = (SemaphoreSlim)worker.GetType().GetField("_msgBusSync", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(worker)!;
            Assert.Equal(1, busLock.CurrentCount);
        }

        [Fact]
        public async Task A_failing_request_in_production_renders_the_error_page()
        {
            // This must be set before CreateClient builds the host; otherwise the Development
            // default applies.
            _factory.Environment = "Production";

            var response = await _factory.CreateClient().GetAsync("/no-such-page");

            // The unknown path ends in a 500 response whose body is the error page with its
            // Request ID.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Request ID", await response.Content.ReadAsStringAsync());
        }
    }
}
