/*
 * Binds LineCrossedInEvent to LineBaseConverter, passing the name "LineCrossedIn" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class LineCrossedInEventConverter : LineBaseConverter<LineCrossedInEvent>
    {
        public LineCrossedInEventConverter(IStringLocalizer localizer)
            : base("LineCrossedIn", localizer)
        {
        }
    }
}
