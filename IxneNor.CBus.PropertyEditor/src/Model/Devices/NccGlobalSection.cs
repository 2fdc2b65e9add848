/*
 * Presents a device's global settings as editable boolean properties and converts them to and from
 * the attribute dictionaries the editor loads and saves. InitialiseFromAttributes narrows the
 * incoming database and parameter attributes to this section's names and hands them to the base
 * class. It then sets each flag from its parameter key, and sets the power-supply flag from a
 * database key unless the parent is a network device. SerialiseAllAttributes writes the six
 * parameter flags back as "1" or "0". The parent device's network state is mirrored through a
 * dispatcher-scheduled subscription, and modification notices are raised on the parent.
 */
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;

using PPValue = IxneNor.CBus.PropertyEditor.CGate.PPValue;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;


namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccGlobalSection : BasePropertyEditorObject
    {
        /// <summary>
        /// Owner of this section; SetIsModified raises its IsModified change instead of this
        /// object's.
        /// </summary>
        protected BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Copy of the parent's IsNetworkDevice, written only by the subscription set up in the
        /// constructor.
        /// </summary>
        protected bool isNetworkDevice;
        private bool cbusClock;
        private bool networkHardwareBurden;
        private bool disablePowerSupplyToggle;
        private bool disablecBusPriority;
        private bool disableLocalToggle;
        private bool disableClockGeneratorToggle;
        private bool inbuiltCbusPowerSupply;

        /// <summary>
        /// Whitelist of parameter keys passed to the base class; FactoryResetDisable is passed on
        /// but no property here reads it.
        /// </summary>
        protected List<string> globalSectionPpAttributesName;
        /// <summary>
        /// Whitelist of database keys passed to the base class.
        /// </summary>
        protected List<string> globalSectionDbAttributesName;


        public NccGlobalSection(IPropertyEditorObject parentPEObject, INetworkService nsvc, ILiveNetworkService lvnsvc,
            IDeviceService dvsvc, IDialogService dgsvc, ISchedulerService srsvc)
        {
            parentDevice = parentPEObject as BasePropertyEditorObject;

            CBusDevice cbusDevice = parentPEObject as CBusDevice;

            // Keeps isNetworkDevice in step with the parent; because values arrive on the
            // dispatcher, InitialiseFromAttributes uses whatever value has been delivered when it
            // runs.
            cbusDevice.WhenAnyValue(dev => dev.IsNetworkDevice)
                .ObserveOn(srsvc.Dispatcher)
                .Subscribe(x =>
                {
                    this.isNetworkDevice = x;
                });

            // Only these database keys reach the base class; any other database attributes are
            // dropped by GetEntryForGivenDbAttribute.
            globalSectionDbAttributesName = new List<string>
            {
                "OID",
                "SwitchablePowerSupplyEnabled",
            };

            globalSectionPpAttributesName = new List<string>
            {
                "ClockGenEnable",
                "HardwareBurdenMarker",
                "LocalToggleDisable",
                "PowerSupplyToggleDisable",
                "CBusPriorityDisable",
                "ClockGeneratorToggleDisable",
                "FactoryResetDisable",
            };
        }


        /// <summary>
        /// Stored under the parameter key ClockGenEnable.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "IsClockGenerationEnabled", Description = "IsClockGenerationEnabledDescription",
        GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        public bool CbusClock
        {
            get => this.cbusClock;
            set => this.SetPropertyIfChanged(ref this.cbusClock, value);
        }


        /// <summary>
        /// Stored under the parameter key HardwareBurdenMarker.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "NetworkHardwareBurden", Description = "NetworkHardwareBurdenDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Info(typeof(Language.PropertyEditor), "NetworkHardwareBurdenTooltipInfo")]
        public bool NetworkHardwareBurden
        {
            get => this.networkHardwareBurden;
            set => this.SetPropertyIfChanged(ref this.networkHardwareBurden, value);
        }

        /// <summary>
        /// Loaded from the database key SwitchablePowerSupplyEnabled, for non-network devices only;
        /// SerialiseAllAttributes never writes it back, and GetPropertyReadOnly makes it read-only.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "InbuiltCbusPowerSupply", Description = "InbuiltCbusPowerSupplyDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public bool InbuiltCbusPowerSupply
        {
            get => this.inbuiltCbusPowerSupply;
            set => this.SetPropertyIfChanged(ref this.inbuiltCbusPowerSupply, value);
        }

        /// <summary>
        /// Stored under the parameter key LocalToggleDisable.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "DisableLocalToggle", Description = "DisableLocalToggleDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        public bool DisableLocalToggle
        {
            get => this.disableLocalToggle;
            set => this.SetPropertyIfChanged(ref this.disableLocalToggle, value);
        }

        /// <summary>
        /// Stored under the parameter key PowerSupplyToggleDisable.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "DisablePowerSupplyToggle", Description = "DisablePowerSupplyToggleDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 6)]
        public bool DisablePowerSupplyToggle
        {
            get => this.disablePowerSupplyToggle;
            set => this.SetPropertyIfChanged(ref this.disablePowerSupplyToggle, value);
        }


        /// <summary>
        /// Stored under the parameter key CBusPriorityDisable.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "DisableCbusPriority", Description = "DisableCbusPriorityDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 7)]
        public bool DisableCbusPriority
        {
            get => this.disablecBusPriority;
            set => this.SetPropertyIfChanged(ref this.disablecBusPriority, value);
        }

        /// <summary>
        /// Stored under the parameter key ClockGeneratorToggleDisable.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "DisableClockGeneratorToggle", Description = "DisableClockGeneratorToggleDescription",
            GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 8)]
        public bool DisableClockGeneratorToggle
        {
            get => this.disableClockGeneratorToggle;
            set => this.SetPropertyIfChanged(ref this.disableClockGeneratorToggle, value);
        }

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var newdbattributes = GetEntryForGivenDbAttribute(attributes, globalSectionDbAttributesName);

            // Filters by key membership, so the base sees only this section's parameter keys; the
            // reads further down use the unfiltered ppattributes, which hold the same values for
            // these keys.
            var newppattributes = new Dictionary<string, string>
                (ppattributes.Where(d => globalSectionPpAttributesName.Contains(d.Key)));


            // The base is given the filtered sets before any property here is assigned, so its
            // initial state is in place first.
            base.InitialiseFromAttributes(newdbattributes, newppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // Flags are raised while properties are assigned, and the finally block clears them
            // even if a conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {

                if (attributes != null)
                {
                    if (attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                    {
                        if (attributes[AttribueDetail.BaseDbAttribute] != null)
                        {
                            // Network devices skip this, so their InbuiltCbusPowerSupply keeps its
                            // previous value.
                            if (!isNetworkDevice && attributes[AttribueDetail.BaseDbAttribute].ContainsKey("SwitchablePowerSupplyEnabled"))
                            {
                                InbuiltCbusPowerSupply = ProcessInbuiltPowerSupply(attributes[AttribueDetail.BaseDbAttribute]["SwitchablePowerSupplyEnabled"]);
                            }
                        }
                    }
                }

                // Each flag changes only when its key is present; a missing key leaves the current
                // value as it is.
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("ClockGenEnable"))
                    {
                        CbusClock = ppattributes["ClockGenEnable"].ConvertToBoolean();
                    }

                    if (ppattributes.ContainsKey("HardwareBurdenMarker"))
                    {
                        NetworkHardwareBurden = ppattributes["HardwareBurdenMarker"].ConvertToBoolean();
                    }

                    if (ppattributes.ContainsKey("LocalToggleDisable"))
                    {
                        DisableLocalToggle = ppattributes["LocalToggleDisable"].ConvertToBoolean();
                    }

                    if (ppattributes.ContainsKey("PowerSupplyToggleDisable"))
                    {
                        DisablePowerSupplyToggle = ppattributes["PowerSupplyToggleDisable"].ConvertToBoolean();
                    }

                    if (ppattributes.ContainsKey("CBusPriorityDisable"))
                    {
                        DisableCbusPriority = ppattributes["CBusPriorityDisable"].ConvertToBoolean();
                    }

                    if (ppattributes.ContainsKey("ClockGeneratorToggleDisable"))
                    {
                        DisableClockGeneratorToggle = ppattributes["ClockGeneratorToggleDisable"].ConvertToBoolean();
                    }

                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }


        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base fills the out dictionaries first, and the assignments below overwrite any
            // entries it wrote under the same keys.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            // Backing fields are read directly and each flag is written as "1" or "0", e.g.
            // cbusClock true gives ClockGenEnable = "1".
            ppattributes["ClockGenEnable"] = cbusClock ? "1" : "0";
            ppattributes["HardwareBurdenMarker"] = networkHardwareBurden ? "1" : "0";
            ppattributes["LocalToggleDisable"] = disableLocalToggle ? "1" : "0";
            ppattributes["PowerSupplyToggleDisable"] = disablePowerSupplyToggle ? "1" : "0";
            ppattributes["CBusPriorityDisable"] = disablecBusPriority ? "1" : "0";
            ppattributes["ClockGeneratorToggleDisable"] = disableClockGeneratorToggle ? "1" : "0";
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            // The six parameter-backed flags are always editable and InbuiltCbusPowerSupply is
            // always read-only; any other name falls through to the base rule.
            switch (propertyname)
            {
                case nameof(this.CbusClock):
                case nameof(this.NetworkHardwareBurden):
                case nameof(this.DisableLocalToggle):
                case nameof(this.DisablePowerSupplyToggle):
                case nameof(this.DisableCbusPriority):
                case nameof(this.DisableClockGeneratorToggle):
                    return false;
                case nameof(this.InbuiltCbusPowerSupply):
                    return true;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            // InbuiltCbusPowerSupply is shown for every device, overriding whatever the base would
            // decide; other names use the base rule.
            switch (propertyname)
            {
                case nameof(this.InbuiltCbusPowerSupply):
                    return true;
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        protected override void SetIsModified()
        {
            // Changes in this section are reported as a change of the parent's IsModified, so the
            // parent re-evaluates its modified state.
            parentDevice.RaisePropertyChanged(nameof(BasePropertyEditorObject.IsModified));
        }

        /// <summary>
        /// Empty, null or the text "null" in any letter case, e.g. "NULL", map to false; every
        /// other value goes to PPValue.ConvertPPValueToBool.
        /// </summary>
        private bool ProcessInbuiltPowerSupply(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            if (value.ToLower() == "null") return false;
            return PPValue.ConvertPPValueToBool(value);
        }

        private string SerializeBoolToStringValue(bool value, string attributeName, AttribueDetail attributeInfo, bool dbattribute = true)
        {
            // dbattribute picks the initial database attributes for attributeInfo, or else the
            // initial parameter attributes, as the baseline to compare against.
            var attributeCollection = dbattribute ? initialdbattributes[attributeInfo] : initialppattributes;
            var oldvalue = attributeCollection.ContainsKey(attributeName) ? attributeCollection[attributeName] : null;

            // With no earlier value the result is plain "1" or "0".
            if (oldvalue == null) /*missing attribute*/ return value ? "1" : "0";

            // Keeps the original spelling when it already means false, e.g. an old "False" with
            // value false returns "False" unchanged.
            if (!value && (new[] { "null", "0", "false" }.Contains(oldvalue.ToLower())))
                return oldvalue; //dont change null/0/false

            // Likewise keeps an original true spelling, e.g. an old "TRUE" with value true returns
            // "TRUE".
            if (value && (new[] { "1", "true" }.Contains(oldvalue.ToLower())))
                return oldvalue; //dont change 1/true

            // The old value disagrees or is unrecognised, e.g. an old "true" with value false, so
            // "0" or "1" replaces it.
            return value ? "1" : "0";

        }

    }
}
