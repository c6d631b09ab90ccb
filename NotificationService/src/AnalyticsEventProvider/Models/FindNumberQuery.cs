/*
 * Query carrying an endpoint id and a number string.
 */
using System.Text.Json.Serialization;
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class FindNumberQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
        public string Number { get; set; }
    }
}
