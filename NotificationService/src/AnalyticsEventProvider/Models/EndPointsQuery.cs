/*
 * Two query models: one with no parameters, one carrying an endpoint id.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class EndPointsQuery : AnalyticsQueryBase
    {
    }
    public class ChannelsQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
    }
}
