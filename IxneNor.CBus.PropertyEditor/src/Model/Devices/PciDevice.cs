/*
 * Models a PCI device with burden and clock-generation settings. InitialiseFromAttributes reads
 * these settings and the device status from the ppattributes dictionary after the base class
 * loads, and SerialiseAllAttributes writes the two enabled flags back. The status object created
 * in the constructor must stay a ClockGeneratorAndBurdenDeviceStatus, because loading casts
 * DeviceStatus to that type. Both flags stay editable whatever the base class decides.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using GE = IxneNor.CBus.Language.PropertyEditor;
    using System.ComponentModel;
    using IxneNor.CBus.PropertyEditor.CGate;

    /// <summary>
    /// Implements the clock generator and burden device interfaces on top of the base device
    /// behaviour.
    /// </summary>
    public class PciDevice : CBusDevice, IClockGeneratorDevice, IBurdenDevice
    {
        #region Constructors

        public PciDevice()
            : base()
        {
            // Loading casts DeviceStatus to this type, so another status class here would make
            // that cast throw.
            this.DeviceStatus = new ClockGeneratorAndBurdenDeviceStatus();
        }

        private bool isburdenenabled;
        private bool isclockgenerationeneabled;

        [Browsable(true)]
        [Display(ShortName = nameof(IsBurdenEnabled), Description = nameof(GE.IsBurdenEnabledDescription), GroupName = nameof(GE.CategoryGlobal), ResourceType = typeof(GE), Order = 2)]
        public bool IsBurdenEnabled
        {
            get => this.isburdenenabled;
            set => this.SetPropertyIfChanged(ref this.isburdenenabled, value);
        }

        [Browsable(true)]
        [Display(ShortName = nameof(IsClockGenerationEnabled), Description = nameof(GE.IsClockGenerationEnabledDescription), GroupName = nameof(GE.CategoryGlobal), ResourceType = typeof(GE), Order = 1)]
        public bool IsClockGenerationEnabled
        {
            get => this.isclockgenerationeneabled;
            set => this.SetPropertyIfChanged(ref this.isclockgenerationeneabled, value);
        }

        public override void InitialiseFromAttributes(
            IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            bool isInitializing = true,
            bool isCancel = false)
        {
            // The base class loads its values first; this device's fields are then set on top of
            // them.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // These flags take the passed values while loading. The finally block resets both to
            // false whatever was passed, even when a step throws.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {

                if (ppattributes != null)
                {
                    // The Burden key sets both the editable flag and the status flag; a missing
                    // key makes both false.
                    this.IsBurdenEnabled = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsBurdenActive = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    // The clock active status changes only when the key exists, and is shown as
                    // the localised yes or no text.
                    if (ppattributes.ContainsKey("ClockGenActive"))
                    {
                        ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsClockActive = PPValue.ConvertPPValueToBool(ppattributes["ClockGenActive"]) ? GE.ValueYes : GE.ValueNo;
                    }

                    // A missing ClockGenEnable key leaves clock generation disabled.
                    this.IsClockGenerationEnabled = ppattributes.ContainsKey("ClockGenEnable") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenEnable"]);
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        #endregion Constructors

        #region Device to configuration
        public override void SerialiseAllAttributes(
            out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            out IDictionary<string, string> ppattributes,
            out IDictionary<string, string> customattributes,
            out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // Only ClockGenEnable and Burden are added to what the base produced; a null
            // attributes or ppattributes result is first replaced by an empty dictionary.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            if (attributes == null) attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null) ppattributes = new Dictionary<string, string>();

            ppattributes["ClockGenEnable"] = PPValue.ConvertToPPValue(IsClockGenerationEnabled);
            ppattributes["Burden"] = PPValue.ConvertToPPValue(IsBurdenEnabled);
        }
        #endregion Device to configuration

        #region property value and visibility

        /// <summary>
        /// Burden and clock generation stay editable in every case; other properties follow the
        /// base class.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(IsBurdenEnabled):
                case nameof(IsClockGenerationEnabled):
                    return false;

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
        #endregion property value and visibility


    }
}
