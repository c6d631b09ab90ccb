/*
 * Filter condition carrying person strings, an empty list until set, plus the base time range and
 * flag.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("FaceIdentifiedByPerson", "FaceIdentified")]
    public class FaceIdentifiedByPersonFilterModel : FilterModelBase
    {
        public List<string> Persones { get; set; } = new List<string>();
    }
}
