/*
 * Models a Wiser unit that exposes burden and clock generation as two editable flags and reports
 * their runtime state through a ClockGeneratorAndBurdenDeviceStatus. After the base class has
 * loaded, InitialiseFromAttributes reads the Burden, ClockGenEnable and ClockGenActive pp
 * attributes. SerialiseAllAttributes writes back the two enable flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.CGate;

namespace IxneNor.CBus.PropertyEditor.Model.Devices.CBus.Interfaces
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    internal class Wiser : CBusDevice, IClockGeneratorDevice, IBurdenDevice
    {
        private bool isburdenenabled;
        public Wiser()
        {
            // InitialiseFromAttributes casts DeviceStatus to this type, so it must stay a
            // ClockGeneratorAndBurdenDeviceStatus.
            DeviceStatus = new ClockGeneratorAndBurdenDeviceStatus();
        }

        #region Properties

        [Browsable(true)]
        [Display(
                 ShortName = nameof(PropertyEditor.IsBurdenEnabled),
                 Description = nameof(PropertyEditor.IsBurdenEnabledDescription),
                 GroupName = nameof(PropertyEditor.CategoryGlobal),
                 ResourceType = typeof(PropertyEditor),
                 Order = 2)]
        public bool IsBurdenEnabled
        {
            get => isburdenenabled;
            set => this.SetPropertyIfChanged(ref isburdenenabled, value);
        }

        private bool isclockgenerationeneabled;

        [Browsable(true)]
        [Display(
                 ShortName = nameof(PropertyEditor.IsClockGenerationEnabled),
                 Description = nameof(PropertyEditor.IsClockGenerationEnabledDescription),
                 GroupName = nameof(PropertyEditor.CategoryGlobal),
                 ResourceType = typeof(PropertyEditor),
                 Order = 1)]
        public bool IsClockGenerationEnabled
        {
            get => isclockgenerationeneabled;
            set => this.SetPropertyIfChanged(ref isclockgenerationeneabled, value);
        }

        #endregion

        #region methods

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, Boolean isInitializing = true, Boolean isCancel = false)
        {
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // The flags are set after the base call and cleared in finally, so they cover only the
            // assignments below and are reset even if a conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                if (ppattributes != null)
                {
                    // A missing Burden key yields false, and the same value drives both the
                    // editable flag and the status.
                    IsBurdenEnabled = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsBurdenActive = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    // ClockGenActive updates the status only when present and stores the localised
                    // Yes or No text rather than a bool; when it is absent, the previous status
                    // text remains.
                    if (ppattributes.ContainsKey("ClockGenActive"))
                    {
                        ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsClockActive = PPValue.ConvertPPValueToBool(ppattributes["ClockGenActive"]) ? PropertyEditor.ValueYes : PropertyEditor.ValueNo;
                    }
                    // A missing ClockGenEnable key turns clock generation off.
                    IsClockGenerationEnabled = ppattributes.ContainsKey("ClockGenEnable") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenEnable"]);
                }
            }
            finally
            {
                IsInitialising = default;
                IsCancel = default;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // Null dictionaries returned by the base class are replaced so the keys below can be
            // written.
            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            // Only the two enable flags are written; ClockGenActive is read on load but not
            // serialised.
            ppattributes["ClockGenEnable"] = PPValue.ConvertToPPValue<Boolean>(IsClockGenerationEnabled);
            ppattributes["Burden"] = PPValue.ConvertToPPValue<Boolean>(IsBurdenEnabled);
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                // Both flags stay editable whatever the base class would decide; every other
                // property uses the base rule.
                case nameof(IsBurdenEnabled):
                case nameof(IsClockGenerationEnabled):
                    return false;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
        #endregion
    }
}
