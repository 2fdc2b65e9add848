/*
 * Presents and persists the high and low temperature alarm settings of a measurement section as an
 * object nested under a parent device in the property grid. Each side has an alarm group and an
 * enable group, set and clear thresholds from 0 to 60 ℃, and a restore level for the enable group.
 * The two enable flags are kept per profile and read through DisplayedProfile, which follows the
 * profile observable passed in. InitialiseFromAttributes reads hexadecimal text for this
 * subsection's keys, and SerialiseAllAttributes writes the same twelve keys back.
 * GetPropertyEnabled and GetStandardValuesForProperty decide which rows can be edited and which
 * choices each combo box offers, and changes are reported to the parent's IsModified.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using PropertyEditorResources = IxneNor.CBus.Language.PropertyEditor;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Nested property editor object for the temperature alarm part of a device's measurement
    /// settings.
    /// </summary>
    public class NccKeyInputMeasurementTemperatureAlarms : BasePropertyEditorObject
    {
        #region Fields

        /// <summary>
        /// Resolved once from the Splat service locator in the constructor.
        /// </summary>
        private readonly INetworkService networkService;
        /// <summary>
        /// Owning device; every group is bound to it and SetIsModified forwards to it, so edits
        /// here mark the device as modified.
        /// </summary>
        private readonly BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Number of profiles and the length of both enable arrays, so DisplayedProfile must stay
        /// from 0 to this count minus 1.
        /// </summary>
        private readonly int _supportedProfileCount;
        /// <summary>
        /// One high-alarm enable flag per profile; EnableHighTemperatureAlarm reads and writes only
        /// the element at DisplayedProfile.
        /// </summary>
        private readonly bool[] arrayEnableHighTemperatureAlarm;
        /// <summary>
        /// One low-alarm enable flag per profile, indexed by DisplayedProfile in the same way as
        /// the high array.
        /// </summary>
        private readonly bool[] arrayEnableLowTemperatureAlarm;
        /// <summary>
        /// The property editor attribute keys this subsection owns; incoming attributes are
        /// filtered to these names before they are parsed.
        /// </summary>
        private readonly List<string> subsectionPpAttributesName;
        
        private CbusObservableGroup highTemperatureAlarmGroup;
        /// <summary>
        /// Holds 61 choices from 0 to 60 ℃; GetStandardValuesForProperty offers a subset that
        /// depends on the partner threshold.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> highTemperatureAlarmThresholds = new ObservableCollectionExtended<KeyValueSelectionPair>();
        private int highTemperatureAlarmSetThreshold;
        private int highTemperatureAlarmClearThreshold;
        private CbusObservableGroup highTemperatureAlarmEnableGroup;
        /// <summary>
        /// Holds one of the four values from 0 to 3 in alarmRestoreLevelOptions.
        /// </summary>
        private int highTemperatureAlarmEnableGroupRestoreLevel;
        
        private CbusObservableGroup lowTemperatureAlarmGroup;
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> lowTemperatureAlarmThresholds = new ObservableCollectionExtended<KeyValueSelectionPair>();
        private int lowTemperatureAlarmSetThreshold;
        private int lowTemperatureAlarmClearThreshold;
        private CbusObservableGroup lowTemperatureAlarmEnableGroup;
        private int lowTemperatureAlarmEnableGroupRestoreLevel;
        
        /// <summary>
        /// The four restore level choices, shared by the high and the low restore level properties.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> alarmRestoreLevelOptions = new ObservableCollectionExtended<KeyValueSelectionPair>();
        
        /// <summary>
        /// Current profile index into the enable arrays; starts at profile 0 until the observable
        /// sends a value.
        /// </summary>
        private int displayedProfile = 0;
        
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Builds the four group pickers, the option lists and the change notifications that tie
        /// each enable flag and enable group to the rows that depend on it. supportedProfileCount
        /// must be at least 1, because the enable getters index element DisplayedProfile.
        /// </summary>
        public NccKeyInputMeasurementTemperatureAlarms(System.IObservable<Models.Network> networkObservable, IObservable<Models.Application> applicationObservable, IObservable<Models.Application> applicationEnableGroupObservable, IObservable<int> displayProfileObservable, int supportedProfileCount, BasePropertyEditorObject parentPEObject)
        {
            // Backdoor injection used since onlt called once during ptoperty editor object creation
            this.networkService = Locator.Current.GetService<INetworkService>();
            // Save the owning device
            this.parentDevice = parentPEObject;

            _supportedProfileCount = supportedProfileCount;

            // All four groups share this configuration and list their groups by name in ascending
            // order.
            var config = new CbusObservableGroup.GroupConfig()
            {
                 Sort = CbusObservableGroup.GroupConfig.SortNameAsc,                
            };

            // Arrays start as all false, so every profile has both alarms disabled until
            // attributes are loaded.
            arrayEnableHighTemperatureAlarm = new bool[_supportedProfileCount];
            arrayEnableLowTemperatureAlarm = new bool[_supportedProfileCount];

            // The alarm groups draw from applicationObservable, while the enable groups below draw
            // from applicationEnableGroupObservable.
            this.highTemperatureAlarmGroup = new CbusObservableGroup(networkObservable, applicationObservable, null, config);
            // if our group changes, inform parent device
            highTemperatureAlarmGroup.BindIsModifiedTo(parentDevice);
            this.highTemperatureAlarmEnableGroup = new CbusObservableGroup(networkObservable, applicationEnableGroupObservable, null, config);
            // if our group changes, inform parent device
            highTemperatureAlarmEnableGroup.BindIsModifiedTo(parentDevice);

            this.lowTemperatureAlarmGroup = new CbusObservableGroup(networkObservable, applicationObservable, null, config);
            // if our group changes, inform parent device
            lowTemperatureAlarmGroup.BindIsModifiedTo(parentDevice);
            this.lowTemperatureAlarmEnableGroup = new CbusObservableGroup(networkObservable, applicationEnableGroupObservable, null, config);
            // if our group changes, inform parent device
            lowTemperatureAlarmEnableGroup.BindIsModifiedTo(parentDevice);

            // Order matches the keys written by SerialiseAllAttributes; every key that
            // InitialiseFromAttributes looks up must appear here, or its read from the filtered
            // dictionary would fail.
            this.subsectionPpAttributesName = new List<string>()
            {
                "FeatureEnableHighTemperatureAlarm",
                "HighTemperatureAlarmGroup",
                "HighTemperatureAlarmSetThreshold",
                "HighTemperatureAlarmClearThreshold",
                "HighTemperatureAlarmEnableGroup",
                "HighTemperatureAlarmEnableGroupRestoreLevel",

                "FeatureEnableLowTemperatureAlarm",
                "LowTemperatureAlarmGroup",
                "LowTemperatureAlarmSetThreshold",
                "LowTemperatureAlarmClearThreshold",
                "LowTemperatureAlarmEnableGroup",
                "LowTemperatureAlarmEnableGroupRestoreLevel",
            };

            // Fills the threshold and restore level lists before any notification below can cause
            // the grid to ask for standard values.
            InitialiseTemperatureAlarmThresholds();

            // Changing the enable flag re-raises the five dependent rows, so the grid queries
            // GetPropertyEnabled again and greys them out or enables them.
            this.WhenAnyValue(x => x.EnableHighTemperatureAlarm)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmGroup));
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmSetThreshold));
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmClearThreshold));
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmEnableGroup));
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmEnableGroupRestoreLevel));
                });

            // The restore level is enabled only when the enable group's address differs from 0xFF,
            // so a new address must refresh that row as well.
            this.WhenAnyValue(x => x.HighTemperatureAlarmEnableGroup.SelectedGroupAddress)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(HighTemperatureAlarmEnableGroupRestoreLevel));
                });

            // Same refresh for the low alarm rows as for the high alarm rows.
            this.WhenAnyValue(x => x.EnableLowTemperatureAlarm)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmGroup));
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmSetThreshold));
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmClearThreshold));
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmEnableGroup));
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmEnableGroupRestoreLevel));
                });

            this.WhenAnyValue(x => x.LowTemperatureAlarmEnableGroup.SelectedGroupAddress)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(LowTemperatureAlarmEnableGroupRestoreLevel));
                });

            // Each profile index the observable sends becomes DisplayedProfile, which switches
            // which array element the enable flags show.
            displayProfileObservable.Subscribe(x => DisplayedProfile = x);
        }
        #endregion Constructor

        #region Propeties
        /// <summary>
        /// Hidden from the grid; it only selects which profile's enable flags are shown.
        /// </summary>
        [Browsable(false)]
        public int DisplayedProfile
        {
            get => displayedProfile;
            set
            {
                this.SetPropertyIfChanged(ref displayedProfile, value);
                // Raised after every set, even when the index did not change, because the flags
                // now read another array element. For example, with high flags [true, false], a
                // move from 0 to 1 makes EnableHighTemperatureAlarm read false.
                this.RaisePropertyChanged(nameof(EnableHighTemperatureAlarm));
                this.RaisePropertyChanged(nameof(EnableLowTemperatureAlarm));
            }
        }

        [Browsable(true)]
        [Display(ShortName = "Measurement_TemperatureAlarms_EnableHighTemperatureAlarm"
            , Description = "Measurement_TemperatureAlarms_EnableHighTemperatureAlarm"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        public bool EnableHighTemperatureAlarm
        {
            // Reads this profile's flag; if DisplayedProfile is outside the array, this throws an
            // index exception.
            get => GetFromBackingArray(arrayEnableHighTemperatureAlarm);
            // Writes only the current profile's element and raises change under this property's
            // name through CallerMemberName.
            set => RaiseAndStoreInBackingArray(value, arrayEnableHighTemperatureAlarm);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_AlarmGroup"
            , Description = "Measurement_AlarmGroup"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableGroup HighTemperatureAlarmGroup
        {
            get => highTemperatureAlarmGroup;
            set => this.SetPropertyIfChanged(ref highTemperatureAlarmGroup, value);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_EnableGroup"
            , Description = "Measurement_EnableGroup"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableGroup HighTemperatureAlarmEnableGroup
        {
            get => highTemperatureAlarmEnableGroup;
            set => this.SetPropertyIfChanged(ref highTemperatureAlarmEnableGroup, value);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_EnableGroupRestore"
            , Description = "Measurement_EnableGroupRestore"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int HighTemperatureAlarmEnableGroupRestoreLevel
        {
            get => highTemperatureAlarmEnableGroupRestoreLevel;
            set
            {
                // Stores the restore level from 0 to 3 that was picked from
                // alarmRestoreLevelOptions; the setter does not check the range.
                this.SetPropertyIfChanged(ref highTemperatureAlarmEnableGroupRestoreLevel, value);
            }
        }
        
        [Browsable(true)]
        [Display(Name = "Measurement_AlarmSetThreshold"
            , Description = "Measurement_AlarmSetThreshold"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int HighTemperatureAlarmSetThreshold
        {
            get => highTemperatureAlarmSetThreshold;
            set
            {
                this.SetPropertyIfChanged(ref highTemperatureAlarmSetThreshold, value);
                // GetConnectedPropertiesNameList maps this name to the clear threshold. The clear
                // threshold is re-raised, and its choices, which are filtered against this value,
                // are queried again.
                RaiseConnectedPropertyChangeFor(nameof(HighTemperatureAlarmSetThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = "Measurement_AlarmClearThreshold"
            , Description = "Measurement_AlarmClearThreshold"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int HighTemperatureAlarmClearThreshold
        {
            get => highTemperatureAlarmClearThreshold;
            set
            {
                this.SetPropertyIfChanged(ref highTemperatureAlarmClearThreshold, value);
                // Re-raises the set threshold, whose choices must stay above this clear value.
                RaiseConnectedPropertyChangeFor(nameof(HighTemperatureAlarmClearThreshold));
            }
        }

        [Browsable(true)]
        [Display(ShortName = "Measurement_TemperatureAlarms_EnableLowTemperatureAlarm"
            ,Description = "Measurement_TemperatureAlarms_EnableLowTemperatureAlarm"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        public bool EnableLowTemperatureAlarm
        {
            get => GetFromBackingArray(arrayEnableLowTemperatureAlarm);
            set => RaiseAndStoreInBackingArray(value, arrayEnableLowTemperatureAlarm);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_AlarmGroup"
            , Description = "Measurement_AlarmGroup"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableGroup LowTemperatureAlarmGroup
        {
            get => lowTemperatureAlarmGroup;
            set => this.SetPropertyIfChanged(ref lowTemperatureAlarmGroup, value);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_EnableGroup"
            , Description = "Measurement_EnableGroup"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableGroup LowTemperatureAlarmEnableGroup
        {
            get => lowTemperatureAlarmEnableGroup;
            set => this.SetPropertyIfChanged(ref lowTemperatureAlarmEnableGroup, value);
        }

        [Browsable(true)]
        [Display(Name = "Measurement_EnableGroupRestore"
            , Description = "Measurement_EnableGroupRestore"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int LowTemperatureAlarmEnableGroupRestoreLevel
        {
            get => lowTemperatureAlarmEnableGroupRestoreLevel;
            set
            {
                this.SetPropertyIfChanged(ref lowTemperatureAlarmEnableGroupRestoreLevel, value);
            }
        }

        [Browsable(true)]
        [Display(Name = "Measurement_AlarmSetThreshold"
            , Description = "Measurement_AlarmSetThreshold"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int LowTemperatureAlarmSetThreshold
        {
            get => lowTemperatureAlarmSetThreshold;
            set
            {
                this.SetPropertyIfChanged(ref lowTemperatureAlarmSetThreshold, value);
                // Re-raises the low clear threshold, whose choices must stay above this set value.
                RaiseConnectedPropertyChangeFor(nameof(LowTemperatureAlarmSetThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = "Measurement_AlarmClearThreshold"
            , Description = "Measurement_AlarmClearThreshold"
            , GroupName = "Measurement_TemperatureAlarmsNestedInMeasurement"
            , ResourceType = typeof(PropertyEditorResources)
            , Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int LowTemperatureAlarmClearThreshold
        {
            get => lowTemperatureAlarmClearThreshold;
            set
            {
                this.SetPropertyIfChanged(ref lowTemperatureAlarmClearThreshold, value);
                // Re-raises the low set threshold, whose choices must stay below this clear value.
                RaiseConnectedPropertyChangeFor(nameof(LowTemperatureAlarmClearThreshold));
            }
        }

        #endregion Properties
        
        #region Methods
        
        /// <summary>
        /// This property editor object is subject to partial reading.
        /// </summary>
        /// <param name="attributes">DB attributes</param>
        /// <param name="ppattributes">Property editor attributes</param>
        /// <param name="customattributes">Custom attributes</param>
        /// <param name="isInitializing">showing property editor</param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The database attributes go to the base class only through the entry picked by
            // GetOidEntryFromDbAttribute.
            var dbattr = GetOidEntryFromDbAttribute(attributes);
            // Keeps only this subsection's keys. Each key checked below is in that list, so a key
            // found in ppattributes is also found in attr.
            var attr = new Dictionary<string, string>(ppattributes.Where(d => subsectionPpAttributesName.Contains(d.Key)));

            // The base class runs first with the filtered attributes, before the values specific
            // to this subsection are applied.
            base.InitialiseFromAttributes(dbattr, attr, customattributes, daliattributes, isInitializing, isCancel);

            if (ppattributes != null)
            {
                if (ppattributes.ContainsKey("FeatureEnableHighTemperatureAlarm"))
                {
                    // Decodes the hex bool array and copies it over every profile from index 0. A
                    // shorter array leaves the later profiles as they were, and a longer one than
                    // supportedProfileCount makes CopyTo throw.
                    DataHelper.ConvertHexaBoolArrayToBoolArray(attr["FeatureEnableHighTemperatureAlarm"]).CopyTo(arrayEnableHighTemperatureAlarm, 0);
                    // The array was written directly and not through the setter, so the change
                    // must be raised by hand.
                    this.RaisePropertyChanged(nameof(EnableHighTemperatureAlarm));
                }

                if (ppattributes.ContainsKey("HighTemperatureAlarmGroup"))
                {
                    // Parsed as hexadecimal, matching ConvertToHexaDecimal on save, so a stored 1E
                    // reads back as 30. The value is set on the existing group, not by replacing
                    // it.
                    HighTemperatureAlarmGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(attr["HighTemperatureAlarmGroup"], 16);
                }

                if (ppattributes.ContainsKey("HighTemperatureAlarmSetThreshold"))
                {
                    // Goes through the property setter, which also re-raises the partner clear
                    // threshold; neither setter checks set against clear.
                    HighTemperatureAlarmSetThreshold = DataHelper.ConvertToInteger(attr["HighTemperatureAlarmSetThreshold"], 16);
                }

                if (ppattributes.ContainsKey("HighTemperatureAlarmClearThreshold"))
                {
                    HighTemperatureAlarmClearThreshold = DataHelper.ConvertToInteger(attr["HighTemperatureAlarmClearThreshold"], 16);
                }

                if (ppattributes.ContainsKey("HighTemperatureAlarmEnableGroup"))
                {
                    HighTemperatureAlarmEnableGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(attr["HighTemperatureAlarmEnableGroup"], 16);
                }

                if (ppattributes.ContainsKey("HighTemperatureAlarmEnableGroupRestoreLevel"))
                {
                    // Values from 0 to 3 match alarmRestoreLevelOptions; the value is not
                    // range-checked here.
                    HighTemperatureAlarmEnableGroupRestoreLevel = DataHelper.ConvertToInteger(attr["HighTemperatureAlarmEnableGroupRestoreLevel"], 16);
                }
                // Raised even when keys were missing or the setters saw no change, so the grid
                // always refreshes these rows after a load.
                this.RaisePropertyChanged(nameof(HighTemperatureAlarmSetThreshold));
                this.RaisePropertyChanged(nameof(HighTemperatureAlarmClearThreshold));
                this.RaisePropertyChanged(nameof(HighTemperatureAlarmEnableGroupRestoreLevel));

                if (ppattributes.ContainsKey("FeatureEnableLowTemperatureAlarm"))
                {
                    // Same decode and copy for the low alarm flags, with the same rule on array
                    // length.
                    DataHelper.ConvertHexaBoolArrayToBoolArray(attr["FeatureEnableLowTemperatureAlarm"]).CopyTo(arrayEnableLowTemperatureAlarm, 0);
                    this.RaisePropertyChanged(nameof(EnableLowTemperatureAlarm));
                }

                if (ppattributes.ContainsKey("LowTemperatureAlarmGroup"))
                {
                    LowTemperatureAlarmGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(attr["LowTemperatureAlarmGroup"], 16);
                }

                if (ppattributes.ContainsKey("LowTemperatureAlarmSetThreshold"))
                {
                    LowTemperatureAlarmSetThreshold = DataHelper.ConvertToInteger(attr["LowTemperatureAlarmSetThreshold"], 16);
                }

                if (ppattributes.ContainsKey("LowTemperatureAlarmClearThreshold"))
                {
                    LowTemperatureAlarmClearThreshold = DataHelper.ConvertToInteger(attr["LowTemperatureAlarmClearThreshold"], 16);
                }

                if (ppattributes.ContainsKey("LowTemperatureAlarmEnableGroup"))
                {
                    LowTemperatureAlarmEnableGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(attr["LowTemperatureAlarmEnableGroup"], 16);
                }

                if (ppattributes.ContainsKey("LowTemperatureAlarmEnableGroupRestoreLevel"))
                {
                    LowTemperatureAlarmEnableGroupRestoreLevel = DataHelper.ConvertToInteger(attr["LowTemperatureAlarmEnableGroupRestoreLevel"], 16);
                }
                // Unconditional refresh of the low rows, as for the high side above.
                this.RaisePropertyChanged(nameof(LowTemperatureAlarmSetThreshold));
                this.RaisePropertyChanged(nameof(LowTemperatureAlarmClearThreshold));
                this.RaisePropertyChanged(nameof(LowTemperatureAlarmEnableGroupRestoreLevel));
            }
        }

        /// <inheritdoc/>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base class creates and fills the output dictionaries first; the twelve keys
            // below are then added or overwritten.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            // Writes the whole array, so every profile's flag is saved and not only the displayed
            // one.
            ppattributes["FeatureEnableHighTemperatureAlarm"] = DataHelper.ConvertToHexaBoolArray(arrayEnableHighTemperatureAlarm);
            // Stored as hexadecimal text, which InitialiseFromAttributes parses back with base 16.
            ppattributes["HighTemperatureAlarmGroup"] = DataHelper.ConvertToHexaDecimal(HighTemperatureAlarmGroup.SelectedGroupAddress);
            ppattributes["HighTemperatureAlarmSetThreshold"] = DataHelper.ConvertToHexaDecimal(HighTemperatureAlarmSetThreshold);
            ppattributes["HighTemperatureAlarmClearThreshold"] = DataHelper.ConvertToHexaDecimal(HighTemperatureAlarmClearThreshold);
            ppattributes["HighTemperatureAlarmEnableGroup"] = DataHelper.ConvertToHexaDecimal(HighTemperatureAlarmEnableGroup.SelectedGroupAddress);
            ppattributes["HighTemperatureAlarmEnableGroupRestoreLevel"] = DataHelper.ConvertToHexaDecimal(HighTemperatureAlarmEnableGroupRestoreLevel);

            ppattributes["FeatureEnableLowTemperatureAlarm"] = DataHelper.ConvertToHexaBoolArray(arrayEnableLowTemperatureAlarm);
            ppattributes["LowTemperatureAlarmGroup"] = DataHelper.ConvertToHexaDecimal(LowTemperatureAlarmGroup.SelectedGroupAddress);
            ppattributes["LowTemperatureAlarmSetThreshold"] = DataHelper.ConvertToHexaDecimal(LowTemperatureAlarmSetThreshold);
            ppattributes["LowTemperatureAlarmClearThreshold"] = DataHelper.ConvertToHexaDecimal(LowTemperatureAlarmClearThreshold);
            ppattributes["LowTemperatureAlarmEnableGroup"] = DataHelper.ConvertToHexaDecimal(LowTemperatureAlarmEnableGroup.SelectedGroupAddress);
            ppattributes["LowTemperatureAlarmEnableGroupRestoreLevel"] = DataHelper.ConvertToHexaDecimal(LowTemperatureAlarmEnableGroupRestoreLevel);
        }

        /// <summary>
        /// Implementation of rendering logic for the temperature alarm panel
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            // Row names not listed here fall back to the base class.
            switch (propertyname)
            {
                case "HighTemperatureAlarmGroup":
                case "HighTemperatureAlarmSetThreshold":
                case "HighTemperatureAlarmClearThreshold":
                case "HighTemperatureAlarmEnableGroup":
                    // Group, thresholds and enable group are editable only while the current
                    // profile's high alarm is enabled.
                    return EnableHighTemperatureAlarm;
                case "HighTemperatureAlarmEnableGroupRestoreLevel":
                    // The restore level also needs an enable group address other than 0xFF. The
                    // constructor subscription re-raises this row when that address changes.
                    return EnableHighTemperatureAlarm && HighTemperatureAlarmEnableGroup.SelectedGroupAddress != 0xFF;

                case "LowTemperatureAlarmGroup":
                case "LowTemperatureAlarmSetThreshold":
                case "LowTemperatureAlarmClearThreshold":
                case "LowTemperatureAlarmEnableGroup":
                    return EnableLowTemperatureAlarm;
                case "LowTemperatureAlarmEnableGroupRestoreLevel":
                    // Same rule for the low side, using the low enable flag and the low enable
                    // group address.
                    return EnableLowTemperatureAlarm && LowTemperatureAlarmEnableGroup.SelectedGroupAddress != 0xFF;
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        /// <inheritdoc/>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            // These six rows show as combo boxes fed by GetStandardValuesForProperty; all other
            // names fall back to the base class.
            switch (propertyname)
            {
                case "HighTemperatureAlarmSetThreshold":
                case "HighTemperatureAlarmClearThreshold":
                case "LowTemperatureAlarmSetThreshold":
                case "LowTemperatureAlarmClearThreshold":
                case "HighTemperatureAlarmEnableGroupRestoreLevel":
                case "LowTemperatureAlarmEnableGroupRestoreLevel":
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // The Where filters are deferred, so each list is computed from the partner's value at
            // the moment the grid enumerates it.
            switch (propertyname)
            {
                case "HighTemperatureAlarmSetThreshold":
                    // High set choices lie strictly above the clear value; with set 40 and clear
                    // 35, set offers 36 to 60 and clear offers 0 to 39. With both at 0, clear
                    // offers nothing.
                    return highTemperatureAlarmThresholds.Where(x => x.SelectedValue > HighTemperatureAlarmClearThreshold);
                case "HighTemperatureAlarmClearThreshold":
                    return highTemperatureAlarmThresholds.Where(x => x.SelectedValue < HighTemperatureAlarmSetThreshold);
                case "LowTemperatureAlarmSetThreshold":
                    // The low side is reversed: set lies below clear. With set 5 and clear 8, set
                    // offers 0 to 7 and clear offers 6 to 60. With both at 0, set offers nothing.
                    return lowTemperatureAlarmThresholds.Where(x => x.SelectedValue < LowTemperatureAlarmClearThreshold);
                case "LowTemperatureAlarmClearThreshold":
                    return lowTemperatureAlarmThresholds.Where(x => x.SelectedValue > LowTemperatureAlarmSetThreshold);
                case "HighTemperatureAlarmEnableGroupRestoreLevel":
                case "LowTemperatureAlarmEnableGroupRestoreLevel":
                    // Both restore levels return the same shared four-item list, unfiltered.
                    return alarmRestoreLevelOptions;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Adds 61 entries from 0 to 60 ℃ to each threshold list and four restore level entries
        /// valued 0 to 3, with localised labels.
        /// </summary>
        private void InitialiseTemperatureAlarmThresholds()
        {
            for (int i = 0; i <= 60; i++)
            {
                highTemperatureAlarmThresholds.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = $"{i} ℃" });
                lowTemperatureAlarmThresholds.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = $"{i} ℃" });
            }            

            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditorResources.KeyInputUnit_Measurement_AlarmEnableLevel_Disabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = PropertyEditorResources.KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOnEnabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = PropertyEditorResources.KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOffEnabled });
            alarmRestoreLevelOptions.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = PropertyEditorResources.KeyInputUnit_Measurement_AlarmEnableLevel_AllEnabled });            
        }

        /// <summary>
        /// Reads the element for the current profile.
        /// </summary>
        private T GetFromBackingArray<T>(T[] backingArray) => backingArray[DisplayedProfile];

        /// <summary>
        /// Passes a reference to the current profile's element, so SetPropertyIfChanged can compare
        /// and store in place and raise change under the calling property's name.
        /// </summary>
        private T RaiseAndStoreInBackingArray<T>(T newValue, T[] backingArray, [CallerMemberName] string propertyname = null)
            => this.SetPropertyIfChanged(ref backingArray[DisplayedProfile], newValue, propertyname);

        /// <summary>
        /// Returns an empty string, so anything that shows this object through ToString displays no
        /// text.
        /// </summary>
        public override string ToString() => string.Empty;

        #endregion Methods

        /// <summary>
        /// Marks the parent as modified instead of this object, so the device as a whole shows
        /// unsaved changes.
        /// </summary>
        protected override void SetIsModified() => parentDevice.RaisePropertyChanged(nameof(parentDevice.IsModified));

        #region GetConnectedPropertiesNameList
        /// <summary>
        /// Pairs each set threshold with its clear threshold. The choices of each are filtered by
        /// the other's value, so changing one must refresh the other.
        /// </summary>
        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(HighTemperatureAlarmClearThreshold):
                    return new string[] { nameof(HighTemperatureAlarmSetThreshold) };
                case nameof(HighTemperatureAlarmSetThreshold):
                    return new string[] { nameof(HighTemperatureAlarmClearThreshold) };
                case nameof(LowTemperatureAlarmClearThreshold):
                    return new string[] { nameof(LowTemperatureAlarmSetThreshold) };
                case nameof(LowTemperatureAlarmSetThreshold):
                    return new string[] { nameof(LowTemperatureAlarmClearThreshold) };
                default:
                    return base.GetConnectedPropertiesNameList(propertyName);
            }
        }
        #endregion
    }
}
