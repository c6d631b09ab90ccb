/*
 * Binds MotionDetectedEvent to CommonEventConverter, passing the name "MotionDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class MotionDetectedEventConverter : CommonEventConverter<MotionDetectedEvent>
    {
        public MotionDetectedEventConverter(IStringLocalizer localizer)
            : base("MotionDetected", localizer)
        {
        }
    }
}
