/*
 * Binds ObstacleDisappearedEvent to CommonEventConverter, passing the name "ObstacleDisappeared"
 * and the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class ObstacleDisappearedEventConverter : CommonEventConverter<ObstacleDisappearedEvent>
    {
        public ObstacleDisappearedEventConverter(IStringLocalizer localizer)
            : base("ObstacleDisappeared", localizer)
        {
        }
    }
}
