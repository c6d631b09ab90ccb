using NotificationService.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace NotificationService.Core
{
    /// <summary>
    /// An event on its way from a provider to the consumers, with its localized message.
    /// </summary>
    public interface INotificationsEvent
    {
        Type Provider { get; }
        string SourceId { get; }
        DateTime Timestamp { get; }
        int ChannelIndex { get; }
        byte[] Image { get; }
        string ImageType { get; }
        string Event { get; }
        string ObjectId { get; }
        string Message { get; }
    }

    public class NotificationEvent : INotificationsEvent
    {
        public Type Provider { get; set; }
        public string SourceId { get; set; }
        public DateTime Timestamp { get; set; }
        public int ChannelIndex { get; set; }
        public byte[] Image { get; set; }
        public string ImageType { get; set; }
        public string Event { get; set; }
        public string ObjectId { get; set; }
        public string Message { get; set; }
    }

    public interface IEventsConverter<in TSource, TResult>
    {
        Task<TResult> Convert(string providerId, TSource source, CancellationToken token);
    }

    /// <summary>
    /// A source of events on the bus; its Id is what links name as their source.
    /// </summary>
    public interface IProvider
    {
        string Id { get; }
        string Descriptor { get; }
        ISourceBlock<INotificationsEvent> SourceBlock { get; }
        ComponentStatus Status { get; }
        Task Complete();
    }

    /// <summary>
    /// Feeds the providers it carries; RunAsync starts it without blocking.
    /// </summary>
    public interface IAsyncProcessor
    {
        Task RunAsync();
        Task Complete();
    }

    /// <summary>
    /// A channel on the bus; its Id is what links name as their target.
    /// </summary>
    public interface IConsumer
    {
        string Id { get; }
        string Descriptor { get; }
        ComponentStatus Status { get; }
        Task Process(INotificationsEvent message);
        void Start();
        Task Complete();
    }

    public class ProviderWithProcessor
    {
        public ProviderWithProcessor(IAsyncProcessor processor, IEnumerable<IProvider> providers)
        {
            Processor = processor;
            Providers = providers.ToArray();
        }

        public IAsyncProcessor Processor { get; }
        public IReadOnlyList<IProvider> Providers { get; }
    }
}
