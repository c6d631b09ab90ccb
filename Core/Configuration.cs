using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Core.Configuration
{
    /// <summary>
    /// Stores each configuration section as a whole; every read gives an independent copy that
    /// sees the earlier saves.
    /// </summary>
    public interface IConfigurationService
    {
        IConfiguration AppConfiguration { get; }
        Task<T> GetSection<T>() where T : class, new();
        Task<T> GetSection<T>(Func<T> defaultFactory) where T : class;
        Task SaveSection<T>(T section) where T : class;
    }

    /// <summary>
    /// Names the file a configuration section is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationFileNameAttribute : Attribute
    {
        public ConfigurationFileNameAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// The links that route the events of a source to a channel.
    /// </summary>
    [ConfigurationFileName("Notifications.config")]
    public class NotificationsConfiguration
    {
        public List<Link> Links { get; set; }
    }

    public class Link
    {
        public string Id { get; set; }
        public string SourceType { get; set; }
        public string Source { get; set; }
        public string TargetType { get; set; }
        public string Target { get; set; }
    }

    public class LinkDetail : Link
    {
        public object SourceSettings { get; set; }
        public object TargetSettings { get; set; }
    }

    public class LinkWithNames : Link
    {
        public string SourceName { get; set; }
        public string TargetName { get; set; }
    }
}
