/*
 * Settings record whose RememberWindowLayout defaults to true when it is absent from the JSON.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{
    public record LayoutSettings
    {
        [JsonPropertyName(nameof(RememberWindowLayout))]
        public bool RememberWindowLayout { get; init; } = true;
    }
}
