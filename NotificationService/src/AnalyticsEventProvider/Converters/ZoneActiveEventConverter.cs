/*
 * Binds ZoneActiveEvent to ActivityBaseConverter with the name "ZoneActive" and the localizer; the
 * base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ZoneActiveEventConverter : ActivityBaseConverter<ZoneActiveEvent>
    {
        public ZoneActiveEventConverter(IStringLocalizer localizer)
            : base("ZoneActive", localizer)
        {
        }
    }
}
