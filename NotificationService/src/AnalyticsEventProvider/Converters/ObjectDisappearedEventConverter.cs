/*
 * Binds ObjectDisappearedEvent to CommonEventConverter, passing the name "ObjectDisappeared" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObjectDisappearedEventConverter : CommonEventConverter<ObjectDisappearedEvent>
    {
        public ObjectDisappearedEventConverter(IStringLocalizer localizer)
            : base("ObjectDisappeared", localizer)
        {
        }
    }
}
