/*
 * Builds and runs the event routing. MessageBusFactory.Create hands a new bus to the configure
 * callback, which adds factories and then links ids; if the callback throws, the bus is disposed.
 * Each consumer gets one ActionBlock shared by all its links, so events reach Process one at a
 * time, and a failing Process is logged while the block keeps going. RunAsync starts consumers
 * before processors, and Complete shuts down along the data flow: processors, then providers, then
 * draining blocks, then the consumers' final actions.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace NotificationService.Core
{
    /// <summary>
    /// The running providers and consumers and the links between them.
    /// </summary>
    public interface IMessageBus : IDisposable
    {
        Task RunAsync();
        Task Complete();
        IEnumerable<ProviderStatusModel> GetActiveProvidersStatuses();
        IEnumerable<ConsumerStatusModel> GetActiveConsumersStatuses();
    }

    public interface IMessageBusBuilder
    {
        Task AddProviderFactory(IProvidersFactory factory);
        Task AddConsumersFactory(IConsumersFactory factory);
        void Link(string sourceId, string targetId);
    }

    public static class MessageBusFactory
    {
        public static async Task<IMessageBus> Create(ILogger<IMessageBus> logger, Func<IMessageBusBuilder, Task> configure)
        {
            var bus = new MessageBus(logger);
            try
            {
                await configure(bus).ConfigureAwait(false);
            }
            catch
            {
                bus.Dispose();
                throw;
            }
            return bus;
        }

        private class MessageBus : IMessageBus, IMessageBusBuilder
        {
            private readonly ILogger _logger;
            /// <summary>
            /// Filled by AddProviderFactory; Providers flattens it on every access, so it always
            /// reflects what has been added.
            /// </summary>
            private readonly List<ProviderWithProcessor> _processors = new List<ProviderWithProcessor>();
            private readonly List<IConsumer> _consumers = new List<IConsumer>();
            private readonly Dictionary<IConsumer, ActionBlock<INotificationsEvent>> _targets = new Dictionary<IConsumer, ActionBlock<INotificationsEvent>>();
            private readonly CompositeDisposable _links = new CompositeDisposable();

            public MessageBus(ILogger logger)
            {
                _logger = logger;
            }

            private IEnumerable<IProvider> Providers => _processors.SelectMany(p => p.Providers);

            public async Task AddProviderFactory(IProvidersFactory factory)
            {
                _processors.AddRange(await factory.GetProviders().ConfigureAwait(false));
            }

            public async Task AddConsumersFactory(IConsumersFactory factory)
            {
                _consumers.AddRange(await factory.GetConsumers().ConfigureAwait(false));
            }

            /// <summary>
            /// Routes the events of the provider with the source id to the consumer with the
            /// target id; a link whose ends are not running is skipped.
            /// </summary>
            public void Link(string sourceId, string targetId)
            {
                // Only providers and consumers already added are searched, so the factories must
                // be added before Link is called; ids that match several items link every pair.
                foreach (var provider in Providers.Where(p => p.Id == sourceId))
                {
                    foreach (var consumer in _consumers.Where(p => p.Id == targetId))
                    {
                        // LinkTo without options does not pass completion along, which is why
                        // Complete completes each block itself; the returned unlinkers are kept so
                        // Dispose can remove the links.
                        _links.Add(provider.SourceBlock.LinkTo(GetTarget(consumer)));
                        _logger?.LogInformation("Linked {Source} to {Target}", sourceId, targetId);
                    }
                }
            }

            private ActionBlock<INotificationsEvent> GetTarget(IConsumer consumer)
            {
                if (!_targets.TryGetValue(consumer, out var target))
                {
                    // An ActionBlock's default degree of parallelism is one, so a consumer handles
                    // a single event at a time even when several providers feed it.
                    target = new ActionBlock<INotificationsEvent>(async message =>
                    {
                        try
                        {
                            await consumer.Process(message).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            // Catching here stops one bad event from faulting the block, which
                            // would otherwise drop every later event for this consumer.
                            _logger?.LogError(ex, "Consumer {Id} failed to process an event", consumer.Id);
                        }
                    });
                    _targets.Add(consumer, target);
                }
                return target;
            }

            public Task RunAsync()
            {
                foreach (var consumer in _consumers)
                    consumer.Start();

                // The tasks returned by processor RunAsync are not awaited, so this returns as
                // soon as each processor has been started.
                foreach (var item in _processors)
                    item.Processor.RunAsync();

                return Task.CompletedTask;
            }

            public async Task Complete()
            {
                // Upstream parts are completed first so that nothing new is posted while the
                // blocks below drain.
                foreach (var item in _processors)
                    await Safe(item.Processor.Complete, "processor").ConfigureAwait(false);

                foreach (var provider in Providers)
                    await Safe(provider.Complete, provider.Id).ConfigureAwait(false);

                foreach (var target in _targets.Values)
                {
                    // Complete stops the block accepting new events, and awaiting Completion waits
                    // until the queued events have gone through Process, so the consumers' final
                    // actions see every event.
                    target.Complete();
                    await Safe(() => target.Completion, "consumer").ConfigureAwait(false);
                }

                foreach (var consumer in _consumers)
                    await Safe(consumer.Complete, consumer.Id).ConfigureAwait(false);
            }

            /// <summary>
            /// Logs the failure and returns normally, so one part that fails to complete does not
            /// stop the rest from completing.
            /// </summary>
            private async Task Safe(Func<Task> action, string name)
            {
                try
                {
                    await action().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Completing {Name} failed", name);
                }
            }

            public IEnumerable<ProviderStatusModel> GetActiveProvidersStatuses()
            {
                // ToArray snapshots the statuses at the time of the call.
                return Providers
                    .Select(p => new ProviderStatusModel { Descriptor = p.Descriptor, Id = p.Id, Status = p.Status })
                    .ToArray();
            }

            public IEnumerable<ConsumerStatusModel> GetActiveConsumersStatuses()
            {
                return _consumers
                    .Select(p => new ConsumerStatusModel { Descriptor = p.Descriptor, Id = p.Id, Status = p.Status })
                    .ToArray();
            }

            public void Dispose()
            {
                // The links are removed first, so nothing is routed to consumers while they are
                // being disposed; only items that implement IDisposable are disposed.
                _links.Dispose();
                var items = _processors.Select(p => p.Processor)
                    .Concat<object>(Providers)
                    .Concat(_consumers);
                foreach (var item in items.OfType<IDisposable>())
                    item.Dispose();
            }
        }
    }
}
