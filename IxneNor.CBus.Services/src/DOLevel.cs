/*
 * Leaf level under a group, with an OID written only to XML and an address written to both
 * formats.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services;

public record DOLevel : INodeDataObject
{
	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	[XmlElement("Address")]
	[JsonPropertyName("Address")]
	public int Address { get; set; }
}
