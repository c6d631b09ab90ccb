/*
 * Resolves display information for analytics event sources: a source's configured name, one
 * channel's name, or the list of a source's channels. Each call reads the analytics configuration
 * section and finds the source by id. For channel data it also asks AnalyticsSourceExplorer for
 * the endpoint address and user, then queries the shared AnalyticServiceHttp instance with a
 * three-minute timeout. Unknown sources and endpoints raise exceptions, while a failed remote
 * query is logged at debug level and replaced by a fallback value.
 */
using NotificationService.AnalyticsEventProvider;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using NotificationService.Core.Exceptions;
using NotificationService.Core.Models;
using NetVideo.Analytics.SDK.Http;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace NotificationService.Helpers
{
    public class AnalyticsInfo : IAnalyticsInfo
    {
        private readonly IConfigurationService _configService;
        private readonly ILogger _logger;
        /// <summary>
        /// Built here from the same configuration and password protection services, and used only
        /// to resolve endpoints.
        /// </summary>
        private readonly AnalyticsSourceExplorer _analyticsSourceExplorer;

        public AnalyticsInfo(ILogger<AnalyticsInfo> logger, IConfigurationService configService, IPasswordProtectionService passwordProtectionService)
        {
            _configService = configService;
            _logger = logger;
            _analyticsSourceExplorer = new AnalyticsSourceExplorer(configService, passwordProtectionService);
        }

        public async Task<string> GetSourceNameAsync(string sourceId)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>();
            var settings = GetSettings(config, sourceId);
            return settings.Name;
        }

        public async Task<string> GetChannelNameAsync(string sourceId, int channelIndex)
        {
            string result;
            
            var config = await _configService.GetSection<AnalyticsConfiguration>().ConfigureAwait(false);
            var source = GetSource(config, sourceId);
            // An endpoint id the explorer cannot resolve is an error; nameof gives just
            // "EndPointId" as the parameter name.
            if (!_analyticsSourceExplorer.TryGetEndPoint(config, source.Settings.EndPointId, out var endPointAddress, out var endPointUser))
            {
                throw new ArgumentOutOfRangeException(nameof(source.Settings.EndPointId));
            }

            var analytics = AnalyticServiceHttp.Instance;
            var netVideoRequestParams = new RequestParameters()
            {
                ServerAddress = endPointAddress,
                User = endPointUser,
                Timeout = TimeSpan.FromMinutes(3),
            };

            try
            {
                // A failed or timed-out channel request does not propagate; the name becomes
                // "Unknown channel". Source and endpoint lookup failures above still throw.
                var channel = await analytics.Channels.GetAnalyticsChannelAsync(channelIndex, netVideoRequestParams, CancellationToken.None).ConfigureAwait(false);
                result = channel.Name;
            }
            catch (Exception e)
            {
                result = "Unknown channel";
                _logger.LogDebug($"Error getting channel name: {e.Message}");
            }
            
            return result;
        }

        public async Task<List<ChannelInfo>> GetChannelsInfoAsync(string sourceId)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>().ConfigureAwait(false);
            var source = GetSource(config, sourceId);
            if (!_analyticsSourceExplorer.TryGetEndPoint(config, source.Settings.EndPointId, out var endPointAddress, out var endPointUser))
            {
                throw new ArgumentOutOfRangeException(nameof(source.Settings.EndPointId));
            }
            var analytics = AnalyticServiceHttp.Instance;
            var netVideoRequestParams = new RequestParameters()
            {
                ServerAddress = endPointAddress,
                User = endPointUser,
                Timeout = TimeSpan.FromMinutes(3),
            };
            var results = new List<ChannelInfo>();
            try
            {
                // Any failure here leaves the list empty rather than throwing, so callers cannot
                // tell a source without channels from an unreachable one.
                var channels = await analytics.Channels.GetAnalyticsChannelsInfoAsync(netVideoRequestParams, CancellationToken.None).ConfigureAwait(false);
                results.AddRange(channels.Select(channel => new ChannelInfo { Id = channel.Index, Name = channel.Name }));
            }
            catch (Exception e)
            {
               _logger.LogDebug(e.Message);
            }

            return results;
        }

        public async Task<List<SourceModel>> GetSourcesInfoFromNotificationEvents(IReadOnlyList<INotificationsEvent> messages)
        {
            var sources = new List<SourceModel>();
            // Each source is visited once, so events from A, B, A produce two models. Sources are
            // handled one after another: each reads the configuration twice and contacts its
            // endpoint once, and an unknown source aborts the whole call.
            var sourcesIds = messages.Select(x => x.SourceId).Distinct();
            foreach (var id in sourcesIds)
            {
                var sourceModel = new SourceModel { Id = id, Name = await GetSourceNameAsync(id), Channels = await GetChannelsInfoAsync(id) };

                sources.Add(sourceModel);
            }

            return sources;
        }

        private static EventSourceSettings GetSettings([NotNull] AnalyticsConfiguration config, [NotNull] string id)
        {
            var source = GetSource(config, id);
            return source.Settings;
        }

        private static EventSource GetSource([NotNull] AnalyticsConfiguration config, [NotNull] string id)
        {
            if (config.Sources == null)
            {
                throw new IdentifierNotFoundException(id, "Source");
            }

            // Ids match case-insensitively; a missing Sources list and an unmatched id raise the
            // same IdentifierNotFoundException.
            var result = config.Sources.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (result == null)
            {
                throw new IdentifierNotFoundException(id, "Source");
            }

            return result;
        }
    }
}
