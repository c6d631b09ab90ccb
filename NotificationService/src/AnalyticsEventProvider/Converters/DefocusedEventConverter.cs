/*
 * Turns defocused events into notifications whose message is the localized "Defocused" text,
 * through the abnormal-event base.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class DefocusedEventConverter : AbnormalEventConverter<DefocusedEvent>
    {
        public DefocusedEventConverter(IStringLocalizer localizer) : base("Defocused", localizer)
        {
        }
    }
}
