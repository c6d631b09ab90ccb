/*
 * Binds HumanDetectedEvent to CommonEventConverter, passing the name "HumanDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class HumanDetectedConverter : CommonEventConverter<HumanDetectedEvent>
    {
        public HumanDetectedConverter(IStringLocalizer localizer)
            : base("HumanDetected", localizer)
        {
        }
    }
}
