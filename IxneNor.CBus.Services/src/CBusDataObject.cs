/*
 * Root record that XmlSerializer reads and writes as a CBusToolkitCopySource element, and that
 * System.Text.Json handles too, wrapping one project tree with its node type.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace IxneNor.CBus.Services;

using IxneNor.CBus.Models;

[XmlRoot("CBusToolkitCopySource")]
public record CBusDataObject
{
	[XmlElement("Project")]
	[JsonPropertyName("Project")]
	public DOProject Project { get; set; }
	/// <summary>
	/// The converter writes the enum as its member name, not a number, in JSON only.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public CBusNodeType NodeType { get; set; }
}
