/*
 * Holds the shared constants the property editor uses to recognise C-Bus device types, to label
 * and picture them, to validate typed input and to name device properties, along with a few static
 * lookup lists and helper methods. Unit-type strings feed both the grouping collections
 * (NACDevices, KeyInputUnitDevices, UnitsWithLatestVersions and others) and the IsUnitType
 * predicates, so a new type may need adding in several places. The Get...List and Get...Collection
 * methods build a new selection list on each call for drop-downs, taking their labels from the
 * localised PropertyEditor resources. Static field initialisers run in textual order, and the
 * key-input default dictionary near the end relies on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Binding;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Every member is const or static, so no instance state exists. The class is not declared
    /// static, so it can still be constructed, but that has no effect.
    /// </summary>
    public class DeviceConstants 
    {
        #region DeviceType(for comparing with DeviceType.Type)

        //Network Devices
        public const string _5500SHAC = "5500SHAC";
        /// <summary>
        /// These strings and the one just above are the six network-device types that NACDevices
        /// groups together. The values are compared as whole strings, so "5500NAC" and "LSS5500NAC"
        /// never match each other.
        /// </summary>
        public const string _5500NAC2 = "5500NAC2";
        public const string _5500AC2 = "5500AC2";
        public const string _LSS5500NAC = "LSS5500NAC";
        public const string _LSS5500SHAC = "LSS5500SHAC";
        public const string _5500NAC = "5500NAC";

        // NCC Keypads and Associated devices
        public const string _5082680 = "5082680";
        /// <summary>
        /// Keypad model strings come in families, such as 5082, 5084 and 5086, with 680, GF, J80
        /// and PW variants. The E-prefixed forms exist here only for 680, GF and PW. Each string
        /// also has an image constant further down, keyed by the same suffix.
        /// </summary>
        public const string _5082GF = "5082GF";
        public const string _5082J80 = "5082J80";
        public const string _5082PW = "5082PW";
        public const string _E5082680 = "E5082680";
        public const string _E5082GF = "E5082GF";
        public const string _E5082PW = "E5082PW";

        public const string _5084680 = "5084680";
        public const string _5084GF = "5084GF";
        public const string _5084J80 = "5084J80";
        public const string _5084PW = "5084PW";
        public const string _E5084680 = "E5084680";
        public const string _E5084GF = "E5084GF";
        public const string _E5084PW = "E5084PW";

        public const string _5086680 = "5086680";
        public const string _5086GF = "5086GF";
        public const string _5086J80 = "5086J80";
        public const string _5086PW = "5086PW";
        public const string _E5086680 = "E5086680";
        public const string _E5086GF = "E5086GF";
        public const string _E5086PW = "E5086PW";

        /// <summary>
        /// Each R504x family has ZW and ZB variants plus E-prefixed counterparts. That gives four
        /// strings per family for 5044, 5043, 5042 and 5041.
        /// </summary>
        public const string _R5044ZW = "R5044ZW";
        public const string _R5044ZB = "R5044ZB";
        public const string _ER5044ZW = "ER5044ZW";
        public const string _ER5044ZB = "ER5044ZB";

        public const string _R5043ZW = "R5043ZW";
        public const string _R5043ZB = "R5043ZB";
        public const string _ER5043ZW = "ER5043ZW";
        public const string _ER5043ZB = "ER5043ZB";

        public const string _R5042ZW = "R5042ZW";
        public const string _R5042ZB = "R5042ZB";
        public const string _ER5042ZW = "ER5042ZW";
        public const string _ER5042ZB = "ER5042ZB";

        public const string _R5041ZW = "R5041ZW";
        public const string _R5041ZB = "R5041ZB";
        public const string _ER5041ZW = "ER5041ZW";
        public const string _ER5041ZB = "ER5041ZB";


        /// <summary>
        /// Unit-type identifiers used for exact string comparison. DIMDD8, DIMDD4 and DIMDD4A are
        /// what IsUnitTypeDIMDDX accepts, and DIMDN8, DIMDN4 and DIMDU4 form
        /// UnitsSupportingConvertUnit.
        /// </summary>
        public const string PCINT4 = "PCINT4";
        public const string PCINTU = "PCINTU";
        public const string PC_CNICD = "PC_CNICD";
        public const string PC_NAC = "PC_NAC";
        public const string PC = "PC";
        public const string SYS = "SYS";
        public const string NAC_IP = "NAC_IP";
        public const string SYS_NAC = "SYS_NAC";
        public const string PC_NAC2 = "PC_NAC2";
        public const string SYS_NAC2 = "SYS_NAC2";
        public const string PC_SHAC = "PC_SHAC";
        public const string SYS_SHAC = "SYS_SHAC";
        public const string PC_AC2 = "PC_AC2";
        public const string SYS_AC2 = "SYS_AC2";
        public const string DIMDN8 = "DIMDN8";
        public const string DIMDU4 = "DIMDU4";
        public const string DIMDD8 = "DIMDD8";
        public const string DIMDD4 = "DIMDD4";
        public const string DIMDD4A = "DIMDD4A";
        public const string DIMDN4 = "DIMDN4";
        /// <summary>
        /// These two hold catalogue numbers, not unit-type strings. A comparison against a unit
        /// type such as "DIMDD8" will not match "5508D1D".
        /// </summary>
        public const string DIMDD8_CATALOGUE = "5508D1D";
        public const string DIMDD4_CATALOGUE = "5504D2D";
        public const string SYS_DAL2 = "SYS_DAL2";

        public const string PC_CNIEW = "PC_CNIEW";
        public const string PC_CNICW = "PC_CNICW";
        public const string PC_CNIC = "PC_CNIC";
        public const string PC_CNIE = "PC_CNIE";
        public const string PCLOCAL4 = "PCLOCAL4";
        public const string PCLOCALU = "PCLOCALU";
        /// <summary>
        /// Bridge unit types in N and F forms, for bridges 1 and 2. No list or helper in this class
        /// groups them.
        /// </summary>
        public const string BRIDGE1N = "BRIDGE1N";
        public const string BRIDGE1F = "BRIDGE1F";
        public const string BRIDGE2N = "BRIDGE2N";
        public const string BRIDGE2F = "BRIDGE2F";
        /// <summary>
        /// RELDN16A, RELDN8A and RELDN4A are the three types that IsUnitTypeRelay accepts, and each
        /// has a channel count below. The KEYB and KEYH entries make up KeyInputUnitDevices.
        /// </summary>
        public const string NCCREL16 = "NCCREL16";
        public const string KEYGL5 = "KEYGL5";
        public const string RELDN16A = "RELDN16A";
        public const string RELDN8A = "RELDN8A";
        public const string RELDN4A = "RELDN4A";
        public const string KEYB6A = "KEYB6A";
        public const string KEYB4A = "KEYB4A";
        public const string KEYB2A = "KEYB2A";
        public const string KEYH4A = "KEYH4A";
        public const string KEYH3A = "KEYH3A";
        public const string KEYH2A = "KEYH2A";
        public const string KEYH1A = "KEYH1A";
        #endregion

        /// <summary>
        /// Latest firmware versions are stored as dotted version strings. UnitsWithLatestVersions
        /// maps each listed unit type to one of these constants, so updating a version here updates
        /// the lookup too.
        /// </summary>
        public const string LatestVersionOfDIMDD8 = "1.3.0"; // Latest Firmware Version of the Dimmer
        public const string LatestVersionOfDIMDD4 = "1.3.0"; // Latest Firmware Version of the Dimmer
        public const string LatestVersionOfDali2Gateway = "1.7.0"; //Latest Firmware Version of the SYS-DAL2
        public const string LatestVersionOfKEYGL5 = "1.7.0"; //Latest Firmware Version of the KEYGL5
        /// <summary>
        /// The seven key-input unit types share the same latest version value. Each still has its
        /// own constant, so any one of them can be changed alone.
        /// </summary>
        public const string LatestVersionOfKEYB2A = "1.1.0";
        public const string LatestVersionOfKEYB4A = "1.1.0";
        public const string LatestVersionOfKEYB6A = "1.1.0";
        public const string LatestVersionOfKEYH1A = "1.1.0";
        public const string LatestVersionOfKEYH2A = "1.1.0";
        public const string LatestVersionOfKEYH3A = "1.1.0";
        public const string LatestVersionOfKEYH4A = "1.1.0";
        /// <summary>
        /// Minimum dimmer firmware version for the dimming-mode confirmation. It currently equals
        /// LatestVersionOfDIMDD8 and LatestVersionOfDIMDD4, but it is a separate constant and can
        /// drift from them.
        /// </summary>
        public const string MIN_DIMVERSION_TO_CONFIRM_DIMMINGMODE = "1.3.0";


        /// <summary>
        /// These five addresses are exactly the cases that
        /// GetAutoCreatedEnableLevelNameForEnableGroup names. If an address is added here without a
        /// matching case there, its name comes back empty.
        /// </summary>
        public static readonly int[] AutoCreatedEnableLevelAddresses = { 0, 1, 2, 3, 255 };

        /// <summary>
        /// Both spellings under which a firmware version property may be stored: "Version" and
        /// "FirmwareVersion". This initialiser can refer to those consts even though they are
        /// declared later, because consts are compile-time values and not ordered static fields.
        /// </summary>
        public static string[] FirmwareVersionStringVariants = { Version, FirmwareVersion };

        /// <summary>
        /// A public static mutable list, so any caller can add to or remove from it for the whole
        /// process. A membership check with Contains uses exact, case-sensitive string equality.
        /// </summary>
        public static List<string> NACDevices = new List<string>
        {
            _5500SHAC,
            _5500NAC2,
            _5500AC2,
            _LSS5500NAC,
            _LSS5500SHAC,
            _5500NAC
        };

        /// <summary>
        /// Unit types listed here get the convert-unit option. The set is DIMDN8, DIMDN4 and
        /// DIMDU4.
        /// </summary>
        public static List<string> UnitsSupportingConvertUnit = new List<string>
        {
            DIMDN8,
            DIMDN4,
            DIMDU4
        };

        /// <summary>
        /// The field is readonly, so the array reference cannot be swapped, but its elements can
        /// still be assigned. The seven entries are the KEYB and KEYH key-input types.
        /// </summary>
        public static readonly string[] KeyInputUnitDevices = new string[]
        {
            DeviceConstants.KEYB6A,
            DeviceConstants.KEYB4A,
            DeviceConstants.KEYB2A,
            DeviceConstants.KEYH4A,
            DeviceConstants.KEYH3A,
            DeviceConstants.KEYH2A,
            DeviceConstants.KEYH1A,
        };

        /// <summary>
        /// Only DIMDD4 and DIMDD8 are listed. DIMDD4A, which IsUnitTypeDIMDDX also accepts, is not
        /// in this array.
        /// </summary>
        public static string[] UnitsSupportingLoadProfiles = { DIMDD4, DIMDD8};

        /// <summary>
        /// The dictionary uses the default ordinal string comparer, so keys are case-sensitive. A
        /// repeated key in this initialiser would throw ArgumentException during type
        /// initialisation, and the whole class would then become unusable. Keep every key distinct.
        /// </summary>
        public static IDictionary<string, string> UnitsWithLatestVersions = new Dictionary<string, string>
        {
            {DIMDD4, LatestVersionOfDIMDD4 },
            {DIMDD8, LatestVersionOfDIMDD8 },
            {KEYGL5, LatestVersionOfKEYGL5 },
            {SYS_DAL2, LatestVersionOfDali2Gateway },
            {KEYB2A, LatestVersionOfKEYB2A },
            {KEYB4A, LatestVersionOfKEYB4A },
            {KEYB6A, LatestVersionOfKEYB6A },
            {KEYH1A, LatestVersionOfKEYH1A },
            {KEYH2A, LatestVersionOfKEYH2A },
            {KEYH3A, LatestVersionOfKEYH3A },
            {KEYH4A, LatestVersionOfKEYH4A },
        };

        /// <summary>
        /// Plain static ints, not consts, so they can be reassigned at run time. The values are 16,
        /// 8 and 4 for the three relay types that IsUnitTypeRelay recognises.
        /// </summary>
        public static int RELDN16AChannelCount = 16;
        public static int RELDN8AChannelCount = 8;
        public static int RELDN4AChannelCount = 4;

        #region  DisplayName(Shown on Property Grid)
        /// <summary>
        /// Human-readable names for devices. DefaultCBusDevice_DisplayName is the generic label
        /// among them, not tied to any one unit type.
        /// </summary>
        public const string PCINT4_DisplayName = "DIN Rail PC Interface";
        public const string PCINTU_DisplayName = "DIN Rail USB PC Interface";
        public const string PC_CNICD_DisplayName = "DIN Rail C-Bus Network Interface MK2";
        public const string PC_NAC_DisplayName = "C-Bus Network Automation Controller";
        public const string PC_NAC2_DisplayName = "IxneNor C- Bus Network Automation Controller";
        public const string PC_SHAC_DisplayName = "Wiser for C-Bus Automation Controller";
        public const string PC_AC2_DisplayName = "IxneNor C-Bus Application Contoller";
        public const string DefaultCBusDevice_DisplayName = "C-Bus Device";
        /// <summary>
        /// The constant names pair a unit type with its catalogue number. For example, DIMDD8 pairs
        /// with 5508D1D, which matches DIMDD8_CATALOGUE above.
        /// </summary>
        public const string DIMDD8_5508D1D_DisplayName = "8 Channel 1A DIN Digital Dimmer with switchable C-Bus Power Supply";
        public const string DIMDD4_5504D2D_DisplayName = "4 Channel 2A DIN Digital Dimmer with switchable C-Bus Power Supply";
        public const string DIMDN8_5508D1A_DisplayName = "DIN Rail 8 Channel Dimmer, 1A per Channel";
        public const string NCCREL16_DisplayName = "16 Channel NCC relay";
        public const string RELDN16A_DisplayName = "DIN Rail Voltage Free Relay, 16 Channel, 16A, Switchable C-Bus Power Supply";
        public const string RELDN8A_DisplayName = "DIN Rail Voltage Free Relay, 8 Channel, 8A, Switchable C-Bus Power Supply";
        public const string RELDN4A_DisplayName = "DIN Rail Voltage Free Relay, 4 Channel, 4A, Switchable C-Bus Power Supply";
        public const string NCC_KEYB6A_DisplayName = "6 Key IxneNor C-Bus Saturn Wall Plates";
        public const string NCC_KEYB4A_DisplayName = "4 Key IxneNor C-Bus Saturn Wall Plates";
        public const string NCC_KEYB2A_DisplayName = "2 Key IxneNor C-Bus Saturn Wall Plates";
        public const string NCC_KEYH4A_DisplayName = "4 Key IxneNor C-Bus Saturn ZEN Wall Plates";
        public const string NCC_KEYH3A_DisplayName = "3 Key IxneNor C-Bus Saturn ZEN Wall Plates";
        public const string NCC_KEYH2A_DisplayName = "2 Key IxneNor C-Bus Saturn ZEN Wall Plates";
        public const string NCC_KEYH1A_DisplayName = "1 Key IxneNor C-Bus Saturn ZEN Wall Plates";
        public const string PC_WISER_DisplayName = "Wiser MKII C-Bus Network Interface";
        public const string PC_BRIDGE_DisplayName = "Network Bridge DIN rail";
        #endregion
        #region ImageSource
        /// <summary>
        /// Image file names only, with no path. Several constants point at the same file:
        /// AC2_5500AC2_HD and NAC_LSS5500NAC_HD share one name, and NAC2 and the LSS5500SHAC entry
        /// share another. Renaming one of those files therefore affects each constant that uses it.
        /// </summary>
        public const string PCINT4_ImageSource = "5500PC.png";
        public const string PCINTU_ImageSource = "5500PCU.png";
        public const string PC_CNICD_ImageSource = "5500CN2.png";
        public const string NAC_LSS5500NAC_HD_ImageSource = "LSS5500NAC_HD.png";
        public const string AC2_5500AC2_HD_ImageSource = "LSS5500NAC_HD.png";
        public const string NAC_5500NAC_HD_ImageSource = "5500NAC_hd.png";
        public const string SHAC_5500SHAC_ImageSource = "5500SHAC_hd.png";
        public const string NAC2_5500NAC2_HD_ImageSource = "LSS5500SHAC_HD.png";
        public const string SHAC_LSS5500SHAC_HD_PC_ImageSource = "LSS5500SHAC_HD.png";
        public const string DIMDD8_ImageSource = "DIMDD8_front.png";
        public const string L5508D1A_ImageSource = "L5508D1A.png";
        public const string NCC_KEY_5082680_ImageSource = "5082NL-680.png";
        public const string NCC_KEY_5082GF_ImageSource = "5082NL-GF.png";
        public const string NCC_KEY_5082J80_ImageSource = "5082NL-J80.png";
        public const string NCC_KEY_5082PW_ImageSource = "5082NL-PW.png";
        public const string NCC_KEY_E5082680_ImageSource = "E5082NL-680.png";
        public const string NCC_KEY_E5082GF_ImageSource = "E5082NL-GF.png";
        public const string NCC_KEY_E5082PW_ImageSource = "E5082NL-GF.png";
        public const string NCC_KEY_5084680_ImageSource = "5084NL-680.png";
        public const string NCC_KEY_5084GF_ImageSource = "5084NL-GF.png";
        public const string NCC_KEY_5084J80_ImageSource = "5084NL-J80.png";
        public const string NCC_KEY_5084PW_ImageSource = "5084NL-PW.png";
        public const string NCC_KEY_E5084680_ImageSource = "E5084NL-680.png";
        public const string NCC_KEY_E5084GF_ImageSource = "E5084NL-GF.png";
        public const string NCC_KEY_E5084PW_ImageSource = "E5084DL-PW.png";
        public const string NCC_KEY_5086680_ImageSource = "5086NL-680.png";
        public const string NCC_KEY_5086GF_ImageSource = "5086NL-GF.png";
        public const string NCC_KEY_5086J80_ImageSource = "5086NL-J80.png";
        public const string NCC_KEY_5086PW_ImageSource = "5086NL-PW.png";
        public const string NCC_KEY_E5086680_ImageSource = "E5086NL-680.png";
        public const string NCC_KEY_E5086GF_ImageSource = "E5086NL-GF.png";
        public const string NCC_KEY_E5086PW_ImageSource = "E5086NL-GF.png";
        public const string NCC_KEY_R5044ZW_ImageSource = "R5044NL-ZW.png";
        public const string NCC_KEY_R5044ZB_ImageSource = "R5044NL-ZB.png";
        public const string NCC_KEY_ER5044ZW_ImageSource = "ER5044NL-ZW.png";
        public const string NCC_KEY_ER5044ZB_ImageSource = "ER5044NL-ZB.png";
        public const string NCC_KEY_R5043ZW_ImageSource = "R5043NL-ZW.png";
        public const string NCC_KEY_R5043ZB_ImageSource = "R5043NL-ZB.png";
        public const string NCC_KEY_ER5043ZW_ImageSource = "ER5043NL-ZW.png";
        public const string NCC_KEY_ER5043ZB_ImageSource = "ER5043NL-ZB.png";
        public const string NCC_KEY_R5042ZW_ImageSource = "R5042NL-ZW.png";
        public const string NCC_KEY_R5042ZB_ImageSource = "R5042NL-ZB.png";
        public const string NCC_KEY_ER5042ZW_ImageSource = "ER5042NL-ZW.png";
        public const string NCC_KEY_ER5042ZB_ImageSource = "ER5042NL-ZB.png";
        public const string NCC_KEY_R5041ZW_ImageSource = "R5041NL-ZW.png";
        public const string NCC_KEY_R5041ZB_ImageSource = "R5041NL-ZB.png";
        public const string NCC_KEY_ER5041ZW_ImageSource = "ER5041NL-ZW.png";
        public const string NCC_KEY_ER5041ZB_ImageSource = "ER5041NL-ZB.png";
        #endregion
        #region Patterns
        //Pattern For Property Editor Window

        public const string AlphaNumericPatternPE = @"^[a-zA-Z0-9\s\!\@\#\$\%\^\&\*\(\)_\+\[\]\;]+$";
        /// <summary>
        /// Anchored with ^ and $, and + requires at least one character, so an empty string fails.
        /// This channel-name pattern drops # from the device-name set. For example, "Room #1"
        /// matches AlphaNumericPatternPE but not this one, while "Room_1" matches both.
        /// </summary>
        public const string AlphaNumericPatternChannelNamePE = @"^[a-zA-Z0-9\s\!\@\$\%\^\&\*\(\)_\+\[\]\;]+$";
         //# Not Allowed (Device Name)

        public const string AlphaNumericIPPatternPE = @"^[a-zA-Z0-9\s\!\@\#\$\%\.\-\^\&\*\(\)_\+\[\]\;]+$"; // Space bar, Hash Allowed
        /// <summary>
        /// Character limits for tag names, part names, IP address text and notes. The values are
        /// 32, 8, 64 and 255.
        /// </summary>
        public const int MaxTagNameLength = 32;
        public const int MaxPartNameLength = 8;
        public const int MaxIPaddressLength = 64;
        public const int MaxNoteLength = 255;

        /// <summary>
        /// The value is larger than int.MaxValue (2147483647), so it cannot be held in an int. A
        /// double represents this whole number exactly.
        /// </summary>
        public const double MaxSerialNumber = 10485754094;
        public const int SerialNumberLength = 12;
        public const double MaxSerialNumberLastValue = 4095;
        /// <summary>
        /// Default port number, kept as an int.
        /// </summary>
        public const int DefaultPort = 10001;
        /// <summary>
        /// Matches each run of non-digit characters. For "12-3a4" the matches are "-" and "a", so
        /// replacing them with nothing leaves "1234".
        /// </summary>
        public const string NotNumericTextRegex = @"[^0-9]+";
        #endregion
        #region Property Names
        /// <summary>
        /// Property-name keys. The string value, not the C# constant name, is what gets matched,
        /// and values are case-sensitive.
        /// </summary>
        public const string Oid = "OID";
        public const string TagName = "TagName";
        public const string DeviceName = "DeviceName";
        public const string Name = "Name";
        public const string Device_Name = "Device Name";
        public const string Description = "Description";
        public const string CatalogNumber = "CatalogNumber";
        public const string Type = "Type";
        /// <summary>
        /// Version and FirmwareVersion are the two entries of FirmwareVersionStringVariants.
        /// </summary>
        public const string Version = "Version";
        public const string UnitType = "UnitType";
        public const string NetVoltage = "NetVoltage";

        public const string Address = "Address";
        public const string FirmwareVersion = "FirmwareVersion";
        public const string UnitName = "UnitName";
        public const string PartName = "PartName";
        public const string SerialNumber = "SerialNumber";
        public const string Project = "Project";
        public const string ProjectName = "ProjectName";

        public const string Voltage = "Voltage";
        public const string BurdenEnabled = "BurdenEnabled";
        public const string Burden = "Burden";
        public const string ClockGenActive = "ClockGenActive";
        public const string ClockGenEnable = "ClockGenEnable";
        /// <summary>
        /// The value "HardwareBurdenMarker" differs from the constant's name. Code searching for
        /// the property must use the value.
        /// </summary>
        public const string NetworkHardwareBurdenPpAttribute = "HardwareBurdenMarker";
        public const string SwitchablePowerSupplyEnabled = "SwitchablePowerSupplyEnabled";


        public const string IpAddress = "IpAddress";
        public const string USBIPAddress = "USBIPAddress";
        /// <summary>
        /// Default USB IP address text, kept next to the USBIPAddress property key it goes with.
        /// </summary>
        public const string USBIPAddressDefaultValue = "192.168.254.10";
        public const string MacAddress = "MacAddress";
        public const string Application = "Application";
        public const string AreaGroupAddress = "AreaGroupAddress";
        public const string GroupAddress = "GroupAddress";
        public const string MinDimmingLevel = "MinDimmingLevel";
        public const string MaxDimmingLevel = "MaxDimmingLevel";
        public const string DeviceID = "DeviceID";

        #region NCC Keypad Features.

       
        
        #region Plus Keypad Features  

        /// <summary>
        /// Measurement, error-reporting, temperature, humidity and indicator property keys for Plus
        /// keypads. Temperature and humidity each have high and low alarms, each with a set
        /// threshold, a clear threshold, an alarm group and an enable group with a restore level.
        /// </summary>
        public const string MeasurementRequestTriggerGroup = "MeasurementRequestTriggerGroup";
        public const string MeasurementClearTriggerGroup = "MeasurementClearTriggerGroup";
        public const string MeasurementRegularBroadcastInterval = "MeasurementRegularBroadcastInterval";
        public const string MeasurementRegularBroadcastOptLampHrs = "MeasurementRegularBroadcastOptLampHrs";
        public const string MeasurementRegularBroadcastOptChTemp = "MeasurementRegularBroadcastOptChTemp";
        public const string MeasurementRegularBroadcastOptPowerSupplyCurrent = "MeasurementRegularBroadcastOptPowerSupplyCurrent";
        public const string MeasurementRegularBroadcastOptCBusVolt = "MeasurementRegularBroadcastOptCBusVolt";
        public const string MeasurementRegularBroadcastOptUnitTemp = "MeasurementRegularBroadcastOptUnitTemp";
        public const string NetworkPathForErrorReportsAndMeasurements = "NetworkPathForErrorReportsAndMeasurements";
        public const string ApplicationConnectEnabled = "ApplicationConnectEnabled";
        public const string BridgeAddress = "BridgeAddress";
        public const string BridgeCount = "BridgeCount";
        public const string ErrorReportingEnableGroup = "ErrorReportingEnableGroup";
        public const string ErrorReportingEnableLevel = "ErrorReportingEnableLevel";
        public const string ErrorReportingEnable = "ErrorReportingEnable";
        public const string ErrorReportingRegularReportInterval = "ErrorReportingRegularReportInterval";
        public const string ErrorReportingTriggerGroup = "ErrorReportingTriggerGroup";
        public const string ErrorReportingResendActionSelector = "ErrorReportingResendActionSelector";
        public const string TemperatureBroadcastInterval = "TemperatureBroadcastInterval";
        public const string TemperatureBroadcastOnChangeThreshold = "TemperatureBroadcastOnChangeThreshold";
        public const string TemperatureOffset = "TemperatureOffset";
        public const string TemperatureStabilisationDelay = "TemperatureStabilisationDelay";
        public const string HumidityBroadcastInterval = "HumidityBroadcastInterval";
        public const string HumidityBroadcastOnChangeThreshold = "HumidityBroadcastOnChangeThreshold";
        /// <summary>
        /// Feature flags are stored with a "Feature" prefix. EnableHighTemperatureAlarm therefore
        /// matches "FeatureEnableHighTemperatureAlarm", not "EnableHighTemperatureAlarm".
        /// </summary>
        public const string EnableHighTemperatureAlarm = "FeatureEnableHighTemperatureAlarm";
        /// <summary>
        /// The value is the long "ControlGroupOptionsApplicationIndexFor..." form.
        /// IndicatorControlGroupAppIndex and CorridorLinkingGroupAppIndex follow the same pattern.
        /// </summary>
        public const string SensorAlarmGroupAppIndex = "ControlGroupOptionsApplicationIndexForSensorAlarmGroups";
        public const string HighTemperatureAlarmGroup = "HighTemperatureAlarmGroup";
        public const string EnableLowTemperatureAlarm = "FeatureEnableLowTemperatureAlarm";
        public const string LowTemperatureAlarmGroup = "LowTemperatureAlarmGroup";
        public const string HighTemperatureAlarmSetThreshold = "HighTemperatureAlarmSetThreshold";
        public const string HighTemperatureAlarmClearThreshold = "HighTemperatureAlarmClearThreshold";
        public const string LowTemperatureAlarmSetThreshold = "LowTemperatureAlarmSetThreshold";
        public const string LowTemperatureAlarmClearThreshold = "LowTemperatureAlarmClearThreshold";
        public const string EnableHighHumidityAlarm = "FeatureEnableHighHumidityAlarm";
        public const string HighHumidityAlarmGroup = "HighHumidityAlarmGroup";
        public const string HighHumidityAlarmSetThreshold = "HighHumidityAlarmSetThreshold";
        public const string HighHumidityAlarmClearThreshold = "HighHumidityAlarmClearThreshold";
        public const string EnableLowHumidityAlarm = "FeatureEnableLowHumidityAlarm";
        public const string LowHumidityAlarmGroup = "LowHumidityAlarmGroup";
        public const string LowHumidityAlarmSetThreshold = "LowHumidityAlarmSetThreshold";
        public const string LowHumidityAlarmClearThreshold = "LowHumidityAlarmClearThreshold";
        public const string IndicatorActiveBrightnessControlGroup = "IndicatorActiveBrightnessControlGroup";
        public const string IndicatorIdleBrightnessControlGroup = "IndicatorIdleBrightnessControlGroup";
        public const string IndicatorActiveBrightness = "IndicatorActiveBrightness";
        /// <summary>
        /// The constant is named Standby, but its value is "IndicatorIdleBrightness". It pairs with
        /// the "IndicatorIdleBrightnessControlGroup" key above.
        /// </summary>
        public const string IndicatorStandbyBrightness = "IndicatorIdleBrightness";
        public const string LowTemperatureAlarmEnableGroupRestoreLevel = "LowTemperatureAlarmEnableGroupRestoreLevel";
        public const string HighTemperatureAlarmEnableGroupRestoreLevel = "HighTemperatureAlarmEnableGroupRestoreLevel";
        public const string LowTemperatureAlarmEnableGroup = "LowTemperatureAlarmEnableGroup";
        public const string HighTemperatureAlarmEnableGroup = "HighTemperatureAlarmEnableGroup";
        public const string LowHumidityAlarmEnableGroupRestoreLevel = "LowHumidityAlarmEnableGroupRestoreLevel";
        public const string HighHumidityAlarmEnableGroupRestoreLevel = "HighHumidityAlarmEnableGroupRestoreLevel";
        public const string LowHumidityAlarmEnableGroup = "LowHumidityAlarmEnableGroup";
        public const string HighHumidityAlarmEnableGroup = "HighHumidityAlarmEnableGroup";

        #endregion

        #region Generic NCC Keypad properties

        /// <summary>
        /// Like the Plus keypad flags, these Enable... constants carry the "Feature" prefix in
        /// their values.
        /// </summary>
        public const string EnableNightlight = "FeatureEnableNightlight";
        public const string EnableIgnoreFirstKeypress = "FeatureEnableIgnoreFirstKeypress";
        public const string EnableLinkedWidgets = "FeatureEnableLinkedWidgets";
        public const string NightlightColour = "NightlightColour";
        public const string UserColourSaturation = "UserColourSaturation";
        public const string UserColourSextant = "UserColourSextant";
        public const string DynamicIndicatorColourControlGroup = "DynamicIndicatorColourControlGroup";
        public const string UserColourAngle = "UserColourAngle";
        public const string NightlightColourControlGroup = "NightlightColourControlGroup";
        public const string IndicatorControlGroupAppIndex = "ControlGroupOptionsApplicationIndexForIndicatorControlGroups";
        public const string ErrorReportingAcknowledgeAllActionSelector = "ErrorReportingAcknowledgeAllActionSelector";
        public const string WBOEnableGroup = "WBOEnableGroup";
        public const string WBOEnable = "WBOEnable";
        public const string WBOEnableGroupRestoreLevel = "WBOEnableGroupRestoreLevel";
        public const string LocalToggleDisable = "LocalToggleDisable";
        public const string DimmerModeChangeDisable = "DimmerModeChangeDisable";
        public const string PowerSupplyToggleDisable = "PowerSupplyToggleDisable";
        public const string CBusPriorityDisable = "CBusPriorityDisable";
        public const string FactoryResetDisable = "FactoryResetDisable";
        public const string DefaultGroupAgent = "DefaultGroupAgent";
        /// <summary>
        /// The value is "NullAgent", which differs from the constant's name.
        /// </summary>
        public const string NullablePreDeploymentAgent = "NullAgent";
        public const string ClockGeneratorToggleDisable = "ClockGeneratorToggleDisable";
        public const string RelayInterlockSwitchingDelay = "RelayInterlockSwitchingDelay";
        public const string CorridorLinkingLinkGroup = "CorridorLinkingLinkGroup";
        public const string CorridorLinkingGroupAppIndex = "ControlGroupOptionsApplicationIndexForCorridorLinkingGroups";
        public const string CorridorLinkingCorridorGroup = "CorridorLinkingCorridorGroup";
        public const string CorridorLinkingOfficeGroup = "CorridorLinkingOfficeGroup";
        public const string CorridorTimer = "CorridorTimer";



        public const string StatusRequestInterval = "StatusRequestInterval";
        /// <summary>
        /// The value is "IdleTimeout", without the Device prefix.
        /// </summary>
        public const string DeviceIdleTimeout = "IdleTimeout";
        /// <summary>
        /// Unlike its neighbours, this is message text, not a property key.
        /// </summary>
        public const string Lock = "Unable to lock network";

       // UI Bindings

        public const string ALL_EVENTS_DISABLED = "All events disabled";
        /// <summary>
        /// Display names for auto-created enable levels.
        /// GetAutoCreatedEnableLevelNameForEnableGroup returns them for addresses 0, 1, 2, 3 and
        /// 255.
        /// </summary>
        public const string ONLY_ON_EVENTS_ENABLED = "Only on events enabled";
        public const string ONLY_OFF_EVENTS_ENABLED = "Only off events enabled";
        public const string ALL_EVENTS_ENABLED= "All events enabled";
        public const string ALL_EVENTS_ENABLED2 = "All events enabled (2)";
        #endregion
        /// <summary>
        /// Widget property keys. The Bucket key ends in a {0} placeholder for an index.
        /// </summary>
        public const string WidgetPropertiesWidgetType = "WidgetPropertiesWidgetType";
        public const string WidgetPropertiesIndicatorOnColour = "WidgetPropertiesIndicatorOnColour";
        public const string WidgetPropertiesIndicatorOffColour = "WidgetPropertiesIndicatorOffColour";
        public const string WidgetRestoreLevels = "WidgetRestoreLevels";
        /// <summary>
        /// Format templates meant for string.Format. For example,
        /// string.Format(WidgetPropertiesSpecificPropertyStructBucketX, 2) gives
        /// "WidgetPropertiesSpecificPropertyStructBucket2".
        /// </summary>
        public const string WidgetPropertiesSpecificPropertyStructBucketX = "WidgetPropertiesSpecificPropertyStructBucket{0}";

        /// <summary>
        /// Per-profile and per-sequence key templates with a {0} index. For example,
        /// ProfileUsedMaskProfileX with 1 gives "ProfileUsedMaskProfile1". SceneCount,
        /// SceneOffsets, SceneBucket, SequenceCount, SequenceOffsets and SequenceBucket are the
        /// keys of KeyInputUnitDefaultPpProperties.
        /// </summary>
        public const string KeyToWidgetAssignmentBitmaskArrayProfileX = "KeyToWidgetAssignmentBitmaskArrayProfile{0}";
        public const string IndicatorAssignmentProfileX = "IndicatorAssignmentProfile{0}";
        public const string ProfileEnableGroup = "ProfileEnableGroup";
        public const string ProfileEnableGroupRestoreLevel = "ProfileEnableGroupRestoreLevel";
        public const string ProfileUsedMaskProfileX = "ProfileUsedMaskProfile{0}";
        public const string SceneCount = "SceneCount";
        public const string SceneOffsets = "SceneOffsets";
        public const string SceneBucket = "SceneBucket";
        public const string SequenceCount = "SequenceCount";
        public const string SequenceOffsets = "SequenceOffsets";
        public const string SequenceBucket = "SequenceBucket";
        public const string SequenceStringsLabelX = "SequenceStringsLabel{0}";
        public const string NccKeyInputCustomFunctionX = "CustomKeyFunction{0}";
        #endregion

        #region Values
        /// <summary>
        /// String forms of zero and one, separate from the int constants below.
        /// </summary>
        public const string Zero = "0";
        public const string One = "1";

        /// <summary>
        /// The level range is 0 to 255, the same span as a byte.
        /// </summary>
        public const int MinLevel = 0;
        public const int MaxLevel = 255;
        /// <summary>
        /// Number bases 16 and 2, usable as the radix argument of Convert.ToInt32(string, int) or
        /// Convert.ToString(int, int).
        /// </summary>
        public const int HexaDecimalBase = 16;
        public const int BinaryBase = 2;

        /// <summary>
        /// Power-on delay bounds in seconds, from 5 up to 1985.
        /// </summary>
        public const int MaxPowerOnDelayInSeconds = 1985;
        public const int MinPowerOnDelayInSeconds = 5;

        /// <summary>
        /// Named integer literals. Each constant equals the number in its name.
        /// </summary>
        public const int NumericOne = 1;
        public const int Two = 2;
        public const int Three = 3;
        public const int Four = 4;
        public const int Five = 5;
        public const int Ten = 10;
        public const int Fourteen = 14;
        public const int Fifteen = 15;
        public const int Sixteen = 16;
        public const int Seventeen = 17;
        public const int Eighteen = 18;
        public const int Ninteen = 19;
        public const int Twenty = 20;
        public const int TwentyOne = 21;
        public const int TwentyTwo= 22;
        public const int TwentyThree = 23;
        public const int TwentyFour = 24;
        public const int TwentyFive = 25;
        public const int TwentySix = 26;
        public const int Thirty = 30;
        public const int Forty = 40;
        public const int Fifty = 50;
        public const int Sixty = 60;
        public const int Seventy = 70;
        public const int Eighty = 80;
        public const int Nintey = 90;
        public const int OneTwenty = 120;
        public const int OneForty = 140;
        public const int OneFifty = 150;
        public const int OneSixty = 160;
        public const int OneSeventy = 170;
        public const int OneNintey = 190;
        public const int OneEighty = 180; //Warn before off time can be set to one eighty seconds
        public const int TwoTen = 210;
        public const int TwoForty = 240;
        public const int TwoFiftyFive = 255;

        /// <summary>
        /// Channel counts for the DIMDD dimmers, as consts. The relay channel counts above are
        /// mutable static ints instead.
        /// </summary>
        public const int DIMDD4ChannelCount = 4;
        public const int DIMDD8ChannelCount = 8;
        #endregion
        /// <summary>
        /// The clear cap sits one below the set cap, so a clear threshold at its maximum still
        /// stays below the set threshold's maximum.
        /// </summary>
        public const int UnitOverTemperatureSetMaxValue = 80;
        public const int UnitOverTemperatureClearMaxValue = 79;
        #endregion

        /// <summary>
        /// Names of reported attributes. Several values repeat property keys above: "NetVoltage",
        /// "ClockGenActive" and "FirmwareVersion" each appear under two constant names.
        /// </summary>
        public const string PowerSupplyLoadPpAttribute = "LoadCurrent";
        public const string PowerSupplyOutputVoltagePpAttribute = "RegulatorOutVoltage";
        public const string LoadPowerPpAttribute = "RegulatorOutPower";
        public const string UnitTemperaturePpAttribute = "Temperature";
        public const string UnitHumidityPpAttribute = "Humidity";
        public const string AdjustedUnitTemperaturePpAttribute = "AdjustedUnitTemperature";
        public const string AdjustedUnitHumidityPpAttribute = "AdjustedUnitHumidity";
        public const string FirmwareVersionPpAttribute = "FirmwareVersion";
        public const string HardwareVersionPpAttribute = "HardwareVersion";
        public const string CBusVoltagePpAttribute = "NetVoltage";
        public const string CBusPowerSupplyControl = "CBusPowerSupplyControl";
        public const string CBusClockActivePpAttribute = "ClockGenActive";
        public const string UnitOverTemperatureSetThresholdPpAttribute = "UnitOverTemperatureSetThreshold";
        public const string UnitOverTemperatureClearThresholdPpAttribute = "UnitOverTemperatureClearThreshold";
        /// <summary>
        /// The shorter "UnitOverTemp..." spellings sit alongside "UnitOverTemperature..." as
        /// separate attribute names. Code checking for either one must use the exact spelling.
        /// </summary>
        public const string UnitOverTempSetThresholdPpAttribute = "UnitOverTempSetThreshold";
        public const string UnitOverTempClearThresholdPpAttribute = "UnitOverTempClearThreshold";
        /// <summary>
        /// Per-channel attribute templates with a {0} index. For example,
        /// string.Format(ModeChannelPpAttribute, 3) gives "Mode3", and TempChannelPpAttribute with
        /// 0 gives "ChannelTemperature0".
        /// </summary>
        public const string LoadIncompatiblePpAttribute  = "LoadIncompatible{0}";
        public const string OfflineChannelPpAttribute = "ChannelOffline{0}";
        public const string ModeChannelPpAttribute = "Mode{0}";
        public const string FrequencyChannelPpAttribute = "Frequency{0}";
        public const string ModeErrChannelPpAttribute = "ModeError{0}";
        public const string NoLoadDetectChannelPpAttribute = "NoLoadDetected{0}";
        public const string TempWbakChannelPpAttribute = "OverTempWindBackActive{0}";
        public const string TempShdnChannelPpAttribute = "OverTemperatureShutdown{0}";
        public const string OverCurrChannelPpAttribute = "OverCurrentShutdown{0}";
        public const string TempChannelPpAttribute = "ChannelTemperature{0}";
        public const string ReqCondChannelPpAttribute = "RequestedConduction{0}";
        public const string ActCondChannelPpAttribute = "ActualConduction{0}";
        public const string ZcTimerChannelPpAttribute = "LoadZeroCrossingTime{0}";
        public const string MainsTimerChannelPpAttribute = "MainPeriod{0}";
        public const string ZcJitterChannelPpAttribute = "LoadZeroCrossingJitter{0}";

        /// <summary>
        /// Threshold attribute names for C-Bus voltage (warning and critical) and power supply
        /// (warning). Each has a set and a clear value.
        /// </summary>
        public const string CbusVoltageWarningSetThresholdName = "CBusVoltWarningSetThreshold";
        public const string CbusVoltageWarningClearThresholdName = "CBusVoltWarningClearThreshold";
        public const string CbusVoltageCriticalSetThresholdName = "CBusVoltCriticalSetThreshold";
        public const string CbusVoltageCriticalClearThresholdName = "CBusVoltCriticalClearThreshold";
        public const string CbusPowerSupplyWarningSetThresholdName = "PowerSupplyWarningSetThreshold";
        public const string CbusPowerSupplyWarningClearThresholdName = "PowerSupplyWarningClearThreshold";

        /// <summary>
        /// Turns an enable-level address into the display name held in the UI binding constants.
        /// The accepted addresses are exactly those in AutoCreatedEnableLevelAddresses.
        /// </summary>
        public static string GetAutoCreatedEnableLevelNameForEnableGroup(int address)
        {
            switch (address)
            {
                case 0: // All events disabled
                    return ALL_EVENTS_DISABLED;
                case 1: // Only on events enabled
                    return ONLY_ON_EVENTS_ENABLED;
                case 2: // Only off events enabled
                    return ONLY_OFF_EVENTS_ENABLED;
                case 3: // All events enabled
                    return ALL_EVENTS_ENABLED;
                case 255: // All events enabled (2)
                    return ALL_EVENTS_ENABLED2;
                // Any other address, such as 4 or -1, falls through to the default case. That case
                // returns an empty string instead of throwing.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds a list of 102 entries. The first is a "restore to previous" entry with value -1,
        /// followed by the 101 entries from GetPercentageList. Their values are raw percentages 0
        /// to 100, not converted levels.
        /// </summary>
        public static IEnumerable<KeyValueSelectionPair> GetPowerRecoveryList()
        {
            var list = new List<KeyValueSelectionPair>();

            // -1 lies outside the 0 to 100 range that follows, so this entry cannot share a value
            // with any percentage entry.
            list.Add(new KeyValueSelectionPair()
            {
                SelectedValue = -1,
                DisplayValue = IxneNor.CBus.Language.PropertyEditor.RestoreToPrevious
            });

            list.AddRange(GetPercentageList());

            return list;
        }

        /// <summary>
        /// A three-entry list: -1 for restore to previous, 0 for off and 1 for on. It has no
        /// percentage steps.
        /// </summary>
        public static IEnumerable<KeyValueSelectionPair> GetWBOPowerRecoveryList()
        {
            var list = new List<KeyValueSelectionPair>();

            list.Add(new KeyValueSelectionPair()
            {
                SelectedValue = -1,
                DisplayValue = IxneNor.CBus.Language.PropertyEditor.RestoreToPrevious
            });
            list.Add(new KeyValueSelectionPair()
            {
                SelectedValue = 0,
                DisplayValue = IxneNor.CBus.Language.PropertyEditor.Off
            });
            list.Add(new KeyValueSelectionPair()
            {
                SelectedValue = 1,
                DisplayValue = IxneNor.CBus.Language.PropertyEditor.On
            });

            return list;
        }

        /// <summary>
        /// Builds 101 entries from 0 to 100 inclusive, each showing its value with a percent sign.
        /// For example, 37 is shown as "37%".
        /// </summary>
        public static IEnumerable<KeyValueSelectionPair> GetPercentageList()
        {
            var list = new List<KeyValueSelectionPair>();
            for (int i = 0; i <= 100; i++)
            {
                list.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = i,
                    DisplayValue = $"{i}%"
                });
            }
            return list;
        }

        /// <summary>
        /// An observable collection for binding. It starts with a "restore to previous" entry whose
        /// value is 1, followed by 101 entries whose values come from DataHelper.PercentageToLevel,
        /// while their labels still show the percentage.
        /// </summary>
        public static ObservableCollectionExtended<KeyValueSelectionPair> GetPowerRecoveryCollection()
        {
            var list = new ObservableCollectionExtended<KeyValueSelectionPair>()
            {
                new KeyValueSelectionPair()
                {
                    SelectedValue = 1,
                    DisplayValue = IxneNor.CBus.Language.PropertyEditor.RestoreToPrevious
                }
            };

            for (int i = 0; i <= 100; i++)
            {
                // Only the value stored is converted. The label keeps the original i, so 50 is
                // always shown as "50%", whatever level it maps to.
                var level = DataHelper.PercentageToLevel(i);
                list.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = level,
                    DisplayValue = $"{i}%"
                });
            }

            return list;
        }

        /// <summary>
        /// Sixteen entries in all. Value 0 means not enabled, then one entry for each value from 1
        /// to 15.
        /// </summary>
        public static ObservableCollectionExtended<KeyValueSelectionPair> GetWarnBeforeOffTimeCollection()
        {
            var list = new ObservableCollectionExtended<KeyValueSelectionPair>()
            {
                new KeyValueSelectionPair()
                {
                    SelectedValue = 0,
                    DisplayValue = IxneNor.CBus.Language.PropertyEditor.NotEnabled
                }
            };

            for (int i = 1; i <= Fifteen; i++)
            {
                // The check i <= 1 applies only when i is 1, which picks the singular unit text
                // for "1" and the plural for 2 through 15.
                string unitText = i <= 1 ? IxneNor.CBus.Language.PropertyEditor.Minute : IxneNor.CBus.Language.PropertyEditor.Minutes;
                list.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = i,
                    DisplayValue = $"{i} {unitText}"
                });
            }

            return list;
        }

        /// <summary>
        /// Twenty-one entries in all. The first has value 1 and uses the minimum level; the rest
        /// run from 5 to 100 in steps of 5.
        /// </summary>
        public static ObservableCollectionExtended<KeyValueSelectionPair> GetWarnBeforeOffLevelCollection()
        {
            var list = new ObservableCollectionExtended<KeyValueSelectionPair>()
            {
                new KeyValueSelectionPair()
                {
                    SelectedValue = 1,
                    DisplayValue = IxneNor.CBus.Language.PropertyEditor.UseMinimumLevel
                }
            };

            // The label includes a space before "%", so 5 is shown as "5 %". GetPercentageList
            // shows "5%" without the space.
            for (int i = 5; i <= 100; i += 5)
            {
                list.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = i,
                    DisplayValue = $"{i} %"
                });
            }

            return list;
        }

        //KeyInputUnit
        public static readonly string KeyInputUnit_SceneBucket_PpPropertyDefaultValue =
            string.Join(string.Empty, Enumerable.Repeat("0x0 0xff 0x0 ", 8)) +
            (string.Join(' ', Enumerable.Repeat("0xff", 192)));

        /// <summary>
        /// This is 4 "0x80 0xff 0x0 " triples (12 tokens), then 160 "0xff" tokens (4 sequences of 8
        /// items of 5), 172 in all, the size NccKeyInputSequenceMemoryMapper reads and writes. It
        /// is single-spaced for the same reason as the scene bucket: the trailing space of the
        /// repeated part joins it to the "0xff" run.
        /// </summary>
        public static readonly string KeyInputUnit_SequenceBucket_PpPropertyDefaultValue =
            string.Join(string.Empty, Enumerable.Repeat("0x80 0xff 0x0 ", 4)) +
            (string.Join(' ', Enumerable.Repeat("0xff", 4 * 8 * 5)));

        /// <summary>
        /// Scene defaults: a count of 8 and eight offsets stepping by three, one for each of the
        /// eight three-token entries at the start of the scene bucket. That bucket holds 8 triples
        /// (24 tokens) plus 192 "0xff" tokens, 216 tokens in all.
        /// </summary>
        public const string KeyInputUnit_SceneCount_PpPropertyDefaultValue = "0x8";
        public const string KeyInputUnit_SceneOffsets_PpPropertyDefaultValue = "0x0 0x3 0x6 0x9 0xc 0xf 0x12 0x15";
        public const string KeyInputUnit_SequenceCount_PpPropertyDefaultValue = "0x4";
        /// <summary>
        /// Sequence defaults: a count of 4 and four offsets stepping by three, matching the four
        /// leading three-token entries of the sequence bucket.
        /// </summary>
        public const string KeyInputUnit_SequenceOffsets_PpPropertyDefaultValue = "0x0 0x3 0x6 0x9";

        /// <summary>
        /// The two bucket values are static readonly fields, not consts, and are declared above
        /// this one. If this dictionary were moved above them, its initialiser would run first and
        /// store null for SceneBucket and SequenceBucket.
        /// </summary>
        public static readonly Dictionary<string, string> KeyInputUnitDefaultPpProperties = new Dictionary<string, string>
        {
            {SceneCount, KeyInputUnit_SceneCount_PpPropertyDefaultValue},
            {SceneOffsets, KeyInputUnit_SceneOffsets_PpPropertyDefaultValue},
            {SceneBucket, KeyInputUnit_SceneBucket_PpPropertyDefaultValue},
            {SequenceCount, KeyInputUnit_SequenceCount_PpPropertyDefaultValue},
            {SequenceOffsets, KeyInputUnit_SequenceOffsets_PpPropertyDefaultValue},
            {SequenceBucket, KeyInputUnit_SequenceBucket_PpPropertyDefaultValue},
        };

        /// <summary>
        /// Returns true only for DIMDD8, DIMDD4 and DIMDD4A. A null or unrecognised string falls to
        /// the discard and returns false, since the constant patterns never match null.
        /// </summary>
        public static bool IsUnitTypeDIMDDX(string unittype)
        {
            return unittype switch
            {
                DIMDD8 or DIMDD4 or DIMDD4A => true,
                _ => false,
            } ;
        }

        /// <summary>
        /// Returns true only for the three RELDN relay types, and false for null or any other
        /// string. The comparison is exact, so "reldn8a" returns false.
        /// </summary>
        public static bool IsUnitTypeRelay(string unittype)
        {
            return unittype switch
            {
                RELDN16A or RELDN8A or RELDN4A => true,
                _ => false,
            };
        }
    }
}
