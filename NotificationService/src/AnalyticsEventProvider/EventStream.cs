/*
 * Wraps the SDK EventsStreamReader for one server and raises NewEvent for each assembled event. An
 * event that refers to an object image (ImageID) or a scene image (SceneID) waits in
 * _lastReceivedSdkEvent until matching EventImage messages supply that data. A later event pushes
 * out a waiting one, even if it is incomplete. Exceptions thrown by NewEvent handlers are caught
 * and passed to BadEvent. RunAsync attaches its handlers to the reader only for the length of one
 * run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    ///     Событие аналитики
    /// </summary>
    public class EventStream : IEventStream
    {
        /// <summary>
        /// The reader is created once and reused by each RunAsync call, for example on reconnect
        /// attempts.
        /// </summary>
        private readonly EventsStreamReader _reader;

        /// <summary>
        ///     Событие появления в потоке новых событий
        /// </summary>
        public event EventHandler<AnalyticsEvent> NewEvent;

        /// <summary>
        ///     Событие возникающее при ошибке обработки сообщения
        /// </summary>
        public event EventHandler<Exception> BadEvent;

        /// <inheritdoc/>
        public string Source { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public EventStream([NotNull] Uri server,
            [NotNull] ServerUser user,
            [NotNull] EventsStreamFilter filter)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            // The server address text is used in log lines.
            Source = server.ToString();
            _reader = new EventsStreamReader(server, user, filter);
        }

        /// <summary>
        ///     Запускает обработку событий
        /// </summary>
        /// <returns>Задача</returns>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            var logger = Logging.CreateLogger<EventStream>();
            // Handlers are attached per run and removed in finally, so a repeated RunAsync does
            // not attach them twice.
            _reader.EventReceived += OnEventReceived;
            _reader.EventImageReceived += OnEventImageReceived;
            try
            {
                logger.LogDebug(@">>> Start listen '" + Source + @"' server");
                await _reader.StartAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // After cancellation is requested, errors are swallowed and the run ends normally;
                // any other error is logged and rethrown.
                if (!cancellationToken.IsCancellationRequested)
                {
                    logger.LogError(e, @">>> Immediate stop listen '" + Source + @"' server. An unexpected error occurred");
                    throw;
                }
            }
            finally
            {
                _reader.EventReceived -= OnEventReceived;
                _reader.EventImageReceived -= OnEventImageReceived;
                logger.LogDebug(@">>> End listen '" + Source + @"' server");
            }
        }

        /// <summary>
        ///     Базовый обработчик событий от Axis Object Analytics 2.2
        /// </summary>
        private void OnEventReceived(object sender, AnalyticsEvent sdkEvent)
        {
            // An event without image ids needs no image data and is delivered at once. A waiting
            // event is delivered first to keep arrival order.
            if (sdkEvent.ImageID == null && sdkEvent.SceneID == null)
            {
                // Если не ожидаются данные в <eventimage>
                var prevEvent = Interlocked.Exchange(ref _lastReceivedSdkEvent, null);
                if (prevEvent != null)
                {
                    // нужно отдать подготовленное событие в логику обработки новых событий
                    OnEventAssembled(prevEvent);
                }

                OnEventAssembled(sdkEvent);
            }
            else
            {
                // The new event takes the waiting slot, and the one it replaces is delivered as it
                // stands, possibly without its Object or Scene.
                var prevEvent = Interlocked.Exchange(ref _lastReceivedSdkEvent, sdkEvent);
                if (prevEvent != null)
                {
                    OnEventAssembled(prevEvent);
                }
            }
        }

        private void OnEventImageReceived(object sender, EventImage eventImage)
        {
            // Taking the slot atomically means an image that arrives with no event waiting is
            // dropped.
            var lastSdkEvent = Interlocked.Exchange(ref _lastReceivedSdkEvent, null);
            if (lastSdkEvent == null)
                return;
            // One image fills Object when its id equals ImageID and Scene when its scene id equals
            // SceneID, and it can fill both.
            if (lastSdkEvent.ImageID != null && eventImage.EventImageID != null && lastSdkEvent.ImageID == eventImage.EventImageID)
                lastSdkEvent.Object = ToEventData(eventImage);
            if (lastSdkEvent.SceneID != null && eventImage.EventSceneImageID != null && lastSdkEvent.SceneID == eventImage.EventSceneImageID)
                lastSdkEvent.Scene = ToEventData(eventImage);
            // For example, an event with both ids set goes back to the slot after the first image
            // and is delivered after the second. An image of an unknown media type leaves its part
            // empty, so the event waits until a later event pushes it out.
            var hasObjectData = lastSdkEvent.ImageID == null || lastSdkEvent.ImageID != null && lastSdkEvent.Object != null;
            var hasSceneData = lastSdkEvent.SceneID == null || lastSdkEvent.SceneID != null && lastSdkEvent.Scene != null;
            if (hasObjectData && hasSceneData)
            {
                OnEventAssembled(lastSdkEvent);
            }
            else
            {
                // Ожидаем прихода второй части данных <eventimage>
                Interlocked.Exchange(ref _lastReceivedSdkEvent, lastSdkEvent);
            }
        }

        private static EventData ToEventData(EventImage eventImage)
        {
            if (eventImage == null)
                return null;
            // Media types are compared exactly, including letter case.
            if (eventImage.MediaType == "image/jpeg")
                return EventData.Jpeg(eventImage.Data.Array);
            if (eventImage.MediaType == "application/x-heatmap")
                return EventData.Heatmap(eventImage.Data.Array);
            // Неизвестный тип данных
            return null;
        }

        /// <summary>
        /// Handler failures go to BadEvent, so the reader keeps receiving; with no BadEvent
        /// subscriber the exception is lost.
        /// </summary>
        private void OnEventAssembled(AnalyticsEvent srcEvent)
        {
            try
            {
                NewEvent?.Invoke(this, srcEvent);
            }
            catch (Exception e)
            {
                BadEvent?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Both reader handlers share this slot; Interlocked.Exchange makes each take and replace
        /// one atomic step.
        /// </summary>
        private AnalyticsEvent _lastReceivedSdkEvent;
    }
}
