/*
 * Binds SceneChangedEvent to AbnormalEventConverter, passing the name "SceneChanged" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class SceneChangedEventConverter : AbnormalEventConverter<SceneChangedEvent>
    {
        public SceneChangedEventConverter(IStringLocalizer localizer)
            : base("SceneChanged", localizer)
        {
        }
    }
}
