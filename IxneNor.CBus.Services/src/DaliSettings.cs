/*
 * Settings record whose ReconcileMovesShortAddress defaults to false when it is absent from the
 * JSON.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{
    public record DaliSettings
    {
        [JsonPropertyName(nameof(ReconcileMovesShortAddress))]
        public bool ReconcileMovesShortAddress { get; init; } = false;
    }
}
