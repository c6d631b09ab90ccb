/*
 * Starts helper servers as child processes and waits until each accepts TCP connections on a
 * loopback port chosen by FreePort. Standard output and standard error are collected together
 * under a lock, so that a start timeout can report them. The factory methods build the command
 * lines. The two .NET servers are taken from under the repository root, built in the configuration
 * the tests run in, and their data file from the Data folder of the test output. WaitUntil is the
 * polling loop the other test classes use too.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;

namespace NotificationService.Tests
{
    /// <summary>
    /// Runs a stand-in host (or the SMTP server) as a process on a free loopback port.
    /// </summary>
    public sealed class HostProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();

        /// <summary>
        /// With the output folder tests/NotificationService.Tests/bin/Debug/net10.0, five steps up
        /// reach the repository root.
        /// </summary>
        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

        public HostProcess(string fileName, Func<int, string> arguments)
        {
            Port = FreePort();
            _process = Process.Start(new ProcessStartInfo(fileName, arguments(Port))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            })!;
            // Both handlers can run on different threads at the same time, hence the shared lock.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            try
            {
                // Each attempt opens and closes one TCP connection, and the first one that
                // connects ends the wait.
                WaitUntil(() => { try { using var c = new TcpClient("127.0.0.1", Port); return true; } catch { return false; } });
            }
            catch (TimeoutException)
            {
                // The timeout is rethrown with the command line and all output captured so far.
                throw new TimeoutException($"{fileName} {arguments(Port)} did not start: {Output}");
            }
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        public string Output { get { lock (_output) return _output.ToString(); } }

        /// <summary>The analytics server stand-in with the given data file of tests/Data.</summary>
        public static HostProcess AnalyticsServer(string dataFile = "analytics.json") => new("dotnet", port =>
            $"\"{Path.Combine(RepositoryRoot, "stubs/AnalyticsServer/bin", Configuration, "net10.0/AnalyticsServer.dll")}\" --data \"{Path.Combine(AppContext.BaseDirectory, "Data", dataFile)}\" --urls http://127.0.0.1:{port}");

        /// <summary>The Telegram Bot API stand-in with the given data file of tests/Data.</summary>
        public static HostProcess TelegramBotApi(string dataFile = "telegram.json") => new("dotnet", port =>
            $"\"{Path.Combine(RepositoryRoot, "stubs/TelegramBotApi/bin", Configuration, "net10.0/TelegramBotApi.dll")}\" --data \"{Path.Combine(AppContext.BaseDirectory, "Data", dataFile)}\" --urls http://127.0.0.1:{port}");

        /// <summary>Debian's aiosmtpd, printing every mail it receives, with the given options.</summary>
        public static HostProcess SmtpServer(string options = "") => new("/usr/bin/python3", port => $"-u -m aiosmtpd -n {options} -l 127.0.0.1:{port}");

        /// <summary>
        /// The parent of the output folder names the configuration, for example Debug for
        /// bin/Debug/net10.0/, so the servers are built the same way as the tests.
        /// </summary>
        private static string Configuration => new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

        public async Task<int> PostEvent(object body)
        {
            using var client = new HttpClient();
            var response = await client.PostAsJsonAsync(Url + "/api/events", body);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<int>();
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one that is already true returns at
            // once. Otherwise it is retried every 200 ms until the time is up.
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
                    throw new TimeoutException("The condition was not met in time");
                Thread.Sleep(200);
            }
        }

        /// <summary>A free port below 32768, since the Email settings keep the SMTP port as a short.</summary>
        public static int FreePort()
        {
            while (true)
            {
                // Next's upper bound is exclusive, giving ports 20000 to 31999. A port already in
                // use makes Start throw, and another port is drawn.
                var listener = new TcpListener(IPAddress.Loopback, Random.Shared.Next(20000, 32000));
                try
                {
                    listener.Start();
                    return ((IPEndPoint)listener.LocalEndpoint).Port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    // The listener is stopped in every case, so the port is free again for the
                    // process that will take it.
                    listener.Stop();
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill(true) also ends the child processes of the started process.
                _process.Kill(true);
            }
            catch (InvalidOperationException)
            {
                // Already stopped by the test.
            }
            _process.Dispose();
        }
    }
}
