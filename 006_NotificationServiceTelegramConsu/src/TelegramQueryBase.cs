using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    /// <summary>
    /// Serialized through TelegramQueryConverterFactory; QueryType has no setter.
    /// </summary>
    [JsonConverter(typeof(TelegramQueryConverterFactory))]
    public class TelegramQueryBase
    {
        public TelegramQueryType QueryType { get; }
    }
}
