/*
 * Turns counter-out events into notifications whose message is the localized "CounterOut" text,
 * with no format arguments.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class CounterOutEventConverter : CommonEventConverter<CounterOutEvent>
    {
        public CounterOutEventConverter(IStringLocalizer localizer) : base("CounterOut", localizer)
        {
        }
    }
}
