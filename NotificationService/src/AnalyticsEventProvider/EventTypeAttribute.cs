/*
 * Attribute pairing a filter id with an event type name, both strings; a class may carry several,
 * and subclasses inherit them.
 */
using System;

namespace NotificationService.AnalyticsEventProvider
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class EventTypeAttribute : Attribute
    {
        public EventTypeAttribute(string filterId, string eventType)
        {
            FilterId = filterId;
            EventType = eventType;
        }

        public string FilterId { get; set; }

        public string EventType { get; set; }
    }
}
