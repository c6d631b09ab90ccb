/*
 * Lists, reads, adds, updates, renames and removes console outputs kept in the ConsoleConfigration
 * section. Every method loads the section afresh through the configuration service. Methods that
 * change it edit the loaded object in place and then save the whole section back. Lookups by id go
 * through GetOutput, which compares ids ignoring case and throws IdentifierNotFoundException when
 * the list is absent or holds no match. A missing Outputs list counts as empty when reading and is
 * created on the first add.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;

namespace NotificationService.ConsoleConsumer
{
    public class ConsoleConfigurator : IConsumerConfigurator
    {
        private readonly IConfigurationService _configService;

        public ConsoleConfigurator(IConfigurationService configService)
        {
            _configService = configService;
        }

        public async Task<ConsumerConfigurationModel[]> GetSettings()
        {
            var section = await _configService.GetSection<ConsoleConfigration>();

            // A section with no Outputs list yields an empty array rather than null.
            if (section.Outputs == null)
            {
                return Array.Empty<ConsumerConfigurationModel>();
            }

            return section
                .Outputs
                .Select(p => new ConsumerConfigurationModel
                {
                    Id = p.Id,
                    Name = p.Name,
                    Settings = p.Settings
                })
                .ToArray();
        }

        public async Task<ConsumerConfigurationModel> GetSetting(string id)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();
            var output = GetOutput(section, id);

            return new ConsumerConfigurationModel
            {
                Id = output.Id,
                Name = output.Name,
                Settings = output.Settings
            };
        }

        public async Task<string> Add(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();
            // The cast throws InvalidCastException unless model.Settings is an OutputSettings,
            // which is the type GetSettingsType reports to callers.
            var settings = (OutputSettings)model.Settings;
            // The "N" format gives 32 hex digits with no hyphens.
            var newId = Guid.NewGuid().ToString("N");
            var output = new OutputConsole
            {
                Name = model.Name,
                Id = newId,
                Settings = settings
            };

            if (section.Outputs == null)
            {
                // Created on the first add so that the new output has a list to join.
                section.Outputs = new System.Collections.Generic.List<OutputConsole>();
            }

            section.Outputs.Add(output);
            // The section is saved only after the list has been changed, and the returned id is
            // the one just stored.
            await _configService.SaveSection(section);

            return newId;
        }

        public async Task UpdateAsync(ConsumerConfigurationModel model)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();
            var settings = (OutputSettings)model.Settings;

            // GetOutput throws for an unknown id before anything is changed or saved.
            var output = GetOutput(section, model.Id);
            output.Name = model.Name;
            output.Settings = settings;

            await _configService.SaveSection(section);
        }

        public async Task Remove(string id)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();
            var output = GetOutput(section, id);

            // Removing by reference works because GetOutput returned the very object held in this
            // list.
            section.Outputs.Remove(output);

            await _configService.SaveSection(section);
        }

        public async Task<bool> IsExist(string id)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();

            if (section.Outputs == null)
            {
                return false;
            }

            // Uses the same OrdinalIgnoreCase rule as GetOutput, so any id reported here is also
            // found by the other methods. A null id throws, because Equals is called on it.
            return section.Outputs.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
        }

        public Type GetSettingsType() => typeof(OutputSettings);

        public async Task<string> GetName(string id)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();

            return GetOutput(section, id).Name;
        }

        public async Task Rename(string id, string name)
        {
            var section = await _configService.GetSection<ConsoleConfigration>();

            GetOutput(section, id).Name = name;

            await _configService.SaveSection(section);
        }

        private OutputConsole GetOutput(ConsoleConfigration section, string id)
        {

            if (section.Outputs == null)
            {
                throw new IdentifierNotFoundException(id, "Console output");
            }

            // Takes the first match, so of two ids that differ only in case, only the earlier one
            // in the list can be reached.
            var output = section.Outputs.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));

            if (output == null)
            {
                throw new IdentifierNotFoundException(id, "Console output");
            }

            return output;
        }
    }
}
