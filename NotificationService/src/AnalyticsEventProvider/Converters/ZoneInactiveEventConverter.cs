/*
 * Binds ZoneInactiveEvent to ActivityBaseConverter, passing the name "ZoneInactive" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ZoneInactiveEventConverter : ActivityBaseConverter<ZoneInactiveEvent>
    {
        public ZoneInactiveEventConverter(IStringLocalizer localizer)
            : base("ZoneInactive", localizer)
        {
        }
    }
}
