/*
 * Top project node, holding a name, an OID written only to XML, and the list of networks that
 * every lower node hangs from.
 */
using IxneNor.CBus.Models;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services;

public record DOProject : INodeDataObject
{
	[XmlElement("Name")]
	[JsonPropertyName("Name")]
	public string Name { get; set; }

	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	/// <summary>
	/// The property is omitted from JSON when it is null.
	/// </summary>
	[XmlArray("Networks")]
	[XmlArrayItem("Network")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DONetwork[] Networks { get; set; }
}
