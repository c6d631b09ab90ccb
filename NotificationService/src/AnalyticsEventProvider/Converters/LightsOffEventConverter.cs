/*
 * Binds LightsOffEvent to AbnormalEventConverter, passing the name "LightsOff" and the localizer;
 * the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class LightsOffEventConverter : AbnormalEventConverter<LightsOffEvent>
    {
        public LightsOffEventConverter(IStringLocalizer localizer)
            : base("LightsOff", localizer)
        {
        }
    }
}
