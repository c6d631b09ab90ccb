/*
 * Telegram query payload holding a single bot token besides the base Type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    public class WhoAmIQuery : TelegramQueryBase
    {
        public string Token { get; set; }
    }
}
