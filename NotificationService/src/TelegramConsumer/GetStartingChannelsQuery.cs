/*
 * Telegram query payload that carries only a bot token.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    public class GetStartingChannelsQuery : TelegramQueryBase
    {
        public string Token { get; set; }
    }
}
