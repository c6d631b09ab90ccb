/*
 * Filter settings for zone-active events: the pairs of channel and zone to match, starting as an
 * empty list.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("ZoneActive", "ZoneActive")]
    public class ZoneActiveFilterModel : FilterModelBase
    {
        public List<ChannelIndexedObject> Zones { get; set; } = new List<ChannelIndexedObject>();
    }
}
