/*
 * Binds ObjectDetectedEvent to CommonEventConverter, passing the name "ObjectDetected" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObjectDetectedEventConverter : CommonEventConverter<ObjectDetectedEvent>
    {
        public ObjectDetectedEventConverter(IStringLocalizer localizer)
            : base("ObjectDetected", localizer)
        {
        }
    }
}
