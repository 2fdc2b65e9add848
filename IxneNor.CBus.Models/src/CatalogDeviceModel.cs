/*
 * Copies display fields from a CatalogDevice into a flat object, builds a display string, and
 * takes the device's hash code as Identifier.
 */
namespace IxneNor.CBus.Models
{
    public class CatalogDeviceModel
    {
        public CatalogDeviceModel(CatalogDevice unit)
        {
            CatalogNumber = unit.CatalogNumber;
            UnitType = unit.UnitType;
            Category = unit.Category;
            Description = unit.Description;
            // This refers to the same list as the unit, so changes through either are seen by
            // both.
            FirmwareVersions = unit.FirmwareRevisions;
            // Example: catalog number "A", unit type "B" and description "C" give "A  [B,  C ]".
            Display = $"{CatalogNumber}{"  ["}{UnitType}{",  "}{Description}{" ]"}";
            // HashCode uses a per-process random seed, so Identifier is only meaningful within one
            // run and can collide between different devices.
            Identifier = unit.GetHashCode();
        }

        public string CatalogNumber { get; }

        public string UnitType { get; }

        public string Category { get; }

        public string Description { get; }

        public List<Revision> FirmwareVersions { get; set; }

        public string Display { get; set; }

        public int Identifier { get; }
    }
}
