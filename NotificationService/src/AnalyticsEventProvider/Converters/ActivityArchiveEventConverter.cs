/*
 * Turns activity archive events into notifications whose message is the "ActivityArchive"
 * localized text, formatted with the event's zone ID.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class ActivityArchiveEventConverter : ActivityBaseConverter<ActivityArchiveEvent>
    {
        public ActivityArchiveEventConverter(IStringLocalizer localizer) : base("ActivityArchive", localizer)
        {
        }
    }
}
