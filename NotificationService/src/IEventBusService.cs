/*
 * Stores links between providers and consumers and answers queries by provider or consumer, with
 * or without names.
 */
using NotificationService.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService
{
    public interface IEventBusService
    {
        /// <summary>
        /// An event that subscribers can observe for bus rebuilds.
        /// </summary>
        event EventHandler RebuildEventBus;
        Task<IReadOnlyList<Link>> GetLinks();

        Task<LinkDetail> GetLinkDetail(string id);

        Task<string> Add(string providerDescriptor, string providerId, string consumerDescriptor, string consumerId);

        Task Remove(string id);

        Task<IReadOnlyList<LinkWithNames>> GetLinksByProviderIdWithNames(string descriptor, string providerId);

        Task<IReadOnlyList<LinkWithNames>> GetLinksByConsumerIdWithNames(string descriptor, string consumerId);

        Task<IReadOnlyList<Link>> GetLinksByProviderId(string descriptor, string providerId);

        Task<IReadOnlyList<Link>> GetLinksByConsumerId(string descriptor, string consumerId);

        /// <summary>
        /// The controllers call Rebuild after each change they make to links or provider settings.
        /// </summary>
        void Rebuild();
    }
}
