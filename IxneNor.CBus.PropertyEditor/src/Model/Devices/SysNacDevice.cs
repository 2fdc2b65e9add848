/*
 * Represents a device that exposes a clock-generation switch and three network addresses to a
 * property grid, and moves them between attribute dictionaries and properties.
 * InitialiseFromAttributes runs the base load first. It then reads the addresses from the
 * BaseDbAttribute entry and the clock flags from the PP attributes, holding IsInitialising and
 * IsCancel for the duration. SerialiseAllAttributes works the other way, also after the base: it
 * writes the addresses back into existing BaseDbAttribute keys and the enable flag into the PP
 * attributes. The clock-active status lives on a ClockGeneratorDeviceStatus created in the
 * constructor; it is read here but not written back, and the address properties are reported
 * read-only to the editor.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

using NLog;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

using IxneNor.CBus.Language; // to access PropertyEditor.Language

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// SysNac device.
    /// Contains display information about the device.
    /// </summary>
    public class SysNacDevice : CBusDevice, IClockGeneratorDevice, IEthernetDetails
    {
        private bool isclockgenerationenabled;
        private string ipaddress;
        private string usbipaddress;
        private string macaddress;

        /// <summary>
        /// Creates the ClockGeneratorDeviceStatus that InitialiseFromAttributes casts DeviceStatus
        /// to when it sees ClockGenActive; a different status object there would make that cast
        /// throw.
        /// </summary>
        public SysNacDevice()
        {
            DeviceStatus = new ClockGeneratorDeviceStatus();
        }

        /// <summary>
        /// Gets or sets the Clock generation enabled flag.
        /// Values can be true or false.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "IsClockGenerationEnabled",
            Description = "IsClockGenerationEnabledDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        public bool IsClockGenerationEnabled { get => isclockgenerationenabled; set => this.SetPropertyIfChanged(ref isclockgenerationenabled, value); }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "IpAddress",
            Description = "IpAddressDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        public string IpAddress { get => ipaddress; set => this.SetPropertyIfChanged(ref ipaddress, value); }

        /// <summary>
        /// Gets or sets the USB IP address.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "UsbIpAddress",
            Description = "UsbIpAddressDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public string UsbIpAddress { get => usbipaddress; set => this.SetPropertyIfChanged(ref usbipaddress, value); }

        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "MacAddress",
            Description = "MacAddressDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        public string MacAddress { get => macaddress; set => this.SetPropertyIfChanged(ref macaddress, value); }

        /// <summary>
        /// Reads all device attributes and sets the corresponding values.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The base load runs first, so the values set below take precedence over whatever the
            // base assigned.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // The flags are held only for the reads below and are reset to false in the finally
            // block, whatever values were passed in and even if a conversion throws.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                // A missing BaseDbAttribute key or a null inner dictionary leaves all three
                // address properties untouched.
                if (attributes != null && attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                {
                    var databaseAttributes = attributes[AttribueDetail.BaseDbAttribute];
                    if (databaseAttributes != null)
                    {
                        // IpAddress and MacAddress become null when their key is absent, while
                        // UsbIpAddress falls back to a fixed default address; the stored key is
                        // USBIPAddress, not UsbIpAddress.
                        this.IpAddress = databaseAttributes.ContainsKey("IpAddress") ? databaseAttributes["IpAddress"] : null;
                        this.UsbIpAddress = databaseAttributes.ContainsKey("USBIPAddress") ? databaseAttributes["USBIPAddress"] : "192.168.254.10";
                        this.MacAddress = databaseAttributes.ContainsKey("MacAddress") ? databaseAttributes["MacAddress"] : null;
                    }
                }
                if (ppattributes != null)
                {
                    // IsClockActive holds the localised yes or no text rather than a bool, and
                    // keeps its current value when ClockGenActive is absent.
                    if (ppattributes.ContainsKey("ClockGenActive"))
                    {
                        ((ClockGeneratorDeviceStatus) this.DeviceStatus).IsClockActive = PPValue.ConvertPPValueToBool(ppattributes["ClockGenActive"]) ? Language.PropertyEditor.ValueYes : Language.PropertyEditor.ValueNo;
                    }
                    // Unlike IsClockActive, a missing ClockGenEnable key resets the flag to false,
                    // because the && short-circuits before the conversion.
                    this.IsClockGenerationEnabled = ppattributes.ContainsKey("ClockGenEnable") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenEnable"]);
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <summary>
        /// The three address properties are shown read-only in the editor; these case labels must
        /// match the property names exactly, so renaming a property needs a matching change here.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case "IpAddress":
                case "UsbIpAddress":
                case "MacAddress":
                    return true;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
        /// <summary>
        /// Writes all device attributes and its corresponding values.
        /// </summary>

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base fills all four out dictionaries first, and the additions below are merged
            // into what it produced.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // Either dictionary may come back null from the base, so each one is created before
            // use.
            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            // An empty BaseDbAttribute entry is added when missing, but the writes below only
            // update keys that already exist, so nothing is written into a freshly added entry.
            if (!attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
            {
                attributes.Add(AttribueDetail.BaseDbAttribute, new Dictionary<string, string>());
            }
            var databaseAttributes = attributes[AttribueDetail.BaseDbAttribute];
            // Guards against the base having stored a null value under BaseDbAttribute.
            if (databaseAttributes != null)
            {
                if (databaseAttributes.ContainsKey("IpAddress"))
                {
                    databaseAttributes["IpAddress"] = this.IpAddress;
                }
                if (databaseAttributes.ContainsKey("USBIPAddress"))
                {
                    databaseAttributes["USBIPAddress"] = this.UsbIpAddress;
                }
                if (databaseAttributes.ContainsKey("MacAddress"))
                {
                    databaseAttributes["MacAddress"] = this.MacAddress;
                }
            }
            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();
            // ClockGenEnable is always written and replaces any value from the base;
            // ClockGenActive is only read and is not serialised here.
            ppattributes["ClockGenEnable"] = PPValue.ConvertToPPValue(this.IsClockGenerationEnabled, false, true);
        }
    }
}
