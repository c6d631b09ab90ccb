/*
 * Analytics notification event whose ToString shows channel, event and a round-trip ("o")
 * timestamp.
 */
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider
{
  public class AnalyticsProviderEvent : NotificationEvent
  {
    public override string ToString()
    {
      return string.Format("AnalyticsProviderEvent> Channel = {0}, Event = {1}, Timestamp = {2:o}",
        ChannelIndex, Event, Timestamp);
    }
  }
}
