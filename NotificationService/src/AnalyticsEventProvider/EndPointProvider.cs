/*
 * Connects to one analytics server and republishes its events through a Dataflow pipeline. The
 * stream's NewEvent handler posts each event into a buffer block linked to a broadcast block,
 * which offers it to each linked source provider whose channel and event-type conditions match,
 * and to a discarding null target. RunAsync runs a server status check and then the stream inside
 * a Polly retry loop, and Status follows the last outcome. Complete cancels the loop, waits for it
 * and completes the broadcast block; Dispose must come after Complete, because it disposes the
 * token source that Complete cancels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using NetVideo.Analytics.SDK;
using NetVideo.Analytics.SDK.Http;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Core.Models;
using Polly;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    ///     Провайдер событий для аналитического сервера 
    /// </summary>
    public class EndPointProvider : IEndPointProvider
    {
        private readonly EventsStreamFilter _endPointFilter;
        private readonly BufferBlock<AnalyticsEvent> _bufferBlock;
        private readonly IEventStream _stream;
        private readonly BroadcastBlock<AnalyticsEvent> _broadcastBlock;
        private readonly ILogger _logger;
        private readonly IPasswordProtectionService _passwordProtectionService;
        private readonly CancellationTokenSource _tokenSource;
        private Task _task;
        private bool _isDisposed;
        /// <summary>
        /// Holds the broadcast links, so Dispose unlinks every target.
        /// </summary>
        private readonly CompositeDisposable _disposingObjects = new CompositeDisposable();
        private ComponentStatus _status = ComponentStatus.From(ComponentState.Undefined);
        /// <summary>
        /// Read when RunAsync builds the policy. With a 10 s pause, 1000 retries span about 10000
        /// s, nearly 2.8 hours.
        /// </summary>
        internal int RepeatCount { get; set; } = 1000;

        public EndPointProvider([NotNull] EventStreamFactory factory,
            [NotNull] EndPoint endPoint, 
            [NotNull] EventsStreamFilter endPointFilter,
            ILogger logger, 
            IPasswordProtectionService passwordProtectionService)
        {
            if (endPoint == null)
                throw new ArgumentNullException(nameof(endPoint));
            if (endPointFilter == null)
                throw new ArgumentNullException(nameof(endPointFilter));

            _logger = logger;
            _passwordProtectionService = passwordProtectionService;
            _logger.LogWarning($"--- [{GetHashCode()}] Create new EndPointProvider");
            
            _tokenSource = new CancellationTokenSource();
            EndPoint = endPoint;
            _endPointFilter = endPointFilter;

            // Default options leave the buffer unbounded.
            _bufferBlock = new BufferBlock<AnalyticsEvent>(new DataflowBlockOptions());
            // The identity clone function hands every target the same event instance. A target
            // that is busy may miss events, because a BroadcastBlock keeps only its latest value.
            _broadcastBlock = new BroadcastBlock<AnalyticsEvent>(OnBroadcast);
            // The link does not propagate completion; Complete completes the broadcast block
            // directly instead.
            _bufferBlock.LinkTo(_broadcastBlock);

            // The stored password is decoded here for the stream and again on each status check.
            _stream = factory.CreateEventStream(
                new Uri(EndPoint.Settings.Address), 
                new ServerUser(EndPoint.Settings.Login, _passwordProtectionService.Decode(EndPoint.Settings.Password)), 
                _endPointFilter);
            _stream.NewEvent += EventStream_NewEvent;
        }

        private AnalyticsEvent OnBroadcast(AnalyticsEvent analyticsEvent)
        {
            return analyticsEvent;
        }

        private void EventStream_NewEvent(object sender, AnalyticsEvent e)
        {
            _logger.LogWarning($"--- [{GetHashCode()}] Incomming event {e.Event}. Object id: {e.ObjectID}");
            // Post does not wait, so the stream's reader thread only pays for the logging and the
            // enqueue.
            _bufferBlock.Post(e);
        }

        /// <summary>
        ///     Начинает обработку событий. Задача не текущего потока не блокируется.
        /// </summary>
        public Task RunAsync()
        {
            _logger.LogWarning($"--- [{GetHashCode()}] Begin try connect to end point");
            // Each failure except cancellation or disposal is retried after 10 s, and OnRetry
            // marks the status Failed before the pause.
            var policy = Policy
                .Handle<Exception>(OnReconnectRetryHandlePredicate)
                .WaitAndRetryAsync(RepeatCount,
                    i => TimeSpan.FromSeconds(10), // Пауза между попытками подключения
                    OnRetry);

            // The task is kept for Complete. Polly passes _tokenSource.Token, so cancelling it
            // also ends a pause between retries.
            return _task = policy.ExecuteAsync(async token =>
            {
                try
                {
                    // A null status reply throws NotSupportedException, which the predicate treats
                    // as retryable.
                    await InvalidateServerStatusAsync();
                    _status = ComponentStatus.From(ComponentState.Ok);
                    // ObjectDisposedException is excluded by the predicate, so a disposed provider
                    // stops retrying instead of reconnecting.
                    if (_isDisposed)
                        throw new ObjectDisposedException(nameof(EndPointProvider));

                    _logger.LogWarning($"--- [{GetHashCode()}] Processor try starting ");
                    // With EventStream, a cancelled run returns without throwing, so the policy
                    // ends without another attempt.
                    await _stream.RunAsync(token);
                }
                catch (Exception ex)
                {
                    // Each failure marks the status Failed before the rethrow, and the policy then
                    // decides whether to try again.
                    _status = ComponentStatus.From(ComponentState.Failed, ex);
                    _logger.LogWarning($"--- [{GetHashCode()}] Processor failed with error {ex.Message} ");
                    throw;
                }
            }, _tokenSource.Token);
        }

        private async Task InvalidateServerStatusAsync()
        {
            var analyticsService = AnalyticServiceHttp.Instance;
            var requestParameters = new RequestParameters
            {
                ServerAddress = new Uri(EndPoint.Settings.Address),
                User = new ServerUser(EndPoint.Settings.Login, _passwordProtectionService.Decode(EndPoint.Settings.Password)),
                Timeout = TimeSpan.FromMinutes(2)
            };
            // CancellationToken.None means only the 2-minute Timeout bounds this call; Complete
            // cannot cut it short.
            var eventSettings = await analyticsService.Status.GetServerStatusAsync(requestParameters, CancellationToken.None).ConfigureAwait(false);
            if (eventSettings == null)
                throw new NotSupportedException();
        }

        /// <summary>
        ///     Проверка исключения для возможности повторения
        /// </summary>
        private bool OnReconnectRetryHandlePredicate(Exception ex)
        {
            // OperationCanceledException, including TaskCanceledException, and
            // ObjectDisposedException end the loop; any other exception, such as an HTTP failure,
            // leads to a reconnect.
            var needReconnect = !(ex is OperationCanceledException) && !(ex is ObjectDisposedException);
            _logger.LogInformation($"--- [{GetHashCode()}] ReconnectPredicate: Reason: {ex.GetType()}, {ex.Message}, resolve: {needReconnect}");
            return needReconnect;
        }

        private void OnRetry(Exception ex, TimeSpan timeout)
        {
            _logger.LogWarning($@"--- [{GetHashCode()}] Processor retrying to connect to the analytics server ({EndPoint.Settings.Address}). Reason: {ex.Message}");

            _status = ComponentStatus.From(ComponentState.Failed, ex);
        }

        public ISourceBlock<AnalyticsEvent> SourceBlock => _broadcastBlock;

        public void LinkToAnalyticsProvider(SourceProvider sourceProvider, IEnumerable<LinkConditionItem> conditionItems)
        {
            // The condition set is built inside the filter, so it is rebuilt for each event
            // offered. An event rejected by the filter is not offered to that provider.
            var link = _broadcastBlock.LinkTo(sourceProvider.TargetBlock, p => OnFilter(p, conditionItems.ToHashSet()));
            _disposingObjects.Add(link);
        }

        private bool OnFilter(AnalyticsEvent analyticsEvent, HashSet<LinkConditionItem> conditions)
        {
            // Event names that are not SDK EventType names are dropped. Enum.TryParse also accepts
            // numeric strings.
            if (Enum.TryParse<NetVideo.Analytics.SDK.EventType>(analyticsEvent.Event, out var evt))
            {
                // An event passes only if its exact pair of channel and event type is among the
                // conditions, judged by LinkConditionItem's equality.
                if (conditions.Contains(new LinkConditionItem
                {
                    Channel = analyticsEvent.ChannelID,
                    EventType = evt
                }))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Подключение не к какому моделей выводу событий для исключения скоплений памяти
        /// </summary>
        internal void LinkToTerminator()
        {
            // NullTarget accepts and discards every message.
            var terminatorLink = _broadcastBlock.LinkTo(DataflowBlock.NullTarget<AnalyticsEvent>());
            _disposingObjects.Add(terminatorLink);
        }

        /// <inheritdoc/>
        public EndPoint EndPoint { get; }

        public ComponentStatus Status => _status;

        /// <inheritdoc/>
        public void Dispose()
        {
            // The flag is checked at the start of each attempt, which then throws and ends the
            // retries.
            _isDisposed = true;
            _tokenSource.Dispose();
            _disposingObjects.Dispose();
        }

        /// <summary>
        ///     Выполняется остановка обработки событий. Без возврата текущего потока. 
        /// </summary>
        public async Task Complete()
        {
            // Cancelling first ends the stream run or the pause between retries, so the await
            // below can finish.
            _tokenSource.Cancel();
            if (_task != null)
            {
                try
                {
                    // The await surfaces the cancellation or the last failure, which is only
                    // logged.
                    await _task;
                }
                catch (Exception ex)
                {
                    _logger.LogInformation($"--- Processor '{EndPoint}' cancelled with exception: {ex.Message}");
                }
            }

            // Linked providers are not completed here, because the links use default options
            // without completion propagation.
            SourceBlock.Complete();
            await SourceBlock.Completion;
            _logger.LogInformation($"--- Processor '{EndPoint}' completed successfully [{GetHashCode()}]");
        }
    }
}
