/*
 * Adds, reads, edits and removes Telegram channel entries in the configuration section, mapping
 * them to and from the generic consumer model. Every method first loads the section from the
 * configuration service. The methods that change anything then save the whole section back.
 * Lookups by id go through GetChannel, which compares ids ignoring case and throws
 * IdentifierNotFoundException when the list is null or no entry matches.
 */
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService.TelegramConsumer
{
    class TelegramConfigurator : IConsumerConfigurator
    {
        private readonly IConfigurationService _configService;

        public TelegramConfigurator(IConfigurationService configService) { _configService = configService; }

        public async Task<string> Add(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            // The cast throws InvalidCastException if the model carries any settings type other
            // than ChannelSettings. It runs before anything is added or saved.
            var settings = (ChannelSettings)model.Settings;

            // The "N" format gives 32 hex digits with no hyphens.
            var newId = Guid.NewGuid().ToString("N");

            var channel = new TelegramChannel()
            {
                Id = newId,
                Name = model.Name,
                TimeInterval = model.TimeInterval,
                Settings = settings,
            };

            // A section that has never held a channel gets its list created here, before the first
            // Add.
            if (section.Channels == null)
            {
                section.Channels = new System.Collections.Generic.List<TelegramChannel>();
            }

            section.Channels.Add(channel);

            await _configService.SaveSection(section);

            return newId;
        }

        public async Task<ConsumerConfigurationModel[]> GetSettings()
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            // A missing list yields an empty array, whereas GetSetting throws for the same
            // section.
            if (section.Channels == null) { return Array.Empty<ConsumerConfigurationModel>(); }

            return section.Channels.Select(p => new ConsumerConfigurationModel()
            {
                Name = p.Name,
                Id = p.Id,
                TimeInterval = p.TimeInterval,
                Settings = p.Settings
            }).ToArray();
        }

        public async Task<ConsumerConfigurationModel> GetSetting(string id)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();
            var channel = GetChannel(section, id);

            return new ConsumerConfigurationModel()
            {
                Name = channel.Name,
                Id = channel.Id,
                TimeInterval = channel.TimeInterval,
                Settings = channel.Settings,
            };
        }

        public async Task<bool> IsExist(string id)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            if (section.Channels == null) { return false; }

            // Ids match ignoring case, the same rule GetChannel uses.
            return section.Channels.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
        }

        public async Task Remove(string id)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            var channel = GetChannel(section, id);
            // Removes the exact instance GetChannel found, so only that one entry is dropped.
            section.Channels.Remove(channel);

            await _configService.SaveSection(section);
        }

        public async Task UpdateAsync(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            // The cast happens before the lookup, so a wrong settings type fails before an unknown
            // id would.
            var settings = (ChannelSettings)model.Settings;

            var channel = GetChannel(section, model.Id);
            channel.Name = model.Name;
            channel.TimeInterval = model.TimeInterval;
            channel.Settings = settings;

            await _configService.SaveSection(section);

        }

        /// <summary>
        /// Reports ChannelSettings as the settings type, the same type Add and UpdateAsync cast to.
        /// </summary>
        public Type GetSettingsType() => typeof(ChannelSettings);

        public async Task<string> GetName(string id)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();
            var channel = GetChannel(section, id);
            return channel.Name;
        }

        /// <summary>
        /// Changes only the name; the interval and settings are left as stored.
        /// </summary>
        public async Task Rename(string id, string name)
        {
            var section = await _configService.GetSection<TelegramConfiguration>();

            var channel = GetChannel(section, id);

            channel.Name = name;

            await _configService.SaveSection(section);
        }

        /// <summary>
        /// A null list and an unmatched id both raise IdentifierNotFoundException, so callers see
        /// one error for both cases.
        /// </summary>
        private TelegramChannel GetChannel(TelegramConfiguration section, string id)
        {
            if (section.Channels == null)
            {
                throw new IdentifierNotFoundException(id, "Telegram Channel");
            }

            var channel = section.Channels.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));

            if (channel == null)
            {
                throw new IdentifierNotFoundException(id, "Telegram Channel");
            }
            return channel;
        }
    }
}
