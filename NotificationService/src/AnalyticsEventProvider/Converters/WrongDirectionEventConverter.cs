/*
 * Binds WrongDirectionEvent to AbnormalEventConverter, passing the name "WrongDirection" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class WrongDirectionEventConverter : AbnormalEventConverter<WrongDirectionEvent>
    {
        public WrongDirectionEventConverter(IStringLocalizer localizer)
            : base("WrongDirection", localizer)
        {
        }
    }
}
