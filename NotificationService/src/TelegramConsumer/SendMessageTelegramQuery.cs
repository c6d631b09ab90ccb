/*
 * Telegram query payload naming a bot token, a target channel given as a string, and the message
 * text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    public class SendMessageTelegramQuery : TelegramQueryBase
    {
        public string Token { get; set; }

        public string Channel { get; set; }

        public string Message { get; set; }
    }
}
