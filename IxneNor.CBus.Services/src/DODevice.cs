/*
 * Device node holding an address and its channels. Its OID is written to XML and left out of JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services;

public record DODevice : INodeDataObject
{
	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	[XmlElement("Address")]
	[JsonPropertyName("Address")]
	public int Address { get; set; }

	/// <summary>
	/// Only a null array is skipped in JSON, so an empty array is still written as [].
	/// </summary>
	[XmlArray("Channels")]
	[XmlArrayItem("Channel")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOChannel[] Channels { get; set; }
}
