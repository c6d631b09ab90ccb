/*
 * Binds LowSpeedEvent to SpeedEventConverter with the name "LowSpeed" and the localizer; the base
 * does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class LowSpeedEventConverter : SpeedEventConverter<LowSpeedEvent>
    {
        public LowSpeedEventConverter(IStringLocalizer localizer)
            : base("LowSpeed", localizer)
        {
        }
    }
}
