/*
 * Approves line-crossed-in events whose pair of channel and line is among the configured lines.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class LineCrossedInFilter : CustomFilterBase<LineCrossedInEvent>
    {
        public HashSet<ChannelIndexedObject> Lines { get; set; }

        public LineCrossedInFilter(LineCrossedInFilterModel model) : base(model)
        {
            Lines = new HashSet<ChannelIndexedObject>(model.Lines);
        }

        protected override bool ApproveOverride(LineCrossedInEvent value)
        {
            // From builds a key from the event's channel and line. The key must equal an entry
            // taken from the model for the set to find it.
            return Lines.Contains(ChannelIndexedObject.From(value.ChannelID, value.LineID));
        }
    }
}
