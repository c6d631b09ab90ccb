/*
 * Turns darkened events into notifications whose message is the localized "Darkened" text, with no
 * format arguments.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class DarkenedEventConverter : CommonEventConverter<DarkenedEvent>
    {
        public DarkenedEventConverter(IStringLocalizer localizer) : base("Darkened", localizer)
        {
        }
    }
}
