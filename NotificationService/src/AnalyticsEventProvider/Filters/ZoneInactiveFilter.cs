/*
 * Approves zone-inactive events whose pair of channel and zone is among the configured zones.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class ZoneInactiveFilter : CustomFilterBase<ZoneInactiveEvent>
    {
        public HashSet<ChannelIndexedObject> Zones { get; set; } = new HashSet<ChannelIndexedObject>();

        public ZoneInactiveFilter(ZoneInactiveFilterModel model) : base(model)
        {
            // Replaces the empty set from the initializer. Matching depends on how
            // ChannelIndexedObject defines equality and hashing.
            Zones = new HashSet<ChannelIndexedObject>(model.Zones);
        }

        protected override bool ApproveOverride(ZoneInactiveEvent value)
        {
            return Zones.Contains(ChannelIndexedObject.From(value.ChannelID, value.ZoneID));
        }
    }
}
