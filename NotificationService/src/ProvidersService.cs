/*
 * Routes provider operations to the definition registered for a descriptor. The constructor builds
 * a lookup that ignores case from every injected IProviderDefinition. Each settings, naming and
 * rename call first resolves the definition's configurator through GetConfigurator, then delegates
 * to it with the same model or object type, such as "Source" for event sources. An unknown
 * descriptor raises DescriptorNotFoundException, so callers never get a null configurator.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Exceptions;
using NotificationService.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace NotificationService
{
    internal class ProvidersService : IProvidersService
    {
        private readonly ILogger _logger;
        private readonly IReadOnlyDictionary<string, IProviderDefinition> _definitions;

        public ProvidersService(IEnumerable<IProviderDefinition> definitions, ILogger<ProvidersService> logger)
        {
            _logger = logger;
            // Two definitions whose descriptors differ only in case make ToDictionary throw, so
            // the service cannot be constructed with ambiguous providers.
            _definitions = definitions.ToDictionary(p => p.Descriptor, StringComparer.OrdinalIgnoreCase);

            _logger.LogDebug("Registered providers: " + string.Join(",", _definitions.Keys));
        }

        public IProvidersFactory GetFactory(string descriptor)
        {
            if (_definitions.TryGetValue(descriptor, out var definition))
            {
                return definition.Factory;
            }

            throw new DescriptorNotFoundException(descriptor);
        }

        public IExplorer GetExplorer(string descriptor)
        {
            if (_definitions.TryGetValue(descriptor, out var definition))
            {
                return definition.Explorer;
            }

            throw new DescriptorNotFoundException(descriptor);
        }

        /// <summary>
        /// Private because callers reach configurators only through the delegating methods below.
        /// </summary>
        private IProviderConfigurator GetConfigurator(string descriptor)
        {
            if (_definitions.TryGetValue(descriptor, out var definition))
            {
                return definition.Configurator;
            }

            throw new DescriptorNotFoundException(descriptor);
        }

        public IEnumerable<string> GetProvidersDescriptors()
        {
            // Returns the keys as the definitions spell them; lookups with any casing still
            // succeed.
            return _definitions.Keys;
        }

        /// <summary>
        /// NotNull only informs static analysis; no null check happens at run time.
        /// </summary>
        public Task<string> Add([NotNull] string descriptor, [NotNull] AddSettingsModel model)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.Add(model);
        }

        public Task<IReadOnlyList<string>> Remove(string descriptor, RemoveSettingsModel model)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.Remove(model);
        }

        public Task Update(string descriptor, UpdateSettingsModel model)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.Update(model);
        }

        /// <summary>
        /// The returned object's type depends on the configurator and objectType; GetSettingsType
        /// reports which type to expect.
        /// </summary>
        public Task<object> GetSetting(string descriptor, string objectType, string id)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.GetSetting(objectType, id);
        }

        public Task<IReadOnlyList<object>> GetSettings(string descriptor, string objectType)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.GetSettings(objectType);
        }

        /// <summary>
        /// EventBusService calls this with "Source" to verify a provider before linking it.
        /// </summary>
        public Task<bool> IsExist(string descriptor, string objectType, string id)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.IsExist(objectType, id);
        }

        public Type GetSettingsType(string descriptor, string objectType)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.GetSettingsType(objectType);
        }

        public Task<string> GetName(string descriptor, string id)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            return configurator.GetProviderName(id);
        }

        public async Task Rename(string descriptor, string id, string name)
        {
            IProviderConfigurator configurator = GetConfigurator(descriptor);
            await configurator.Rename(id, name);
        }
    }
}
