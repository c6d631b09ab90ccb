/*
 * Query adding an endpoint ID and an ID to the shared query base.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class PersonesQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
        public string Id { get; set; }
    }
}
