/*
 * Binds FireDetectedEvent to CommonEventConverter, passing the name "FireDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FireDetectedEventConverter : CommonEventConverter<FireDetectedEvent>
    {
        public FireDetectedEventConverter(IStringLocalizer localizer)
            : base("FireDetected", localizer)
        {
        }
    }
}
