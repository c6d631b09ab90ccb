/*
 * Binds MinObjectViolatedEvent to CommonEventConverter, passing the name "MinObjectViolated" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class MinObjectViolatedEventConverter : CommonEventConverter<MinObjectViolatedEvent>
    {
        public MinObjectViolatedEventConverter(IStringLocalizer localizer)
            : base("MinObjectViolated", localizer)
        {
        }
    }
}
