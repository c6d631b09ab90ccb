/*
 * Small shared utilities: a single JSON options instance used here and by the configuration files,
 * loggers that resolve their real target lazily from a factory set at startup, a lock-guarded
 * collection of disposables, and reflection shortcuts for reading attributes.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.Core
{
    /// <summary>
    /// One set of serializer settings for the API, the configuration files and the conditions:
    /// enums as strings, property names as declared.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Created once and reused. System.Text.Json makes an options instance read-only after its
        /// first use, so Configure cannot be applied to this instance later.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = CreateOptions();

        private static JsonSerializerOptions CreateOptions()
        {
            var options = new JsonSerializerOptions();
            Configure(options);
            return options;
        }

        public static void Configure(JsonSerializerOptions options)
        {
            // A null naming policy keeps names as declared, and case-insensitive reading also
            // accepts "botToken" for BotToken.
            options.PropertyNamingPolicy = null;
            options.PropertyNameCaseInsensitive = true;
            // The check lets Configure run more than once on the same options without adding a
            // second enum converter.
            if (!options.Converters.OfType<JsonStringEnumConverter>().Any())
                options.Converters.Add(new JsonStringEnumConverter());
        }

        public static object ToObject(JsonElement element, Type type)
        {
            return element.Deserialize(type, Options);
        }
    }

    /// <summary>
    /// Loggers for code that DI doesn't build; a logger made before Configure starts writing once
    /// Configure has run.
    /// </summary>
    public static class Logging
    {
        private static ILoggerFactory _factory;

        public static void Configure(ILoggerFactory factory)
        {
            _factory = factory;
        }

        public static ILogger CreateLogger(string categoryName)
        {
            return new DeferredLogger(categoryName);
        }

        public static ILogger<T> CreateLogger<T>()
        {
            return new DeferredLogger<T>();
        }

        private class DeferredLogger : ILogger
        {
            private readonly string _category;
            private ILogger _logger;

            public DeferredLogger(string category)
            {
                _category = category;
            }

            /// <summary>
            /// Until Configure runs, every call goes to NullLogger and nothing is cached, so early
            /// loggers begin writing once the factory is set. After that, the first real logger is
            /// cached, and a later Configure does not replace it.
            /// </summary>
            private ILogger Logger => _factory == null ? NullLogger.Instance : _logger ??= _factory.CreateLogger(_category);

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => Logger.BeginScope(state);
            public bool IsEnabled(LogLevel logLevel) => Logger.IsEnabled(logLevel);
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                => Logger.Log(logLevel, eventId, state, exception, formatter);
        }

        private class DeferredLogger<T> : DeferredLogger, ILogger<T>
        {
            public DeferredLogger() : base(typeof(T).FullName)
            {
            }
        }
    }

    public class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> _items = new List<IDisposable>();

        public void Add(IDisposable item)
        {
            // Locked so that Add and AddRange can run alongside Dispose from other threads.
            lock (_items) _items.Add(item);
        }

        public void AddRange(params IDisposable[] items)
        {
            lock (_items) _items.AddRange(items);
        }

        public void Dispose()
        {
            IDisposable[] items;
            lock (_items)
            {
                // Snapshotting and clearing under the lock lets items be disposed outside it, and
                // a second Dispose finds nothing to dispose; null entries are skipped.
                items = _items.ToArray();
                _items.Clear();
            }
            foreach (var item in items)
                item?.Dispose();
        }
    }

    public static class AttributeExtensions
    {
        public static T GetAttribute<T>(this Type type) where T : Attribute
        {
            // Passing true also finds attributes inherited from base classes; if there are
            // several, the first is returned.
            return type.GetCustomAttributes<T>(true).FirstOrDefault();
        }

        public static T GetAttribute<T>(this object value) where T : Attribute
        {
            return value.GetType().GetAttribute<T>();
        }

        /// <summary>
        /// The attribute on the enum member itself, or null.
        /// </summary>
        public static T GetEnumAttribute<T>(this Enum value) where T : Attribute
        {
            // Looks up the field whose name is the value's ToString; a combined flags value or an
            // undefined number has no such field, so the result is null.
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }
    }
}
