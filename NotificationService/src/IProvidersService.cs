/*
 * Manages provider types and their settings objects, which are keyed by descriptor, object type
 * and id, and gives out each provider's factory and explorer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NotificationService.Core;
using System;

namespace NotificationService
{
    public interface IProvidersService
    {
        IEnumerable<string> GetProvidersDescriptors();
        IProvidersFactory GetFactory(string id);
        IExplorer GetExplorer(string id);
        Task<string> Add(string descriptor, AddSettingsModel model);
        /// <summary>
        /// Returns every id it removed. ProvidersController.Remove uses them to delete the links
        /// that point at those providers.
        /// </summary>
        Task<IReadOnlyList<string>> Remove(string descriptor, RemoveSettingsModel id);
        Task Update(string descriptor, UpdateSettingsModel model);
        Task<object> GetSetting(string descriptor, string objectType, string id);
        Task<string> GetName(string descriptor, string id);
        Task<IReadOnlyList<object>> GetSettings(string descriptor, string objectType);
        Task<bool> IsExist(string descriptor, string objectType, string id);
        /// <summary>
        /// Gives the CLR type that raw settings JSON must be converted to before Add or Update.
        /// </summary>
        Type GetSettingsType(string descriptor, string objectType);
        Task Rename(string descriptor, string id, string name);
    }
}
