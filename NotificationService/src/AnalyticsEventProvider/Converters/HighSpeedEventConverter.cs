/*
 * Binds HighSpeedEvent to SpeedEventConverter with the name "HighSpeed" and the localizer; the
 * base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class HighSpeedEventConverter : SpeedEventConverter<HighSpeedEvent>
    {
        public HighSpeedEventConverter(IStringLocalizer localizer)
            : base("HighSpeed", localizer)
        {
        }
    }
}
