/*
 * Maps one firmware Revision element (unit type, minimum and maximum versions, spec and class
 * names, and internal and default flags) and gives it value equality over all seven fields.
 */
using System.Xml.Serialization;

namespace IxneNor.CBus.Models
{
    [XmlRoot(ElementName = "Revision")]
    public class Revision : IEquatable<Revision>
    {
        [XmlElement(ElementName = "UnitType")]
        public string UnitType;

        [XmlElement(ElementName = "MinVersion")]
        public string MinVersion;

        [XmlElement(ElementName = "MaxVersion")]
        public string MaxVersion;

        [XmlElement(ElementName = "UnitSpecName")]
        public string UnitSpecName;

        [XmlElement(ElementName = "ClassName")]
        public string ClassName;

        [XmlElement(ElementName = "IsInternal")]
        public bool IsInternal;
        
        [XmlElement(ElementName = "IsDefault")]
        public bool IsDefault;

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so a subclass instance never equals a base
            // Revision.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as Revision);
        }

        public bool Equals(Revision? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String fields are compared ordinally, with null equal only to null. CatalogDevice's
            // IsDefault lookup and its equality both rely on these fields.
            return other != null && UnitType == other.UnitType && MinVersion == other.MinVersion && MaxVersion == other.MaxVersion && UnitSpecName == other.UnitSpecName && ClassName == other.ClassName && IsInternal == other.IsInternal && IsDefault == other.IsDefault;
        }

        public override int GetHashCode()
        {
            // Combines the same seven fields that Equals compares, so equal revisions always hash
            // alike; the result differs between process runs.
            return HashCode.Combine(UnitType, MinVersion, MaxVersion, UnitSpecName, ClassName, IsInternal, IsDefault);
        }
    }
}
