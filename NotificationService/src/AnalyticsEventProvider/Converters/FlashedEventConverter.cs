/*
 * Binds FlashedEvent to CommonEventConverter with the name "Flashed" and the localizer; the base
 * does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class FlashedEventConverter : CommonEventConverter<FlashedEvent>
    {
        public FlashedEventConverter(IStringLocalizer localizer) : base("Flashed", localizer)
        {
        }
    }
}
