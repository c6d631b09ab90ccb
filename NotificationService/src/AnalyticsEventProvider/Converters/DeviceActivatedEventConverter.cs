/*
 * Turns device-activated events into notifications whose message is the "DeviceActivated" text,
 * formatted with the event's zone ID.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class DeviceActivatedEventConverter : ActivityBaseConverter<DeviceActivatedEvent>
    {
        public DeviceActivatedEventConverter(IStringLocalizer localizer) : base("DeviceActivated", localizer)
        {
        }
    }
}
