/*
 * Answers queries about links between event providers and consumers, and validates both ends
 * before a link is created. Reads go straight to the NotificationsConfiguration section through
 * the configuration service. Writes go through the link service, which serializes them. Names come
 * from the providers and consumers services. Rebuild only raises RebuildEventBus; subscribers
 * decide what rebuilding means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NotificationService.AnalyticsEventProvider;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;
using NotificationService.Core.Models;

namespace NotificationService
{
    internal class EventBusService : IEventBusService
    {
        private readonly IConfigurationService _configService;
        private readonly IProvidersService _providersService;
        private readonly IConsumersService _consumersService;
        private readonly ILinkService _linkService;

        /// <summary>
        /// Raised by Rebuild with null event args; nothing happens if there are no subscribers.
        /// </summary>
        public event EventHandler RebuildEventBus;

        public EventBusService(IConfigurationService configService, IProvidersService providersService, IConsumersService consumersService, ILinkService linkService)
        {
            _configService = configService;
            _providersService = providersService;
            _consumersService = consumersService;
            _linkService = linkService;
        }

        public Task<IReadOnlyList<Link>> GetLinks()
        {
            return _linkService.GetLinks();
        }

        /// <summary>
        /// Looks up the link by id, ignoring case, then fetches its source setting as object type
        /// "Source" and its target setting from the consumer's configurator. Both missing Links and
        /// an unknown id raise IdentifierNotFoundException.
        /// </summary>
        public async Task<LinkDetail> GetLinkDetail(string id)
        {
            var section = await _configService.GetSection<NotificationsConfiguration>();
            if (section.Links == null)
                throw new IdentifierNotFoundException(id, "Link");

            var link = section.Links.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (link == null)
                throw new IdentifierNotFoundException(id, "Link");

            var providerSetting = await _providersService.GetSetting(link.SourceType, "Source", link.Source);
            var consumerSetting = await _consumersService.GetConfigurator(link.TargetType).GetSetting(link.Target);

            return new LinkDetail()
            {
                Id = link.Id,
                Source = link.Source,
                SourceType = link.SourceType,
                SourceSettings = ((EventSource)providerSetting).Settings,
                Target = link.Target,
                TargetType = link.TargetType,
                TargetSettings = consumerSetting.Settings,
            };
        }

        /// <summary>
        /// Checks that both the provider source and the consumer exist before delegating, so a link
        /// never points at a missing end. An unknown descriptor surfaces as
        /// DescriptorNotFoundException from the lookup services.
        /// </summary>
        public async Task<string> Add(string providerDescriptor, string providerId, string consumerDescriptor, string consumerId)
        {
            if (!await _providersService.IsExist(providerDescriptor, "Source", providerId))
                throw new IdentifierNotFoundException(providerId, "Provider");

            var configurator = _consumersService.GetConfigurator(consumerDescriptor);
            if (!await configurator.IsExist(consumerId))
                throw new IdentifierNotFoundException(consumerId, "Consumer");

            return await _linkService.AddAsync(providerDescriptor, providerId, consumerDescriptor, consumerId);
        }

        public Task Remove(string id)
        {
            return _linkService.Remove(id);
        }

        /// <summary>
        /// Matches target type and target id, ignoring case.
        /// </summary>
        public async Task<IReadOnlyList<Link>> GetLinksByConsumer(string consumerDescriptor, string consumerId)
        {
            var section = await _configService.GetSection<NotificationsConfiguration>();
            if (section.Links == null)
                return new List<Link>(0);

            // Unlike GetLinksByConsumerId, which compares with == and so is case-sensitive, this
            // matches "Email"/"x1" against a stored "email"/"X1".
            return section.Links.Where(p => consumerDescriptor.Equals(p.TargetType, StringComparison.OrdinalIgnoreCase) && consumerId.Equals(p.Target, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Ordinal, case-sensitive match on both source type and source id; returns an empty list
        /// when no links are configured.
        /// </summary>
        public async Task<IReadOnlyList<Link>> GetLinksByProviderId(string descriptor, string providerId)
        {
            var section = await _configService.GetSection<NotificationsConfiguration>();
            if (section.Links == null)
                return new List<Link>(0);

            var links = section.Links.Where(p => p.SourceType == descriptor && p.Source == providerId);
            return links.ToList();
        }

        public async Task<IReadOnlyList<Link>> GetLinksByConsumerId(string descriptor, string consumerId)
        {
            var section = await _configService.GetSection<NotificationsConfiguration>();
            if (section.Links == null)
                return new List<Link>(0);

            var links = section.Links.Where(p => p.TargetType == descriptor && p.Target == consumerId);
            return links.ToList();
        }

        /// <summary>
        /// Name lookups are awaited one link at a time, so the results keep the order of the links
        /// and a failing lookup aborts the whole call.
        /// </summary>
        public async Task<IReadOnlyList<LinkWithNames>> GetLinksByProviderIdWithNames(string descriptor, string providerId)
        {
            var result = new List<LinkWithNames>();
            var links = await GetLinksByProviderId(descriptor, providerId);
            foreach (var link in links)
            {
                result.Add(await GetNamedLinks(link));
            }

            return result;
        }

        public async Task<IReadOnlyList<LinkWithNames>> GetLinksByConsumerIdWithNames(string descriptor, string consumerId)
        {
            var result = new List<LinkWithNames>();
            var links = await GetLinksByConsumerId(descriptor, consumerId);
            foreach (var link in links)
            {
                result.Add(await GetNamedLinks(link));
            }

            return result;
        }

        /// <summary>
        /// Combines a link's ids with the display names resolved through the providers and
        /// consumers services; either lookup throws for an unknown descriptor.
        /// </summary>
        private async Task<LinkWithNames> GetNamedLinks(Link link)
        {
            return new LinkWithNames
            {
                Id = link.Id,
                Source = link.Source,
                SourceType = link.SourceType,
                SourceName = await _providersService.GetName(link.SourceType, link.Source),
                Target = link.Target,
                TargetType = link.TargetType,
                TargetName = await _consumersService.GetName(link.TargetType, link.Target),
            };
        }

        public void Rebuild()
        {
            RebuildEventBus?.Invoke(this, null);
        }
    }
}
