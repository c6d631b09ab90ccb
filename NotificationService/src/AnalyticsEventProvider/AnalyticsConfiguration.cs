using System.Collections.Generic;
using NotificationService.Core.Configuration;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    ///     Конфигурация провайдера событий аналитики
    /// </summary>
    [ConfigurationFileName("Analytics.config")]
    public class AnalyticsConfiguration
    {
        /// <summary>
        /// List of analytics servers; may be null until the first server is added through
        /// EndPointConfigurator.Add.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }

        /// <summary>
        ///     Список описаний источников событий
        /// </summary>
        public List<EventSource> Sources { get; set; }
    }
}
