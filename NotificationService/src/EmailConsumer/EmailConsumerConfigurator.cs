/*
 * Manages the stored list of e-mail destinations in the configuration section: listing, reading,
 * adding, updating, renaming and removing them, and saving the section after each change. Ids are
 * matched case-insensitively through GetDestination, which throws IdentifierNotFoundException when
 * no match exists. Passwords travel to and from callers as Base64 of UTF-8 text. In storage they
 * are kept in the form produced by the password protection service, so GetSetting decodes and Add
 * or UpdateAsync encode.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using NotificationService.Core.Exceptions;
using NotificationService.EmailConsumer.Configuration;

namespace NotificationService.EmailConsumer
{
    internal class EmailConsumerConfigurator : IConsumerConfigurator
    {
        private readonly IConfigurationService _configService;
        private readonly IPasswordProtectionService _protector;

        public EmailConsumerConfigurator(IConfigurationService configService, IPasswordProtectionService protector)
        {
            _configService = configService;
            _protector = protector;
        }

        /// <summary>
        /// Fallback section used when none is stored yet, holding an empty destination list.
        /// </summary>
        private EmailConfiguration GetDefaultConfiguration()
        {
            return new()
            {
                Destinations = new()
            };
        }

        public async Task<bool> IsExist(string id)
        {
            var section = await _configService.GetSection(GetDefaultConfiguration);
            if (section.Destinations == null)
                return false;
            // Ordinal case-insensitive match, so ids that differ only in letter case count as the
            // same destination.
            return section.Destinations.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the Settings objects as stored, so their Password stays in stored form, unlike
        /// GetSetting.
        /// </summary>
        public async Task<ConsumerConfigurationModel[]> GetSettings()
        {
            var section = await _configService.GetSection(GetDefaultConfiguration);
            if (section.Destinations == null)
                return Array.Empty<ConsumerConfigurationModel>();
            return section.Destinations.Select(p => new ConsumerConfigurationModel
            {
                Id = p.Id,
                Name = p.Name,
                TimeInterval = p.TimeInterval,
                MaxSizeAttachment = p.MaxSizeAttachment,
                Settings = p.Settings
            }).ToArray();
        }

        public async Task<ConsumerConfigurationModel> GetSetting(string id)
        {
            var section = await _configService.GetSection(GetDefaultConfiguration);
            var destination = GetDestination(section, id);
            // The stored password is decoded and re-encoded as Base64 of its UTF-8 bytes (for
            // example "abc" becomes "YWJj"). The result is written into the section object that
            // was just read.
            var password = _protector.Decode(destination.Settings.Server.Password);
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
            destination.Settings.Server.Password = encoded;
            return new()
            {
                Id = destination.Id,
                Name = destination.Name,
                TimeInterval = destination.TimeInterval,
                MaxSizeAttachment = destination.MaxSizeAttachment,
                Settings = destination.Settings
            };
        }

        public async Task<string> Add(ConsumerConfigurationModel model)
        {
            var config = await _configService.GetSection(GetDefaultConfiguration);

            // The cast throws InvalidCastException if Settings is another type. The incoming
            // password must be valid Base64, or FromBase64String throws FormatException.
            var settings = (DestinationSettings)model.Settings;
            // New ids are 32 hex digits with no hyphens. Any Id already in the model is ignored.
            var newId =  Guid.NewGuid().ToString("N");
            var password = Encoding.UTF8.GetString(Convert.FromBase64String(settings.Server.Password));
            var encoded = _protector.Encode(password);
            settings.Server.Password = encoded;
            var destination = new EmailDestination
            {
                Id = newId,
                Name = model.Name,
                TimeInterval = model.TimeInterval,
                MaxSizeAttachment = model.MaxSizeAttachment,
                Settings = settings
            };
            // A section read without a list gets a new one before the destination is added.
            config.Destinations ??= new ();
            config.Destinations.Add(destination);
            await _configService.SaveSection(config);
            return newId;
        }

        public async Task UpdateAsync(ConsumerConfigurationModel model)
        {
            var config = await _configService.GetSection(GetDefaultConfiguration).ConfigureAwait(false);
            var settings = (DestinationSettings)model.Settings;
            // A null Settings passes the cast and is rejected here, before the password is
            // touched.
            if (settings == null) throw new ArgumentNullException(nameof(model.Settings));
            var password = Encoding.UTF8.GetString(Convert.FromBase64String(settings.Server.Password));
            var encoded = _protector.Encode(password);
            settings.Server.Password = encoded;
            // An unknown id throws here, before anything is saved.
            var destination = GetDestination(config, model.Id);
            destination.Name = model.Name;
            destination.TimeInterval = model.TimeInterval;
            destination.MaxSizeAttachment = model.MaxSizeAttachment;
            destination.Settings = settings;
            await _configService.SaveSection(config).ConfigureAwait(false);
        }

        public async Task Remove(string id)
        {
            var config = await _configService.GetSection(GetDefaultConfiguration);
            var destination = GetDestination(config, id);
            config.Destinations.Remove(destination);
            await _configService.SaveSection(config);
        }

        public Type GetSettingsType()
        {
            return typeof(DestinationSettings);
        }

        public async Task<string> GetName(string id)
        {
            var section = await _configService.GetSection(GetDefaultConfiguration);
            return GetDestination(section, id).Name;
        }

        public async Task Rename(string id, string name)
        {
            var section = await _configService.GetSection<EmailConfiguration>();
            GetDestination(section, id).Name = name;
            await _configService.SaveSection(section);
        }

        private EmailDestination GetDestination(EmailConfiguration section, string id)
        {
            if (section.Destinations == null)
                throw new IdentifierNotFoundException(id, "Email destination");
            var destination = section.Destinations
                .FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (destination is null)
                throw new IdentifierNotFoundException(id, "Email destination");
            return destination;
        }
    }
}
