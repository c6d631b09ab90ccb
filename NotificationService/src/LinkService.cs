/*
 * Stores provider-to-consumer links in the NotificationsConfiguration section, reading the
 * section, changing its Links list and saving it back. A single-slot semaphore makes adds and
 * removes run one at a time, so two concurrent calls cannot both read the old list and overwrite
 * each other's save. Reads take no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;

namespace NotificationService
{
    internal class LinkService : ILinkService
    {
        private readonly IConfigurationService _configService;
        /// <summary>
        /// Serializes adds and removes so the duplicate check and the save cannot interleave.
        /// </summary>
        private SemaphoreSlim _synchronizeLinks;

        public LinkService(IConfigurationService configService)
        {
            _configService = configService;
            _synchronizeLinks = new SemaphoreSlim(1);
        }

        public async Task<IReadOnlyList<Link>> GetLinks()
        {
            var section = await _configService.GetSection<NotificationsConfiguration>();
            // When no links are configured, a new empty list is returned but not stored in the
            // section.
            return section.Links ?? new List<Link>();
        }

        public async Task<string> AddAsync(string providerDescriptor, string providerId, string consumerDescriptor, string consumerId)
        {
            await _synchronizeLinks.WaitAsync().ConfigureAwait(false);
            try
            {
                var section = await _configService.GetSection<NotificationsConfiguration>().ConfigureAwait(false);

                // "N" formatting gives 32 hex digits without hyphens. The id is generated before
                // the duplicate check, so a rejected add simply discards it.
                string newId = Guid.NewGuid().ToString("N");

                var link = new Link
                {
                    Id = newId,
                    SourceType = providerDescriptor,
                    Source = providerId,
                    TargetType = consumerDescriptor,
                    Target = consumerId,
                };
                // The first link added creates the list, and the save below persists it.
                if (section.Links == null)
                {
                    section.Links = new List<Link>();
                }

                // Duplicates are matched ordinally and case-sensitively on all four fields, so
                // "Mail"/"a" and "mail"/"a" count as different links.
                var existing = section.Links.FirstOrDefault(p => p.SourceType == providerDescriptor && p.Source == providerId && p.TargetType == consumerDescriptor && p.Target == consumerId);
                if (existing != null)
                    throw new ArgumentException("Link with the same parameters has already exist");

                section.Links.Add(link);

                await _configService.SaveSection(section).ConfigureAwait(false);

                return newId;
            }
            finally
            {
                // Releasing in finally frees the slot even when the duplicate check or the save
                // throws; otherwise every later add or remove would wait forever.
                _synchronizeLinks.Release();
            }
        }

        public async Task Remove(string id)
        {
            await _synchronizeLinks.WaitAsync().ConfigureAwait(false);
            try
            {
                var section = await _configService.GetSection<NotificationsConfiguration>();
                // Throws IdentifierNotFoundException for an unknown id; the lock is still
                // released.
                var link = GetLink(section, id);
                section.Links.Remove(link);
                await _configService.SaveSection(section);
            }
            finally
            {
                _synchronizeLinks.Release();
            }
        }

        private Link GetLink(NotificationsConfiguration section, string id)
        {
            if (section.Links == null)
                throw new IdentifierNotFoundException(id, "Link");

            // Id matching ignores case, unlike the duplicate check in AddAsync.
            var link = section.Links.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (link == null)
                throw new IdentifierNotFoundException(id, "Link");

            return link;
        }
    }
}
