/*
 * Binds LineCrossedOutEvent to LineBaseConverter, passing the name "LineCrossedOut" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class LineCrossedOutEventConverter : LineBaseConverter<LineCrossedOutEvent>
    {
        public LineCrossedOutEventConverter(IStringLocalizer localizer)
            : base("LineCrossedOut", localizer)
        {
        }
    }
}
