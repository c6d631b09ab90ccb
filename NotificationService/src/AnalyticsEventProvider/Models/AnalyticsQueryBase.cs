/*
 * Base of all query models; its JSON converter picks the subclass from Type.
 */
using System.Text.Json.Serialization;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [JsonConverter(typeof(AnalyticsQueryConverterFactory))]
    public abstract class AnalyticsQueryBase
    {
        public QueryType Type { get; set; }
    }
}
