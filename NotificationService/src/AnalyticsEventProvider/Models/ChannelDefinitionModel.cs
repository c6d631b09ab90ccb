/*
 * Describes one channel by index and name together with its detectors; the debugger shows index
 * and name.
 */
using System.Diagnostics;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [DebuggerDisplay("EventSourceChannel: {Index} - {Name}")]
    public class ChannelDefinitionModel
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public DetectorDefinitionModel[] Detectors { get; set; }
    }
}
