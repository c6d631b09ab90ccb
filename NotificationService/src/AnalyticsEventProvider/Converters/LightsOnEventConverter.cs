/*
 * Binds LightsOnEvent to AbnormalEventConverter with the name "LightsOn" and the localizer; the
 * base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class LightsOnEventConverter : AbnormalEventConverter<LightsOnEvent>
    {
        public LightsOnEventConverter(IStringLocalizer localizer)
            : base("LightsOn", localizer)
        {
        }
    }
}
