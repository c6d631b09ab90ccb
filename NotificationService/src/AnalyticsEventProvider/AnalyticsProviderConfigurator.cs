/*
 * Loads the analytics configuration section, turns an object type string into EndPoint or Source,
 * and hands the section to EndPointConfigurator or SourceConfigurator for that type. Every public
 * method loads a fresh copy of the section. Add, Update, Remove and Rename write the whole section
 * back after the helper has changed it, and the read methods never save. Type strings that are not
 * enum member names and not numbers throw ObjectTypeNotSpecifiedException, and numbers outside the
 * enum fall through to ArgumentOutOfRangeException in each switch.
 */
using System.Diagnostics.CodeAnalysis;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using NotificationService.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService.AnalyticsEventProvider
{
  /// <summary>
  /// Exposes create, update, delete and query operations over analytics endpoints and event
  /// sources, keeping no state beyond the two injected services.
  /// </summary>
  internal class AnalyticsProviderConfigurator : IProviderConfigurator
  {
    private readonly IConfigurationService _configService;
    /// <summary>
    /// Passed only to the endpoint helper calls in Add and Update.
    /// </summary>
    private readonly IPasswordProtectionService _passwordProtectionService;

    public AnalyticsProviderConfigurator(IConfigurationService configService,
      IPasswordProtectionService passwordProtectionService)
    {
      _configService = configService;
      _passwordProtectionService = passwordProtectionService;
    }

    /// <summary>
    /// If the helper throws, SaveSection is never reached, so a failed add leaves the stored
    /// section unchanged. The returned id is whatever the helper assigned.
    /// </summary>
    public async Task<string> Add([NotNull] AddSettingsModel model)
    {
      if (model == null)
        throw new ArgumentNullException(nameof(model));
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      string id;
      switch (GetObjectType(model.Type))
      {
        case AnalyticsObjectType.EndPoint:
          id = EndPointConfigurator.Add(configuration, model, _passwordProtectionService);
          break;
        case AnalyticsObjectType.Source:
          id = SourceConfigurator.Add(configuration, model);
          break;
        default:
          // Reached when the type string parses to a value outside the enum, for example "5",
          // which Enum.TryParse accepts as a number.
          throw new ArgumentOutOfRangeException("type");
      }

      // Saves the same instance that the helper changed, so the new object is stored together with
      // the rest of the section.
      await _configService.SaveSection(configuration);
     
      return id;
    }

    /// <summary>
    /// Follows the same load, dispatch and save steps as Add, but returns no id.
    /// </summary>
    public async Task Update([NotNull] UpdateSettingsModel model)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      switch (GetObjectType(model.Type))
      {
        case AnalyticsObjectType.EndPoint:
          EndPointConfigurator.Update(configuration, model, _passwordProtectionService);
          break;
        case AnalyticsObjectType.Source:
          SourceConfigurator.Update(configuration, model);
          break;
        default:
          throw new ArgumentOutOfRangeException("type");
      }

      await _configService.SaveSection(configuration);
    }

    /// <summary>
    /// ToList makes the helper's sequence run before SaveSection, so any deferred work in it
    /// finishes before the section is written. The list holds the ids reported by the helper.
    /// </summary>
    public async Task<IReadOnlyList<string>> Remove([NotNull] RemoveSettingsModel model)
    {
      if (model == null)
        throw new ArgumentNullException(nameof(model));
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      IReadOnlyList<string> result;
      switch (GetObjectType(model.Type))
      {
        case AnalyticsObjectType.EndPoint:
          result = EndPointConfigurator.Remove(configuration, model.Id).ToList();
          break;
        case AnalyticsObjectType.Source:
          result = SourceConfigurator.Remove(configuration, model.Id).ToList();
          break;
        default:
          throw new ArgumentOutOfRangeException("type");
      }

      await _configService.SaveSection(configuration);

      return result;
    }

    /// <summary>
    /// Read-only, so the loaded section is not saved.
    /// </summary>
    public async Task<bool> IsExist(string objectType, string id)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      switch (GetObjectType(objectType))
      {
        case AnalyticsObjectType.EndPoint:
          return EndPointConfigurator.IsExist(configuration, id);

        case AnalyticsObjectType.Source:
          return SourceConfigurator.IsExist(configuration, id);

        default:
          throw new ArgumentOutOfRangeException("type");
      }
    }

    /// <summary>
    /// The member names are the type strings callers pass. EndPoint is 0 and Source is 1, so "0"
    /// and "1" are accepted as well.
    /// </summary>
    private enum AnalyticsObjectType
    {
      EndPoint,
      Source
    }

    /// <summary>
    /// Uses the case-sensitive Enum.TryParse overload. "Source" gives Source, "source" or null
    /// throws ObjectTypeNotSpecifiedException, and "7" gives an undefined value that the callers'
    /// default branches reject.
    /// </summary>
    private static AnalyticsObjectType GetObjectType(string objectType)
    {
      if (!Enum.TryParse(objectType, out AnalyticsObjectType type))
        throw new ObjectTypeNotSpecifiedException(objectType);
      return type;
    }

    public async Task<object> GetSetting(string objectType, string id)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      switch (GetObjectType(objectType))
      {
        case AnalyticsObjectType.EndPoint:
          return EndPointConfigurator.GetSetting(configuration, id);

        case AnalyticsObjectType.Source:
          return SourceConfigurator.GetSetting(configuration, id);

        default:
          throw new ArgumentOutOfRangeException("type");
      }
    }

    public async Task<IReadOnlyList<object>> GetSettings(string objectType)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();

      switch (GetObjectType(objectType))
      {
        case AnalyticsObjectType.EndPoint:
          return EndPointConfigurator.GetSettings(configuration);

        case AnalyticsObjectType.Source:
          return SourceConfigurator.GetSettings(configuration);

        default:
          throw new ArgumentOutOfRangeException("type");
      }
    }

    /// <summary>
    /// Needs no configuration, so it only maps the type string to the settings class for that kind.
    /// </summary>
    public Type GetSettingsType([NotNull] string objectType)
    {
      switch (GetObjectType(objectType))
      {
        case AnalyticsObjectType.EndPoint:
          return typeof(EndPointSettings);

        case AnalyticsObjectType.Source:
          return typeof(EventSourceSettings);

        default:
          throw new ArgumentOutOfRangeException("type");
      }
    }

    /// <summary>
    /// The id is always looked up as an event source, and the source's display name is returned.
    /// </summary>
    public async Task<string> GetProviderName(string id)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();
      GetObjectType("Source");
      var source = SourceConfigurator.GetSetting(configuration, id);
      return source.Settings.Name;
    }

    public async Task Rename(string id, string name)
    {
      var configuration = await _configService.GetSection<AnalyticsConfiguration>();
      GetObjectType("Source");
      var source = SourceConfigurator.GetSetting(configuration, id);
      // Changes the name on the settings object the helper returned, then saves the whole section.
      source.Settings.Name = name;
      await _configService.SaveSection(configuration);
    }
  }
}
