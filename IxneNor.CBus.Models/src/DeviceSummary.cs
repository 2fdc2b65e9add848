/*
 * A plain data holder for a device row: tag, address, up to four application addresses, part and
 * device names, unit type, catalog and serial numbers, firmware version, device group and an
 * output-channel flag.
 */
namespace IxneNor.CBus.Models
{
    public class DeviceSummary
    {
        public string TagName { get; set; }
        public int Address { get; set; } = 0;
        /// <summary>
        /// The four application address slots default to 255, while Address defaults to 0.
        /// </summary>
        public int ApplicationAddress1 { get; set; } = 255;
        public int ApplicationAddress2 { get; set; } = 255;
        public int ApplicationAddress3 { get; set; } = 255;
        public int ApplicationAddress4 { get; set; } = 255;
        public string PartName { get; set; }
        public string DeviceName { get; set; }

        public string UnitType { get; set; }

        public string CatalogNumber { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string DeviceGroupId { get; set; }
        public bool HasOutputChannel { get; set; }
    }
}
