/*
 * Maps the root CBusUnits XML element for XmlSerializer: the list of units, the Calculator limits,
 * and header fields for file version, author, status and approval date.
 */
using System.Xml.Serialization;

namespace IxneNor.CBus.Models
{
    [XmlRoot(ElementName = "CBusUnits")]
    public class CBusCatalog
    {
        /// <summary>
        /// Each device appears as a Unit element inside a Units wrapper and is read into a
        /// CatalogDevice.
        /// </summary>
        [XmlArray("Units")]
        [XmlArrayItem("Unit")]
        public List<CatalogDevice> CatalogDevices;

        [XmlElement(ElementName = "Calculator")]
        public Calculator Calculator;

        [XmlElement(ElementName = "FileVersion")]
        public double FileVersion;
        [XmlElement(ElementName = "Author")]
        public string Author;
        [XmlElement(ElementName = "Status")]
        public string Status;
        [XmlElement(ElementName = "ApprovalDate")]
        public string ApprovalDate;
    }
}
