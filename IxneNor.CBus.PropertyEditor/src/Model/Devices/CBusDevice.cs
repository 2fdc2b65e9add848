/*
 * Models a C-Bus unit for the property grid: identification, notes, tag and status properties,
 * each editable setter checked by the device validator. Setters validate and throw
 * ArgumentException only while IsInitialising and IsCancel are both false, so
 * InitialiseFromAttributes raises those flags, loads values from the attribute dictionaries
 * without validation, and clears them in a finally block. SerialiseAllAttributes writes the
 * current values back into the same dictionary shapes, keeping the raw serial number when its
 * display form is unchanged and sending the part name to the database or project attributes
 * depending on where it was read from. CbusDeviceCommonData supplies the folder for device
 * graphics.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using FluentValidation;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.PropertyEditor.Validation;
    using IxneNor.CBus.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Reflection;
    using System.Reactive.Concurrency;
    using System.Linq;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;

    public class CBusDevice : ValidatableDevice
    {
        private double _voltage = default;

        private int _address;

        /// <summary>
        /// Set by InitialisePartName and read by SerialisePartName so the part name is written back
        /// to the source it came from.
        /// </summary>
        private bool isPartNameFromDbAttribute;
        private bool _isdevicenameeditable;
        private string? _notes = null;
        private string? _tagname = null;
        private string? _devicename = null;
        private bool _statusUpdating;
        private string? _unitType = null;
        private string? _partName = null;
        private string? _serialnumber = null;
        private string? _catalogueNumber = null;
        private string? _projectName = null;

        public CBusDevice()
        {
            DeviceStatus = new CBusDeviceStatus();
        }

        #region Properties
        [Browsable(false)]
        public string? DeviceName
        { 
            get =>  _devicename;
            // Editability is recomputed from the incoming value before it is stored.
            set {
                SetEditableDeviceName(value);
                this.SetPropertyIfChanged(ref _devicename, value);
            }
        }

        [Browsable(false)]
        public bool IsDeviceNameEditable
        {
            get => _isdevicenameeditable;
            set {
                this.SetPropertyIfChanged(ref _isdevicenameeditable, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.SerialNumber), Description = nameof(Language.PropertyEditor.SerialNumberDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(CustomNumericTextBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public string? SerialNumber
        {
            get => _serialnumber;
            set
            {
                // Validation is skipped while loading or cancelling; otherwise an invalid value
                // throws with the validator's message and the field keeps its previous value. If
                // Validator does not implement ICBusDeviceValidator<CBusDevice>, no check runs.
                if (!IsInitialising && !IsCancel)
                {
                    if (Validator is ICBusDeviceValidator<CBusDevice> validator
                        && !validator.ValidateSerialNumber(value, out var validateMessage, true))
                    {
                        throw new ArgumentException(validateMessage);
                    }
                }

                // The raw value is validated first, then null or empty is stored as twelve zeros.
                if(string.IsNullOrEmpty(value))
                {
                    value = "000000000000";
                }

                this.SetPropertyIfChanged(ref _serialnumber, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.PartName), Description = nameof(Language.PropertyEditor.PartNameDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public string PartName
        {
            get => _partName;
            set
            {
                if (!IsInitialising && !IsCancel)
                {
                    if (Validator is ICBusDeviceValidator<CBusDevice> validator
                        && !validator.ValidatePartName(value, out var validateMessage))
                    {
                        throw new ArgumentException(validateMessage);
                    }
                }

                // Part names are stored upper-cased.
                this.SetPropertyIfChanged(ref _partName, value.ToUpper());

                // Outside loading, a blank tag or one equal to "NEWUNIT" in any case follows the
                // part name. Example: tag "newunit", PartName set to "dimmer" stores PartName
                // "DIMMER" and then sets TagName "DIMMER", which passes through TagName's own
                // validation.
                if (!IsInitialising && !IsCancel) {
                    if (string.IsNullOrEmpty(TagName) || TagName.Equals("NEWUNIT", StringComparison.OrdinalIgnoreCase))
                    {
                        TagName = _partName;
                    }
                }
            }
        }

        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(Language.PropertyEditor.UnitType), Description = nameof(Language.PropertyEditor.UnitTypeDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        public string? UnitType
        {
            get => _unitType;
            set => this.SetPropertyIfChanged(ref _unitType, value);
        }

        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(Language.PropertyEditor.UnitAddress), Description = nameof(Language.PropertyEditor.UnitAddressDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        public int UnitAddress
        {
            get => _address;
            set => this.SetPropertyIfChanged(ref _address, value);
        }


        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.Notes), Description = nameof(Language.PropertyEditor.NotesDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 7)]
        public string? Notes
        {
            get => _notes;
            set
            {
                if (!IsInitialising && !IsCancel)
                {
                    if (Validator is ICBusDeviceValidator<CBusDevice> validator
                        && !validator.ValidateNoteText(value, out var validateMessage))
                    {
                        throw new ArgumentException(validateMessage);
                    }
                }

                this.SetPropertyIfChanged(ref _notes, value);
            }
        }

        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(Language.PropertyEditor.CatalogueNumber), Description = nameof(Language.PropertyEditor.CatalogueNumberDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        public string? CatalogueNumber
        {
            get => _catalogueNumber;
            set => this.SetPropertyIfChanged(ref _catalogueNumber, value);
        }

        [Browsable(false)]
        [ReadOnly(true)]
        [Display(Name = nameof(Language.PropertyEditor.Project), Description = nameof(Language.PropertyEditor.ProjectDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 7)]
        public string? ProjectName
        {
            get => _projectName;
            set => this.SetPropertyIfChanged(ref _projectName, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.TagName), Description = nameof(Language.PropertyEditor.TagNameDescription), GroupName = nameof(Language.PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(Language.PropertyEditor), Order = 6)]
        public string? TagName
        {
            get => _tagname;
            set
            {
                if (!IsInitialising && !IsCancel)
                {
                    if (Validator is ICBusDeviceValidator<CBusDevice> validator
                        && !validator.ValidateTagName(value, out var validateMessage))
                    {
                        throw new ArgumentException(validateMessage);
                    }

                    // Only user edits turn a blank tag into "NEWUNIT"; during loading a null or
                    // empty tag is stored as given.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "NEWUNIT";
                    }
                }

                this.SetPropertyIfChanged(ref _tagname, value);
            }
        }

        [Browsable(true)]
        [ReadOnly(true)]
        [PromoteObject]
        [Display(GroupName = nameof(Language.PropertyEditor.CategoryStatus), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public CBusDeviceStatus DeviceStatus { get; protected set; }

        [Browsable(false)]
        public bool IsStatusUpdating
        {
            get => _statusUpdating;
            set
            {
                this.RaiseAndSetIfChanged(ref _statusUpdating, value);
            }

        }

        #endregion

        /// <summary>
        /// The setters cast this validator to ICBusDeviceValidator&lt;CBusDevice&gt; for their
        /// per-property checks.
        /// </summary>
        protected override IValidator GetValidator()
        {
            return new CBusDeviceValidator<CBusDevice>();
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                // Serial numbers can be edited only on devices that are not network devices.
                case nameof(this.SerialNumber):
                    return this.IsNetworkDevice;

                case nameof(this.UnitType):
                case nameof(this.UnitAddress):
                case nameof(this.CatalogueNumber):
                    return true;

                case nameof(this.PartName):
                case nameof(this.Notes):
                case nameof(this.TagName):
                    return false;

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <summary>
        /// Category order is Global, Unit Identification, Status; each name is localised and falls
        /// back to English when the resource lookup returns null.
        /// </summary>
        public override IEnumerable<string> GetSortedCategoryList() => new List<string>
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryGlobal)) ?? "Global",
            Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryUnitIdentification)) ?? "Unit Identification",
            Language.PropertyEditor.ResourceManager.GetString(nameof(Language.PropertyEditor.CategoryStatus)) ?? "Status",
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        };

        /// <summary>
        /// A category starts expanded if the base says so or it is one of the three categories
        /// listed here.
        /// </summary>
        public override bool GetIsExpandedDefaultForCategory(string categoryname) => base.GetIsExpandedDefaultForCategory(categoryname) 

            || categoryname == Language.PropertyEditor.CategoryGlobal
            || categoryname == Language.PropertyEditor.CategoryUnitIdentification
            || categoryname == Language.PropertyEditor.CategoryStatus;

        public override PropertyEditorObjectType GetObjectType() => PropertyEditorObjectType.CBusDevice;

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // These flags make every setter below skip validation and the tag defaulting, so
            // stored data loads even if it would fail user-edit rules.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                // Starts empty so that missing base attributes still reset each property to its
                // default and UpdateStatus receives a dictionary even when attributes is null.
                IDictionary<string, string> attr = new Dictionary<string, string>();

                if (attributes != null)
                {
                    if (attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                        attr = attributes[AttribueDetail.BaseDbAttribute];

                    if (attr == null)
                        attr = new Dictionary<string, string>();

                    // Used to set default value too if the attribute not found
                    this.Notes = attr.ContainsKey("Description") ? attr["Description"] : string.Empty;
                    // Convert.ToInt32 throws on a non-numeric address; the finally block still
                    // clears the flags.
                    this.UnitAddress = attr.ContainsKey("Address") ? Convert.ToInt32(attr["Address"]) : 0;
                    this.CatalogueNumber = attr.ContainsKey("CatalogNumber") ? attr["CatalogNumber"] : string.Empty;
                    this.FirmwareVersion = GetFirmwareVersion(attr);
                    // Must come before the tag, because the tag falls back to PartName.
                    this.InitialisePartName(attr, ppattributes);

                    // A missing or empty stored tag is replaced by the part name just loaded.
                    this.TagName = attr.ContainsKey("TagName") && !string.IsNullOrEmpty(attr["TagName"]) ? attr["TagName"] : this.PartName;
                    if (attr.ContainsKey("TagName"))
                    {
                        // Keep the latest value from attribute
                        this.initialdbattributes[AttribueDetail.BaseDbAttribute]["TagName"] = this.TagName; 
                    }

                    // With no usable stored name, the current DeviceName is kept.
                    this.DeviceName = attr.ContainsKey("DeviceName") && !string.IsNullOrEmpty(attr["DeviceName"]) ? attr["DeviceName"] : this.DeviceName;
                    this.UnitType = GetAttributeValue(attr, new string[] { "UnitType", "Type" }, nameof(this.UnitType));
                    // Stored serials are converted from the C-Gate form to the display form; a
                    // missing one becomes empty, which the setter stores as twelve zeros.
                    this.SerialNumber = attr.ContainsKey("SerialNumber") ? SerialNumberUtilities.CGateToDisplay(attr["SerialNumber"]) : string.Empty;
                    
                }

                if (ppattributes != null)
                {
                    this.ProjectName = GetAttributeValue(ppattributes, new string[] { "Project", "ProjectName" }, nameof(this.ProjectName));
                }
                
                // Always check the status
                UpdateStatus(attr, ppattributes, !IsNetworkDevice);
            }
            finally
            {
                // Cleared even when loading throws, so later user edits are validated again.
                IsInitialising = false;
                IsCancel = false;
            }
        }
        public virtual void UpdateStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            IsStatusUpdating = true;
            if (attributes.ContainsKey("NetVoltage"))
            {
                DeviceStatus.Voltage = Convert.ToDouble(attributes["NetVoltage"]);
            }
            IsStatusUpdating = false;
        }

        /// <summary>
        /// The base device has no custom attributes and returns a new empty dictionary.
        /// </summary>
        public virtual IDictionary<string, string> GetCustomAttributesForDeviceWithDefaultValues()
        {
            return new Dictionary<string, string>();
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // Ensures the base database dictionary exists before it is filled.
            if (!attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                attributes.Add(AttribueDetail.BaseDbAttribute, new Dictionary<string, string>());

            IDictionary<string, string> attr = attributes[AttribueDetail.BaseDbAttribute];

            attr["Description"] = this.Notes;

            // An empty DeviceName leaves any existing entry untouched instead of clearing it.
            if (!string.IsNullOrEmpty(this.DeviceName))
                attr["DeviceName"] = this.DeviceName;
            
            attr["TagName"] = this.TagName;
            attr["CatalogNumber"] = this.CatalogueNumber;

            // To avoid overwritting the serial number with the default value,
            // Can be caused by:
            // - Reading notes only device, the serial number is set to default.
            // - Scanning from CGate, sampleDevice overwrites the initial notes only device.
            string currentSerialNumberDisplayValue = initialdbattributes != null 
                && initialdbattributes.ContainsKey(AttribueDetail.BaseDbAttribute) 
                && initialdbattributes[AttribueDetail.BaseDbAttribute].ContainsKey("SerialNumber")
                ? SerialNumberUtilities.CGateToDisplay(initialdbattributes[AttribueDetail.BaseDbAttribute]["SerialNumber"]) : string.Empty;

            if (currentSerialNumberDisplayValue == SerialNumber) 
            {
                attr["SerialNumber"] = initialdbattributes[AttribueDetail.BaseDbAttribute]["SerialNumber"];
            }
            else
            {
                // A changed serial is converted back to C-Gate form; an empty serial is written as
                // an empty string.
                attr["SerialNumber"] = string.IsNullOrEmpty(SerialNumber) ? string.Empty : SerialNumberUtilities.DisplayToCGate(SerialNumber);
            }

            SetAttributeValue(attr, new string[] { "Version", "FirmwareVersion" }, this.FirmwareVersion, nameof(this.FirmwareVersion));
            SetAttributeValue(attr, new string[] { "UnitType", "Type" }, this.UnitType, nameof(this.UnitType));

            // Voltage is written only when the dictionary already has a "Voltage" entry.
            if (attr.ContainsKey("Voltage"))
            {
                attr["Voltage"] = this.DeviceStatus.Voltage.ToString();
            }
            
            SetAttributeValue(ppattributes, new string[] { "Project", "ProjectName" }, this.ProjectName, nameof(this.ProjectName));
            // Passed by ref because SerialisePartName replaces null dictionaries with new ones
            // that the caller then receives.
            this.SerialisePartName(ref attr, ref ppattributes);
        }

        public static string GetFirmwareVersion(IDictionary<string, string> attributes) => GetAttributeValue(attributes, DeviceConstants.FirmwareVersionStringVariants, nameof(FirmwareVersion));

        protected void InitialisePartName(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes)
        {
            // For network devices, project attributes holding UnitName or PartName take priority;
            // otherwise the database attributes are used. The setter runs with validation off
            // during loading.
            if (IsNetworkDevice && ppattributes != null && (ppattributes.ContainsKey("UnitName") || ppattributes.ContainsKey("PartName")))
            {
                PartName = GetAttributeValue(ppattributes, new string[] { "UnitName", "PartName" }, nameof(PartName));
                isPartNameFromDbAttribute = false;
            }
            else
            {
                PartName = GetAttributeValue(attributes, new string[] { "UnitName", "PartName" }, nameof(PartName));
                isPartNameFromDbAttribute = true;
            }
        }

        protected void SerialisePartName(ref IDictionary<string, string> attributes, ref IDictionary<string, string> ppattributes)
        {
            // Replacements are visible to the caller through ref.
            if (attributes == null)
                attributes = new Dictionary<string, string>();

            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            // Compares against the initial value from the same source the part name was loaded
            // from.
            IDictionary<string, string> attr = isPartNameFromDbAttribute ? InitialDbAttributes[AttribueDetail.BaseDbAttribute] : InitialPpAttributes;
            string initPartName = GetAttributeValue(attr, new string[] { "UnitName", "PartName" }, nameof(PartName));
            bool isPartNameChanged = initPartName != PartName;

            // A changed part name goes to both dictionaries; an unchanged one goes only to its
            // source. Example: loaded "A" from the database and now "B" writes "B" to both; still
            // "A" writes only the database dictionary.
            if (isPartNameChanged)
            {
                SetAttributeValue(attributes, new string[] { "UnitName", "PartName" }, PartName, nameof(PartName));
                SetAttributeValue(ppattributes, new string[] { "UnitName", "PartName" }, PartName, nameof(PartName));
            }
            else
            {
                SetAttributeValue(isPartNameFromDbAttribute ? attributes : ppattributes, new string[] { "UnitName", "PartName" }, PartName, nameof(PartName));
            }
        }

        /// <summary>
        /// A name is editable only when it is non-empty and does not end in "PC" or "SYS";
        /// "LIGHTSPC" gives false, "LIGHTS" gives true.
        /// </summary>
        private void SetEditableDeviceName(string value) {
            this.IsDeviceNameEditable = !string.IsNullOrEmpty(value) && (!value.EndsWith("PC") && !value.EndsWith("SYS"));
        }
    }

    public static class CbusDeviceCommonData
    {
        /// <summary>
        /// Resolves to the "Graphics\C-Bus" folder beside the executing assembly.
        /// </summary>
        public static string CBusDeviceGraphicsDirectory => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Graphics\\C-Bus");
    }
}
