/*
 * Approves line-crossed-out events whose pair of channel and line is among the configured lines.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class LineCrossedOutFilter : CustomFilterBase<LineCrossedOutEvent>
    {
        public LineCrossedOutFilter(LineCrossedOutFilterModel model) : base(model)
        {
            Lines = new HashSet<ChannelIndexedObject>(model.Lines);
        }

        public HashSet<ChannelIndexedObject> Lines { get; set; }

        protected override bool ApproveOverride(LineCrossedOutEvent value)
        {
            // From builds a key from the event's channel and line. The key must equal an entry
            // from the model for the event to match.
            return Lines.Contains(ChannelIndexedObject.From(value.ChannelID, value.LineID));
        }
    }
}
