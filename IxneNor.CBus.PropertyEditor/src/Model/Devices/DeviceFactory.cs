/*
 * Turns a unit type code and a catalogue number into a new device model for the property editor.
 * GetDeviceByUnitType picks the model class and display name from the unit type. For most codes it
 * builds the image file name as the catalogue number plus ".png". Controller and wall plate codes
 * instead pass the catalogue number through GetImageSource, a fixed lookup table. Neither method
 * keeps state, so they can be called in any order, and every call returns a newly built object.
 */
using IxneNor.CBus.PropertyEditor.Model.Devices.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices.CBus.Interfaces;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Maps a unit type code to a fresh device model with its display name and product image file
    /// name. Several codes share one model class and differ only in the text and image they get.
    /// </summary>
    public static class DeviceFactory
   {
      /// <summary>
      /// Matching is exact and case-sensitive. A null or unknown unit type falls through to the
      /// generic CBusDevice.
      /// </summary>
      public static IPropertyEditorObject GetDeviceByUnitType(string unittype, string cataloguenumber)
      {
         // Every case ends in its own return, with the object fully set up by its initialiser. A
         // new case needs its own return or break, because C# does not allow falling from one
         // non-empty case into the next.
         switch (unittype)
         {
            case "PCINT4":
               // Plain catalogue images are built as catalogue number plus ".png", e.g. "ABC"
               // gives "ABC.png". A null catalogue number gives just ".png".
               return new PciDevice {DisplayName = "DIN Rail PC Interface", ImageSource = cataloguenumber + ".png"};

            // This builds the same class with the same display name as PCINT4, so the two unit
            // types cannot be told apart from these two properties. Only the image, taken from the
            // catalogue number, can differ.
            case "PCLOCAL4":
               return new PciDevice {DisplayName = "DIN Rail PC Interface", ImageSource = cataloguenumber + ".png"};

            case "PCINTU":
               return new PciDevice {DisplayName = "DIN Rail USB PC Interface", ImageSource = cataloguenumber + ".png"};

            // Like the PCINT4 and PCLOCAL4 pair, the two USB codes give identical objects apart
            // from the catalogue-based image.
            case "PCLOCALU":
               return new PciDevice {DisplayName = "DIN Rail USB PC Interface", ImageSource = cataloguenumber + ".png"};

            // PC_CNICD reuses the PciDevice class under a network interface name, while the four
            // PC_CNI codes below use a different class.
            case "PC_CNICD":
               return new PciDevice {DisplayName = "DIN Rail C-Bus Network Interface MK2", ImageSource = cataloguenumber + ".png"};
            // The four codes from here through PC_CNIE produce identical objects. Only the
            // catalogue number changes the result, e.g. catalogue "X" gives image "X.png".
            case "PC_CNIEW":
               return new Wiser {DisplayName = "Wiser MKII C-Bus Network Interface", ImageSource = cataloguenumber + ".png"};
            case "PC_CNIC":
               return new Wiser {DisplayName = "Wiser MKII C-Bus Network Interface", ImageSource = cataloguenumber + ".png"};
            case "PC_CNICW":
               return new Wiser {DisplayName = "Wiser MKII C-Bus Network Interface", ImageSource = cataloguenumber + ".png"};
            case "PC_CNIE":
               return new Wiser {DisplayName = "Wiser MKII C-Bus Network Interface", ImageSource = cataloguenumber + ".png"};
            // Both bridge codes share one class and one display name.
            case "BRIDGE2N":
               return new NetworkBridge {DisplayName = "Network Bridge DIN rail", ImageSource = cataloguenumber + ".png"};
            case "BRIDGE2F":
               return new NetworkBridge {DisplayName = "Network Bridge DIN rail", ImageSource = cataloguenumber + ".png"};

            case "PC_NAC":
               // Controllers and wall plates go through GetImageSource, because their image file
               // names differ from their catalogue numbers.
               return new PcNacDevice {DisplayName = "C-Bus Network Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            // The PC_ and SYS_ codes come in pairs that share a display name and an image lookup.
            // The prefix alone decides the class: PcNacDevice for PC_ and SysNacDevice for SYS_.
            case "SYS_NAC":
               return new SysNacDevice {DisplayName = "C-Bus Network Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            // Traced: PC_NAC2 with catalogue "LSS5500NAC" gets image "LSS5500NAC_HD.png". With a
            // catalogue number missing from the table, it gets an empty image source.
            case "PC_NAC2":
               return new PcNacDevice {DisplayName = "IxneNor C- Bus Network Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            case "SYS_NAC2":
               return new SysNacDevice {DisplayName = "IxneNor C- Bus Network Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            case "PC_SHAC":
               return new PcNacDevice {DisplayName = "Wiser for C-Bus Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            case "SYS_SHAC":
               return new SysNacDevice {DisplayName = "Wiser for C-Bus Automation Controller", ImageSource = GetImageSource(cataloguenumber)};
            case "PC_AC2":
               return new PcNacDevice {DisplayName = "IxneNor C-Bus Application Contoller", ImageSource = GetImageSource(cataloguenumber)};
            case "SYS_AC2":
               return new SysNacDevice {DisplayName = "IxneNor C-Bus Application Contoller", ImageSource = GetImageSource(cataloguenumber)};
            
            // Each dimmer and relay class here is reached by exactly one unit type, and its
            // display name spells out the channel count and rating.
            case "DIMDD8":
               return new DIMDD8() {DisplayName = "8 Channel 1A DIN Digital Dimmer with switchable C-Bus Power Supply", ImageSource = cataloguenumber + ".png"};
            
            // SYS_DAL2 has the same display name as the default fallback. Unlike the fallback, it
            // gets its own class and a catalogue-based image.
            case "SYS_DAL2":
               return new SysDal2Device {DisplayName = "C-Bus Device", ImageSource = cataloguenumber + ".png"};
            
            case "NCCREL16":
               // This model gets an empty image source whatever catalogue number is passed.
               return new NCCREL16() { DisplayName = "16 Channel NCC relay", ImageSource = "" };
            
            case "DIMDD4":
               return new DIMDD4() { DisplayName = "4 Channel 2A DIN Digital Dimmer with switchable C-Bus Power Supply", ImageSource = cataloguenumber + ".png" };
            
            case "KEYB6A":
               // The ZEN and non-ZEN plates with the same key count share a model class. Only the
               // display name and image set them apart.
               return new NccKeyInput6() { DisplayName = "6 Key IxneNor C-Bus Saturn Wall Plates", ImageSource = GetImageSource(cataloguenumber) };
            
            case "KEYB4A":
               return new NccKeyInput4() { DisplayName = "4 Key IxneNor C-Bus Saturn Wall Plates", ImageSource = GetImageSource(cataloguenumber) };
            
            case "KEYB2A":
               return new NccKeyInput2() { DisplayName = "2 Key IxneNor C-Bus Saturn Wall Plates", ImageSource = GetImageSource(cataloguenumber) };

            // KEYH4A reuses NccKeyInput4 in the same way as KEYB4A. KEYH3A and KEYH1A have no
            // non-ZEN counterpart in this switch.
            case "KEYH4A":
               return new NccKeyInput4() { DisplayName = "4 Key IxneNor C-Bus Saturn ZEN Wall Plates", ImageSource = GetImageSource(cataloguenumber) };

            case "KEYH3A":
               return new NccKeyInput3() { DisplayName = "3 Key IxneNor C-Bus Saturn ZEN Wall Plates", ImageSource = GetImageSource(cataloguenumber) };

            case "KEYH2A":
               return new NccKeyInput2() { DisplayName = "2 Key IxneNor C-Bus Saturn ZEN Wall Plates", ImageSource = GetImageSource(cataloguenumber) };

            case "KEYH1A":
               return new NccKeyInput1() { DisplayName = "1 Key IxneNor C-Bus Saturn ZEN Wall Plates", ImageSource = GetImageSource(cataloguenumber) };
            
            // The relay codes follow the plain catalogue rule, e.g. catalogue "ABC" with RELDN16A
            // gives "ABC.png".
            case "RELDN16A":
               return new RELDN16A() { DisplayName = "DIN Rail Voltage Free Relay, 16 Channel, 16A, Switchable C-Bus Power Supply", ImageSource = cataloguenumber + ".png"};

            case "RELDN8A":
               return new RELDN8A() { DisplayName = "DIN Rail Voltage Free Relay, 8 Channel, 8A, Switchable C-Bus Power Supply", ImageSource = cataloguenumber + ".png" };
            
            case "RELDN4A":
               return new RELDN4A() { DisplayName = "DIN Rail Voltage Free Relay, 4 Channel, 4A, Switchable C-Bus Power Supply", ImageSource = cataloguenumber + ".png" };

            default:
               // The fallback gets no ImageSource, so it keeps whatever the CBusDevice default is.
               return new CBusDevice {DisplayName = "C-Bus Device"};
         }
      }

      /// <summary>
      /// Translates a catalogue number into a bundled image file name, e.g. "5084GF" gives
      /// "5084NL-GF.png". Matching is exact. Any other value, including null, gives an empty string
      /// rather than a guessed name.
      /// </summary>
      public static string GetImageSource(string cataloguenumber)
      {
         // Catalogue numbers come in families: a base number with a finish suffix, an "E"-prefixed
         // variant, and "R" and "ER" wall plates. Most entries insert "NL-" before the finish
         // suffix, e.g. "R5044ZW" gives "R5044NL-ZW.png". Even so, every entry is listed by hand
         // and nothing is derived at run time.
         switch (cataloguenumber)
         {
            case "5082680":
               return "5082NL-680.png";

            case "5082GF":
               return "5082NL-GF.png";

            case "5082J80":
               return "5082NL-J80.png";

            case "5082PW":
               return "5082NL-PW.png";

            // An "E" prefix on the catalogue number is carried over to the front of the file name,
            // e.g. "E5082680" gives "E5082NL-680.png".
            case "E5082680":
               return "E5082NL-680.png";

            case "E5082GF":
               return "E5082NL-GF.png";

            case "E5082PW":
               return "E5082NL-GF.png";
            
            case "5084680":
               return "5084NL-680.png";

            case "5084GF":
               return "5084NL-GF.png";

            case "5084J80":
               return "5084NL-J80.png";

            case "5084PW":
               return "5084NL-PW.png";

            case "E5084680":
               return "E5084NL-680.png";

            case "E5084GF":
               return "E5084NL-GF.png";

            case "E5084PW":
               return "E5084DL-PW.png";
            
            case "5086680":
               return "5086NL-680.png";

            case "5086GF":
               return "5086NL-GF.png";

            case "5086J80":
               return "5086NL-J80.png";

            case "5086PW":
               return "5086NL-PW.png";

            case "E5086680":
               return "E5086NL-680.png";

            case "E5086GF":
               return "E5086NL-GF.png";

            case "E5086PW":
               return "E5086NL-GF.png";

            // The wall plate entries use ZW and ZB finish suffixes. Each R number has a matching
            // ER entry.
            case "R5044ZW":
               return "R5044NL-ZW.png";

            case "R5044ZB":
               return "R5044NL-ZB.png";

            case "ER5044ZW":
               return "ER5044NL-ZW.png";

            case "ER5044ZB":
               return "ER5044NL-ZB.png";

            case "R5043ZW":
               return "R5043NL-ZW.png";

            case "R5043ZB":
               return "R5043NL-ZB.png";

            case "ER5043ZW":
               return "ER5043NL-ZW.png";

            case "ER5043ZB":
               return "ER5043NL-ZB.png";

            case "R5042ZW":
               return "R5042NL-ZW.png";

            case "R5042ZB":
               return "R5042NL-ZB.png";

            case "ER5042ZW":
               return "ER5042NL-ZW.png";

            case "ER5042ZB":
               return "ER5042NL-ZB.png";
            
            case "R5041ZW":
               return "R5041NL-ZW.png";

            case "R5041ZB":
               return "R5041NL-ZB.png";

            case "ER5041ZW":
               return "ER5041NL-ZW.png";

            case "ER5041ZB":
               return "ER5041NL-ZB.png";

            // The controller entries do not follow the "NL-" pattern. Their file names end in
            // "_hd" or "_HD", and each one is a literal name to be copied exactly.
            case "5500NAC":
               return "5500NAC_hd.png";

            case "5500AC2":
               return "LSS5500NAC_HD.png";

            case "5500SHAC":
               return "5500SHAC_hd.png";

            case "5500NAC2":
               return "LSS5500SHAC_HD.png";

            case "LSS5500NAC":
               return "LSS5500NAC_HD.png";

            case "LSS5500SHAC":
               return "LSS5500SHAC_HD.png";

            // GetDeviceByUnitType assigns this result straight to ImageSource. So a controller or
            // wall plate with an unknown or null catalogue number ends up with an empty image
            // source, just as NCCREL16 always does.
            default:
               return string.Empty;
         }
      }
   }
}
