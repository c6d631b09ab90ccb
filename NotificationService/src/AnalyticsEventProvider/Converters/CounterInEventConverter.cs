/*
 * Turns counter-in events into notifications whose message is the localized "CounterIn" text, with
 * no format arguments.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class CounterInEventConverter : CommonEventConverter<CounterInEvent>
    {
        public CounterInEventConverter(IStringLocalizer localizer) : base("CounterIn", localizer)
        {
        }
    }
}
