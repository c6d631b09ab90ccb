/*
 * Loads the Serilog logger setup from the host's configuration, so sinks and levels come from
 * settings.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace NotificationService.Configuration
{
    static class SeriLog
    {
        internal static void Configure(HostBuilderContext host, LoggerConfiguration builder)
        {
            builder.ReadFrom.Configuration(host.Configuration);
        }
    }
}
