/*
 * Pairs a channel number with an analytics event type as a value.
 */
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider
{
    public struct LinkConditionItem
    {
        public int Channel { get; set; }
        public EventType EventType { get; set; }
    }
}
