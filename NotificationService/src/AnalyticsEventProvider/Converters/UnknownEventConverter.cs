/*
 * Converts any AnalyticsEvent into a notification with a fixed English message naming the event
 * type, provider and channel, and logs the whole event as a JSON warning.
 */
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class UnknownEventConverter : BaseAnalyticsEventConverter<AnalyticsEvent>
    {
        private readonly ILogger _logger = Logging.CreateLogger("UnknownEventConverter");

        /// <summary>
        /// No localizer is given; the message below is built without one.
        /// </summary>
        public UnknownEventConverter()
            : base(null)
        {
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, AnalyticsEvent evnt,
            CancellationToken token)
        {
            var result = await CreateEvent(providerId, evnt);

            result.Message = $"Unhandled Event {evnt.Event} from {providerId} (channel: {evnt.ChannelID})";
            // Serializing with the runtime type keeps the properties of derived event classes in
            // the log.
            var json = JsonSerializer.Serialize(evnt, evnt.GetType());
            _logger.LogWarning(json);

            return result;
        }
    }
}
