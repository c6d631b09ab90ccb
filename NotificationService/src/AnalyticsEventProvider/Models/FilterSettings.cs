/*
 * Holds one configured filter as a Type string plus a typed condition, and converts it to and from
 * JSON shaped as {"Type": ..., "Condition": {...}}. The factory builds a converter that maps the
 * filter id on each registered model's EventTypeAttribute to that model class. Reading parses the
 * value into a JsonDocument, takes Type, and deserializes Condition into the mapped class. Writing
 * derives Type back from the condition's class. Conditions go through the converter's own options,
 * not the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [JsonConverter(typeof(FilterSettingsConverterFactory))]
    public class FilterSettings
    {
        public string Type { get; set; }
        public FilterModelBase Condition { get; set; }
    }

    public class FilterSettingsConverterFactory: JsonConverterFactory
    {
        /// <summary>
        /// Every filter model that can appear in settings. Each needs an EventTypeAttribute with a
        /// distinct filter id, or ToDictionary throws when the converter is created.
        /// </summary>
        private static readonly Type[] registeredTypes = new[]
        {
            typeof(IntrusionEnteredFilterModel),
            typeof(IntrusionExitedFilterModel),
            typeof(LineCrossedInFilterModel),
            typeof(LineCrossedOutFilterModel),
            typeof(ZoneActiveFilterModel),
            typeof(ZoneInactiveFilterModel),
            typeof(FaceIdentifiedByGroupFilterModel),
            typeof(FaceIdentifiedByPersonFilterModel),
            typeof(LicensePlateRecognitionByNumberFilterModel),
            typeof(LicensePlateRecognitionByGroupFilterModel),
        };

        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert == typeof(FilterSettings);
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            return new FilterSettingsConverter(registeredTypes);
        }

        private class FilterSettingsConverter : JsonConverter<FilterSettings>
        {
            private readonly Dictionary<string, Type> _convertTo;
            /// <summary>
            /// Separate options prepared by JsonHelper.Configure and used for Condition in both
            /// directions, so the caller's options do not shape the condition JSON.
            /// </summary>
            private readonly JsonSerializerOptions _jsonConfiguration = new JsonSerializerOptions();

            public FilterSettingsConverter(Type[] registeredTypes)
            {
                _convertTo = registeredTypes.ToDictionary(GetFilterId);
                JsonHelper.Configure(_jsonConfiguration);
            }
            public override FilterSettings Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var target = new FilterSettings();
                // If no JSON value can be parsed, the result is an empty FilterSettings. A missing
                // Type property makes GetProperty throw. An unregistered type, matched
                // case-sensitively, keeps Type but leaves Condition null; e.g. Type "Unknown"
                // yields a settings object with no condition.
                if (JsonDocument.TryParseValue(ref reader, out var document))
                {
                    using (document)
                    {
                        var root = document.RootElement;

                        var type = root.GetProperty(nameof(FilterSettings.Type)).GetString();
                        target.Type = type;
                        if (_convertTo.TryGetValue(type, out var targetType))
                        {
                            var condition = root.GetProperty(nameof(FilterSettings.Condition)).GetRawText();
                            target.Condition = (FilterModelBase)JsonSerializer.Deserialize(
                                condition, targetType, _jsonConfiguration);
                        }
                    }
                }

                return target;
            }

            public override void Write(Utf8JsonWriter writer, FilterSettings value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(nameof(FilterSettings.Type));
                // Type is written from the condition's own attribute, not from value.Type, so the
                // pair always reads back consistently; without a condition value.Type is kept.
                var type = value.Condition == null ? value.Type : GetFilterId(value.Condition.GetType());
                writer.WriteStringValue(type);
                writer.WritePropertyName(nameof(FilterSettings.Condition));
                // A null condition is written as JSON null under the base type.
                JsonSerializer.Serialize(writer, value.Condition, value.Condition?.GetType() ?? typeof(FilterModelBase), _jsonConfiguration);
                writer.WriteEndObject();
            }

            private string GetFilterId(Type type)
            {
                return type.GetAttribute<EventTypeAttribute>().FilterId;
            }
        }

    }
}
