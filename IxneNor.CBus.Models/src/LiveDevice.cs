using ReactiveUI;
using System.Linq;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Manages the data returned from the Universal PC Interface about a 'device' on the C-Gate network. A 'device' could be a bridge, a light switch or a micro server etc.
    /// </summary>
    public class LiveDevice : BaseModel
    {
        #region Properties

        /// <summary>
        /// Gets the unique identifier (unit number) of this device. It is the address relative to the CBus network. (DOES NOT INCLUDE ANY NETWORK OR APPLICATION BITS)
        /// </summary>
        public int Address
        {
            get { return address; }
            // Every setter in this class uses RaiseAndSetIfChanged, so observers are notified only
            // when a value actually changes.
            set { this.RaiseAndSetIfChanged(ref address, value); }
        }
        private int address;

        /// <summary>
        /// Gets the ASCII serial number of the device.
        /// </summary>
        public string Serial
        {
            get { return serial; }
            set { this.RaiseAndSetIfChanged(ref serial, value); }
        }
        /// <summary>
        /// String properties start empty rather than null, so a fresh instance can be bound or
        /// compared without null checks. The setters do not stop a null being assigned.
        /// </summary>
        private string serial = string.Empty;

        /// <summary>
        /// Gets the type of unit. A descriptive string that should match the UNITTYPE parameter from the SETUP dialog.
        /// </summary>
        public string UnitType
        {
            get { return unittype; }
            set { this.RaiseAndSetIfChanged(ref unittype, value); }
        }
        private string unittype = string.Empty;

        /// <summary>
        /// Gets the user defined description of this device. A text string of up to 255 characters.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }
        private string description = string.Empty;

        /// <summary>
        /// Gets the catalog number of the device, formatted into saf-t-net form as best as we can know...
        /// </summary>
        public string CatalogNumber
        {
            get { return catalognumber; }
            set { this.RaiseAndSetIfChanged(ref catalognumber, value); }
        }
        private string catalognumber = string.Empty;

        /// <summary>
        /// Gets the firmware version of the device.
        /// </summary>
        public string FirmwareVersion
        {
            get { return firmwareversion; }
            set { this.RaiseAndSetIfChanged(ref firmwareversion, value); }
        }
        private string firmwareversion = string.Empty;

        /// <summary>
        /// Gets the part name of this device. (Alias for unit type).
        /// </summary>
        public string PartName
        {
            get { return partname; }
            set { this.RaiseAndSetIfChanged(ref partname, value); }
        }
        private string partname = string.Empty;

        /// <summary>
        /// Gets the net voltage of the device.
        /// </summary>
        public string NetVoltage
        {
            get { return netvoltage; }
            set { this.RaiseAndSetIfChanged(ref netvoltage, value); }
        }
        private string netvoltage = string.Empty;

        /// <summary>
        /// True if any device unit function is set to use its inbuilt power supply - not providing power to the bus. If this value is false, then the device provides power to the bus.
        /// </summary>
        public bool InbuiltPowerSupplyEnabled
        {
            get { return inbuiltPowerSupplyenabled; }
            set { this.RaiseAndSetIfChanged(ref inbuiltPowerSupplyenabled, value); }
        }
        private bool inbuiltPowerSupplyenabled = false;

        /// <summary>
        /// Application address 1 of the device. Unit locations do not have programmable application addresses, they are always set to OFF (255). Exceptions are range extender units that have a programmable address. 
        /// </summary>
        public int ApplicationAddress1
        {
            get { return applicationaddress1; }
            set { this.RaiseAndSetIfChanged(ref applicationaddress1, value); }
        }
        /// <summary>
        /// All four application addresses start at 255 until scan data sets them. The setters
        /// accept any int without a range check.
        /// </summary>
        private int applicationaddress1 = 255;

        /// <summary>
        /// Application address 2 of the device. Unit locations do not have programmable application addresses, they are always set to OFF (255). Exceptions are range extender units that have a programmable address.
        /// </summary>
        public int ApplicationAddress2
        {
            get { return applicationaddress2; }
            set { this.RaiseAndSetIfChanged(ref applicationaddress2, value); }
        }
        private int applicationaddress2 = 255;

        /// <summary>
        /// Application address 3 of the device. Unit locations do not have programmable application addresses, they are always set to OFF (255). Exceptions are range extender units that have a programmable address.
        /// </summary>
        public int ApplicationAddress3
        {
            get { return applicationaddress3; }
            set { this.RaiseAndSetIfChanged(ref applicationaddress3, value); }
        }
        private int applicationaddress3 = 255;

        /// <summary>
        /// Application address 4 of the device. Unit locations do not have programmable application addresses, they are always set to OFF (255). Exceptions are range extender units that have a programmable address.
        /// </summary>
        public int ApplicationAddress4
        {
            get { return applicationaddress4; }
            set { this.RaiseAndSetIfChanged(ref applicationaddress4, value); }
        }
        private int applicationaddress4 = 255;

                            
        /// <summary>
        /// for duplicate address unit highlight the ror
        /// </summary>
        public bool IsDuplicateAddress
        {
            get { return isduplicateaddress; }
            set { this.RaiseAndSetIfChanged(ref isduplicateaddress, value); }
        }
        /// <summary>
        /// Starts false, and nothing in this class compares addresses. The flag holds whatever the
        /// scanning code assigns.
        /// </summary>
        private bool isduplicateaddress = false;

        /// <summary>
        /// Whether this device data is read while scanning
        /// </summary>
        public bool IsScanComplete
        {
            get { return isscancomplete; }
            set { this.RaiseAndSetIfChanged(ref isscancomplete, value); }
        }
        /// <summary>
        /// IsScanComplete and ScanStage are independent, so setting one does not change the other.
        /// </summary>
        private bool isscancomplete;

        #endregion

        /// <summary>
        /// To store the current scan state of the device during the scan
        /// </summary>
        public DeviceScanStage ScanStage
        {
            get { return scanstage; }
            set { this.RaiseAndSetIfChanged(ref scanstage, value); }
        }
        /// <summary>
        /// Holds the enum's default value until the scan assigns a stage.
        /// </summary>
        private DeviceScanStage scanstage;
    }
}
