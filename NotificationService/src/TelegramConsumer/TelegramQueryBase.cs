using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    /// <summary>
    /// Serialized through TelegramQueryConverterFactory, which picks the concrete query from Type.
    /// </summary>
    [JsonConverter(typeof(TelegramQueryConverterFactory))]
    public class TelegramQueryBase
    {
        public TelegramQueryType Type { get; set; }
    }
}
