/*
 * Binds SmokeDetectedEvent to CommonEventConverter, passing the name "SmokeDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class SmokeDetectedEventConverter : CommonEventConverter<SmokeDetectedEvent>
    {
        public SmokeDetectedEventConverter(IStringLocalizer localizer)
            : base("SmokeDetected", localizer)
        {
        }
    }
}
