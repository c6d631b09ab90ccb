/*
 * Describes one detector by id and description and lists the SDK event types attached to it; the
 * debugger shows id and description.
 */
using NetVideo.Analytics.SDK;
using System.Collections.Generic;
using System.Diagnostics;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [DebuggerDisplay("EventType: {Id} - {Description}")]
    public class DetectorDefinitionModel
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public IEnumerable<EventType> EventTypes { get; set; }
    }
}
