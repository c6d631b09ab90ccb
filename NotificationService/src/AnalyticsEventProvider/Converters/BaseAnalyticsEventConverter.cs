/*
 * Base for analytics converters. It reports the event type it handles, casts the incoming event to
 * that type and passes it to the subclass's ConvertOverride. Subclasses call CreateEvent to get a
 * notification with the shared fields filled in, then usually replace its Message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal abstract class BaseAnalyticsEventConverter<TSource> : IAnalyticsEventConverter<AnalyticsEvent>
        where TSource : AnalyticsEvent
    {
        protected IStringLocalizer Localizer { get; }

        public BaseAnalyticsEventConverter(IStringLocalizer localizer)
        {
            Localizer = localizer;
        }

        public Type SourceType => typeof(TSource);
        public Task<NotificationEvent> Convert(string providerId, AnalyticsEvent evnt, CancellationToken token)
        {
            // The cast throws InvalidCastException if the event is not a TSource. The dispatcher
            // avoids this by choosing converters through SourceType.
            return ConvertOverride(providerId, (TSource) evnt, token);
        }

        protected Task<NotificationEvent> CreateEvent(string providerId, AnalyticsEvent evnt)
        {
            // Built synchronously and wrapped with Task.FromResult. Image and ImageType stay null
            // when the event has no scene. The default message reads like "<Event> (From: 2,
            // Source: cam1)" for channel 2 and provider cam1.
            return Task.FromResult((NotificationEvent) new AnalyticsProviderEvent
            {
                Provider = typeof(SourceProvider),
                SourceId = providerId,
                Timestamp = evnt.Timestamp,
                ChannelIndex = evnt.ChannelID,
                Image = evnt.Scene?.Content,
                ImageType = evnt.Scene?.ContentType,
                Event = evnt.Event,
                ObjectId = evnt.ObjectID,
                Message = $"{evnt.Event} (From: {evnt.ChannelID}, Source: {providerId})"
            });
        }

        protected abstract Task<NotificationEvent> ConvertOverride(string providerId, TSource evnt,
            CancellationToken token);
    }
}
