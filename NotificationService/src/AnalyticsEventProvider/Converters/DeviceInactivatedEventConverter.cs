/*
 * Turns device-inactivated events into notifications whose message is the "DeviceInactivated"
 * text, formatted with the event's zone ID.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class DeviceInactivatedEventConverter : ActivityBaseConverter<DeviceInactivatedEvent>
    {
        public DeviceInactivatedEventConverter(IStringLocalizer localizer) : base("DeviceInactivated", localizer)
        {
        }
    }
}
