/*
 * Builds the runtime analytics providers from configuration. It keeps only the sources named by a
 * link with the analytics descriptor, flattens each source's channels and event types into rows,
 * drops the database event types and groups the rows by endpoint. For each endpoint it creates one
 * EndPointProvider with a stream filter of its channels and event types. It then creates one
 * SourceProvider per source, linked with that source's channel and event conditions, and finally
 * links the terminator. One ProviderWithProcessor is returned per endpoint.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NetVideo.Analytics.SDK;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService.AnalyticsEventProvider
{
  public class AnalyticsProviderFactory : IProvidersFactory
  {
    private readonly IConfigurationService _configService;
    private readonly ILogger _logger;
    private readonly EventStreamFactory _eventStreamFactory;
    private readonly IMemoryCache _cache;
    private readonly IStringLocalizer _localizer;
    private readonly ILinkService _linkService;
    private readonly IPasswordProtectionService _passwordProtectionService;

    public AnalyticsProviderFactory(IConfigurationService configService, ILogger logger,
      EventStreamFactory eventStreamFactory, IMemoryCache cache, IStringLocalizer localizer, ILinkService linkService,
      IPasswordProtectionService passwordProtectionService)
    {
      _logger = logger;
      _configService = configService;
      _eventStreamFactory = eventStreamFactory;
      _cache = cache;
      _localizer = localizer;
      _linkService = linkService;
      _passwordProtectionService = passwordProtectionService;
    }

    /// <summary>
    /// Returns an empty array when sources or links are null, or when no link selects a configured
    /// source.
    /// </summary>
    public async Task<ProviderWithProcessor[]> GetProviders()
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      var result = new System.Collections.Generic.List<ProviderWithProcessor>();

      var analyticsSources = configuration.Sources;

      if (analyticsSources == null)
        return new ProviderWithProcessor[0];

      var links = await _linkService.GetLinks();

      if (links == null)
        return new ProviderWithProcessor[0];

      // Builds the set of source ids that links enable for this provider type. Distinct and
      // HashSet drop repeated ids.
      var allowProvidersArray = links.Where(p => p.SourceType == AnalyticsProviderDefinition.AnalyticsProviderDescriptor)
                                     .Select(p => p.Source).Distinct();
      var allowProviders = new System.Collections.Generic.HashSet<string>(allowProvidersArray);

      // Example: source S1 on endpoint E1 with channel 1 [A, B], and S2 on E1 with channel 1 [A].
      // This yields rows (E1,1,A,S1), (E1,1,B,S1) and (E1,1,A,S2), all in one E1 group.
      var mapping = analyticsSources.Where(p => allowProviders.Contains(p.Id))
                                    .SelectMany(p => p.Settings.Channels,
                                                (left, right) => new { left.Settings.EndPointId, right.Channel, right.Events, EventSourceId = left.Id })
                                    .SelectMany(p => p.Events, (left, right) => new { left.EndPointId, left.Channel, Type = right, left.EventSourceId })
                                    .Where(p => FilterEventType(p.Type))
                                    .OrderBy(p => p.EndPointId)
                                    .ThenBy(p => p.Channel).ToList()
                                    .GroupBy(p => p.EndPointId);

      foreach (var endPoint in mapping)
      {
        var endPointId = endPoint.Key;

        // Each endpoint group has at least one row, so the lazily created ChannelFilters and
        // Events lists are always set.
        var filter = new EventsStreamFilter();

        foreach (var channel in endPoint.GroupBy(p => p.Channel))
        {
          var channelId = channel.Key;

          var channelFilter = new ChannelFilter() { ChannelID = channelId };

          if (filter.ChannelFilters == null)
            filter.ChannelFilters = new System.Collections.Generic.List<ChannelFilter>();

          filter.ChannelFilters.Add(channelFilter);

          // Grouping by type merges sources. In the example channel 1 gets A once and B once, each
          // asking for object and scene pictures.
          foreach (var values in channel.GroupBy(p => p.Type))
          {
            var eventSetting = new FilterEventSettings() { EventType = values.Key, IncludeObjectPicture = true, IncludeScenePicture = true };

            if (channelFilter.Events == null)
              channelFilter.Events = new System.Collections.Generic.List<FilterEventSettings>();

            channelFilter.Events.Add(eventSetting);
          }
        }

        var endPointConfiguration = configuration.GetEndPoint(endPointId);

        var endPointProvider = new EndPointProvider(_eventStreamFactory, endPointConfiguration, filter, _logger, _passwordProtectionService);

        // Per-source conditions from the example: S1 gets (1,A) and (1,B), and S2 gets (1,A).
        var sourceGroups = endPoint.GroupBy(p => p.EventSourceId);

        var providers = new System.Collections.Generic.List<SourceProvider>();

        foreach (var values in sourceGroups)
        {
          var sourceId = values.Key;

          var conditionItems = new System.Collections.Generic.List<LinkConditionItem>();

          foreach (var value in values)
          {
            var condition = new LinkConditionItem() { Channel = value.Channel, EventType = value.Type };
            conditionItems.Add(condition);
          }

          // The id came from this same collection, so a source is found; if ids repeat, the first
          // match is used.
          var source = analyticsSources.FirstOrDefault(p => p.Id == sourceId);

          var innerProvider = new SourceProvider(endPointProvider, source, _cache, _localizer, _passwordProtectionService);

          endPointProvider.LinkToAnalyticsProvider(innerProvider, conditionItems);

          providers.Add(innerProvider);
        }

        // Linked after every source provider, so the terminator comes after all source links on
        // this endpoint.
        endPointProvider.LinkToTerminator();

        result.Add(new ProviderWithProcessor(endPointProvider, providers));
      }

      return result.ToArray();
    }

    /// <summary>
    /// Database information and database data events are never subscribed. Every other event type
    /// passes.
    /// </summary>
    private bool FilterEventType(EventType type)
    {
      return type != EventType.DatabaseInformation && type != EventType.DatabaseData;
    }
  }
}
