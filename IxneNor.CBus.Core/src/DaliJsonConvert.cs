/*
 * A thin wrapper over System.Text.Json that gives both directions one shared options instance:
 * property names are matched without regard to case when reading and written in camelCase, enums
 * are read and written as strings, and the DALI catalog channel type has its own converter.
 * Sharing the options keeps round trips consistent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.Core
{
    public static class DaliJsonConvert
    {
        private static readonly JsonSerializerOptions serializerOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new DaliCatalogChannelTypeJsonConverter(), new JsonStringEnumConverter() }
        };

        public static TValue DeserializeObject<TValue>(string json)
        {
            return JsonSerializer.Deserialize<TValue>(json, serializerOptions); ;
        }

        public static string SerializeObject<TValue>(TValue value)
        {
            return JsonSerializer.Serialize<TValue>(value, serializerOptions);
        }
    }
}
