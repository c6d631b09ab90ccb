/*
 * Filter condition listing areas as channel-indexed objects, empty until set; the attribute
 * supplies the names FilterSettings and SourceProvider key on.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("IntrusionEntered", "IntrusionEntered")]
    public class IntrusionEnteredFilterModel : FilterModelBase
    {
        public List<ChannelIndexedObject> Areas { get; set; } = new List<ChannelIndexedObject>();
    }
}
