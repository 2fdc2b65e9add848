/*
 * Application node in the copy tree, holding its groups and devices. OID is carried only in XML,
 * while the address appears in both formats.
 */
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Services;

public record DOApplication : INodeDataObject
{
	[XmlElement("OID")]
	[JsonIgnore]
	public string OID { get; set; }

	[XmlElement("Address")]
	[JsonPropertyName("Address")]
	public int Address { get; set; }

	/// <summary>
	/// XmlArray with XmlArrayItem nests items as Groups/Group elements, and JSON leaves the
	/// property out when the array is null.
	/// </summary>
	[XmlArray("Groups")]
	[XmlArrayItem("Group")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DOGroup[] Groups { get; set; }

	[XmlArray("Devices")]
	[XmlArrayItem("Device")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DODevice[] Devices { get; set; }
}
