/*
 * Unit tests run Core pieces in-process with test doubles: a Provider that broadcasts what it is
 * told to raise, a Consumer that records what it processes and counts timer ticks and final
 * actions, and one Factory that hands both kinds to MessageBusFactory. Each test builds its own
 * objects, and the configuration test works in a fresh temporary folder.
 */
using System.Text.Json;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Models;
using NotificationService.Core.Services;
using Xunit;

namespace NotificationService.Tests
{
    /// <summary>
    /// The rules of Core that every job rests on: stored sections, the bus and the consumers' timer.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// The attribute gives the file name under ConfigurationPath that holds the section, as the
        /// file check in the first test shows.
        /// </summary>
        [ConfigurationFileName("Sample.config")]
        public class SampleSection
        {
            public List<string> Items { get; set; }
            public ComponentState State { get; set; }
        }

        private class Provider : IProvider, IAsyncProcessor
        {
            /// <summary>
            /// A BroadcastBlock offers each posted event to every linked target, and the identity
            /// clone function hands them all the same instance.
            /// </summary>
            private readonly BroadcastBlock<INotificationsEvent> _block = new(p => p);
            public Provider(string id) => Id = id;
            public string Id { get; }
            public string Descriptor => "Test";
            public ISourceBlock<INotificationsEvent> SourceBlock => _block;
            public ComponentStatus Status => ComponentStatus.From(ComponentState.Ok);
            public void Raise(string message) => _block.Post(new NotificationEvent { SourceId = Id, Message = message });
            public Task RunAsync() => Task.CompletedTask;
            /// <summary>
            /// Completing the block lets the bus see the source end, and returning Completion lets
            /// the caller wait for the block to finish.
            /// </summary>
            public Task Complete() { _block.Complete(); return _block.Completion; }
        }

        private class Consumer : BaseConsumer
        {
            public readonly List<string> Received = new();
            public int Timer, Final;
            public Consumer(string id, TimeSpan interval) : base(id, interval, null) { }
            public override string Descriptor => "Test";
            public override async Task Process(INotificationsEvent message)
            {
                // The delay keeps events in flight, so a bus that completed before processing them
                // would show up as missing items or a short Final.
                await Task.Delay(50);
                lock (Received) Received.Add(message.Message);
            }
            protected override Task SendByTimer() { Interlocked.Increment(ref Timer); return Task.CompletedTask; }
            /// <summary>
            /// Final snapshots how many events had been processed when final actions ran; the bus
            /// test expects that to be all of them.
            /// </summary>
            protected override Task FinalActionsAsync() { Final = Received.Count; return Task.CompletedTask; }
            public string Line(INotificationsEvent e, IReadOnlyList<SourceModel> s) => CreateLineMessage(e, s);
        }

        private class Factory : IProvidersFactory, IConsumersFactory
        {
            public Provider[] Providers = Array.Empty<Provider>();
            public Consumer[] Consumers = Array.Empty<Consumer>();
            public Task<ProviderWithProcessor[]> GetProviders() =>
                Task.FromResult(Providers.Select(p => new ProviderWithProcessor(p, new[] { p })).ToArray());
            public Task<IConsumer[]> GetConsumers() => Task.FromResult(Consumers.ToArray<IConsumer>());
        }

        [Fact]
        public async Task Sections_are_read_as_fresh_copies_that_see_the_saves()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var service = new ConfigurationService(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ConfigurationPath"] = folder }).Build());

            // With no file yet, the parameterless overload gives a new section whose Items is
            // null, while the factory overload gives the factory's object.
            Assert.Null((await service.GetSection<SampleSection>()).Items);
            Assert.Equal("default", (await service.GetSection(() => new SampleSection { Items = new() { "default" } })).Items.Single());
            var section = await service.GetSection<SampleSection>();
            section.Items = new() { "saved" };
            section.State = ComponentState.Failed;
            await service.SaveSection(section);
            // Changing the saved object afterwards must not reach the store: the next read is a
            // fresh copy holding only what SaveSection wrote.
            section.Items.Add("not saved");

            var read = await service.GetSection(() => new SampleSection());
            Assert.Equal(new[] { "saved" }, read.Items);
            // Properties are written under their declared names, and the enum is written as its
            // name, e.g. Failed as "Failed".
            Assert.Equal("{\"Items\":[\"saved\"],\"State\":\"Failed\"}", File.ReadAllText(Path.Combine(folder, "Sample.config")));
        }

