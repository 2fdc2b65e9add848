/*
 * Models the advanced settings of one dimmer channel for a property grid: warn-before-off time and
 * level, power recovery, power-on delay, lamp profile, dimming curve and channel logic, on top of
 * the minimum and maximum levels inherited from the base channel section. InitialiseFromAttributes
 * reads channel-prefixed pp attribute strings into these properties, and SerialiseAllAttributes
 * writes them back in the same formats: reversed binary digit lists, hexadecimal levels and
 * hexadecimal seconds. The grid overrides decide which properties are enabled, editable, visible
 * and offered as drop-downs. The warn-before-off level is shown and written only while the
 * warn-before-off time is non-zero, and the constructor must build the attribute key names before
 * any initialisation runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ApplicationResources = IxneNor.CBus.Language.PropertyEditor;
using DataHelper = IxneNor.CBus.Core.DataHelper;
using System.Reactive.Linq;
using IxneNor.CBus.PropertyEditor.Editors;
using static IxneNor.CBus.Core.DataHelper;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using static IxneNor.CBus.PropertyEditor.Model.Devices.DeviceConstants;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// ExpandableObjectConverter lets the grid expand this object in place and show its properties
    /// as child rows.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCDimmerChannelAdvanced : BaseDimmerChannelAdvancedSection
    {
        /// <summary>
        /// Upper bound on the warn-before-off level choices; GetStandardValuesForProperty drops any
        /// entry whose SelectedValue is above 75.
        /// </summary>
        private const int maxWarnBeforeOffLevel = 75;

        private int warnBeforeOffTime = 0;

        private int warnBeforeOffLevel = 0;

        /// <summary>
        /// Holds either the OnOffEnum.On value, meaning restore the previous level at power-on, or
        /// a restore level to use instead.
        /// </summary>
        private int powerRecovery = (int)OnOffEnum.On;

        /// <summary>
        /// Restore level as read from the attributes. It is written back unchanged when
        /// PowerRecovery is On, so choosing On does not lose the stored level.
        /// </summary>
        private int initialRestoreLevel;

        private string attributeMaxLevel = string.Empty;

        private string attributeMinLevel = string.Empty;

        private string attributeWarnBeforeOffTime = string.Empty;

        private string attributeWarnBeforeOffLevel = string.Empty;

        private string attributeChannelRestoreLevel = string.Empty;

        private string attributeChannelRestoreToPreviousLevelAtPowerOn = string.Empty;

        private string attributeChannelPowerOnDelay = string.Empty;

        private string attributeLampProfile = string.Empty;

        private string attributeDimmingCurve = string.Empty;

        /// <summary>
        /// Pp attribute keys that this section passes down to the base initialiser; it is filled by
        /// InitializeAdvancedSectionAttribute.
        /// </summary>
        private List<string> advancedSectionPpAttributesName = new List<string>();

        private ObservableCollectionExtended<KeyValueSelectionPair> warnBeforeOffTimeCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();

        private ObservableCollectionExtended<KeyValueSelectionPair> warnBeforeOffLevelCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();

        private ObservableCollectionExtended<KeyValueSelectionPair> powerRecoveryCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();

        /// <summary>
        /// One instance serves both the LampProfile and DimmingCurve properties, so the two grid
        /// rows edit the same shared object.
        /// </summary>
        private ObservableLampProfileAndDimmingCurve lampProfileAndDimmingCurve;

        /// <summary>
        /// Tracks whether WarnBeforeOffTime is non-zero; GetPropertyVisibility reads it for the
        /// WarnBeforeOffLevel row.
        /// </summary>
        private ObservableAsPropertyHelper<bool> warnBeforeOffLevelVisiblityHelper;

        private NCCDimmerAdvancedChannelLogic nccDimmerChannelLogic;

        private StepperControlVM powerOnDelayVm = new StepperControlVM(false, true, true);

        public NCCDimmerChannelAdvanced(IPropertyEditorObject parentPEObject, ObservableLampProfileAndDimmingCurvesDataSource lampProfAndDimCurveDataSource, DimmerChannelLogic chLogic, int chIndex, IObservable<IChangeSet<CbusObservableApplication>> applications, BaseDimmerServices svc)
            : base(parentPEObject, chIndex, svc)
        {
            // BindIsModifiedTo ties edits to the profile and curve to the parent object's modified
            // state.
            lampProfileAndDimmingCurve = new ObservableLampProfileAndDimmingCurve(parentPEObject, lampProfAndDimCurveDataSource, svc.SchedulerService);
            lampProfileAndDimmingCurve.BindIsModifiedTo(parentPEObject);

            // The delay stepper allows 5 seconds up to 33 minutes 5 seconds (1985 s). It moves in
            // 5-second steps for seconds and 1-minute steps for minutes.
            powerOnDelayVm.ValidMinValue = new TimeSpan(0, 0, 5);
            powerOnDelayVm.ValidMaxValue = new TimeSpan(0, 33, 5);
            powerOnDelayVm.SecondsChangeInterval = new TimeSpan(0, 0, 5);
            powerOnDelayVm.MinutesChangeInterval = new TimeSpan(0, 1, 0);
            powerOnDelayVm.BindIsModifiedTo(parentPEObject);

            // Must run before any initialisation, because every attribute lookup below uses the
            // per-channel key names built here.
            this.InitializeAdvancedSectionAttribute(chIndex);
            warnBeforeOffTimeCollection = GetWarnBeforeOffTimeCollection();
            warnBeforeOffLevelCollection = GetWarnBeforeOffLevelCollection();
            powerRecoveryCollection = GetPowerRecoveryCollection();
            // WhenAnyValue also emits the current value, so the helper has a value at once: a time
            // of 0 makes the level hidden, and any other value makes it visible.
            warnBeforeOffLevelVisiblityHelper = this.WhenAnyValue(x => x.WarnBeforeOffTime)
                                                    .Select(x => x != 0)
                                                    .ToProperty(this, x => x.WarnBeforeOffLevelVisiblity);

            // The logic object receives the parent only when it implements
            // ILogicGroupDeviceSupport; otherwise the `as` cast passes null.
            nccDimmerChannelLogic = new NCCDimmerAdvancedChannelLogic(
                parentPEObject as ILogicGroupDeviceSupport,
                chLogic,
                applications,
                new NCCDimmerAdvancedChannelLogic.BaseDimmerServices(this.schedulerService, this.networkService, this.dialogService));
        }

        /// <summary>
        /// Kept private, so it never appears as a grid row itself; the grid reaches it only through
        /// GetPropertyVisibility.
        /// </summary>
        private bool WarnBeforeOffLevelVisiblity => warnBeforeOffLevelVisiblityHelper.Value;

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.WarnBeforeOffTime),
            Order = (int)ChannelPropertyDisplayOrder.PropertyEditorWarnBeforeOffTime,
            Description = nameof(ApplicationResources.WarnBeforeOffTimeDescription),
            ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int WarnBeforeOffTime
        {
            get => warnBeforeOffTime;
            set
            {
                this.SetPropertyIfChanged(ref warnBeforeOffTime, value);
                // The override of GetConnectedPropertiesNameList below names WarnBeforeOffLevel as
                // connected to this property. The grid can then refresh that row's visibility and
                // values whenever the time changes.
                RaiseConnectedPropertyChangeFor(nameof(WarnBeforeOffTime));
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.WarnBeforeOffLevel),
            Order = (int)ChannelPropertyDisplayOrder.PropertyEditorWarnBeforeOffTime,
            Description = nameof(ApplicationResources.WarnBeforeOffLevelDescription),
            ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int WarnBeforeOffLevel
        {
            get => warnBeforeOffLevel;
            set => this.SetPropertyIfChanged(ref warnBeforeOffLevel, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.LoadProfile),
            Order = (int)ChannelPropertyDisplayOrder.PropertyEditorLampProfile,
            Description = nameof(ApplicationResources.LampProfileDescription),
            ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(LampProfileComboBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [Info(typeof(ApplicationResources), nameof(ApplicationResources.LoadProfileTooltipMessage))]
        public ObservableLampProfileAndDimmingCurve LampProfile
        {
            // Returns the same object as DimmingCurve; the two properties differ only in their
            // display attributes and editor.
            get => lampProfileAndDimmingCurve;
        }

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.DimmingCurve),
            Order = (int)ChannelPropertyDisplayOrder.PropertyEditorDimmingCurve,
            Description = nameof(ApplicationResources.DimmingCurveDescription),
            ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(DimmingCurveComboBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public ObservableLampProfileAndDimmingCurve DimmingCurve
        {
            get => lampProfileAndDimmingCurve;
        }

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.PowerRecovery),
           Order = (int)ChannelPropertyDisplayOrder.PropertyEditorPowerRecovery,
           Description = nameof(ApplicationResources.PowerRecoveryDescription),
           ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int PowerRecovery
        {
            get => powerRecovery;
            set => this.SetPropertyIfChanged(ref powerRecovery, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.PowerOnDelay),
           Order = (int)ChannelPropertyDisplayOrder.PropertyEditorPowerOnDelay,
           Description = nameof(ApplicationResources.PowerOnDelayDescription),
           ResourceType = typeof(ApplicationResources))]
        [Editor(typeof(StepperPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [Info(typeof(ApplicationResources), nameof(ApplicationResources.PowerOnDelayDescription))]
        public StepperControlVM PowerOnDelay => powerOnDelayVm;

        [Browsable(true)]
        [Display(Name = nameof(ApplicationResources.DimmerChannelLogic),
           Order = (int)ChannelPropertyDisplayOrder.PropertyEditorDimmerChannelLogic,
           Description = nameof(ApplicationResources.DimmerChannelLogic),
           ResourceType = typeof(ApplicationResources))]
        [Info(typeof(ApplicationResources), nameof(ApplicationResources.LogicAssigment_Info))]
        public NCCDimmerAdvancedChannelLogic NCCDimmerChannelLogic
        {
            get => nccDimmerChannelLogic;
        }

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliatributes, bool isInitializing = true, bool isCancel = false)
        {
            // The base section gets only the OID entry from the database attributes and a filtered
            // copy of the pp attributes. NCCDimmerChannelLogic, further down, gets the full sets.
            var oidattribues = this.GetOidEntryFromDbAttribute(attributes);

            // Keeps only the keys listed in advancedSectionPpAttributesName; for example, channel
            // 2 keeps "Ch2Minlevel" and drops keys that belong to other channels.
            var filteredPpattributes = new Dictionary<string, string>(ppattributes.Where(d => advancedSectionPpAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(oidattribues, filteredPpattributes, customattributes, daliatributes, isInitializing, isCancel);

            // The flags are set after the base call so that the setters below run in initialising
            // or cancel mode. The finally block clears them even if a conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    #region InitialiseFromDBAndPP

                    // Stored as space-separated binary digits in reversed order. The string is
                    // reversed back, the spaces are removed and the result is parsed in base 2,
                    // which undoes the serialisation at 258.
                    if (ppattributes.ContainsKey(attributeLampProfile))
                    {
                        this.LampProfile.LampProfileViewModel.ProfileSelection =
                            ConvertToInteger(GetStringWithoutSpace(ppattributes[attributeLampProfile].Reverse()), 2);
                    }

                    // Read after the lamp profile, so the conduction update at 209 uses a profile
                    // selection that has already been loaded in this call.
                    if (ppattributes.ContainsKey(attributeDimmingCurve))
                    {
                        this.DimmingCurve.DimmingCurveViewModel.CurveSelection =
                            ConvertToInteger(GetStringWithoutSpace(ppattributes[attributeDimmingCurve].Reverse()), 2);
                        UpdateConductionRangeForSelectedCurve(LampProfile.LampProfileViewModel.ProfileSelection);
                    }

                    // The level is stored in hexadecimal and converted to a percentage for
                    // display; the serialiser reverses this with PercentageToLevel.
                    if (ppattributes.ContainsKey(attributeMaxLevel))
                        MaxLevelPercent = LevelToPercentage(ConvertToInteger(ppattributes[attributeMaxLevel], 16));

                    if (ppattributes.ContainsKey(attributeMinLevel))
                        MinLevelPercent = LevelToPercentage(ConvertToInteger(ppattributes[attributeMinLevel], 16));

                    // Uses the same reversed binary-digit format as the lamp profile, padded to 4
                    // digits when written.
                    if (ppattributes.ContainsKey(attributeWarnBeforeOffTime))
                        WarnBeforeOffTime = ConvertToInteger(GetStringWithoutSpace(ppattributes[attributeWarnBeforeOffTime].Reverse()), 2);

                    if (ppattributes.ContainsKey(attributeWarnBeforeOffLevel))
                        WarnBeforeOffLevel = LevelToPercentage(ConvertToInteger(ppattributes[attributeWarnBeforeOffLevel], 16));

                    // Both keys are needed, because PowerRecovery combines them; if either is
                    // missing, PowerRecovery keeps its previous value.
                    if (ppattributes.ContainsKey(attributeChannelRestoreLevel) && ppattributes.ContainsKey(attributeChannelRestoreToPreviousLevelAtPowerOn))
                    {
                        var restoreToPreviousLevel = Convert.ToInt32(ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn]);
                        var restoreLevel = ConvertToInteger(ppattributes[attributeChannelRestoreLevel], 16);
                        // If the restore-to-previous flag equals On, PowerRecovery holds On.
                        // Otherwise it holds the hexadecimal restore level, for example "1A" gives
                        // 26.
                        PowerRecovery = restoreToPreviousLevel == (int)OnOffEnum.On
                            ? restoreToPreviousLevel
                            : restoreLevel;

                        initialRestoreLevel = restoreLevel;
                    }

                    // The delay is stored as hexadecimal seconds and becomes minutes and seconds
                    // for the stepper.
                    if (ppattributes.ContainsKey(attributeChannelPowerOnDelay))
                        this.PowerOnDelay.SelectedTime = ProcessPowerOnDelayPpAttribute(ppattributes[attributeChannelPowerOnDelay]);

                    // These helpers raise change notifications so that the grid rows and the
                    // visibility helper re-read the values loaded above.
                    UpdateWarnBeofrOffLevelUi(isInitializing, isCancel);
                    UpdateLevelUi(isInitializing, isCancel);
                    // Channel logic reads from the complete, unfiltered attribute sets, and its
                    // logic function is updated only after it has been initialised.
                    NCCDimmerChannelLogic.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliatributes, isInitializing, isCancel);
                    NCCDimmerChannelLogic.UpdateLogicFunction(isInitializing, isCancel);
                }
                #endregion InitialiseFromDBAndPP
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string>
                                                           customattributes, out IDictionary<int, IDictionary<string, string>> daliatributes)
        {
            #region DBAndPPSerialise
            // The base fills the out dictionaries first; the lines below add or overwrite this
            // section's keys in the same ppattributes instance.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliatributes);

            // The selection is written in binary, left-padded to 3 digits, reversed and
            // space-separated; for example, the string "11" becomes "011", then "110", before
            // spacing.
            ppattributes[attributeLampProfile] = GetSpaceSeperatedString(ConvertToBinary(LampProfile.LampProfileViewModel.ProfileSelection).PadLeft(3, '0').Reverse());
            ppattributes[attributeDimmingCurve] = GetSpaceSeperatedString(ConvertToBinary(DimmingCurve.DimmingCurveViewModel.CurveSelection).PadLeft(3, '0').Reverse());
            ppattributes[attributeMinLevel] = ConvertToHexaDecimal(PercentageToLevel(MinLevelPercent));
            ppattributes[attributeMaxLevel] = ConvertToHexaDecimal(PercentageToLevel(MaxLevelPercent));
            // Padded to 4 binary digits, then reversed and spaced the same way as the profile and
            // the curve.
            ppattributes[attributeWarnBeforeOffTime] = GetSpaceSeperatedString(ConvertToBinary(WarnBeforeOffTime).PadLeft(4, '0').Reverse());
            // The level is written only while a warn time is set. When the time is 0, any stale
            // level key from the base output is removed.
            if (WarnBeforeOffTime != 0)
            {
                ppattributes[attributeWarnBeforeOffLevel] = ConvertToHexaDecimal(PercentageToLevel(WarnBeforeOffLevel));
            }
            else
            {
                ppattributes.Remove(attributeWarnBeforeOffLevel);
            }

            // When PowerRecovery is On, the original restore level is kept and the flag is written
            // as On's integer value. Otherwise the selected value becomes the restore level and
            // the flag is written as "0".
            if (PowerRecovery == (int)OnOffEnum.On)
            {
                ppattributes[attributeChannelRestoreLevel] = ConvertToHexaDecimal(initialRestoreLevel);
                ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn] = PowerRecovery.ToString();
            }
            else
            {
                ppattributes[attributeChannelRestoreLevel] = ConvertToHexaDecimal(PowerRecovery);
                ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn] = "0";
            }

            // The fractional part of TotalSeconds is dropped, and the seconds are written as a
            // two-byte hexadecimal value; for example, 2 min 5 s becomes 125 seconds.
            ppattributes[attributeChannelPowerOnDelay] = DataHelper.ConvertToTwoByteHexaDecimalValue((int)PowerOnDelay.SelectedTime.TotalSeconds);
            #endregion DBAndPPSerialise
        }

        public override bool GetPropertyEnabled(string propertyname)
        {
            // The seven advanced properties are always enabled; any other name is left to the base
            // section.
            switch (propertyname)
            {
                case nameof(WarnBeforeOffTime):
                case nameof(WarnBeforeOffLevel):
                case nameof(PowerRecovery):
                case nameof(PowerOnDelay):
                case nameof(LampProfile):
                case nameof(DimmingCurve):
                case nameof(NCCDimmerChannelLogic):
                    return true;
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            // The same seven properties are always editable here; other names defer to the base.
            switch (propertyname)
            {
                case nameof(WarnBeforeOffTime):
                case nameof(WarnBeforeOffLevel):
                case nameof(PowerRecovery):
                case nameof(PowerOnDelay):
                case nameof(LampProfile):
                case nameof(DimmingCurve):
                case nameof(NCCDimmerChannelLogic):
                    return false;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            // Only the three integer settings use drop-down value lists; the channel logic row
            // explicitly has none.
            switch (propertyname)
            {
                case nameof(WarnBeforeOffTime):
                case nameof(WarnBeforeOffLevel):
                case nameof(PowerRecovery):
                    return true;
                case nameof(NCCDimmerChannelLogic):
                    return false;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            // The level row follows the helper, so it is hidden while WarnBeforeOffTime is 0.
            if (propertyname == nameof(WarnBeforeOffLevel))
            {
                return WarnBeforeOffLevelVisiblity;
            }
            return base.GetPropertyVisibility(propertyname);
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(WarnBeforeOffTime):
                    return warnBeforeOffTimeCollection;
                case nameof(WarnBeforeOffLevel):
                    // Each call builds a new list that holds only the choices at or below 75.
                    return warnBeforeOffLevelCollection.Where(x => x.SelectedValue <= maxWarnBeforeOffLevel).ToList();
                case nameof(PowerRecovery):
                    return powerRecoveryCollection;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// An empty string keeps the expandable parent row from showing a type-name summary.
        /// </summary>
        public override string ToString() => string.Empty;

        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                // Links WarnBeforeOffTime to WarnBeforeOffLevel for the notification raised in the
                // WarnBeforeOffTime setter.
                case nameof(WarnBeforeOffTime):
                    return new string[] { nameof(WarnBeforeOffLevel) };
                default:
                    return base.GetConnectedPropertiesNameList(propertyName);
            }
        }

        private void InitializeAdvancedSectionAttribute(int channelNumber)
        {
            // The keys are prefixed with the channel number, for example channel 3 gives
            // "Ch3Minlevel" and "Ch3PowerOnDelay".
            this.attributeMinLevel = $"Ch{channelNumber}Minlevel";
            this.attributeMaxLevel = $"Ch{channelNumber}Maxlevel";
            this.attributeLampProfile = $"Ch{channelNumber}ChannelProfileSelection";
            this.attributeDimmingCurve = $"Ch{channelNumber}DimCurveSelection";
            this.attributeWarnBeforeOffTime = $"Ch{channelNumber}WarnBeforeOffTime";
            this.attributeWarnBeforeOffLevel = $"Ch{channelNumber}WarnBeforeOffLevel";
            this.attributeChannelRestoreLevel = $"Ch{channelNumber}RestoreLevel";
            this.attributeChannelRestoreToPreviousLevelAtPowerOn = $"Ch{channelNumber}RestoreToPreviousLevelAtPowerOn";
            this.attributeChannelPowerOnDelay = $"Ch{channelNumber}PowerOnDelay";

            // Only these keys reach the base initialiser through the filter in
            // InitialiseFromAttributes.
            this.advancedSectionPpAttributesName.AddRange(new string[] {attributeLampProfile,
                                                                               attributeMinLevel,
                                                                               attributeWarnBeforeOffLevel,
                                                                               attributeWarnBeforeOffTime,
                                                                               attributeChannelRestoreLevel,
                                                                               attributeChannelRestoreToPreviousLevelAtPowerOn,
                                                                               attributeChannelPowerOnDelay});
        }

        private TimeSpan ProcessPowerOnDelayPpAttribute(string powerOnDelayFromPpAttribute)
        {
            // The hexadecimal seconds are split into minutes and leftover seconds; for example,
            // "7D" is 125, which becomes 2 minutes and 5 seconds.
            int powerOnDelayInSeconds = ConvertToInteger(powerOnDelayFromPpAttribute, 16);
            int powerOnDelayInMinutes = powerOnDelayInSeconds / 60;
            int powerOnDelayRemainingSecondsinMinute = powerOnDelayInSeconds % 60;
            return new TimeSpan(0, powerOnDelayInMinutes, powerOnDelayRemainingSecondsinMinute);
        }

        private void UpdateWarnBeofrOffLevelUi(bool isInitializing, bool isCancel)
        {
            // Forces notifications whether or not the setters raised any: on initialisation for
            // the warn time, which drives level visibility, and on cancel for the warn level.
            if (isInitializing)
            {
                this.RaisePropertyChanged(nameof(WarnBeforeOffTime));
            }

            if (isCancel)
            {
                this.RaisePropertyChanged(nameof(WarnBeforeOffLevel));
            }
        }

        private void UpdateLevelUi(bool isInitializing, bool isCancel)
        {
            // On cancel, forces the grid to re-read MaxLevelPercent; the isInitializing argument
            // plays no part here.
            if (isCancel)
            {
                this.RaisePropertyChanged(nameof(MaxLevelPercent));
            }
        }

        private void UpdateConductionRangeForSelectedCurve(int lampProfileSelection)
        {
            // Curve selection 0 is left alone and gets no conduction limits copied from the
            // profile.
            if (this.DimmingCurve.DimmingCurveViewModel.CurveSelection == 0)
                return;

            // If no custom profile has the given index, nothing is changed.
            var selectedLampProfile = LampProfile.LampProfileViewModel.CustomProfileDetails.FirstOrDefault(profile => profile.LoadProfileIndex.Equals(lampProfileSelection));
            if (selectedLampProfile == null)
                return;

            // The selected curve index must exist in CustomCurveDetails, because First throws when
            // nothing matches.
            var currentCurve = DimmingCurve.DimmingCurveViewModel.CustomCurveDetails.First(curve => curve.CurveIndex.Equals(DimmingCurve.DimmingCurveViewModel.CurveSelection));

            // The curve takes its minimum and maximum conduction from the selected lamp profile.
            currentCurve.MinConduction = selectedLampProfile.MinConduction;
            currentCurve.MaxConduction = selectedLampProfile.MaxConduction;
        }
    }
}
