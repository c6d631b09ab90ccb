/*
 * Filter condition carrying person group strings, an empty list until set, plus the base time
 * range and flag.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("FaceIdentifiedByGroup", "FaceIdentified")]
    public class FaceIdentifiedByGroupFilterModel : FilterModelBase
    {
        public List<string> PersonesGroups { get; set; } = new List<string>();
    }
}
