/*
 * Carries an endpoint id and a list of channel numbers for an activity-zones query.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    public class ActivityZonesQuery : AnalyticsQueryBase
    {
        public string EndPointId { get; set; }
        public List<int> Channels { get; set; }
    }
}
