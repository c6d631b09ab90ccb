/*
 * Binds SmokingDetectedEvent to CommonEventConverter, passing the name "SmokingDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class SmokingDetectedEventConverter : CommonEventConverter<SmokingDetectedEvent>
    {
        public SmokingDetectedEventConverter(IStringLocalizer localizer)
            : base("SmokingDetected", localizer)
        {
        }
    }
}
