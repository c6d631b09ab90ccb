/*
 * Two query models carrying an endpoint id and an id, one for cars and one for car groups.
 */
using System.Text.Json.Serialization;
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class CarsQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
        public string Id { get; set; }
    }

    public class CarGroupsQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
        public string Id { get; set; }
    }
}
