/*
 * Binds RealtimeHeatMapEvent to CommonEventConverter, passing the name "RealtimeHeatMap" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class RealtimeHeatMapEventConverter : CommonEventConverter<RealtimeHeatMapEvent>
    {
        public RealtimeHeatMapEventConverter(IStringLocalizer localizer)
            : base("RealtimeHeatMap", localizer)
        {
        }
    }
}
