/*
 * Models a device's measurement regular-broadcast options as an expandable property-grid object.
 * It holds one boolean per broadcast quantity plus an All flag, and ReactiveUI observers keep All
 * and the options in step. A factory returns the four-option class for BaseRELDN devices or the
 * five-option subclass, which adds channel temperature, for BaseDIMDDX devices. Values are loaded
 * from particular-parameter (PP) attributes by InitialiseFromAttributes and written back under the
 * same keys by SerialiseAllAttributes. A guard flag stops the observers from feeding each other
 * during loading and while All pushes its value down, and edits are reported to the owning device
 * as IsModified changes.
 */
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.CGate;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Holds four broadcast options and an All flag; the ExpandableObjectConverter lets a property
    /// grid show it as a nested, expandable node.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeasurmentRegularBroadcastOptions : BasePropertyEditorObject
    {
        #region fields

        private bool all;
        private bool lamphours;
        private bool powersupplycurrent;
        private bool cbusvoltage;
        private bool unittemperature;
        /// <summary>
        /// Re-entrancy guard. While it is true, option changes do not recompute All and an All
        /// change does not overwrite the options. It is set during loading and while All copies its
        /// value into the options.
        /// </summary>
        private bool isUpdatingAllBroadcastOptions;

        #endregion

        /// <summary>
        /// Created in OnPropertiesChange, which the constructor calls, so it exists before any
        /// GetPropertyEnabled query.
        /// </summary>
        protected ObservableAsPropertyHelper<bool> allOptionsSelectedHelper;
        /// <summary>
        /// Owning device, taken with an as-cast, so it is null when the given object is not a
        /// BasePropertyEditorObject; SetIsModified relies on it being set.
        /// </summary>
        protected BasePropertyEditorObject parentDevice;
        /// <summary>
        /// PP keys this object owns; InitialiseFromAttributes passes only these entries on to the
        /// base initialiser, and the subclass appends its channel-temperature key.
        /// </summary>
        protected List<string> regularBroadcastOptionAttributeNames = new List<string>();

        #region constructor
        public MeasurmentRegularBroadcastOptions(IPropertyEditorObject propertyEditorObject) : base()
        {
            parentDevice = propertyEditorObject as BasePropertyEditorObject;
            regularBroadcastOptionAttributeNames.AddRange(new List<string>() { "MeasurementRegularBroadcastOptLampHrs", "MeasurementRegularBroadcastOptPowerSupplyCurrent", "MeasurementRegularBroadcastOptCBusVolt", "MeasurementRegularBroadcastOptUnitTemp" });

            // Wires the observers. The call is virtual, so for the subclass its override runs
            // here, before the subclass constructor body. WhenAnyValue emits current values on
            // subscription, so with every option still false All starts false.
            OnPropertiesChange();
        }
        #endregion

        #region properties

        /// <summary>
        /// Master switch: setting it writes the same value to every option, and it is recomputed as
        /// the AND of all options whenever one of them changes.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(All), Description = nameof(All), ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 1)]
        public bool All { get => all; set { this.SetPropertyIfChanged(ref all, value); this.RaisePropertyChanged(nameof(All)); } }

        /// <summary>
        /// Display Order values skip 3, so the subclass's ChannelTemperature appears between
        /// LampHours and PowerSupplyCurrent.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(LampHours), Description = nameof(LampHours), ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 2)]
        public bool LampHours { get => lamphours; set { this.SetPropertyIfChanged(ref lamphours, value); this.RaisePropertyChanged(nameof(LampHours)); } }

        [Browsable(true)]
        [Display(Name = nameof(PowerSupplyCurrent), Description = nameof(PowerSupplyCurrent), ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 4)]
        public bool PowerSupplyCurrent { get => powersupplycurrent; set { this.SetPropertyIfChanged(ref powersupplycurrent, value); this.RaisePropertyChanged(nameof(PowerSupplyCurrent)); } }

        /// <summary>
        /// The display name and description use the resource key CbusVolt rather than the property
        /// name.
        /// </summary>
        [Browsable(true)]
        [Display(Name = "CbusVolt", Description = "CbusVolt", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 5)]
        public bool CBusVoltage { get => cbusvoltage; set { this.SetPropertyIfChanged(ref cbusvoltage, value); this.RaisePropertyChanged(nameof(CBusVoltage)); } }

        [Browsable(true)]
        [Display(Name = "UnitTemp", Description = "UnitTemp", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 6)]
        public bool UnitTemperature { get => unittemperature; set { this.SetPropertyIfChanged(ref unittemperature, value); this.RaisePropertyChanged(nameof(UnitTemperature)); } }

        /// <summary>
        /// Follows All through the helper; GetPropertyEnabled uses it to disable the individual
        /// options while All is set.
        /// </summary>
        protected bool AllOptionsSelected => allOptionsSelectedHelper.Value;

        #endregion

        #region methods

        /// <summary>
        /// initialise the class from the data based on items retrieved from the C-Bus database
        /// </summary>
        /// <param name="attributes">dictionary of attributes</param>
        /// <param name="ppattributes">dictionary of PP (Particular parameter) attributes</param>
        /// <param name="customattributes">dictionary of custom attributes</param>
        /// <param name="isInitializing">true if the system is initializing the class</param>
        /// <param name="isCancel">true if the cancel button is pressed</param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // OID entries are narrowed by GetOidEntryFromDbAttribute, and PP entries are filtered
            // to this object's own keys, before the base initialiser sees them.
            IDictionary<AttribueDetail, IDictionary<string, string>> oidattributes = GetOidEntryFromDbAttribute(attributes);
            Dictionary<string, string> selectedppattributes = new Dictionary<string, string>(ppattributes.Where(d => regularBroadcastOptionAttributeNames.Contains(d.Key)));

            base.InitialiseFromAttributes(oidattributes, selectedppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // Set again after the base call so the flags hold during the property loads below; the
            // finally block clears them.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                //set the parameters
                isUpdatingAllBroadcastOptions = true;

                // Read from the unfiltered ppattributes by indexer with no presence check, so each
                // of the four keys must exist. Because the guard is set, these assignments do not
                // recompute All one by one.
                LampHours = PPValue.ConvertPPValueToBool(ppattributes["MeasurementRegularBroadcastOptLampHrs"]);
                PowerSupplyCurrent = PPValue.ConvertPPValueToBool(ppattributes["MeasurementRegularBroadcastOptPowerSupplyCurrent"]);
                CBusVoltage = PPValue.ConvertPPValueToBool(ppattributes["MeasurementRegularBroadcastOptCBusVolt"]);
                UnitTemperature = PPValue.ConvertPPValueToBool(ppattributes["MeasurementRegularBroadcastOptUnitTemp"]);

                // All is computed once from the loaded values, and the guard keeps its observer
                // from writing it back into the options. For the subclass this runs the
                // five-option override before ChannelTemperature is loaded, so the subclass calls
                // it again afterwards.
                InitializePropertyAll();
            }
            finally
            {
                // Cleared even if a key is missing or a conversion throws, so later user edits
                // link All and the options again.
                isUpdatingAllBroadcastOptions = false;
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <summary>
        /// Convert this classes properties into a set of attributes to be saved to the database
        /// </summary>
        /// <param name="attributes">dictionary of attribute (OID) tags</param>
        /// <param name="ppattributes">dictionary of PP (Particular parameter) attributes</param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // Base serialisation creates the dictionaries; the four option keys are then written
            // into the PP dictionary, replacing any existing values under those keys.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            ppattributes["MeasurementRegularBroadcastOptLampHrs"] = PPValue.ConvertToPPValue<bool>(LampHours, false, true);
            ppattributes["MeasurementRegularBroadcastOptPowerSupplyCurrent"] = PPValue.ConvertToPPValue<bool>(PowerSupplyCurrent, false, true);
            ppattributes["MeasurementRegularBroadcastOptCBusVolt"] = PPValue.ConvertToPPValue<bool>(CBusVoltage, false, true);
            ppattributes["MeasurementRegularBroadcastOptUnitTemp"] = PPValue.ConvertToPPValue<bool>(UnitTemperature, false, true);
        }

        /// <summary>
        /// Disables the four option editors while All is set, so options can only be edited
        /// individually when All is off; other names fall through to the base.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(MeasurmentRegularBroadcastOptions.LampHours):
                case nameof(MeasurmentRegularBroadcastOptions.PowerSupplyCurrent):
                case nameof(MeasurmentRegularBroadcastOptions.CBusVoltage):
                case nameof(MeasurmentRegularBroadcastOptions.UnitTemperature):
                    return !AllOptionsSelected;

                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        public override string ToString()
        {
            // Returns an empty string, so anywhere this object is shown as text it appears blank.
            return string.Empty;
        }


        /// <summary>
        /// Reports a change as the parent device's IsModified instead of tracking modification on
        /// this nested object.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(BasePropertyEditorObject.IsModified));
        }

        protected virtual void OnPropertiesChange()
        {
            // Select(x => x) passes values through unchanged; ToProperty feeds AllOptionsSelected.
            allOptionsSelectedHelper = this.WhenAnyValue(x => x.All)
               .Select(x => x)
               .ToProperty(this, x => x.AllOptionsSelected);

            // Recomputes All as the AND of the four options unless the guard is set. Example: with
            // LampHours, PowerSupplyCurrent and CBusVoltage true, setting UnitTemperature true
            // gives All = true. If All is true and code clears LampHours, All becomes false, and
            // the observer below then writes false to the other three as well.
            this.WhenAnyValue(
                    x => x.LampHours,
                    x => x.PowerSupplyCurrent,
                    x => x.CBusVoltage,
                    x => x.UnitTemperature)
                .Subscribe(val =>
                {
                    if (!isUpdatingAllBroadcastOptions)
                        All = val.Item1 && val.Item2 && val.Item3 && val.Item4;
                });

            // Copies All into every option. The guard is set first so those writes do not
            // recompute All partway through.
            this.WhenAnyValue(
                x => x.All)
                .Subscribe(val =>
                {
                    if (isUpdatingAllBroadcastOptions)
                        return;
                    isUpdatingAllBroadcastOptions = true;
                    LampHours = val;
                    PowerSupplyCurrent = val;
                    CBusVoltage = val;
                    UnitTemperature = val;

                    isUpdatingAllBroadcastOptions = false;
                });
        }
        protected virtual void InitializePropertyAll()
        {
            // Sets All from the current options; it is called at the end of loading while the
            // guard is set, so the options are not overwritten.
            All = LampHours && PowerSupplyCurrent && CBusVoltage && UnitTemperature;
        }

        #endregion
    }


    /// <summary>
    /// Chooses the option set by device type: BaseRELDN gets the four-option class, BaseDIMDDX gets
    /// the five-option subclass, and any other object gets null, which callers must handle.
    /// </summary>
    public class MeasurmentRegularBroadcastOptionsFactory
    {
        public MeasurmentRegularBroadcastOptions GetRegularBroadcastOptions(IPropertyEditorObject peObject)
        {
            if (peObject is BaseRELDN)
                return new MeasurmentRegularBroadcastOptions(peObject);
            else
            if (peObject is BaseDIMDDX)
                return new MeasurementRegularBroadcastOptionDIMDDX(peObject);
            else
                return null;
        }
    }



    /// <summary>
    /// Adds a channel-temperature option for BaseDIMDDX devices and overrides the observers, the
    /// All computation, and the load and save steps to include it.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeasurementRegularBroadcastOptionDIMDDX : MeasurmentRegularBroadcastOptions
    {
        #region fields

        private bool channeltempreature;
        /// <summary>
        /// Separate from the base class's private guard of the same name. The overridden observers
        /// read this one, so this class must set it itself.
        /// </summary>
        private bool isUpdatingAllBroadcastOptions;

        #endregion

        #region constructor
        public MeasurementRegularBroadcastOptionDIMDDX(IPropertyEditorObject propertyEditorObject) : base(propertyEditorObject)
        {
            // Runs after the base constructor, so the key is registered before any
            // InitialiseFromAttributes call and survives its PP filter.
            regularBroadcastOptionAttributeNames.Add("MeasurementRegularBroadcastOptChTemp");
        }
        #endregion

        #region properties
        [Browsable(true)]
        [Display(Name = nameof(ChannelTemperature), Description = nameof(ChannelTemperature), ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 3)]
        public bool ChannelTemperature { get => channeltempreature; set { this.SetPropertyIfChanged(ref channeltempreature, value); this.RaisePropertyChanged(nameof(ChannelTemperature)); } }

        #endregion

        #region methods

        /// <summary>
        /// initialise the class from the data based on items retrieved from the C-Bus database
        /// </summary>
        /// <param name="attributes">dictionary of attributes</param>
        /// <param name="ppattributes">dictionary of PP (Particular parameter) attributes</param>
        /// <param name="customattributes">dictionary of custom attributes</param>
        /// <param name="isInitializing">true if the system is initializing the class</param>
        /// <param name="isCancel">true if the cancel button is pressed</param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {

            // Raised before the base load so this class's observers, which read this guard,
            // neither recompute All nor push it into the options while the base loads its four
            // options.
            isUpdatingAllBroadcastOptions = true;
            try
            {
                base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            }
            catch
            {
                // On failure the guard is reset and the exception rethrown, because the finally
                // block below is not reached from here.
                isUpdatingAllBroadcastOptions = false;
                throw;
            }
            // The base's finally block cleared these flags, so they are set again for the
            // channel-temperature load.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            // The channel-temperature key is read by indexer in the same way as the base keys, so
            // it must be present.
            try
            {
                //set the parameters
                ChannelTemperature = PPValue.ConvertPPValueToBool(ppattributes["MeasurementRegularBroadcastOptChTemp"]);
                // Second computation of All, now that ChannelTemperature is loaded; the
                // computation inside the base load used its previous value.
                InitializePropertyAll();

            }
            finally
            {
                isUpdatingAllBroadcastOptions = false;
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <summary>
        /// Convert this classes properties into a set of attributes to be saved to the database
        /// </summary>
        /// <param name="attributes">dictionary of attribute (OID) tags</param>
        /// <param name="ppattributes">dictionary of PP (Particular parameter) attributes</param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base writes the four shared keys, and then the channel-temperature key is added.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            ppattributes["MeasurementRegularBroadcastOptChTemp"] = PPValue.ConvertToPPValue<bool>(ChannelTemperature, false, true);
        }

        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                // ChannelTemperature is disabled along with the base four while All is set.
                case nameof(MeasurementRegularBroadcastOptionDIMDDX.ChannelTemperature):
                    return !AllOptionsSelected;

                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(BasePropertyEditorObject.IsModified));
        }

        /// <summary>
        /// Replaces rather than extends the base wiring, since base.OnPropertiesChange is not
        /// called, so All and the five options are linked only by these observers. It runs from the
        /// base constructor, before this class's constructor body.
        /// </summary>
        protected override void OnPropertiesChange()
        {
            allOptionsSelectedHelper = this.WhenAnyValue(x => x.All)
               .Select(x => x)
               .ToProperty(this, x => x.AllOptionsSelected);

            // Same AND as the base, but over five options, with ChannelTemperature second to match
            // the order of the tuple items.
            this.WhenAnyValue(
                    x => x.LampHours,
                    x => x.ChannelTemperature,
                    x => x.PowerSupplyCurrent,
                    x => x.CBusVoltage,
                    x => x.UnitTemperature)
                .Subscribe(val =>
                {
                    if (!isUpdatingAllBroadcastOptions)
                        All = val.Item1 && val.Item2 && val.Item3 && val.Item4 && val.Item5;
                });

            // Writes All into all five options under this class's guard.
            this.WhenAnyValue(
                x => x.All)
                .Subscribe(val =>
                {
                    if (isUpdatingAllBroadcastOptions)
                        return;
                    isUpdatingAllBroadcastOptions = true;
                    LampHours = val;
                    ChannelTemperature = val;
                    PowerSupplyCurrent = val;
                    CBusVoltage = val;
                    UnitTemperature = val;

                    isUpdatingAllBroadcastOptions = false;
                });
        }
        /// <summary>
        /// All is true only when all five options are true; it is called at the end of each load
        /// pass.
        /// </summary>
        protected override void InitializePropertyAll()
        {
            All = LampHours && ChannelTemperature && PowerSupplyCurrent && CBusVoltage && UnitTemperature;
        }
        #endregion
    }

}
