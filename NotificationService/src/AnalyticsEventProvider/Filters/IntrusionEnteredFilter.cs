/*
 * Approves intrusion-entered events whose pair of channel and area is among the configured areas.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class IntrusionEnteredFilter : CustomFilterBase<IntrusionEnteredEvent>
    {
        public HashSet<ChannelIndexedObject> Areas { get; set; } = new HashSet<ChannelIndexedObject>();

        public IntrusionEnteredFilter(IntrusionEnteredFilterModel model) : base(model)
        {
            // Replaces the empty set from the initializer. Matching relies on how
            // ChannelIndexedObject defines equality and hashing.
            Areas = new HashSet<ChannelIndexedObject>(model.Areas);
        }

        protected override bool ApproveOverride(IntrusionEnteredEvent value)
        {
            return Areas.Contains(ChannelIndexedObject.From(value.ChannelID, value.AreaID));
        }
    }
}
