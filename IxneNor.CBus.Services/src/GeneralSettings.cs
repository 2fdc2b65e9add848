/*
 * Nests the layout and logging sections, each created with new(). The default temperature is
 * Celsius, written to JSON by enum name rather than number.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{
    public record GeneralSettings
    {
        [JsonPropertyName(nameof(Layout))]
        public LayoutSettings Layout { get; init; } = new();

        [JsonPropertyName(nameof(Logging))]
        public LogSettings Logging { get; init; } = new();

        [JsonPropertyName(nameof(DefaultTemperature))]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Temperature DefaultTemperature { get; init; } = Temperature.Celsius;
    }
}
