/*
 * Binds ObjectAppearedEvent to CommonEventConverter with the name "ObjectAppeared" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObjectAppearedEventConverter : CommonEventConverter<ObjectAppearedEvent>
    {
        public ObjectAppearedEventConverter(IStringLocalizer localizer) : base("ObjectAppeared", localizer)
        {
        }
    }
}
