/*
 * Static helpers that edit an AnalyticsConfiguration's endpoint list in place. Add and Update take
 * the password as Base64 of UTF-8 text, decode it and store it as encoded by the password
 * protection service. Lookups go through GetEndPoint, which matches Ids case-insensitively and
 * throws IdentifierNotFoundException when the list is null or has no match. Remove deletes each
 * source bound to the endpoint through SourceConfigurator before deleting the endpoint, and
 * returns the ids of those sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Core.Exceptions;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    ///     Конфигуратор подключений событий к аналитическим серверам
    /// </summary>
    internal class EndPointConfigurator
    {
        #region public functions

        /// <summary>
        ///     Добавление нового подключения 
        /// </summary>
        internal static string Add([NotNull] AnalyticsConfiguration config, [NotNull] AddSettingsModel model, IPasswordProtectionService passwordProtectionService)
        {
            // The cast assumes model.Settings holds an EndPointSettings; any other type throws
            // InvalidCastException before the config changes.
            var settings = (EndPointSettings)model.Settings;
            // Format "N" gives 32 hex digits without hyphens.
            var id = Guid.NewGuid().ToString("N");
            // Invalid Base64 throws FormatException here, so nothing is added to the config.
            var password = Encoding.UTF8.GetString(Convert.FromBase64String(settings.Password));
            var protectedPassword = passwordProtectionService.Encode(password);
            var endPoint = new EndPoint
            {
                Id = id,
                Settings = new EndPointSettings
                {
                    Login = settings.Login,
                    Address = settings.Address,
                    Password = protectedPassword
                }
            };
            // The list is created on the first Add, so a config loaded without endpoints still
            // works.
            if (config.EndPoints == null)
            {
                config.EndPoints = new List<EndPoint>();
            }
            config.EndPoints.Add(endPoint);
            return id;
        }

        /// <summary>
        ///     Обновление подключения
        /// </summary>
        internal static void Update([NotNull] AnalyticsConfiguration config, [NotNull] UpdateSettingsModel model, IPasswordProtectionService passwordProtectionService)
        {
            // The password arrives in Base64, as in Add, and is stored encoded.
            var settings = (EndPointSettings)model.Settings;
            // The incoming settings object is changed in place and then stored itself, so the
            // caller's model ends up holding the encoded password. The lookup runs only after
            // this, so an unknown id fails after the password is decoded.
            settings.Password = passwordProtectionService.Encode(Encoding.UTF8.GetString(Convert.FromBase64String(settings.Password)));
            var endPoint = GetEndPoint(config, model.Id);
            // The whole settings object is replaced, so Login and Address also come from the
            // model; the endpoint keeps its Id.
            endPoint.Settings = settings;
        }

        /// <summary>
        ///     Удаление подключения и всех его событий
        /// </summary>
        internal static IEnumerable<string> Remove([NotNull] AnalyticsConfiguration config, [NotNull] string id)
        {
            // Удаление подключаемых к подключению источников аналитических событий
            var sources = new List<string>();
            if (config.Sources != null)
            {
                // The ids are collected into a list before the loop, so the loop does not
                // enumerate config.Sources while SourceConfigurator.Remove changes it. A source
                // with a null EndPointId never matches.
                sources = config.Sources.Where(p => id.Equals(p.Settings.EndPointId, StringComparison.OrdinalIgnoreCase)).Select(p => p.Id).ToList();
                foreach (var sourceId in sources)
                {
                    SourceConfigurator.Remove(config, sourceId);
                }
            }

            // Удаление подключения
            var endPoint = GetEndPoint(config, id);
            // Sources are already gone at this point, even if GetEndPoint then throws for an id
            // not in the list.
            config.EndPoints.Remove(endPoint);
            // Empty when Sources is null or no source used this endpoint.
            return sources;
        }

        /// <summary>
        ///     Получение настроек подключения
        /// </summary>
        internal static EndPoint GetSetting([NotNull] AnalyticsConfiguration config, [NotNull] string id)
        {
            return GetEndPoint(config, id);
        }

        /// <summary>
        ///     Получение всех подключений
        /// </summary>
        internal static IReadOnlyList<EndPoint> GetSettings([NotNull] AnalyticsConfiguration config)
        {
            // Without endpoints a new empty list is returned; otherwise it is the live
            // configuration list.
            return config.EndPoints ?? new List<EndPoint>();
        }

        /// <summary>
        ///     Проверка существовании подключения
        /// </summary>
        internal static bool IsExist([NotNull] AnalyticsConfiguration section, [NotNull] string id)
        {
            // The comparison with true turns a null list into false.
            return section.EndPoints?.Any(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase)) == true;
        }

        /// <summary>
        ///     Получение подключения по его идентификатору
        /// </summary>
        /// <exception cref="IdentifierNotFoundException"></exception>
        private static EndPoint GetEndPoint([NotNull] AnalyticsConfiguration section, [NotNull] string id)
        {
            if (section.EndPoints == null)
            {
                throw new IdentifierNotFoundException(id, "EndPoint");
            }
            // OrdinalIgnoreCase means an id given in upper case finds an Id stored in lower case.
            var item = section.EndPoints.FirstOrDefault(p => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                throw new IdentifierNotFoundException(id, "EndPoint");
            }
            return item;
        }

        #endregion
    }
}
