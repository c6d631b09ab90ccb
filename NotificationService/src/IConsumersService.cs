/*
 * Gives access to consumer types: their descriptors, and per-consumer factory, configurator,
 * explorer and name lookups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NotificationService.Core;

namespace NotificationService
{
    public interface IConsumersService
    {
        IEnumerable<string> GetConsumersDescriptors();
        IConsumersFactory GetFactory(string id);
        IConsumerConfigurator GetConfigurator(string id);
        /// <summary>
        /// Resolves a display name for a target of the given type.
        /// </summary>
        Task<string> GetName(string targetType, string target);
        IExplorer GetExplorer(string descriptor);
    }
}
