/*
 * Network node holding applications, units and unit groups. OID goes to XML only, and NetworkType
 * is written by neither serializer.
 */
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services;

using IxneNor.CBus.Models;

public record DONetwork : INodeDataObject
{
	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	[XmlElement("Address")]
	[JsonPropertyName("Address")]
	public int Address { get; set; }

	/// <summary>
	/// Both serializers ignore this property, so it keeps its value only in memory and reads back
	/// as the enum default after deserializing.
	/// </summary>
	[XmlIgnore]
	[JsonIgnore]
	public CreateNetworkType NetworkType { get; set; }

	/// <summary>
	/// Each null array here is left out of JSON output, and XML wraps each list in a plural element
	/// with one child element per item.
	/// </summary>
	[XmlArray("Applications")]
	[XmlArrayItem("Application")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOApplication[] Applications { get; set; }

	[XmlArray("Units")]
	[XmlArrayItem("Unit")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOUnit[] Units { get; set; }

	[XmlArray("UnitGroups")]
	[XmlArrayItem("UnitGroup")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOUnitGroup[] UnitGroups { get; set; }
}
