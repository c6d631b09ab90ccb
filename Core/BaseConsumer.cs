/*
 * Gives every channel the same lifecycle. Start arms a periodic timer only when the interval is
 * positive, and each tick awaits SendByTimer with any exception logged rather than thrown.
 * Complete first stops the timer and then awaits FinalActionsAsync. Subclasses supply Process, can
 * call ResetTimer after sending to push the next tick a full interval away, and can use
 * CreateLineMessage to format an event against looked-up source names.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService.Core
{
    /// <summary>
    /// A channel: Process takes each event; with an interval above zero SendByTimer runs every
    /// interval, and FinalActionsAsync runs once when the bus completes.
    /// </summary>
    public abstract class BaseConsumer : IConsumer, IDisposable
    {
        private readonly TimeSpan _interval;
        private readonly ILogger _logger;
        /// <summary>
        /// Null when the interval is not positive and after StopTimer; every use is
        /// null-conditional, so those states are harmless.
        /// </summary>
        private Timer _timer;

        protected BaseConsumer(string id, TimeSpan interval, ILogger logger)
        {
            Id = id;
            _interval = interval;
            _logger = logger;
        }

        public string Id { get; }
        public abstract string Descriptor { get; }
        public ComponentStatus Status { get; protected set; } = ComponentStatus.From(ComponentState.Undefined);

        public abstract Task Process(INotificationsEvent message);

        public void Start()
        {
            // A zero interval, which is what a stored channel without a TimeInterval gets, leaves
            // _timer null, so SendByTimer never runs and ResetTimer does nothing.
            if (_interval > TimeSpan.Zero)
                _timer = new Timer(OnTimer, null, _interval, _interval);
        }

        public async Task Complete()
        {
            StopTimer();
            await FinalActionsAsync().ConfigureAwait(false);
        }

        protected virtual Task SendByTimer() => Task.CompletedTask;

        protected virtual Task FinalActionsAsync() => Task.CompletedTask;

        /// <summary>
        /// Restarts the countdown to the next SendByTimer.
        /// </summary>
        protected void ResetTimer()
        {
            // Both the due time and the period are set to the interval; with a 30 s interval, a
            // call made 10 s into a period moves the next tick to 40 s.
            _timer?.Change(_interval, _interval);
        }

        /// <summary>
        /// One line for an event: time, source, channel and message, ended by a line break.
        /// </summary>
        protected string CreateLineMessage(INotificationsEvent evt, IReadOnlyList<SourceModel> sources)
        {
            // Null sources or no match fall back to the raw values: SourceId "cam1" and
            // ChannelIndex 2 with no models give "... cam1 [2]: text".
            var source = sources?.FirstOrDefault(p => p.Id == evt.SourceId);
            var channel = source?.Channels?.FirstOrDefault(p => p.Id == evt.ChannelIndex);
            return $"{evt.Timestamp:yyyy-MM-dd HH:mm:ss} {source?.Name ?? evt.SourceId} [{channel?.Name ?? evt.ChannelIndex.ToString()}]: {evt.Message}{Environment.NewLine}";
        }

        /// <summary>
        /// async void because a Timer callback must return void; the catch keeps an exception from
        /// SendByTimer from escaping the callback, where it would end the process.
        /// </summary>
        private async void OnTimer(object state)
        {
            try
            {
                await SendByTimer().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Consumer '{Id}' failed to send by timer", Id);
            }
        }

        private void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public virtual void Dispose()
        {
            StopTimer();
        }
    }
}
