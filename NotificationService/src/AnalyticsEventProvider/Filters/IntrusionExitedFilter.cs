/*
 * Approves intrusion-exited events whose pair of channel and area is among the configured areas.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class IntrusionExitedFilter : CustomFilterBase<IntrusionExitedEvent>
    {
        public HashSet<ChannelIndexedObject> Areas { get; set; }

        public IntrusionExitedFilter(IntrusionExitedFilterModel model) : base(model)
        {
            // Membership relies on how ChannelIndexedObject defines equality and hashing, so
            // values built by From must equal the model's entries.
            Areas = new HashSet<ChannelIndexedObject>(model.Areas);
        }

        protected override bool ApproveOverride(IntrusionExitedEvent value)
        {
            return Areas.Contains(ChannelIndexedObject.From(value.ChannelID, value.AreaID));
        }
    }
}
