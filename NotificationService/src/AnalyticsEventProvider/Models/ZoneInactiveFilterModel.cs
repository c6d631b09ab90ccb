/*
 * Filter settings for zone-inactive events: the pairs of channel and zone to match, starting as an
 * empty list.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("ZoneInactive", "ZoneInactive")]
    public class ZoneInactiveFilterModel : FilterModelBase
    {
        public List<ChannelIndexedObject> Zones { get; set; } = new List<ChannelIndexedObject>();
    }
}
