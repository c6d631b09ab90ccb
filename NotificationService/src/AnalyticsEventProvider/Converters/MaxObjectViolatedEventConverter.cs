/*
 * Binds MaxObjectViolatedEvent to CommonEventConverter, passing the name "MaxObjectViolated" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class MaxObjectViolatedEventConverter : CommonEventConverter<MaxObjectViolatedEvent>
    {
        public MaxObjectViolatedEventConverter(IStringLocalizer localizer)
            : base("MaxObjectViolated", localizer)
        {
        }
    }
}
