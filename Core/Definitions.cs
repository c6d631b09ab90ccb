/*
 * Declares the plug-in contracts. Each provider or consumer kind has a definition that groups,
 * under one descriptor, a factory that builds running instances for the bus, an explorer that
 * answers queries, and a configurator that edits stored settings. The settings models carry
 * untyped Settings objects, so a single model shape serves every descriptor.
 */
using NotificationService.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService.Core
{
    public interface IProviderDefinition
    {
        string Descriptor { get; }
        IProvidersFactory Factory { get; }
        IExplorer Explorer { get; }
        IProviderConfigurator Configurator { get; }
    }

    public interface IConsumerDefinition
    {
        string Descriptor { get; }
        IConsumersFactory Factory { get; }
        IConsumerConfigurator Configurator { get; }
        IExplorer Explorer { get; }
    }

    public interface IProvidersFactory
    {
        /// <summary>
        /// Each result pairs a processor with the providers it feeds; MessageBus keeps every pair
        /// and flattens them when searching providers by id.
        /// </summary>
        Task<ProviderWithProcessor[]> GetProviders();
    }

    public interface IConsumersFactory
    {
        /// <summary>
        /// Called from MessageBus.AddConsumersFactory; the bus can link only the consumers returned
        /// here.
        /// </summary>
        Task<IConsumer[]> GetConsumers();
    }

    /// <summary>
    /// Answers the queries of a descriptor; the query JSON is deserialized into GetQueryType().
    /// </summary>
    public interface IExplorer
    {
        Type GetQueryType();
        Task<object> QueryRequest(object query, CancellationToken token);
    }

    public interface IProviderConfigurator
    {
        /// <summary>
        /// A provider configurator can hold several object types, so these methods take the object
        /// type as well as the id.
        /// </summary>
        Task<string> Add(AddSettingsModel model);
        Task Update(UpdateSettingsModel model);
        Task<IReadOnlyList<string>> Remove(RemoveSettingsModel model);
        Task<bool> IsExist(string objectType, string id);
        Task<object> GetSetting(string objectType, string id);
        Task<IReadOnlyList<object>> GetSettings(string objectType);
        /// <summary>
        /// Returns the concrete type that the untyped Settings of this object type belong to.
        /// </summary>
        Type GetSettingsType(string objectType);
        Task<string> GetProviderName(string id);
        Task Rename(string id, string name);
    }

    public interface IConsumerConfigurator
    {
        /// <summary>
        /// The consumer configurator handles a single settings type, so unlike the provider
        /// configurator it takes no object type.
        /// </summary>
        Task<ConsumerConfigurationModel[]> GetSettings();
        Task<ConsumerConfigurationModel> GetSetting(string id);
        Task<string> Add(ConsumerConfigurationModel model);
        Task UpdateAsync(ConsumerConfigurationModel model);
        Task Remove(string id);
        Task<bool> IsExist(string id);
        Type GetSettingsType();
        Task<string> GetName(string id);
        Task Rename(string id, string name);
    }

    public interface ILinkService
    {
        Task<IReadOnlyList<Link>> GetLinks();
        Task<string> AddAsync(string providerDescriptor, string providerId, string consumerDescriptor, string consumerId);
        Task Remove(string id);
    }

    public class AddSettingsModel
    {
        public string Type { get; set; }
        /// <summary>
        /// Declared as object because its concrete shape depends on the descriptor and object type.
        /// </summary>
        public object Settings { get; set; }
    }

    public class UpdateSettingsModel
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public object Settings { get; set; }
    }

    public class RemoveSettingsModel
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Holds the fields that every consumer kind shares; ConsumerConfigurationModel adds the
    /// kind-specific Settings.
    /// </summary>
    public class ConsumerConfigurationModelBase
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public TimeInterval TimeInterval { get; set; }
        public int MaxSizeAttachment { get; set; }
    }

    public class ConsumerConfigurationModel : ConsumerConfigurationModelBase
    {
        /// <summary>
        /// Its shape is given by IConsumerConfigurator.GetSettingsType.
        /// </summary>
        public object Settings { get; set; }
    }

    /// <summary>
    /// How often a channel sends what it has gathered; a struct, so a channel stored without one
    /// gets zero, which means no timer.
    /// </summary>
    public struct TimeInterval
    {
        public TimeSpan TimeSpan { get; set; }
    }
}
