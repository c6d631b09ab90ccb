/*
 * Turns raw analytics events from one event source into notification events through a TPL Dataflow
 * pipeline. Events posted to TargetBlock wait in a buffer. The buffer offers each event first to
 * the converter, guarded by the per-event-type custom filters, and otherwise to the rejected
 * block, which logs it and passes it on. The converter maps the event through AnalyticsConverters
 * and feeds a broadcast block exposed as SourceBlock. No link propagates completion, so Complete
 * shuts the blocks down one by one in pipeline order, and Dispose only removes the links.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Converters;
using NotificationService.AnalyticsEventProvider.Filters;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace NotificationService.AnalyticsEventProvider
{
    public class SourceProvider : IProvider, IDisposable
    {
        private readonly IEndPointProvider _endPointProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the link handles made in the constructor; disposing it unlinks the blocks.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly BufferBlock<AnalyticsEvent> _bufferBlock;
        private readonly TransformBlock<AnalyticsEvent, INotificationsEvent> _converterBlock;
        private readonly BroadcastBlock<INotificationsEvent> _broadcastBlock;
        private readonly AnalyticsConverters _converter;
        /// <summary>
        /// Filters keyed by event type; stays null when the event source has no filter settings,
        /// which lets every event through.
        /// </summary>
        private readonly ILookup<string, ICustomFilter> _filters;
        private readonly BroadcastBlock<AnalyticsEvent> _rejectedBlock;

        public SourceProvider([NotNull]IEndPointProvider endPointProvider, [NotNull]EventSource eventSource, [NotNull]IMemoryCache memoryCache, [NotNull]IStringLocalizer localizer, IPasswordProtectionService passwordProtectionService)
        {
            if (endPointProvider == null) throw new ArgumentNullException(nameof(endPointProvider));
            if (eventSource == null) throw new ArgumentNullException(nameof(eventSource));

            Id = eventSource.Id;
            _logger = Logging.CreateLogger("SourceProvider");
            _endPointProvider = endPointProvider;
            // The converter list is handed over as a delegate, so ConfigureConverters runs when
            // AnalyticsConverters invokes it and reads _endPointProvider.EndPoint at that moment.
            _converter = new AnalyticsConverters(()=>ConfigureConverters(memoryCache, localizer, passwordProtectionService));

            _bufferBlock = new BufferBlock<AnalyticsEvent>();
            // With default options the transform handles one event at a time and emits results in
            // input order. An exception from OnConvert, or a faulted task, faults this block.
            _converterBlock = new TransformBlock<AnalyticsEvent, INotificationsEvent>(OnConvert);
            // OnRejected serves as the cloning function, so it runs as the block hands a message
            // to a linked target. A broadcast block holds only its latest message.
            _rejectedBlock = new BroadcastBlock<AnalyticsEvent>(OnRejected);
            // The identity cloning function means every subscriber of SourceBlock receives the
            // same event instance.
            _broadcastBlock = new BroadcastBlock<INotificationsEvent>(OnBroadcast);
            _disposables = new CompositeDisposable();

            // A BufferBlock offers each message to its links in the order they were made. An event
            // therefore goes to the converter when OnCustomFilter approves it, and otherwise to
            // the rejected block. Rejected events end in the null target unless another target is
            // linked to RejectedBlock.
            _disposables.AddRange(
                _bufferBlock.LinkTo(_converterBlock, OnCustomFilter),
                _bufferBlock.LinkTo(_rejectedBlock),
                _rejectedBlock.LinkTo(DataflowBlock.NullTarget<AnalyticsEvent>()),
                _converterBlock.LinkTo(_broadcastBlock));

            if (eventSource.Settings?.Filters!=null)
            {
                // Several filters may share one event type key, compared case-insensitively; all
                // of them must approve an event of that type. A filter of an unknown type has no
                // condition and filters nothing.
                _filters = eventSource.Settings.Filters.Where(f => f.Condition != null).ToLookup(GetFilterKey, GetFilter, StringComparer.OrdinalIgnoreCase);
            }
        }

        public string Id { get; }
        public string Descriptor => AnalyticsProviderDefinition.AnalyticsProviderDescriptor;
        public ISourceBlock<INotificationsEvent> SourceBlock => _broadcastBlock;
        /// <summary>
        /// Entry point: events posted here enter the pipeline.
        /// </summary>
        internal ITargetBlock<AnalyticsEvent> TargetBlock => _bufferBlock;
        /// <summary>
        /// Lets code in this assembly link further targets to declined events.
        /// </summary>
        internal ISourceBlock<AnalyticsEvent> RejectedBlock => _rejectedBlock;

        public ComponentStatus Status => _endPointProvider.Status;

        private AnalyticsEvent OnRejected(AnalyticsEvent evnt)
        {
            _logger.LogDebug($"Ignore analytics event from channel {evnt.ChannelID}, {evnt.Event}");
            return evnt;
        }

        /// <summary>
        /// Keys a filter by the EventType on its condition's attribute, so condition classes whose
        /// attributes name the same event type share one key.
        /// </summary>
        private string GetFilterKey(Models.FilterSettings filter)
        {
            return filter.Condition.GetAttribute<EventTypeAttribute>().EventType;
        }
        private ICustomFilter GetFilter(Models.FilterSettings filter)
        {
            // Builds the runtime filter for the condition's class; any other class throws
            // ArgumentOutOfRangeException while the constructor builds the lookup.
            return filter.Condition switch
            {
                Models.IntrusionEnteredFilterModel f => new IntrusionEnteredFilter(f),
                Models.IntrusionExitedFilterModel f => new IntrusionExitedFilter(f),
                Models.LineCrossedInFilterModel f => new LineCrossedInFilter(f),
                Models.LineCrossedOutFilterModel f => new LineCrossedOutFilter(f),
                Models.FaceIdentifiedByPersonFilterModel f => new FaceIdentifierByPersonFilter(f),
                Models.FaceIdentifiedByGroupFilterModel f => new FaceIdentifierByGroupsFilter(f),
                Models.LicensePlateRecognitionByGroupFilterModel f => new LicensePlateRecognitionByGroupFilter(f),
                Models.LicensePlateRecognitionByNumberFilterModel f => new LicensePlateRecognitionByNumberFilter(f),
                Models.ZoneActiveFilterModel f => new ZoneActiveFilter(f),
                Models.ZoneInactiveFilterModel f => new ZoneInactiveFilter(f),
                _ => throw new ArgumentOutOfRangeException(nameof(filter.Condition))
            };
        }

        private bool OnCustomFilter(AnalyticsEvent analyticsEvent)
        {
            // Indexing a lookup with an unknown key returns an empty sequence, and All on an empty
            // sequence is true, so event types without filters pass. E.g. with only
            // IntrusionEntered filters, a MotionDetected event passes, while an IntrusionEntered
            // event passes only if every such filter approves it.
            var passed = _filters == null || _filters[analyticsEvent.Event].All(p => p.Approve(analyticsEvent));
            _logger.LogDebug($"{analyticsEvent.ChannelID},{analyticsEvent.Event},{analyticsEvent.Timestamp}{(passed ? "Approved" : "Decline")}");
            return passed;
        }

        private INotificationsEvent OnBroadcast(INotificationsEvent notificationEvent)
        {
            return notificationEvent;
        }

        /// <summary>
        /// One converter per supported event. The three built with the endpoint also take the
        /// memory cache, and two of those take the password protection service.
        /// </summary>
        internal IEnumerable<IAnalyticsEventConverter<AnalyticsEvent>> ConfigureConverters(IMemoryCache memoryCache, IStringLocalizer localizer, IPasswordProtectionService passwordProtectionService)
        {
            return new IAnalyticsEventConverter<AnalyticsEvent>[]
            {
                new MotionDetectedEventConverter(localizer),
                new FireDetectedEventConverter(localizer),
                new SmokeDetectedEventConverter(localizer),
                new LoudSoundDetectedEventConverter(localizer),
                new CounterInEventConverter(localizer),
                new CounterOutEventConverter(localizer),
                new ObjectLeftEventConverter(localizer),
                new ObjectRemovedEventConverter(localizer),
                new DefocusedEventConverter(localizer),
                new FlashedEventConverter(localizer),
                new DarkenedEventConverter(localizer),
                new LightsOffEventConverter(localizer),
                new LightsOnEventConverter(localizer),
                new LossOfVideoEventConverter(localizer),
                new SceneChangedEventConverter(localizer),
                new LowSpeedEventConverter(localizer),
                new HighSpeedEventConverter(localizer),
                new WrongDirectionEventConverter(localizer),
                new FaceDisappearedEventConverter(localizer),
                new ObjectDetectedEventConverter(localizer),
                new ObjectAppearedEventConverter(localizer),
                new ObjectDisappearedEventConverter(localizer),
                new FaceNotIdentifiedEventConverter(localizer),
                new ZoneInactiveEventConverter(localizer),
                new ZoneActiveEventConverter(localizer),
                new ObstacleAppearedEventConverter(localizer),
                new ObstacleDisappearedEventConverter(localizer),
                new DeviceActivatedEventConverter(localizer),
                new DeviceInactivatedEventConverter(localizer),
                new HumanInDangerEventConverter(localizer),
                new MinObjectViolatedEventConverter(localizer),
                new MaxObjectViolatedEventConverter(localizer),
                new ActivityArchiveEventConverter(localizer),
                new FaceDetectedEventConverter(localizer),
                new FaceHiddenEventConverter(localizer),
                new FaceAppearedConverter(localizer),
                new NoFaceMaskDetectedEventConverter(localizer),
                new HumanAppearedConverter(localizer),
                new HumanDetectedConverter(localizer),
                new HumanDisappearedConverter(localizer),
                new RealtimeHeatMapEventConverter(localizer),
                new IntrusionEnteredConverter(localizer),
                new IntrusionExitedConverter(localizer),
                new LineCrossedOutEventConverter(localizer),
                new LineCrossedInEventConverter(localizer),
                new WagonNumberRecognizedEventConverter(_endPointProvider.EndPoint, memoryCache, localizer),
                new LicensePlateRecognitionEventConverter(_endPointProvider.EndPoint, memoryCache, localizer, passwordProtectionService),
                new FaceIdentifiedEventConverter(_endPointProvider.EndPoint, memoryCache, localizer, passwordProtectionService),
                new CodeRecognizedEventConverter(localizer),
                new SmokingDetectedEventConverter(localizer)
            };
        }

        private Task<INotificationsEvent> OnConvert(AnalyticsEvent analyticsEvent)
        {
            // No cancellation token is passed, so a running conversion goes to its end even while
            // Complete waits.
            return _converter.Convert(Id, analyticsEvent, CancellationToken.None);
        }

        public async Task Complete()
        {
            // Blocks complete in pipeline order, each awaited before the next, because the links
            // do not propagate completion. Completing the buffer first lets queued events reach
            // the converter or rejected block before those stop. If an await throws on a faulted
            // block, the blocks after it stay uncompleted.
            _bufferBlock.Complete();
            await _bufferBlock.Completion;

            _rejectedBlock.Complete();
            await _rejectedBlock.Completion;

            _converterBlock.Complete();
            await _converterBlock.Completion;

            _broadcastBlock.Complete();
            await _broadcastBlock.Completion;
            _logger.LogInformation($"SourceProvider '{Id}' completed successfully");
        }

        public void Dispose()
        {
            // Only removes the links; it neither completes nor waits for the blocks.
            _disposables.Dispose();
        }
    }
}
