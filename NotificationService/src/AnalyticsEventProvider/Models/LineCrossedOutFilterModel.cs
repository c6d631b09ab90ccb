/*
 * Filter settings for line-crossed-out events: the pairs of channel and line to match, starting as
 * an empty list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("LineCrossedOut", "LineCrossedOut")]
    public class LineCrossedOutFilterModel : FilterModelBase
    {
        public List<ChannelIndexedObject> Lines { [return: NotNull] get; set; } = new List<ChannelIndexedObject>();
    }
}
