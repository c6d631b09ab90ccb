/*
 * Reads JSON typed as AnalyticsQueryBase into the concrete query class named by its Type property,
 * and writes any query using its runtime type. The factory claims only the base type itself. The
 * inner Deserialize and Serialize calls on concrete classes therefore use default handling and do
 * not loop back into this converter. Reading first scans a copy of the reader for Type, then
 * deserializes the whole object from the untouched original reader.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NotificationService.AnalyticsEventProvider.Models
{
    public class AnalyticsQueryConverterFactory: JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert == typeof(AnalyticsQueryBase);
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            return new BaseQueryConverter();
        }

        private class BaseQueryConverter : JsonConverter<AnalyticsQueryBase>
        {
            public override AnalyticsQueryBase Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // GetType takes the reader by value, so it scans a copy. The ref reader stays on
                // the object's start token for the full deserialize below.
                Type type = GetType(reader);
                if (type == null)
                {
                    throw new InvalidOperationException();
                }

                return (AnalyticsQueryBase)JsonSerializer.Deserialize(ref reader, type, options);
            }
            /// <summary>
            /// Returns on the first property named Type, compared case-sensitively. Reaching an
            /// EndObject token or the end of the data first throws InvalidOperationException.
            /// </summary>
            private Type GetType(Utf8JsonReader reader)
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject)
                    {
                        break;
                    }

                    if (reader.TokenType == JsonTokenType.PropertyName)
                    {
                        var propertyName = reader.GetString();

                        if (propertyName == "Type")
                        {
                            // Type must be a JSON string holding an enum member name, e.g. "Cars"
                            // gives CarsQuery. Enum.Parse here is case-sensitive and throws on an
                            // unknown name, and a non-string token makes GetString throw.
                            reader.Read();
                            var strValue = reader.GetString();
                            var queryType = Enum.Parse<QueryType>(strValue);
                            return QueryTypeToType(queryType);
                        }
                    }
                }
                throw new InvalidOperationException();
            }

            private Type QueryTypeToType(QueryType queryType)
            {
                switch (queryType)
                {
                    case QueryType.EndPoints:
                        return typeof(EndPointsQuery);
                    case QueryType.Channels:
                        return typeof(ChannelsQuery);
                    case QueryType.Persones:
                        return typeof(PersonesQuery);
                    case QueryType.PersonesGroups:
                        return typeof(PersonesGroupQuery);
                    case QueryType.Cars:
                        return typeof(CarsQuery);
                    case QueryType.CarsGroups:
                        return typeof(CarGroupsQuery);
                    case QueryType.FindNumber:
                        return typeof(FindNumberQuery);
                    case QueryType.CrossingLines:
                        return typeof(CrossingLinesQuery);
                    case QueryType.IntrusionAreas:
                        return typeof(IntrusionAreasQuery);
                    case QueryType.ActivityZones:
                        return typeof(ActivityZonesQuery);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(queryType));
                }
            }

            public override void Write(Utf8JsonWriter writer, AnalyticsQueryBase value, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }
    }
}
