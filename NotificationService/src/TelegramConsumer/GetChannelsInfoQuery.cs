/*
 * Telegram query payload that carries a bot token and the chats to query, given as TelegramUser
 * entries.
 */
using NotificationService.Core;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    public class GetChannelsInfoQuery : TelegramQueryBase
    {
        public string Token { get; set; }

        public TelegramUser[] Chats { get; set; }
    }
}
