/*
 * Adds, reads, renames and removes log output entries in the LogConfigration section through
 * IConfigurationService. Every method fetches the section afresh, and the methods that change it
 * edit the returned object in place and then save the whole section back. Outputs are matched by
 * Id, ignoring case. GetOutput is the shared lookup and throws IdentifierNotFoundException when
 * the list is null or holds no match, while IsExist and GetSettings return false or an empty array
 * in those cases.
 */
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService.LogsConsumer
{
    internal class LogsConsumerConfigurator : IConsumerConfigurator
    {
        private readonly IConfigurationService _configService;

        public LogsConsumerConfigurator(IConfigurationService configService)
        {
            _configService = configService;
        }

        private static OutputLog GetOutput(LogConfigration section, string id)
        {
            if (section.Outputs == null)
                throw new IdentifierNotFoundException(id, "Output log");

            return section.Outputs.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase))
                ?? throw new IdentifierNotFoundException(id, "Output log");
        }

        public async Task<string> Add(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<LogConfigration>();

            // This is a direct cast, so Settings of any other type throws InvalidCastException
            // before the section is changed.
            var settings = (LogSettings)model.Settings;
            // The "N" format gives 32 hex digits with no hyphens; this is the id later matched by
            // GetOutput and IsExist.
            string newId = Guid.NewGuid().ToString("N");
            var output = new OutputLog
            {
                Id = newId,
                Name = model.Name,
                Settings = settings
            };

            // The list is created when the stored section has none, so the first output can be
            // added.
            if (section.Outputs == null)
                section.Outputs = new System.Collections.Generic.List<OutputLog>();

            section.Outputs.Add(output);

            await _configService.SaveSection<LogConfigration>(section);

            return newId;
        }

        public async Task UpdateAsync(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<LogConfigration>();
            var output = GetOutput(section, model.Id);

            output.Name = model.Name;
            // As in Add, the cast fails for settings that are not LogSettings, and then nothing is
            // saved.
            output.Settings = (LogSettings)model.Settings;

            await _configService.SaveSection<LogConfigration>(section);
        }

        public async Task<ConsumerConfigurationModel[]> GetSettings()
        {
            var section = await _configService.GetSection<LogConfigration>();

            if (section.Outputs == null)
                return Array.Empty<ConsumerConfigurationModel>();

            return section.Outputs.Select(output => new ConsumerConfigurationModel
            {
                Name = output.Name,
                Id = output.Id,
                Settings = output.Settings
            })
            .ToArray();
        }

        public async Task<ConsumerConfigurationModel> GetSetting(string id)
        {
            var section = await _configService.GetSection<LogConfigration>();
            var output = GetOutput(section, id);

            return new ConsumerConfigurationModel
            {
                Name = output.Name,
                Id = output.Id,
                Settings = output.Settings
            };
        }

        public async Task<bool> IsExist(string id)
        {
            var section = await _configService.GetSection<LogConfigration>();

            if (section.Outputs == null)
                return false;

            return section.Outputs.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
        }

        public async Task Remove(string id)
        {
            var section = await _configService.GetSection<LogConfigration>();
            var output = GetOutput(section, id);

            // When Outputs is null, GetOutput has already thrown, so this line only runs on an
            // existing list and a found entry.
            section.Outputs.Remove(output);

            await _configService.SaveSection<LogConfigration>(section);
        }

        /// <summary>
        /// Names the concrete type that model.Settings must hold for Add and UpdateAsync to
        /// succeed.
        /// </summary>
        public Type GetSettingsType()
        {
            return typeof(LogSettings);
        }

        public async Task<string> GetName(string id)
        {
            var section = await _configService.GetSection<LogConfigration>();
            return GetOutput(section, id)?.Name;
        }

        public async Task Rename(string id, string name)
        {
            var section = await _configService.GetSection<LogConfigration>();
            GetOutput(section, id).Name = name;

            await _configService.SaveSection<LogConfigration>(section);
        }
    }
}
