/*
 * Holds C-Bus behaviour flags as an immutable record serialized to JSON. Live levels and the
 * application log default on, while user-defined and legacy application creation default off.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{
    public record CBusSettings
    {
        [JsonPropertyName(nameof(LiveLevels))]
        public bool LiveLevels { get; init; } = true;

        [JsonPropertyName(nameof(ApplicationLog))]
        public bool ApplicationLog { get; init; } = true;

        [JsonPropertyName(nameof(AllowUserDefinedApplicationCreation))]
        public bool AllowUserDefinedApplicationCreation { get; init; } = false;

        [JsonPropertyName(nameof(AllowLegacyApplicationCreation))]
        public bool AllowLegacyApplicationCreation { get; init; } = false;

        /// <summary>
        /// Written to JSON as the enum member name rather than its number, through the string enum
        /// converter.
        /// </summary>
        [JsonPropertyName(nameof(TagDisplayFormat))]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TagDisplayFormat TagDisplayFormat { get; init; } = TagDisplayFormat.StandardTagNames; 
    }
}
