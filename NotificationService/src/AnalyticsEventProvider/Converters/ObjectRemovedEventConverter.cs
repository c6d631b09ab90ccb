/*
 * Binds ObjectRemovedEvent to CommonEventConverter, passing the name "ObjectRemoved" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObjectRemovedEventConverter : CommonEventConverter<ObjectRemovedEvent>
    {
        public ObjectRemovedEventConverter(IStringLocalizer localizer)
            : base("ObjectRemoved", localizer)
        {
        }
    }
}
