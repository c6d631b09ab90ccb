/*
 * Plain settable result holding a username, a name and logo image bytes.
 */
using Polly;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    public class WhoAmIResponse
    {
        public string Username { get; set; }

        public string Name { get; set; }

        public byte[] Logo { get; set; }
    }
}
