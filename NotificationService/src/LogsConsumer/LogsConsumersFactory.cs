/*
 * Builds one LogsConsumer per configured output and places each repository under a storage folder.
 * That folder comes from the app setting RepositoryStorage, or Logs when the setting has no value.
 * Outputs whose repository resolves outside that folder are skipped with a warning, so the
 * returned array can be shorter than the configured list.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService.LogsConsumer
{
    public class LogsConsumersFactory : IConsumersFactory
    {
        private const string RepositoryStorage = "RepositoryStorage";
        private const string DefaultRepositoryStorage = "Logs";

        private readonly IConfigurationService _configService;
        private readonly ILogger _logger;

        public LogsConsumersFactory(ILogger logger, IConfigurationService configService)
        {
            _logger = logger;
            _configService = configService;
        }

        public async Task<IConsumer[]> GetConsumers()
        {
            var section = await _configService.GetSection<LogConfigration>();
            if (section.Outputs == null)
                return new IConsumer[0];

            string storage = _configService.AppConfiguration
                                           .GetSection(RepositoryStorage)?.Value ?? DefaultRepositoryStorage;
            var consumers = new List<IConsumer>();
            foreach (var output in section.Outputs)
            {
                // Path.Combine returns the second part alone when it is rooted, which is why the
                // result is checked rather than assumed to lie under storage.
                string repository = Path.Combine(storage, output.Settings.Repository);
                if (!IsWithinFolder(storage, repository))
                {
                    _logger.LogWarning("Repository of output log {0} is outside of the storage folder", output.Id);
                    continue;
                }

                consumers.Add(new LogsConsumer(output.Id, repository));
            }

            return consumers.ToArray();
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Both sides get one trailing separator, so a repository equal to the storage folder
            // itself passes. Storage Logs with repository Logs2 fails, because Logs2\ does not
            // start with Logs\. The ordinal test is case-sensitive.
            string root = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal);
        }
    }
}
