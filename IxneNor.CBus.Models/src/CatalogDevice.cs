/*
 * Maps one Unit element of the catalog XML and derives category, visibility and default-firmware
 * details from its fields. UnitTitle is read as semicolon-separated settings: the Category= entry
 * gives the category text, which is split on '-' into main and sub parts, and HideInCatalog=true
 * hides the unit. The default firmware is the first revision flagged IsDefault, and it supplies
 * UnitType and FirmwareVersion. Equality and hashing cover all fifteen serialized fields.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace IxneNor.CBus.Models
{
    [XmlRoot(ElementName = "Unit")]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]

    public class CatalogDevice : IEquatable<CatalogDevice>
    {
        [XmlElement(ElementName = "UnitTitle")]
        public string UnitTitle;

        [XmlElement(ElementName = "Description")]
        public string Description;

        [XmlElement(ElementName = "CatalogNumber")]
        public string CatalogNumber;

        [XmlElement(ElementName = "AlternativeCatalogNumbers")]
        public string AlternativeCatalogNumbers;

        [XmlArray("FirmwareRevisions")]
        [XmlArrayItem("Revision")]
        public List<Revision> FirmwareRevisions;

        [XmlElement(ElementName = "InputCount")]
        public int InputCount;

        [XmlElement(ElementName = "OutputCount")]
        public int OutputCount;

        [XmlElement(ElementName = "GroupCount")]
        public int GroupCount;

        [XmlElement(ElementName = "Impedance")]
        public int Impedance;

        [XmlElement(ElementName = "HasClock")]
        public bool HasClock;

        [XmlElement(ElementName = "HasBurden")]
        public bool HasBurden;

        [XmlElement(ElementName = "CurrentDrawn")]
        public int CurrentDrawn;

        [XmlElement(ElementName = "CurrentSupplied")]
        public int CurrentSupplied;

        [XmlElement(ElementName = "IsAddressable")]
        public bool IsAddressable;

        [XmlElement(ElementName = "HasJumpers")]
        public bool HasJumpers;

        /// <summary>
        /// Example: UnitTitle "Name=X;Category=Lighting - Dimmers" gives the segment
        /// "Category=Lighting - Dimmers", and dropping its first nine characters leaves "Lighting -
        /// Dimmers". Single throws if no segment, or more than one, contains the key, and a null
        /// UnitTitle throws as well.
        /// </summary>
        [XmlIgnore]
        public string Category =>
            new string(UnitTitle.Split(";")
            .Single(o => o.Contains("Category=", StringComparison.OrdinalIgnoreCase))
            .Skip("Category=".Length)
            .ToArray());

        /// <summary>
        /// "Lighting - Dimmers" gives "Lighting" here and "Dimmers" below. With no dash, both parts
        /// equal the whole category; with several dashes, only the first and last pieces are kept.
        /// </summary>
        [XmlIgnore]
        public string MainCategory =>
            Category.Split("-").First().Trim();

        [XmlIgnore]
        public string SubCategory =>
            Category.Split("-").Last().Trim();

        /// <summary>
        /// The text is matched anywhere in UnitTitle and ignores case.
        /// </summary>
        [XmlIgnore]
        public bool HideInCatalog => UnitTitle.Contains("HideInCatalog=true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null FirmwareRevisions, or a list with no default entry, gives null, and UnitType and
        /// FirmwareVersion then fall back to an empty string.
        /// </summary>
        [XmlIgnore]
        public Revision DefaultFirmware => FirmwareRevisions?.FirstOrDefault(o => o.IsDefault);

        [XmlIgnore]
        public string UnitType => DefaultFirmware?.UnitType ?? string.Empty;

        [XmlIgnore]
        public string FirmwareVersion => DefaultFirmware?.MinVersion ?? string.Empty;

        [XmlIgnore]
        private string DebuggerDisplay => $"{CatalogNumber} {Environment.NewLine} {Description}";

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
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as CatalogDevice);
        }

        public bool Equals(CatalogDevice? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Strings are compared ordinally, and FirmwareRevisions uses List's default equality,
            // which is by reference. Two devices with separately built revision lists are
            // therefore unequal unless both lists are null.
            return other != null && UnitTitle == other.UnitTitle && Description == other.Description && CatalogNumber == other.CatalogNumber && AlternativeCatalogNumbers == other.AlternativeCatalogNumbers && EqualityComparer<List<Revision>>.Default.Equals(FirmwareRevisions, other.FirmwareRevisions) && InputCount == other.InputCount && OutputCount == other.OutputCount && GroupCount == other.GroupCount && Impedance == other.Impedance && HasClock == other.HasClock && HasBurden == other.HasBurden && CurrentDrawn == other.CurrentDrawn && CurrentSupplied == other.CurrentSupplied && IsAddressable == other.IsAddressable && HasJumpers == other.HasJumpers;
        }

        /// <summary>
        /// Hashes the same fields as Equals, including the revision list reference, so equal
        /// devices get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(UnitTitle);
            hash.Add(Description);
            hash.Add(CatalogNumber);
            hash.Add(AlternativeCatalogNumbers);
            hash.Add(FirmwareRevisions);
            hash.Add(InputCount);
            hash.Add(OutputCount);
            hash.Add(GroupCount);
            hash.Add(Impedance);
            hash.Add(HasClock);
            hash.Add(HasBurden);
            hash.Add(CurrentDrawn);
            hash.Add(CurrentSupplied);
            hash.Add(IsAddressable);
            hash.Add(HasJumpers);
            return hash.ToHashCode();
        }
    }
}
