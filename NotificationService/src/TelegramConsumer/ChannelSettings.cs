/*
 * Settings for one Telegram channel: a bot token and the users it serves.
 */
using NotificationService.Core;

namespace NotificationService.TelegramConsumer
{
    public class ChannelSettings
    {
        public string BotToken { get; set; }

        public TelegramUser[] TelegramUsers { get; set; }
    }
}
