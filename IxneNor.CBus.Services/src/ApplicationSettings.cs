/*
 * Groups the four settings sections into one JSON-serializable record; each section is created
 * with new(), so a section missing from the JSON keeps its defaults.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{ 
    public record ApplicationSettings
    {
        [JsonPropertyName(nameof(General))]
        public GeneralSettings General { get; init; } = new();

        [JsonPropertyName(nameof(CBusSettings))]
        public CBusSettings CBusSettings { get; init; } = new();

        [JsonPropertyName(nameof(DaliSettings))]
        public DaliSettings DaliSettings { get; init; } = new();

        [JsonPropertyName(nameof(CGate))]
        public CGateSettings CGate { get; init; } = new();
    }
}
