using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services
{
    /// <summary>
    /// Where the C-Gate server listens; the defaults are the ports CGateService connects to when the
    /// settings file has no C-Gate section.
    /// </summary>
    public record CGateSettings
    {
        [JsonPropertyName(nameof(Host))]
        public string Host { get; init; } = "localhost";

        [JsonPropertyName(nameof(CommandPort))]
        public int CommandPort { get; init; } = 20023;

        [JsonPropertyName(nameof(CommandSslPort))]
        public int CommandSslPort { get; init; } = 20123;

        [JsonPropertyName(nameof(EventPort))]
        public int EventPort { get; init; } = 20024;

        [JsonPropertyName(nameof(EventSslPort))]
        public int EventSslPort { get; init; } = 20124;

        [JsonPropertyName(nameof(StatusChangePort))]
        public int StatusChangePort { get; init; } = 20025;

        [JsonPropertyName(nameof(StatusChangeSslPort))]
        public int StatusChangeSslPort { get; init; } = 20125;

        [JsonPropertyName(nameof(UseSsl))]
        public bool UseSsl { get; init; } = true;
    }
}
