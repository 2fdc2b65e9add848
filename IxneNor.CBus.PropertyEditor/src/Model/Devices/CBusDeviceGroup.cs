/*
 * Holds the connection and controller settings of a CBus device group as properties for a property
 * grid. The Display and Editor attributes on each property decide its grid category, order and
 * editor. InitialiseFromAttributes fills the properties from attribute dictionaries, and
 * SerialiseAllAttributes writes the same custom attribute keys back, so each key string must stay
 * identical in both methods. Both IP address setters check the value with the current validator
 * and throw on failure. The remaining overrides give the grid its category order, which categories
 * start expanded, the read-only properties and the validator.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Validation;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class CBusDeviceGroup : ValidatableDeviceGroup
    {
        #region Private fields

        /// <summary>
        /// Backing fields for the properties below. Ports are nullable so that a missing attribute
        /// stays null and is not confused with port 0.
        /// </summary>
        private string localIpAddress;
        private int? localCbusPort;
        private string usbIpAddress;
        private string macAddress;
        private int? localHttpPort;
        private int? localHttpsPort;
        private string remoteIpAddress;
        private int? remoteCbusPort;
        private int? remoteHttpPort;
        private int? remoteHttpsPort;
        private string controllersync;
        private int groupNumber;
        private string _devicename = null;
        
        #endregion

        #region Public properties

        /// <summary>
        /// Hidden from the grid. It is kept only for the round trip through the BaseDbAttribute
        /// dictionary.
        /// </summary>
        [Browsable(false)]
        public string DeviceName
        {
            get => _devicename;
            set
            {
                // Every setter in this class stores its value through SetPropertyIfChanged instead
                // of assigning the field directly.
                this.SetPropertyIfChanged(ref _devicename, value);
            }
        }

        /// <summary>
        /// Order values are counted within each GroupName, so the local and remote host addresses
        /// can both use Order 1 without clashing.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HostIpAddress), Description = nameof(Language.PropertyEditor.HostIpAddressDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        public string LocalIpAddress
        {
            get => localIpAddress;
            set
            {
                // The check only runs when the current Validator implements
                // ICBusDeviceGroupValidator for this type. With any other validator, or none, the
                // value is stored without checking.
                if (Validator is ICBusDeviceGroupValidator<CBusDeviceGroup> validator)
                {
                    if (!validator.ValidateIPaddress(value, out var message))    // validate value property
                    {
                        // The throw comes before the store, so a rejected address leaves the old
                        // value in place. The exception goes back to whatever set the property,
                        // including InitialiseFromAttributes.
                        throw new ArgumentException(message);
                    }
                }

                this.SetPropertyIfChanged(ref localIpAddress, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.CBusPort), Description = nameof(Language.PropertyEditor.CBusPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? LocalCbusPort { get => localCbusPort; set => this.SetPropertyIfChanged(ref localCbusPort, value); }

        /// <summary>
        /// Unlike the two host IP addresses, this address is stored without going through the
        /// validator.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.UsbIpAddress), Description = nameof(Language.PropertyEditor.DeviceGroupUsbIpAddressDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public string UsbIpAddress
        {
            get => usbIpAddress;
            set => this.SetPropertyIfChanged(ref usbIpAddress, value);
            
        }

        /// <summary>
        /// Shown in the grid, but GetPropertyReadOnly marks it read-only. It can still be set in
        /// code, as InitialiseFromAttributes does.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.MacAddress), Description = nameof(Language.PropertyEditor.DeviceGroupMacAddressDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        public string MacAddress { get => macAddress; set => this.SetPropertyIfChanged(ref macAddress, value); }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HttpPort), Description = nameof(Language.PropertyEditor.HttpPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? LocalHttpPort { get => localHttpPort; set => this.SetPropertyIfChanged(ref localHttpPort, value); }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HttpsPort), Description = nameof(Language.PropertyEditor.HttpsPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryLocalConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 6)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? LocalHttpsPort { get => localHttpsPort; set => this.SetPropertyIfChanged(ref localHttpsPort, value); }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HostIpAddress), Description = nameof(Language.PropertyEditor.RemoteHostIpAddressDescription), GroupName = nameof(Language.PropertyEditor.CategoryRemoteConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        public string RemoteIpAddress
        {
            get => remoteIpAddress;
            set
            {
                // Uses the same validator check as LocalIpAddress. An invalid value throws and the
                // previous address is kept.
                if (Validator is ICBusDeviceGroupValidator<CBusDeviceGroup> validator)
                {
                    if (!validator.ValidateIPaddress(value, out var message))    // validate value property
                    {
                        throw new ArgumentException(message);
                    }
                }

                this.SetPropertyIfChanged(ref remoteIpAddress, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.CBusPort), Description = nameof(Language.PropertyEditor.RemoteCbusPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryRemoteConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? RemoteCbusPort { get => remoteCbusPort; set => this.SetPropertyIfChanged(ref remoteCbusPort, value); }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HttpPort), Description = nameof(Language.PropertyEditor.RemoteHttpPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryRemoteConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? RemoteHttpPort { get => remoteHttpPort; set => this.SetPropertyIfChanged(ref remoteHttpPort, value); }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.HttpsPort), Description = nameof(Language.PropertyEditor.RemoteHttpsPortDescription), GroupName = nameof(Language.PropertyEditor.CategoryRemoteConnectionService), ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        [Editor(typeof(CustomInt32EditBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int? RemoteHttpsPort { get => remoteHttpsPort; set => this.SetPropertyIfChanged(ref remoteHttpsPort, value); }


        // ControllerConfiguration Properties

        #region ControllerSync Properties

        [Browsable(true)]
        [Display(ShortName = nameof(Language.PropertyEditor.ControllerSync), Description = nameof(Language.PropertyEditor.ControllerSync), GroupName = nameof(Language.PropertyEditor.CategoryControllerConfiguration), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(ObjectSyncControllerEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public string ControllerSync { get => controllersync; set => this.SetPropertyIfChanged(ref controllersync, value); }

        /// <summary>
        /// Hidden from the grid and not read or written by either attribute method in this class.
        /// </summary>
        [Browsable(false)]
        public int GroupNumber { get => groupNumber; set => this.SetPropertyIfChanged(ref groupNumber, value); }
        
        #endregion

        #endregion


        /// <summary>
        /// Initialise from CBus file
        /// </summary>
        /// <param name="attributes">set of attributes e.g. TXT, MMI</param>
        /// <param name="ppattributes">PropertyEditedonly attributes</param>
        /// <param name="customattributes">hash of customattribute names and values</param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The base class handles its own attributes first. This override then sets its flags
            // and reads only the keys specific to a device group.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // These flags are raised during loading. The finally block always clears them,
            // whatever values were passed in.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                // The BaseDbAttribute entry is optional. If the dictionary, the entry or its inner
                // dictionary is missing, DeviceName keeps its current value.
                if (attributes != null
                    && attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                {
                    if (attributes[AttribueDetail.BaseDbAttribute] != null)
                    {
                        // Only a present, non-empty value replaces DeviceName. For example,
                        // "DeviceName" = "" keeps the existing name instead of clearing it.
                        DeviceName = (attributes[AttribueDetail.BaseDbAttribute].ContainsKey("DeviceName") && !string.IsNullOrEmpty(attributes[AttribueDetail.BaseDbAttribute]["DeviceName"])) ? attributes[AttribueDetail.BaseDbAttribute]["DeviceName"] : DeviceName;

                    }
                }

                #region LocalConnectionService
                // A missing string key becomes string.Empty rather than null. This goes through
                // the validating setter, so the validator sees string.Empty whenever the key is
                // absent.
                LocalIpAddress = customattributes.ContainsKey("DeviceIPAddress") ? customattributes["DeviceIPAddress"] : string.Empty;
                // A missing port key gives null. A present one is converted by
                // DataHelper.StringToNullableInt.
                LocalCbusPort = !customattributes.ContainsKey("DeviceCbusPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["DeviceCbusPort"]);
                UsbIpAddress = customattributes.ContainsKey("DeviceUsbIPAddress") ? customattributes["DeviceUsbIPAddress"] : string.Empty;
                // This key must match the one written in SerialiseAllAttributes exactly, or the
                // MAC address will not survive a save and reload.
                MacAddress = customattributes.ContainsKey("DeviceMacAddres") ? customattributes["DeviceMacAddres"] : string.Empty;
                LocalHttpPort = !customattributes.ContainsKey("DeviceHttpPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["DeviceHttpPort"]);
                LocalHttpsPort = !customattributes.ContainsKey("DeviceHttpsPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["DeviceHttpsPort"]);
                #endregion

                #region RemoteConnectionService
                // If this setter throws, the remote port lines below are skipped. The exception
                // still passes through the finally block, which clears the flags.
                RemoteIpAddress = customattributes.ContainsKey("RemoteIPAddress") ? customattributes["RemoteIPAddress"] : string.Empty;
                RemoteCbusPort = !customattributes.ContainsKey("RemoteCbusPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["RemoteCbusPort"]);
                RemoteHttpPort = !customattributes.ContainsKey("RemoteHttpPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["RemoteHttpPort"]);
                RemoteHttpsPort = !customattributes.ContainsKey("RemoteHttpsPort") ? default(int?) : DataHelper.StringToNullableInt(customattributes["RemoteHttpsPort"]);
                #endregion
            }
            finally
            {
                // Runs whether loading succeeds or throws, so the object never stays in the
                // initialising or cancel state after this call.
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(
            [NotNull] out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes,
            [NotNull] out IDictionary<string, string> ppattributes,
            [NotNull] out IDictionary<string, string> customattributes,
            [NotNull] out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base call creates the four output dictionaries. This method then adds or
            // overwrites its own keys in them.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            #region LocalConnectionService
            // Every key read by InitialiseFromAttributes is written here, so a save followed by a
            // load restores the same values.
            customattributes["DeviceIPAddress"] = LocalIpAddress;
            // Null ports are passed to DataHelper.NullableIntToString, so an unset port is still
            // written under its key.
            customattributes["DeviceCbusPort"] = DataHelper.NullableIntToString(LocalCbusPort);
            customattributes["DeviceUsbIPAddress"] = UsbIpAddress;
            customattributes["DeviceMacAddres"] = MacAddress;
            customattributes["DeviceHttpPort"] = DataHelper.NullableIntToString(LocalHttpPort);
            customattributes["DeviceHttpsPort"] = DataHelper.NullableIntToString(LocalHttpsPort);
            #endregion

            #region RemoteConnectionService
            customattributes["RemoteIPAddress"] = RemoteIpAddress;
            customattributes["RemoteCbusPort"] = DataHelper.NullableIntToString(RemoteCbusPort);
            customattributes["RemoteHttpPort"] = DataHelper.NullableIntToString(RemoteHttpPort);
            customattributes["RemoteHttpsPort"] = DataHelper.NullableIntToString(RemoteHttpsPort);
            #endregion
            // Indexes the BaseDbAttribute entry directly, so it depends on the base call having
            // created that inner dictionary.
            dbattributes[AttribueDetail.BaseDbAttribute]["DeviceName"] = DeviceName;
        }

        /// <summary>
        /// The list order sets the order in which the grid shows the categories: local connection,
        /// then remote connection, then controller configuration.
        /// </summary>
        public override IEnumerable<string> GetSortedCategoryList()
        {
            // Names are looked up through ResourceManager, so the returned strings are the
            // localised category names that the Display GroupName attributes resolve to.
            return new List<string>
            {
                Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryLocalConnectionService)),
                Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryRemoteConnectionService)),
                Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryControllerConfiguration)),
            };
        }

        /// <summary>
        /// Compares the name against the same three localised resource strings. Those three
        /// categories start expanded, and any other name returns false.
        /// </summary>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            return categoryname == Language.PropertyEditor.CategoryLocalConnectionService
                   || categoryname == Language.PropertyEditor.CategoryRemoteConnectionService
                   || categoryname == Language.PropertyEditor.CategoryControllerConfiguration;
        }

        /// <summary>
        /// Provides specific flags for readonly properties.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            // Only MacAddress is forced to read-only here. Every other name is left to the base
            // class.
            switch (propertyname)
            {
                case nameof(MacAddress): return true;
                default: return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <summary>
        /// Identifies this object to the property editor as a CBusDeviceGroup.
        /// </summary>
        public override PropertyEditorObjectType GetObjectType()
        {
            return PropertyEditorObjectType.CBusDeviceGroup;
        }

        /// <summary>
        /// Returns a new CBusDeviceGroupValidator for this type. That class implements the
        /// interface the IP address setters test for.
        /// </summary>
        protected override IValidator GetValidator()
        {
            return new CBusDeviceGroupValidator<CBusDeviceGroup>();
        }
    }
}
