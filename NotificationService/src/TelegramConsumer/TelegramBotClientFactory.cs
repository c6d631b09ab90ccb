using NotificationService.Core.Configuration;
using Telegram.Bot;

namespace NotificationService.TelegramConsumer
{
    internal static class TelegramBotClientFactory
    {
        private const string TelegramApiUrl = "TelegramApiUrl";

        /// <summary>
        /// The TelegramApiUrl setting gives the Bot API base URL; without it the library's
        /// default (api.telegram.org) is used. An invalid token throws ArgumentException.
        /// </summary>
        internal static ITelegramBotClient Create(string token, IConfigurationService configService)
        {
            var baseUrl = configService.AppConfiguration?[TelegramApiUrl];
            return string.IsNullOrEmpty(baseUrl)
                ? new TelegramBotClient(token)
                : new TelegramBotClient(new TelegramBotClientOptions(token, baseUrl));
        }
    }
}
