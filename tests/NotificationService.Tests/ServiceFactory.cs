/*
 * Hosts the service in-process through WebApplicationFactory, giving each instance its own
 * configuration folder under the temp directory unless an earlier folder is passed in for a
 * restart. Settings and Environment are applied when the host is first built, so they must be set
 * before the first client is made. ConfigurationPath and RepositoryStorage always point into that
 * folder. CreateAuthorizedClient signs in as admin and returns a client carrying the bearer token.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace NotificationService.Tests
{
    /// <summary>
    /// Hosts the real service with its configuration files in a folder of its own.
    /// </summary>
    public sealed class ServiceFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// The hash the service accepts for admin on a fresh folder, as the tests use it.
        /// </summary>
        public const string EmptyPasswordHash = "2jxv1g1nWw0hTu/nzXZLeN/RZqe=";

        /// <param name="configFolder">The configuration of an earlier run, for a restart; a new folder if null.</param>
        public ServiceFactory(string? configFolder = null)
        {
            ConfigFolder = configFolder ?? Directory.CreateTempSubdirectory("ns-config").FullName;
        }

        public string ConfigFolder { get; }

        public string Environment { get; set; } = "Development";

        public Dictionary<string, string?> Settings { get; } = new();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment(Environment);
            // These two entries are written after any values the tests set, so they always win
            // over an entry of the same name in Settings.
            Settings["ConfigurationPath"] = ConfigFolder;
            Settings["RepositoryStorage"] = Path.Combine(ConfigFolder, "Logs");
            builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(Settings));
        }

        public async Task<HttpClient> CreateAuthorizedClient(string passwordHash = EmptyPasswordHash)
        {
            var client = CreateClient();
            var response = await client.PostAsJsonAsync("api/Identity/Token", new { Username = "admin", Password = passwordHash });
            response.EnsureSuccessStatusCode();
            var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }
    }
}
