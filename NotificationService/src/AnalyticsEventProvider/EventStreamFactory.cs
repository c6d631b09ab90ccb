/*
 * Builds an EventStream from an address, user and filter; being virtual, CreateEventStream can
 * return another IEventStream from a subclass.
 */
using System;

namespace NotificationService.AnalyticsEventProvider
{
    public class EventStreamFactory
    {
        public virtual IEventStream CreateEventStream(Uri uri, NetVideo.Analytics.SDK.ServerUser serverUser,
            NetVideo.Analytics.SDK.EventsStreamFilter endPointFilter)
        {
            return new EventStream(uri, serverUser, endPointFilter);
        }
    }
}
