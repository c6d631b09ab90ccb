using System;
using System.Collections.Generic;
using System.Linq;

using NotificationService.Core;
using NotificationService.Core.Exceptions;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// Configurator operations with sources
    /// </summary>
    internal class SourceConfigurator
    {
        /// <summary>
        /// Add source into configurations
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <param name="model">Add source contracts</param>
        /// <returns>Identifier added source</returns>
        /// <exception cref="IdentifierNotFoundException">End-point not found by identifier.</exception>
        internal static string Add(AnalyticsConfiguration config, AddSettingsModel model)
        {
            // The cast throws InvalidCastException when the settings are not EventSourceSettings,
            // before any check runs.
            var settings = (EventSourceSettings)model.Settings;
            // A source must point at an existing endpoint; a null or empty id is rejected without
            // calling the lookup.
            if (string.IsNullOrEmpty(settings.EndPointId) || !EndPointConfigurator.IsExist(config, settings.EndPointId))
            {
                throw new IdentifierNotFoundException(settings.EndPointId, "EndPoint");
            }
            // Format "N" gives 32 hex digits with no hyphens, so ids look like "3f2a…" rather than
            // "3f2a-…".
            var id = Guid.NewGuid().ToString("N");
            EventSource item = new()
            {
                Id = id,
                Settings = settings
            };
            // The list is created lazily, so a configuration with no sources may hold null.
            config.Sources ??= new List<EventSource>();
            config.Sources.Add(item);
            return id;
        }

        /// <summary>
        /// Update source contracts
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <param name="model">Value settings contracts</param>
        /// <exception cref="IdentifierNotFoundException">End-point not found by identifier.</exception>
        internal static void Update(AnalyticsConfiguration config, UpdateSettingsModel model)
        {
            // The endpoint is checked before the source is looked up, so a bad endpoint is
            // reported even when the source id is also unknown.
            var settings = (EventSourceSettings)model.Settings;
            if (string.IsNullOrEmpty(settings.EndPointId) || !EndPointConfigurator.IsExist(config, settings.EndPointId))
            {
                throw new IdentifierNotFoundException(settings.EndPointId, "EndPoint");
            }
            var source = GetSource(config, model.Id);
            // Replaces the whole settings object in place; the source id stays the same.
            source.Settings = settings;
        }

        /// <summary>
        /// Remove source into configuration
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <param name="id">Identifier of source</param>
        /// <returns>Identifier of removed item</returns>
        internal static IEnumerable<string> Remove(AnalyticsConfiguration config, string id)
        {
            // Throws IdentifierNotFoundException when the id is unknown, so Sources is non-null by
            // the time Remove runs.
            var source = GetSource(config, id);
            config.Sources.Remove(source);
            // Returns the stored id, whose casing may differ from the argument because matching
            // ignores case.
            return new[] { source.Id };
        }

        /// <summary>
        /// Returns source settings by identifier
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <param name="id">Identifier of source</param>
        /// <returns>Contain settings</returns>
        internal static EventSource? GetSetting(AnalyticsConfiguration config, string id)
        {
            // Never returns null despite the nullable type; an unknown id throws.
            return GetSource(config, id);
        }

        /// <summary>
        /// Returns list of settings
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <returns>Contain settings items</returns>
        internal static IReadOnlyList<EventSource> GetSettings(AnalyticsConfiguration config)
        {
            // A missing list gives an empty result; it is a new list, not stored back into the
            // configuration.
            return config.Sources ?? new List<EventSource>(0);
        }

        /// <summary>
        /// Check exist source into configuration
        /// </summary>
        /// <param name="section">Source configuration</param>
        /// <param name="id">source identifier</param>
        /// <returns><see langword="true" /> when configuration exist; otherwise <see langword="false" />.</returns>
        internal static bool IsExist(AnalyticsConfiguration section, string id)
        {
            if (section.Sources == null)
            {
                return false;
            }
            // Comparison is ordinal and case-insensitive; a null id throws NullReferenceException
            // when a source exists.
            return section.Sources.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Return source configuration
        /// </summary>
        /// <param name="config">Configurations container</param>
        /// <param name="id">source identifier</param>
        /// <returns>Source configuration with the given identifier</returns>
        /// <exception cref="IdentifierNotFoundException">Not found source by identifier</exception>
        private static EventSource GetSource(AnalyticsConfiguration config, string id)
        {
            if (config.Sources == null)
            {
                throw new IdentifierNotFoundException(id, "Source");
            }
            // The first match wins if ids differ only by case.
            var item = config.Sources.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                throw new IdentifierNotFoundException(id, "Source");
            }
            return item;
        }

    }
}
