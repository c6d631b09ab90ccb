/*
 * Base of every filter condition: a time range and an Exclude flag.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class FilterModelBase
    {
        public TimeRangeModel Time { get; set; }
        public bool Exclude { get; set; }
    }
}
