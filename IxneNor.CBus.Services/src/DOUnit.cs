/*
 * Node record with an integer Address written by both serializers, and an OID that JSON output
 * skips.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services
{
    public record DOUnit : INodeDataObject
    {
        [JsonIgnore]
        [XmlElement("OID")]
        public string OID { get; set; }

        [XmlElement("Address")]
        [JsonPropertyName("Address")]
        public int Address { get; set; }
    }
}
