/*
 * Reads and writes each section as a single JSON file using the shared JsonHelper options. One
 * semaphore serializes every read and save across all sections of this instance. A missing file
 * gives the caller's default instead of null, and nothing is written to disk until SaveSection is
 * called.
 */
using Microsoft.Extensions.Configuration;
using NotificationService.Core.Configuration;
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService.Core.Services
{
    /// <summary>
    /// Keeps every section in its own JSON file, named by the section's ConfigurationFileName
    /// attribute, in the folder of the "ConfigurationPath" setting or else the current directory.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        private readonly SemaphoreSlim _sync = new SemaphoreSlim(1);
        private readonly string _folder;

        public ConfigurationService(IConfiguration configuration)
        {
            AppConfiguration = configuration;
            // Read once, here, so a later change to ConfigurationPath does not affect this
            // instance.
            _folder = configuration?["ConfigurationPath"] ?? Directory.GetCurrentDirectory();
        }

        public IConfiguration AppConfiguration { get; }

        public Task<T> GetSection<T>() where T : class, new()
        {
            // GetSection with no arguments falls back to a new T.
            return GetSection(() => new T());
        }

        public async Task<T> GetSection<T>(Func<T> defaultFactory) where T : class
        {
            var path = GetPath(typeof(T));
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!File.Exists(path))
                    return defaultFactory();

                await using var stream = File.OpenRead(path);
                // The ?? covers a file holding the JSON literal null; malformed JSON throws, and
                // the finally still releases the semaphore.
                return await JsonSerializer.DeserializeAsync<T>(stream, JsonHelper.Options).ConfigureAwait(false) ?? defaultFactory();
            }
            finally
            {
                _sync.Release();
            }
        }

        public async Task SaveSection<T>(T section) where T : class
        {
            var path = GetPath(typeof(T));
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                // The folder is created only on save, so reading from a folder that does not exist
                // just returns defaults.
                Directory.CreateDirectory(_folder);
                var temp = path + ".tmp";
                // Writing to a .tmp file and then moving it over the target with overwrite
                // replaces the file in one step, so a failed write leaves the old file as it was;
                // a leftover .tmp is simply overwritten by the next save.
                await File.WriteAllBytesAsync(temp, JsonSerializer.SerializeToUtf8Bytes(section, JsonHelper.Options)).ConfigureAwait(false);
                File.Move(temp, path, true);
            }
            finally
            {
                _sync.Release();
            }
        }

        private string GetPath(Type type)
        {
            // Without the attribute the type name is used, so a type named Foo is stored as
            // Foo.config.
            var name = type.GetCustomAttribute<ConfigurationFileNameAttribute>()?.FileName ?? type.Name + ".config";
            return Path.Combine(_folder, name);
        }
    }
}
