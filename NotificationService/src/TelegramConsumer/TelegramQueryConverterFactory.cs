/*
 * Lets System.Text.Json read and write the abstract TelegramQueryBase polymorphically. On read,
 * the nested converter scans a copy of the reader for the "Type" property, maps its enum name to a
 * concrete query class, then deserializes the whole object as that class. On write, it serializes
 * the value using its runtime type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.TelegramConsumer
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class TelegramQueryConverterFactory: JsonConverterFactory   
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // Exact match only, so derived query types fall back to default serialization and the
            // inner Deserialize/Serialize calls do not come back here.
            return typeToConvert == typeof(TelegramQueryBase);
        }
        public override JsonConverter CreateConverter(
            Type typeToConvert, JsonSerializerOptions options)
        {
            return new TelegramQueryBaseConverter();
        }

        private class TelegramQueryBaseConverter : JsonConverter<TelegramQueryBase>
        {
            public override TelegramQueryBase Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // The reader is a struct passed by value, so the scan leaves this reader at the
                // object's start for the full deserialization below.
                var type = GetType(reader);
                if (type == null)
                    throw new InvalidOperationException();
                
                return (TelegramQueryBase) JsonSerializer.Deserialize(ref reader, type, options);
            }

            private Type GetType(Utf8JsonReader reader)
            {
                while (reader.Read())
                {
                    // Stops at the first end-of-object token met, nested objects included.
                    if (reader.TokenType == JsonTokenType.EndObject)
                        break;
                    
                    if (reader.TokenType == JsonTokenType.PropertyName
                        && reader.GetString() == nameof(TelegramQueryBase.Type))
                    {
                        reader.Read();
                        // Parse is case-sensitive on the name and throws for a value that is not a
                        // defined member, e.g. "whoAmI".
                        var queryType = Enum.Parse<TelegramQueryType>(reader.GetString());
                        return QueryTypeToType(queryType);
                    }
                }

                throw new InvalidOperationException();
            }

            private Type QueryTypeToType(TelegramQueryType queryType)
            {
                return queryType switch
                    {
                        TelegramQueryType.WhoAmI => typeof(WhoAmIQuery),
                        TelegramQueryType.GetStartedChannels => typeof(GetStartingChannelsQuery),
                        TelegramQueryType.SendMessage => typeof(SendMessageTelegramQuery),
                        TelegramQueryType.GetChannelsInfo => typeof(GetChannelsInfoQuery),
                        _ => throw new ArgumentOutOfRangeException(nameof(queryType))
                    };
            }
            
            public override void Write(Utf8JsonWriter writer, TelegramQueryBase value, JsonSerializerOptions options)
            {
                // Passing value.GetType() writes the derived type's own properties rather than
                // only the base ones.
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }
    }
}
