/*
 * Binds ObstacleAppearedEvent to CommonEventConverter, passing the name "ObstacleAppeared" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObstacleAppearedEventConverter : CommonEventConverter<ObstacleAppearedEvent>
    {
        public ObstacleAppearedEventConverter(IStringLocalizer localizer)
            : base("ObstacleAppeared", localizer)
        {
        }
    }
}
