/*
 * Holds the high and low humidity alarm settings of a device and connects them to a property grid
 * and to a flat string dictionary of attributes. The two enable flags are kept per profile in bool
 * arrays, and DisplayedProfile, fed by an observable, picks which slot the grid shows and edits.
 * Every other setting holds one value for all profiles. InitialiseFromAttributes loads the
 * settings from the attribute dictionary and SerialiseAllAttributes writes them back under the
 * same twelve keys. The GetProperty overrides tell the grid which fields are editable and which
 * values they may take, and the constructor's subscriptions re-raise change notifications so the
 * grid re-reads that state when a flag or group changes.
 */
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
    using GridPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    /// <summary>
    /// Each alarm has an enable flag, an alarm group, set and clear thresholds, an enable group and
    /// a restore level. Changes to its groups and to IsModified are passed on to the parent device
    /// object given to the constructor.
    /// </summary>
    public class NccKeyInputMeasurementHumidityAlarms : BasePropertyEditorObject
    {
        #region Humidity Alarms [HighHumidity]

        /// <summary>
        /// Reads and writes arrayEnableHighHumidityAlarm at index DisplayedProfile, so each profile
        /// keeps its own flag. The property name reaches the setter through CallerMemberName in
        /// RaiseAndStoreInBackingArray.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = nameof(PropertyEditor.Measurement_HumidityAlarms_EnableHighHumidityAlarm), Description = nameof(PropertyEditor.Measurement_HumidityAlarms_EnableHighHumidityAlarm), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        public bool EnableHighHumidityAlarm
        {
            get => GetFromBackingArray(arrayEnableHighHumidityAlarm);
            set => RaiseAndStoreInBackingArray(value, arrayEnableHighHumidityAlarm);
        }

        /// <summary>
        /// Created in the constructor and never replaced there; the enable-flag subscription
        /// re-raises its property name.
        /// </summary>
        private CbusObservableGroup highHumidityAlarmGroup;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmGroup), Description = nameof(PropertyEditor.Measurement_AlarmGroup), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup HighHumidityAlarmGroup { get => highHumidityAlarmGroup; set => this.SetPropertyIfChanged(ref highHumidityAlarmGroup, value); }

        /// <summary>
        /// Only the values in highHumidityAlarmThresholds are offered, filtered against the clear
        /// threshold by GetStandardValuesForProperty.
        /// </summary>
        private int highHumidityAlarmSetThreshold;

        /// <summary>
        /// After the value is stored, RaiseConnectedPropertyChangeFor notifies the paired property
        /// that GetConnectedPropertiesNameList returns, here the clear threshold, because its list
        /// of allowed values depends on this one.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmSetThreshold), Description = nameof(PropertyEditor.Measurement_AlarmSetThreshold), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int HighHumidityAlarmSetThreshold { get => highHumidityAlarmSetThreshold; set { this.SetPropertyIfChanged(ref highHumidityAlarmSetThreshold, value); RaiseConnectedPropertyChangeFor(); } }

        /// <summary>
        /// Fixed list of 0 to 100 in steps of 5, filled once by InitialiseHumidityAlarmThresholds
        /// and only filtered afterwards, never changed.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> highHumidityAlarmThresholds = new ObservableCollectionExtended<KeyValueSelectionPair>();

        /// <summary>
        /// Must stay below the set threshold for the editor to offer it, since its options are
        /// those values under HighHumidityAlarmSetThreshold.
        /// </summary>
        private int highHumidityAlarmClearThreshold;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmClearThreshold), Description = nameof(PropertyEditor.Measurement_AlarmClearThreshold), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int HighHumidityAlarmClearThreshold { get => highHumidityAlarmClearThreshold; set { this.SetPropertyIfChanged(ref highHumidityAlarmClearThreshold, value); RaiseConnectedPropertyChangeFor(); } }

        /// <summary>
        /// Same per-profile storage as the high alarm flag, using arrayEnableLowHumidityAlarm.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = nameof(PropertyEditor.Measurement_HumidityAlarms_EnableLowHumidityAlarm), Description = nameof(PropertyEditor.Measurement_HumidityAlarms_EnableLowHumidityAlarm), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        public bool EnableLowHumidityAlarm
        {
            get => GetFromBackingArray(arrayEnableLowHumidityAlarm);
            set => RaiseAndStoreInBackingArray(value, arrayEnableLowHumidityAlarm);
        }

        private CbusObservableGroup lowHumidityAlarmGroup;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmGroup), Description = nameof(PropertyEditor.Measurement_AlarmGroup), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup LowHumidityAlarmGroup { get => lowHumidityAlarmGroup; set => this.SetPropertyIfChanged(ref lowHumidityAlarmGroup, value); }

        private int lowHumidityAlarmSetThreshold;

        /// <summary>
        /// For the low alarm the order is reversed: the offered set thresholds lie below the clear
        /// threshold, so the alarm is set as humidity falls.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmSetThreshold), Description = nameof(PropertyEditor.Measurement_AlarmSetThreshold), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int LowHumidityAlarmSetThreshold { get => lowHumidityAlarmSetThreshold; set { this.SetPropertyIfChanged(ref lowHumidityAlarmSetThreshold, value); RaiseConnectedPropertyChangeFor(); } }

        /// <summary>
        /// Separate from the high list but filled with the same 21 values.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> lowHumidityAlarmThresholds = new ObservableCollectionExtended<KeyValueSelectionPair>();

        private int lowHumidityAlarmClearThreshold;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_AlarmClearThreshold), Description = nameof(PropertyEditor.Measurement_AlarmClearThreshold), GroupName = nameof(PropertyEditor.Measurement_HumidityAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int LowHumidityAlarmClearThreshold { get => lowHumidityAlarmClearThreshold; set { this.SetPropertyIfChanged(ref lowHumidityAlarmClearThreshold, value); RaiseConnectedPropertyChangeFor(); } }

        #endregion

        #region Humidity Alarms Enable groups

        /// <summary>
        /// Built from applicationEnableGroupObservable rather than the alarm application
        /// observable. When its SelectedGroupAddress changes, the restore level's enabled state is
        /// re-raised.
        /// </summary>
        CbusObservableGroup highHumidityAlarmEnableGroup;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_EnableGroup), Description = nameof(PropertyEditor.Measurement_EnableGroup), GroupName = nameof(PropertyEditor.Measurement_TemperatureAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup HighHumidityAlarmEnableGroup { get => highHumidityAlarmEnableGroup; set => this.SetPropertyIfChanged(ref highHumidityAlarmEnableGroup, value); }

        /// <summary>
        /// Takes one of the four alarmRestoreLevelOptions values, 0 to 3, and is editable only
        /// while an enable group address other than 255 is selected.
        /// </summary>
        private int highHumidityAlarmEnableGroupRestoreLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_EnableGroupRestore), Description = nameof(PropertyEditor.Measurement_EnableGroupRestore), GroupName = nameof(PropertyEditor.Measurement_TemperatureAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int HighHumidityAlarmEnableGroupRestoreLevel { get => highHumidityAlarmEnableGroupRestoreLevel; set { this.SetPropertyIfChanged(ref highHumidityAlarmEnableGroupRestoreLevel, value); } }


        CbusObservableGroup lowHumidityAlarmEnableGroup;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_EnableGroup), Description = nameof(PropertyEditor.Measurement_EnableGroup), GroupName = nameof(PropertyEditor.Measurement_TemperatureAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup LowHumidityAlarmEnableGroup { get => lowHumidityAlarmEnableGroup; set => this.SetPropertyIfChanged(ref lowHumidityAlarmEnableGroup, value); }

        private int lowHumidityAlarmEnableGroupRestoreLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Measurement_EnableGroupRestore), Description = nameof(PropertyEditor.Measurement_EnableGroupRestore), GroupName = nameof(PropertyEditor.Measurement_TemperatureAlarmsNestedInMeasurement), ResourceType = typeof(PropertyEditor), Order = 7)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int LowHumidityAlarmEnableGroupRestoreLevel { get => lowHumidityAlarmEnableGroupRestoreLevel; set { this.SetPropertyIfChanged(ref lowHumidityAlarmEnableGroupRestoreLevel, value); } }

        #endregion

        #region common

        /// <summary>
        /// Fetched from the Splat service locator in the constructor.
        /// </summary>
        private readonly INetworkService networkService;
        /// <summary>
        /// Receives the IsModified notifications of this object and of its four groups.
        /// </summary>
        private readonly BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Fixes the length of both enable arrays, so DisplayedProfile must stay between 0 and this
        /// count minus one.
        /// </summary>
        private readonly int _supportedProfileCount;
        /// <summary>
        /// Key whitelist used to cut the incoming attributes down to this subsection before they go
        /// to the base initialiser.
        /// </summary>
        private readonly List<string> subsectionPpAttributesName;

        /// <summary>
        /// Shared by both restore-level properties; filled by InitialiseHumidityAlarmThresholds.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> alarmRestoreLevelOptions = new ObservableCollectionExtended<KeyValueSelectionPair>();

        /// <summary>
        /// Index into both enable arrays; starts at profile 0 until the profile observable emits.
        /// </summary>
        private int displayedProfile = 0;
        private readonly bool[] arrayEnableHighHumidityAlarm;
        private readonly bool[] arrayEnableLowHumidityAlarm;

        /// <summary>
        /// The order of the steps matters: the arrays and groups must exist before the WhenAnyValue
        /// subscriptions read EnableHighHumidityAlarm and the groups' SelectedGroupAddress, because
        /// those subscriptions fire at once with the current values.
        /// </summary>
        public NccKeyInputMeasurementHumidityAlarms(IObservable<Network> networkObservable, IObservable<Application> applicationObservable, IObservable<Application> applicationEnableGroupObservable, IObservable<int> displayProfileObservable, int supportedProfileCount, BasePropertyEditorObject parentPEObject)
        {
            networkService = Splat.Locator.Current.GetService<INetworkService>();
            parentDevice = parentPEObject;
            _supportedProfileCount = supportedProfileCount;

            // Both arrays start all false. A supportedProfileCount of zero leaves them empty, and
            // then any read of the enable flags throws.
            arrayEnableHighHumidityAlarm = new bool[_supportedProfileCount];
            arrayEnableLowHumidityAlarm = new bool[_supportedProfileCount];

            // One config object, sorting groups by name in ascending order, is shared by all four
            // groups.
            var config = new CbusObservableGroup.GroupConfig()
            {
                Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
            };

            // The alarm groups take applicationObservable and the enable groups take
            // applicationEnableGroupObservable, so the two kinds can list groups from different
            // applications. BindIsModifiedTo ties each group's changes to the parent device's
            // modified state.
            highHumidityAlarmGroup = new CbusObservableGroup(networkObservable, applicationObservable, config: config);
            highHumidityAlarmGroup.BindIsModifiedTo(parentDevice);

            highHumidityAlarmEnableGroup = new CbusObservableGroup(networkObservable, applicationEnableGroupObservable, config: config);
            highHumidityAlarmEnableGroup.BindIsModifiedTo(parentDevice);

            lowHumidityAlarmGroup = new CbusObservableGroup(networkObservable, applicationObservable, config: config);
            lowHumidityAlarmGroup.BindIsModifiedTo(parentDevice);

            lowHumidityAlarmEnableGroup = new CbusObservableGroup(networkObservable, applicationEnableGroupObservable, config: config);
            lowHumidityAlarmEnableGroup.BindIsModifiedTo(parentDevice);


            // These strings are attribute keys, not property names. The enable flags are stored as
            // "FeatureEnable…HumidityAlarm", while the other ten keys match property names.
            subsectionPpAttributesName = new List<string>()
            {
                "FeatureEnableHighHumidityAlarm",
                "HighHumidityAlarmGroup",
                "HighHumidityAlarmSetThreshold",
                "HighHumidityAlarmClearThreshold",
                "HighHumidityAlarmEnableGroup",
                "HighHumidityAlarmEnableGroupRestoreLevel",
                "FeatureEnableLowHumidityAlarm",
                "LowHumidityAlarmGroup",
                "LowHumidityAlarmSetThreshold",
                "LowHumidityAlarmClearThreshold",
                "LowHumidityAlarmEnableGroup",
                "LowHumidityAlarmEnableGroupRestoreLevel",
            };


            // Fills the threshold and restore-level lists before any editor can ask for them.
            InitialiseHumidityAlarmThresholds();

            // Turning the high alarm on or off changes what GetPropertyEnabled returns for the
            // five dependent fields, so each of their names is raised again for the grid to
            // re-read.
            this.WhenAnyValue(x => x.EnableHighHumidityAlarm)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmGroup));
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmSetThreshold));
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmClearThreshold));
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmEnableGroup));
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmEnableGroupRestoreLevel));
                });

            // The restore level's enabled state depends on whether the enable group address is
            // 255, so it is refreshed whenever that address changes.
            this.WhenAnyValue(x => x.HighHumidityAlarmEnableGroup.SelectedGroupAddress)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(HighHumidityAlarmEnableGroupRestoreLevel));
                });


            this.WhenAnyValue(x => x.EnableLowHumidityAlarm)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmGroup));
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmSetThreshold));
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmClearThreshold));
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmEnableGroup));
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmEnableGroupRestoreLevel));
                });

            this.WhenAnyValue(x => x.LowHumidityAlarmEnableGroup.SelectedGroupAddress)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(LowHumidityAlarmEnableGroupRestoreLevel));
                });

            // Every profile number pushed by the observable goes through the DisplayedProfile
            // setter, which refreshes both enable flags.
            displayProfileObservable.Subscribe(x => DisplayedProfile = x);
        }

        /// <summary>
        /// Hidden from the grid. Its setter always raises both enable flags, even when the profile
        /// is unchanged, since those getters read a different array slot per profile. For example,
        /// moving from profile 0 to 2 makes EnableHighHumidityAlarm return
        /// arrayEnableHighHumidityAlarm[2].
        /// </summary>
        [Browsable(false)]
        public int DisplayedProfile { get => displayedProfile; set { this.SetPropertyIfChanged(ref displayedProfile, value); this.RaisePropertyChanged(nameof(EnableHighHumidityAlarm)); this.RaisePropertyChanged(nameof(EnableLowHumidityAlarm)); } }

        /// <summary>
        /// Loads this subsection from stored attributes. The base class receives only the
        /// whitelisted pp attributes, and each setting below is assigned only when its key is
        /// present, so missing keys keep their current values.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The database attributes are reduced to this object's OID entry before the base class
            // sees them.
            var oidAttributes = GetOidEntryFromDbAttribute(attributes);
            // Keeps only the twelve keys in subsectionPpAttributesName. Every key tested below is
            // in that list, so a key found in ppattributes is also in ppAttributesFiltered.
            var ppAttributesFiltered = new Dictionary<string, string>(ppattributes.Where(d => subsectionPpAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(oidAttributes, ppAttributesFiltered, customattributes, daliattributes, isInitializing, isCancel);

            // Everything below reads pp attributes only; custom and DALI attributes are handled by
            // the base call alone.
            if (ppattributes != null)
            {
                #region Humidity Alarms [HighHumidity]

                if (ppattributes.ContainsKey("FeatureEnableHighHumidityAlarm"))
                {
                    // The decoded flags are copied into the existing array from index 0, so the
                    // array is never replaced. A decoded array shorter than the profile count
                    // leaves the remaining profiles unchanged, and a longer one makes CopyTo
                    // throw.
                    DataHelper.ConvertHexaBoolArrayToBoolArray(ppAttributesFiltered["FeatureEnableHighHumidityAlarm"]).CopyTo(arrayEnableHighHumidityAlarm, 0);
                    this.RaisePropertyChanged(nameof(EnableHighHumidityAlarm));
                }
                if (ppattributes.ContainsKey("HighHumidityAlarmGroup"))
                {
                    // Group addresses, thresholds and restore levels are all read with
                    // ConvertToInteger(…, 16), matching the ConvertToHexaDecimal calls in
                    // SerialiseAllAttributes.
                    HighHumidityAlarmGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppAttributesFiltered["HighHumidityAlarmGroup"], 16);
                }

                // Thresholds are assigned through the public setters, so each assignment also
                // notifies its paired threshold.
                if (ppattributes.ContainsKey("HighHumidityAlarmSetThreshold"))
                {
                    HighHumidityAlarmSetThreshold = DataHelper.ConvertToInteger(ppAttributesFiltered["HighHumidityAlarmSetThreshold"], 16);
                }
                if (ppattributes.ContainsKey("HighHumidityAlarmClearThreshold"))
                {
                    HighHumidityAlarmClearThreshold = DataHelper.ConvertToInteger(ppAttributesFiltered["HighHumidityAlarmClearThreshold"], 16);
                }
                if (ppattributes.ContainsKey("HighHumidityAlarmEnableGroup"))
                {
                    HighHumidityAlarmEnableGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppAttributesFiltered["HighHumidityAlarmEnableGroup"], 16);
                }
                if (ppattributes.ContainsKey("HighHumidityAlarmEnableGroupRestoreLevel"))
                {
                    HighHumidityAlarmEnableGroupRestoreLevel = DataHelper.ConvertToInteger(ppAttributesFiltered["HighHumidityAlarmEnableGroupRestoreLevel"], 16);
                }

                // Raised again after loading, whether or not any value changed, so the grid
                // refreshes these fields and their filtered option lists.
                this.RaisePropertyChanged(nameof(HighHumidityAlarmSetThreshold));
                this.RaisePropertyChanged(nameof(HighHumidityAlarmClearThreshold));
                this.RaisePropertyChanged(nameof(HighHumidityAlarmEnableGroupRestoreLevel));


                // The low alarm is loaded the same way as the high alarm above.
                if (ppattributes.ContainsKey("FeatureEnableLowHumidityAlarm"))
                {
                    DataHelper.ConvertHexaBoolArrayToBoolArray(ppAttributesFiltered["FeatureEnableLowHumidityAlarm"]).CopyTo(arrayEnableLowHumidityAlarm, 0);
                    this.RaisePropertyChanged(nameof(EnableLowHumidityAlarm));
                }
                if (ppattributes.ContainsKey("LowHumidityAlarmGroup"))
                {
                    LowHumidityAlarmGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppAttributesFiltered["LowHumidityAlarmGroup"], 16);
                }

                if (ppattributes.ContainsKey("LowHumidityAlarmSetThreshold"))
                {
                    LowHumidityAlarmSetThreshold = DataHelper.ConvertToInteger(ppAttributesFiltered["LowHumidityAlarmSetThreshold"], 16);
                }
                if (ppattributes.ContainsKey("LowHumidityAlarmClearThreshold"))
                {
                    LowHumidityAlarmClearThreshold = DataHelper.ConvertToInteger(ppAttributesFiltered["LowHumidityAlarmClearThreshold"], 16);
                }
                if (ppattributes.ContainsKey("LowHumidityAlarmEnableGroup"))
                {
                    LowHumidityAlarmEnableGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppAttributesFiltered["LowHumidityAlarmEnableGroup"], 16);
                }
                if (ppattributes.ContainsKey("LowHumidityAlarmEnableGroupRestoreLevel"))
                {
                    LowHumidityAlarmEnableGroupRestoreLevel = DataHelper.ConvertToInteger(ppAttributesFiltered["LowHumidityAlarmEnableGroupRestoreLevel"], 16);
                }

                // As with the high alarm, these are re-raised after loading whether or not the
                // keys were present.
                this.RaisePropertyChanged(nameof(LowHumidityAlarmClearThreshold));
                this.RaisePropertyChanged(nameof(LowHumidityAlarmSetThreshold));
                this.RaisePropertyChanged(nameof(LowHumidityAlarmEnableGroupRestoreLevel));

                #endregion
            }
        }

        /// <summary>
        /// The base class produces the output dictionaries first, and this method then adds or
        /// overwrites its twelve pp keys. All twelve are written every time, including the fields
        /// GetPropertyEnabled reports as disabled.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            #region Humidity Alarms [HighHumidity]

            // Saves the flags of every profile, not just the one displayed, as one string produced
            // by ConvertToHexaBoolArray.
            ppattributes["FeatureEnableHighHumidityAlarm"] = DataHelper.ConvertToHexaBoolArray(arrayEnableHighHumidityAlarm);
            // Group addresses come from each group's SelectedGroupAddress, the same value
            // InitialiseFromAttributes assigns on load.
            ppattributes["HighHumidityAlarmGroup"] = DataHelper.ConvertToHexaDecimal(HighHumidityAlarmGroup.SelectedGroupAddress);
            ppattributes["HighHumidityAlarmSetThreshold"] = DataHelper.ConvertToHexaDecimal(HighHumidityAlarmSetThreshold);
            ppattributes["HighHumidityAlarmClearThreshold"] = DataHelper.ConvertToHexaDecimal(HighHumidityAlarmClearThreshold);
            ppattributes["HighHumidityAlarmEnableGroup"] = DataHelper.ConvertToHexaDecimal(HighHumidityAlarmEnableGroup.SelectedGroupAddress);
            ppattributes["HighHumidityAlarmEnableGroupRestoreLevel"] = DataHelper.ConvertToHexaDecimal(HighHumidityAlarmEnableGroupRestoreLevel);


            // The low alarm keys mirror the high alarm keys one for one.
            ppattributes["FeatureEnableLowHumidityAlarm"] = DataHelper.ConvertToHexaBoolArray(arrayEnableLowHumidityAlarm);
            ppattributes["LowHumidityAlarmGroup"] = DataHelper.ConvertToHexaDecimal(LowHumidityAlarmGroup.SelectedGroupAddress);
            ppattributes["LowHumidityAlarmSetThreshold"] = DataHelper.ConvertToHexaDecimal(LowHumidityAlarmSetThreshold);
            ppattributes["LowHumidityAlarmClearThreshold"] = DataHelper.ConvertToHexaDecimal(LowHumidityAlarmClearThreshold);
            ppattributes["LowHumidityAlarmEnableGroup"] = DataHelper.ConvertToHexaDecimal(LowHumidityAlarmEnableGroup.SelectedGroupAddress);
            ppattributes["LowHumidityAlarmEnableGroupRestoreLevel"] = DataHelper.ConvertToHexaDecimal(LowHumidityAlarmEnableGroupRestoreLevel);


            #endregion
        }

        /// <summary>
        /// Decides per property name whether the grid lets the user edit it. Names not listed fall
        /// through to the base class.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                #region Humidity Alarms

                // The alarm group, both thresholds and the enable group depend only on the enable
                // flag of the profile currently displayed.
                case nameof(HighHumidityAlarmGroup):
                case nameof(HighHumidityAlarmSetThreshold):
                case nameof(HighHumidityAlarmClearThreshold):
                case nameof(HighHumidityAlarmEnableGroup):
                    return EnableHighHumidityAlarm;

                case nameof(HighHumidityAlarmEnableGroupRestoreLevel):
                    // Requires both the alarm flag and an enable group address other than 255. For
                    // example, with the flag on and address 255 selected, this returns false.
                    return EnableHighHumidityAlarm && HighHumidityAlarmEnableGroup.SelectedGroupAddress != 255;

                case nameof(LowHumidityAlarmGroup):
                case nameof(LowHumidityAlarmSetThreshold):
                case nameof(LowHumidityAlarmClearThreshold):
                case nameof(LowHumidityAlarmEnableGroup):
                    return EnableLowHumidityAlarm;

                case nameof(LowHumidityAlarmEnableGroupRestoreLevel):
                    return EnableLowHumidityAlarm && LowHumidityAlarmEnableGroup.SelectedGroupAddress != 255;

                #endregion

                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        /// <summary>
        /// Marks the four thresholds and the two restore levels as choice lists, answered by
        /// GetStandardValuesForProperty. The groups get their choices from
        /// ObservableGroupCustomPropertyEditor instead.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                #region Humidity Alarms

                case nameof(HighHumidityAlarmSetThreshold):
                case nameof(HighHumidityAlarmClearThreshold):
                case nameof(LowHumidityAlarmSetThreshold):
                case nameof(LowHumidityAlarmClearThreshold):
                case nameof(HighHumidityAlarmEnableGroupRestoreLevel):
                case nameof(LowHumidityAlarmEnableGroupRestoreLevel):
                    return true;

                #endregion

                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// Returns the choices for each listed property, filtered live against the current values
        /// at the time of the call.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                #region Humidity Alarms Thresholds
                // A high set threshold must be strictly above the clear threshold. With the clear
                // threshold at 60, the choices are 65, 70 and so on up to 100; with it at 100 the
                // list is empty.
                case nameof(HighHumidityAlarmSetThreshold):
                    return highHumidityAlarmThresholds.Where(x => x.SelectedValue > HighHumidityAlarmClearThreshold);
                // A high clear threshold must be strictly below the set threshold. With the set
                // threshold at 0, which is the default, no clear values are offered until a set
                // threshold is chosen.
                case nameof(HighHumidityAlarmClearThreshold):
                    return highHumidityAlarmThresholds.Where(x => x.SelectedValue < HighHumidityAlarmSetThreshold);
                // The low alarm reverses the rule: its set threshold must be below its clear
                // threshold, and its clear threshold above its set threshold.
                case nameof(LowHumidityAlarmSetThreshold):
                    return lowHumidityAlarmThresholds.Where(x => x.SelectedValue < LowHumidityAlarmClearThreshold);
                case nameof(LowHumidityAlarmClearThreshold):
                    return lowHumidityAlarmThresholds.Where(x => x.SelectedValue > LowHumidityAlarmSetThreshold);
                // Both restore levels offer the same shared list, unfiltered.
                case nameof(HighHumidityAlarmEnableGroupRestoreLevel):
                case nameof(LowHumidityAlarmEnableGroupRestoreLevel):
                    return alarmRestoreLevelOptions;

                #endregion

                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Builds the option lists once; it is called only from the constructor.
        /// </summary>
        private void InitialiseHumidityAlarmThresholds()
        {
            // 100 / 5 is integer division giving 20, and the bound is inclusive, so i runs 0 to 20
            // and each list gets 21 entries: 0, 5, 10 and so on up to 100, shown as "0 %RH"
            // through "100 %RH".
            for (int i = 0; i <= 100 / 5; i++)
            {
                highHumidityAlarmThresholds.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = i * 5,
                    DisplayValue = $"{i * 5} %RH"
                });
                lowHumidityAlarmThresholds.Add(new KeyValueSelectionPair()
                {
                    SelectedValue = i * 5,
                    DisplayValue = $"{i * 5} %RH"
                });
            }

            // Restore levels are the values 0 to 3 with localised labels taken from the
            // PropertyEditor resources.
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = PropertyEditor.KeyInputUnit_Measurement_AlarmEnableLevel_Disabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = PropertyEditor.KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOnEnabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = PropertyEditor.KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOffEnabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = PropertyEditor.KeyInputUnit_Measurement_AlarmEnableLevel_AllEnabled });
        }

        /// <summary>
        /// Reads the slot for DisplayedProfile. If the profile is outside 0 to the profile count
        /// minus one, the array access throws.
        /// </summary>
        private T GetFromBackingArray<T>(T[] backingArray)
        {
            return backingArray[DisplayedProfile];
        }

        /// <summary>
        /// SetPropertyIfChanged writes straight into the array element by ref, so the array stays
        /// the store and the calling property's name is used for the notification.
        /// </summary>
        private T RaiseAndStoreInBackingArray<T>(T newValue, T[] backingArray, [CallerMemberName] string propertyname = null)
        {
            return this.SetPropertyIfChanged(ref backingArray[DisplayedProfile], newValue, propertyname);
        }

        /// <summary>
        /// Returns an empty string in place of the default type name.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// This object does not track modification itself; it raises IsModified on the parent
        /// device.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(IsModified));
        }

        /// <summary>
        /// Links each set threshold with its clear threshold, both ways, for the high and the low
        /// alarm. This is what lets RaiseConnectedPropertyChangeFor in the threshold setters
        /// refresh the opposite list when one value changes.
        /// </summary>
        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(HighHumidityAlarmClearThreshold):
                    return new string[] { nameof(HighHumidityAlarmSetThreshold) };
                case nameof(HighHumidityAlarmSetThreshold):
                    return new string[] { nameof(HighHumidityAlarmClearThreshold) };
                case nameof(LowHumidityAlarmClearThreshold):
                    return new string[] { nameof(LowHumidityAlarmSetThreshold) };
                case nameof(LowHumidityAlarmSetThreshold):
                    return new string[] { nameof(LowHumidityAlarmClearThreshold) };
                default:
                    return base.GetConnectedPropertiesNameList(propertyName);
            }
        }

        #endregion
    }
}
