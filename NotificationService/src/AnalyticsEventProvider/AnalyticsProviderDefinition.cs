/*
 * Builds and exposes the three parts of the analytics provider: the runtime provider factory, the
 * source explorer and the configurator. They share the injected configuration and password
 * protection services. The event stream factory comes from an overridable method so that
 * subclasses can supply their own.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;

namespace NotificationService.AnalyticsEventProvider
{
  public class AnalyticsProviderDefinition:IProviderDefinition
  {
    /// <summary>
    /// The factory compares link SourceType against this value to decide which configured sources
    /// are active.
    /// </summary>
    internal const string AnalyticsProviderDescriptor = "NetVideo.Analytics";
    public AnalyticsProviderDefinition(IConfigurationService configService, ILogger<AnalyticsProviderDefinition> logger, IMemoryCache cache, IStringLocalizer<Messages> localizer, ILinkService linkService, IPasswordProtectionService passwordProtectionService)
    {
      // This virtual method runs inside the base constructor, so an override runs before a derived
      // class's constructor body and cannot use fields that body sets.
      var streamFactory = GetStreamFactory();
      Factory = new AnalyticsProviderFactory(configService, logger, streamFactory, cache, localizer, linkService, passwordProtectionService);
      Explorer = new AnalyticsSourceExplorer(configService, passwordProtectionService);
      Configurator = new AnalyticsProviderConfigurator(configService, passwordProtectionService);
    }

    public IProvidersFactory Factory { get; }
    public IExplorer Explorer { get; }
    public IProviderConfigurator Configurator { get; }

    public string Descriptor => AnalyticsProviderDescriptor;

    /// <summary>
    /// Override point for a different EventStreamFactory; by default a new one is created for each
    /// definition.
    /// </summary>
    protected virtual EventStreamFactory GetStreamFactory()
    {
      return new EventStreamFactory();
    }
  }
}
