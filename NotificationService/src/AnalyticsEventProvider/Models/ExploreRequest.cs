/*
 * Pairs a descriptor string with a query whose subclass the JSON converter resolves.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class ExploreRequest
    {
        public string Descriptor {get; set;}
        public AnalyticsQueryBase Query {get; set;}
    }
}
