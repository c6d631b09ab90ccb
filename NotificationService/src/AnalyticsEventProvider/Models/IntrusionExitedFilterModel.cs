/*
 * Filter condition listing areas as channel-indexed objects, starting as an empty list; the
 * getter's return is marked not null for nullable analysis.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("IntrusionExited", "IntrusionExited")]
    public class IntrusionExitedFilterModel : FilterModelBase
    {
        public List<ChannelIndexedObject> Areas { [return: NotNull] get; set; } = new List<ChannelIndexedObject>();
    }
}
