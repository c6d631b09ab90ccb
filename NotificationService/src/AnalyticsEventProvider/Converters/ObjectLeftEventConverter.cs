/*
 * Binds ObjectLeftEvent to CommonEventConverter with the name "ObjectLeft" and the localizer; the
 * base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObjectLeftEventConverter : CommonEventConverter<ObjectLeftEvent>
    {
        public ObjectLeftEventConverter(IStringLocalizer localizer)
            : base("ObjectLeft", localizer)
        {
        }
    }
}
