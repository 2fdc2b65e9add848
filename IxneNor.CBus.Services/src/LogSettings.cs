/*
 * Logging settings section. The level defaults to Error and is stored in JSON by enum name.
 */
using IxneNor.CBus.Services;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{ 
    public record LogSettings
    {
        [JsonPropertyName(nameof(Level))]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public LoggingLevel Level { get; init; } = LoggingLevel.Error;

        /// <summary>
        /// Not read from or written to JSON, so after loading it is FiveDays.
        /// </summary>
        [JsonIgnore]
        public ExtractLog ExtractDays { get; init; } = ExtractLog.FiveDays;
    }
}
