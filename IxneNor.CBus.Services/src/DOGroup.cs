/*
 * Group node under an application, holding its levels. Its OID is written to XML and left out of
 * JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services;

public record DOGroup : INodeDataObject
{
	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	[XmlElement("Address")]
	[JsonPropertyName("Address")]
	public int Address { get; set; }

	/// <summary>
	/// XML nests these as Levels/Level elements, and JSON omits the property only when it is null.
	/// </summary>
	[XmlArray("Levels")]
	[XmlArrayItem("Level")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOLevel[] Levels { get; set; }
}
