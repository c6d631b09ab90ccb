/*
 * Lists the analytics SDK event types chosen for one channel number; Events starts as an empty
 * list.
 */
using System.Collections.Generic;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider
{
    public class ChannelSettings
    {
        public int Channel { get; set; }

        public List<EventType> Events { get; set; } = new List<EventType>();
    }
}
