using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// Settings of one event source; lists default to empty so callers can iterate them without
    /// null checks.
    /// </summary>
    public class EventSourceSettings
    {
        /// <summary>
        ///     Отображаемое имя источника видеоаналитики
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Server identifier
        /// </summary>
        public string EndPointId { get; set; }

        /// <summary>
        ///     Настройки каналов видеоанализа
        /// </summary>
        public List<ChannelSettings> Channels { [return: NotNull] get; set; } = new List<ChannelSettings>();

        /// <summary>
        /// Starts empty; the getter is marked never to return null.
        /// </summary>
        public List<FilterSettings> Filters { [return: NotNull] get; set; } = new List<FilterSettings>();
    }
}
