/*
 * Reads the Telegram section again on every GetConsumers call, so the consumers reflect the
 * settings saved up to that moment. All consumers share the logger and analytics lookup, and each
 * one gets a Telegramclient around its own bot client.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;

namespace NotificationService.TelegramConsumer
{
    /// <summary>
    /// One TelegramConsumer per configured channel, each with a bot client for its BotToken.
    /// </summary>
    internal class TelegramConsumersFactory : IConsumersFactory
    {
        private readonly ILogger _logger;
        private readonly IConfigurationService _configService;
        private readonly IAnalyticsInfo _analyticsInfo;

        public TelegramConsumersFactory(ILogger logger, IConfigurationService config, IAnalyticsInfo analyticsInfo)
        {
            _logger = logger;
            _configService = config;
            _analyticsInfo = analyticsInfo;
        }

        public async Task<IConsumer[]> GetConsumers()
        {
            var config = await _configService.GetSection<TelegramConfiguration>();
            // A missing channel list gives no consumers rather than an exception.
            if (config.Channels == null) return Array.Empty<IConsumer>();

            // ToArray builds every consumer at once; if creating any one client throws, the
            // exception leaves GetConsumers with no consumers returned, and inside
            // MessageBusFactory.Create's callback this disposes the bus and rethrows.
            return config.Channels
                .Select(channel => (IConsumer)new TelegramConsumer(_logger, _analyticsInfo,
                    new Telegramclient(TelegramBotClientFactory.Create(channel.Settings.BotToken, _configService)), channel))
                .ToArray();
        }
    }
}
