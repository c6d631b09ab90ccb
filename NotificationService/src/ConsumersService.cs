/*
 * Maps consumer descriptors to their registered definitions and hands out each definition's
 * factory, configurator or explorer. The map is built once, in the constructor, from every
 * injected IConsumerDefinition, and lookups ignore case. An unknown descriptor raises
 * DescriptorNotFoundException instead of returning null.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService
{
    internal class ConsumersService : IConsumersService
    {
        private readonly ILogger _logger;
        private readonly IReadOnlyDictionary<string, IConsumerDefinition> _definitions;

        public ConsumersService(IEnumerable<IConsumerDefinition> definitions, ILogger<ConsumersService> logger)
        {
            _logger = logger;
            // ToDictionary throws if two definitions share a descriptor that differs only in case,
            // for example "Mail" and "mail", so a duplicate stops the service from being
            // constructed.
            _definitions = definitions.ToDictionary(p => p.Descriptor, StringComparer.OrdinalIgnoreCase);

            _logger.LogDebug("Registered consumers: " + string.Join(",", _definitions.Keys));
        }

        public IConsumersFactory GetFactory(string id)
        {
            if (_definitions.TryGetValue(id, out var definition))
            {
                return definition.Factory;
            }

            throw new DescriptorNotFoundException(id);
        }

        public IConsumerConfigurator GetConfigurator(string id)
        {
            if (_definitions.TryGetValue(id, out var definition))
            {
                return definition.Configurator;
            }
            throw new DescriptorNotFoundException(id);
        }

        public IEnumerable<string> GetConsumersDescriptors()
        {
            // Returns each descriptor as its definition spells it, not lower-cased.
            return _definitions.Values.Select(p => p.Descriptor);
        }

        /// <summary>
        /// Resolves the configurator first, so an unknown descriptor throws before any name lookup.
        /// </summary>
        public Task<string> GetName(string descriptor, string id)
        {
            IConsumerConfigurator configurator = GetConfigurator(descriptor);
            return configurator.GetName(id);
        }

        public IExplorer GetExplorer(string descriptor)
        {
            if (_definitions.TryGetValue(descriptor, out var definition))
            {
                return definition.Explorer;
            }
            throw new DescriptorNotFoundException(descriptor);
        }
    }
}
