/*
 * Models the top-level fields of a Swagger API description returned by a controller. Scheme, host,
 * base path, produced media types and the info block are typed. Parameters, definitions, paths,
 * security data and tags stay untyped.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class NacControllerInfo
    {
        /// <summary>
        /// Because this is declared as object, System.Text.Json deserializes it into a JsonElement
        /// holding the raw JSON. The same applies to the other object-typed properties here.
        /// </summary>
        [JsonPropertyName("parameters")]
        public object Parameters
        {
            get;
            set;
        }

        [JsonPropertyName("info")]
        public InfoTag Info
        {
            get;
            set;
        }

        [JsonPropertyName("definitions")]
        public object Definitions
        {
            get;
            set;
        }

        [JsonPropertyName("schemes")]
        public string[] Schemes
        {
            get;
            set;
        }

        /// <summary>
        /// Each element of these object arrays also becomes a JsonElement.
        /// </summary>
        [JsonPropertyName("security")]
        public object[] Security
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the specification version that the document declares under "swagger".
        /// </summary>
        [JsonPropertyName("swagger")]
        public string Swagger
        {
            get;
            set;
        }

        [JsonPropertyName("securityDefinitions")]
        public object SecurityDefinitions
        {
            get;
            set;
        }

        [JsonPropertyName("host")]
        public string Host
        {
            get;
            set;
        }

        [JsonPropertyName("tags")]
        public object[] Tags
        {
            get;
            set;
        }

        [JsonPropertyName("basePath")]
        public string BasePath
        {
            get;
            set;
        }

        [JsonPropertyName("produces")]
        public string[] Produces
        {
            get;
            set;
        }

        [JsonPropertyName("paths")]
        public object Paths
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Info block of the description: title, version and description strings, plus a contact object
    /// kept as raw JSON.
    /// </summary>
    public class InfoTag
    {
        [JsonPropertyName("contact")]
        public object Contact
        {
            get;
            set;
        }

        [JsonPropertyName("title")]
        public string Title
        {
            get;
            set;
        }

        [JsonPropertyName("version")]
        public string Version
        {
            get;
            set;
        }

        [JsonPropertyName("description")]
        public string Description
        {
            get;
            set;
        }

    }
}