        [Fact]
        public async Task The_bus_routes_by_ids_and_completes_consumers_after_draining()
        {
            var factory = new Factory
            {
                Providers = new[] { new Provider("a"), new Provider("b") },
                Consumers = new[] { new Consumer("x", TimeSpan.Zero), new Consumer("y", TimeSpan.Zero) }
            };
            var bus = await MessageBusFactory.Create(NullLogger<IMessageBus>.Instance, async builder =>
            {
                await builder.AddProviderFactory(factory);
                await builder.AddConsumersFactory(factory);
                builder.Link("a", "x");
                builder.Link("a", "y");
                builder.Link("b", "y");
                // A link to a consumer id that no factory supplied must not stop the bus from
                // being built or from routing the other links.
                builder.Link("a", "missing");
            });
            await bus.RunAsync();

            factory.Providers[0].Raise("a1");
            factory.Providers[1].Raise("b1");
            factory.Providers[0].Raise("a2");
            await bus.Complete();
            bus.Dispose();

            Assert.Equal(new[] { "a1", "a2" }, factory.Consumers[0].Received);
            // y takes events from two providers whose relative order is not fixed, so its list is
            // sorted first; x has one provider and keeps its order.
            Assert.Equal(new[] { "a1", "a2", "b1" }, factory.Consumers[1].Received.OrderBy(p => p));
            // A Final of 3 means y's final actions ran only after all three events, each delayed
            // 50 ms, had been processed.
            Assert.Equal(3, factory.Consumers[1].Final);
            Assert.Equal("a,b", string.Join(",", bus.GetActiveProvidersStatuses().Select(p => p.Id)));
            Assert.Equal("Test:y", bus.GetActiveConsumersStatuses().Select(p => p.Descriptor + ":" + p.Id).Last());
        }

        [Fact]
        public async Task A_consumer_sends_by_timer_only_with_an_interval()
        {
            var timed = new Consumer("t", TimeSpan.FromMilliseconds(100));
            var untimed = new Consumer("u", TimeSpan.Zero);
            timed.Start();
            untimed.Start();

            // Three ticks of 100 ms show the timer runs. After Complete the count is taken, and
            // the following 300 ms, three more intervals, must add no tick.
            HostProcess.WaitUntil(() => timed.Timer >= 3, 5);
            await timed.Complete();
            var count = timed.Timer;
            await Task.Delay(300);

            Assert.Equal(count, timed.Timer);
            Assert.Equal(0, untimed.Timer);
        }

        [Fact]
        public void A_line_names_source_and_channel_or_falls_back_to_their_ids()
        {
            var consumer = new Consumer("c", TimeSpan.Zero);
            var evt = new NotificationEvent { SourceId = "s1", ChannelIndex = 2, Timestamp = new DateTime(2026, 1, 2, 3, 4, 5), Message = "Motion detected" };
            var sources = new[] { new SourceModel { Id = "s1", Name = "Gate", Channels = new() { new ChannelInfo { Id = 2, Name = "Lobby" } } } };

            // The line is timestamp, source name, channel name in brackets, message and a newline.
            // With no matching source the ids stand in, so channel 2 shows as [2].
            Assert.Equal("2026-01-02 03:04:05 Gate [Lobby]: Motion detected" + Environment.NewLine, consumer.Line(evt, sources));
            Assert.Equal("2026-01-02 03:04:05 s1 [2]: Motion detected" + Environment.NewLine, consumer.Line(evt, Array.Empty<SourceModel>()));
        }

        [Fact]
        public void Json_keeps_declared_names_and_writes_enums_as_strings()
        {
            var options = new JsonSerializerOptions();
            JsonHelper.Configure(options);
            // Configuring the same options twice must still leave one converter.
            JsonHelper.Configure(options);

            Assert.Single(options.Converters);
            Assert.Equal("{\"Items\":null,\"State\":\"Ok\"}", JsonSerializer.Serialize(new SampleSection { State = ComponentState.Ok }, options));
            var element = JsonDocument.Parse("{\"items\":[\"x\"],\"State\":\"Off\"}").RootElement;
            var section = (SampleSection)JsonHelper.ToObject(element, typeof(SampleSection));
            Assert.Equal(ComponentState.Off, section.State);
        }
    }
}
