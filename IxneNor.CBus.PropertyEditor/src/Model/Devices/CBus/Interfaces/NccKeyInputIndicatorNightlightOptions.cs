/*
 * Holds the nightlight settings of a key input unit. The nightlight and ignore-first-keypress
 * flags are kept per profile in arrays indexed by DisplayedProfile, while the nightlight colour,
 * the colour control group and the shared colour data source hold single values. The constructor
 * wires DynamicData and ReactiveUI pipelines so the profile combo lists profile 0 plus the enabled
 * profiles, and so changing the profile or the nightlight flag re-raises the dependent properties.
 * InitialiseFromAttributes narrows the incoming attributes to this subsection, hands them to the
 * base class, then decodes each known key into the arrays, colour selections and group addresses.
 * SerialiseAllAttributes writes the same keys back in the same formats, and modification state is
 * reported through the parent device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData.Binding;

namespace IxneNor.CBus.PropertyEditor.Model.Devices.CBus.Interfaces
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    public class NccKeyInputIndicatorNightlightOptions : BasePropertyEditorObject
    {
        /// <summary>
        /// Device object that owns this subsection; the colour objects bind their modified state to
        /// it, and SetIsModified raises IsModified on it.
        /// </summary>
        private readonly BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Length of both per-profile arrays, so valid DisplayedProfile values run from 0 to this
        /// count minus one.
        /// </summary>
        private readonly int _supportedProfileCount;
        /// <summary>
        /// One entry per profile; EnableNightlight reads and writes only the slot at
        /// DisplayedProfile.
        /// </summary>
        private readonly bool[] arrayEnableNightlight;
        private readonly bool[] arrayEnableIgnoreFirstKeypress;
        private readonly ObservableNightlightColoursDataSource _nightlightColoursDataSource;
        private readonly ObservableNightlightColours nightlightColour;
        private CbusObservableGroup nightlightColourControlGroup;
        /// <summary>
        /// Index into the per-profile arrays; starts at profile 0 and is changed by the combo box
        /// or by displayProfileObservable.
        /// </summary>
        private int displayedProfile = 0;
        /// <summary>
        /// Pp attribute keys this subsection consumes; InitialiseFromAttributes drops every other
        /// key before passing the attributes to the base class.
        /// </summary>
        private readonly List<string> subsectionPpAttributesName;
        private readonly List<string> subsectionCustomAttributesName;
        /// <summary>
        /// Profiles offered in the DisplayedProfile combo, filled by the constructor pipeline and
        /// returned by GetStandardValuesForProperty.
        /// </summary>
        private readonly ReadOnlyObservableCollection<KeyValueSelectionPair> _filteredProfileCollection;

        public NccKeyInputIndicatorNightlightOptions(
            IObservable<Network> networkObservable,
            IObservable<Application> applicationObservable,
            IObservable<int> displayProfileObservable,
            SourceCache<NccKeyInputProfile, int> profileCache,
            int supportedProfileCount,
            ObservableNightlightColoursDataSource nightlightColoursDataSource,
            BasePropertyEditorObject parentPEObject
        )
        {
            parentDevice = parentPEObject;
            _nightlightColoursDataSource = nightlightColoursDataSource;
            _supportedProfileCount = supportedProfileCount;

            // Both arrays start all false, so every profile has nightlight and ignore first
            // keypress off until attributes are loaded.
            arrayEnableNightlight = new bool[_supportedProfileCount];
            arrayEnableIgnoreFirstKeypress = new bool[_supportedProfileCount];

            nightlightColour = new(_nightlightColoursDataSource);
            // Edits to the colour selection mark the parent device as modified, not only this
            // object.
            nightlightColour.BindIsModifiedTo(parentDevice);

            CbusObservableGroup.GroupConfig nightlightColourControlGroupConfig = new()
            {
                Sort = CbusObservableGroup.GroupConfig.SortNameAsc
            };

            // The group picker draws on the network and application streams and is sorted by name
            // ascending through the config above.
            nightlightColourControlGroup = new(
                networkObservable, applicationObservable, config: nightlightColourControlGroupConfig
            );
            nightlightColourControlGroup.BindIsModifiedTo(parentDevice);

            subsectionPpAttributesName = new()
            {
                "FeatureEnableNightlight",
                "FeatureEnableIgnoreFirstKeypress",
                "NightlightColour",

                // Custom user color
                "UserColourAngle",
                "UserColourSaturation",
                "UserColourSextant",

                // Dynamic color control
                "DynamicIndicatorColourControlGroup",

                // Nightlight color control
                "NightlightColourControlGroup"
            };

            // Custom attribute keys holding the names of the two user colours; all other custom
            // attributes are dropped on load.
            subsectionCustomAttributesName = new()
            {
                // Custom user color
                "KeyInputUnitUserColour1Name",
                "KeyInputUnitUserColour2Name"
            };

            // Observable for the filtered profile collection.
            IObservable<IChangeSet<NccKeyInputProfile, int>> filteredProfileObservable =
                profileCache.Connect()
                    .AutoRefresh()
                    .RefCount();

            // if profile is renamed or enabled/disabled, the combo box will be updated accordingly
            filteredProfileObservable
                .Filter(x => x.Index == 0 || x.IsEnabled)
                .Transform(x => new KeyValueSelectionPair()
                    { DisplayValue = x.Name, SelectedValue = x.Index })
                .SortBy(x => x.SelectedValue)
                .Bind(out _filteredProfileCollection)
                .Subscribe(_ =>
                {
                    // Raised on every change set so the combo re-reads its items and current
                    // value, for example after a profile is renamed or disabled; AutoRefresh
                    // re-runs the filter when a cached profile raises a property change, profile 0
                    // stays listed even when disabled, and items are ordered by index.
                    this.RaisePropertyChanged(nameof(DisplayedProfile));
                });

            // when toggling nightlight enable, we must update the ignorefirstkeypress displayed
            // property as the IFKP adaptor will return a different IsReadOnly value
            this.WhenAnyValue(x => x.EnableNightlight).Subscribe(x =>
            {
                // GetPropertyEnabled returns EnableNightlight for this property, so this
                // notification makes the grid query it again.
                this.RaisePropertyChanged(nameof(EnableIgnoreFirstKeypress));
            });

            // when the profile is updated by modifications in the table
            // properties will be updated accordingly
            displayProfileObservable.Subscribe(x => DisplayedProfile = x);
        }


        /// <summary>
        /// Edited through a custom combo box whose items come from GetStandardValuesForProperty;
        /// the stored value is the profile index (SelectedValue), not its name.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.KeyInputUnit_Profile),
            Description = nameof(PropertyEditor.KeyInputUnit_ProfileDescription),
            GroupName = nameof(PropertyEditor.Indicators_NightlightOptionsNestedInIndicators),
            ResourceType = typeof(PropertyEditor),
            Order = 6
        )]
        [Editor(
            typeof(CustomComboBoxPropertyEditor),
            typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)
        )]
        public int DisplayedProfile
        {
            get => displayedProfile;
            set
            {
                // when changing of profile, we must update the nightlightcolour, EnableNightlight,
                // EnableIgnoreFirstKeypress as the properties will return a different value
                this.SetPropertyIfChanged(ref displayedProfile, value);
                // These notifications run after SetPropertyIfChanged whatever its result, so they
                // fire even when the same profile is set again.
                this.RaisePropertyChanged(nameof(EnableNightlight));
                this.RaisePropertyChanged(nameof(EnableIgnoreFirstKeypress));
            }
        }

        [Browsable(true)]
        [Display(
            ShortName = nameof(PropertyEditor.Indicators_NightlightOptions_EnableNightlight),
            Description = nameof(PropertyEditor.Indicators_NightlightOptions_EnableNightlight),
            GroupName = nameof(PropertyEditor.Indicators_NightlightOptionsNestedInIndicators),
            ResourceType = typeof(PropertyEditor),
            Order = 6
        )]
        public bool EnableNightlight
        {
            // Example: with DisplayedProfile 2, reading returns arrayEnableNightlight[2], and
            // setting true writes only that slot, leaving the other profiles unchanged.
            get => GetFromBackingArray(arrayEnableNightlight);
            set => RaiseAndStoreInBackingArray(value, arrayEnableNightlight);
        }

        [Browsable(true)]
        [Display(
            ShortName = nameof(PropertyEditor.Indicators_NightlightOptions_IgnoreFirstKeyPress),
            Description = nameof(PropertyEditor.Indicators_NightlightOptions_IgnoreFirstKeyPress),
            GroupName = nameof(PropertyEditor.Indicators_NightlightOptionsNestedInIndicators),
            ResourceType = typeof(PropertyEditor),
            Order = 6)
        ]
        public bool EnableIgnoreFirstKeypress
        {
            // Uses the same per-profile slot scheme; in the grid the property is enabled only
            // while EnableNightlight is true for the displayed profile.
            get => GetFromBackingArray(arrayEnableIgnoreFirstKeypress);
            set => RaiseAndStoreInBackingArray(value, arrayEnableIgnoreFirstKeypress);
        }

        // Nightlight colour selection DDL
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Indicators_NightlightOptions_NightlightIndicatorColour),
            Description = nameof(PropertyEditor.Indicators_NightlightOptions_NightlightIndicatorColour),
            GroupName = nameof(PropertyEditor.Indicators_NightlightOptionsNestedInIndicators),
            ResourceType = typeof(PropertyEditor),
            Order = 6)
        ]
        [Editor(
            typeof(NightlightColourComboBoxEditor),
            typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)
        )]
        public ObservableNightlightColours NightlightColour => nightlightColour;

        // Sub-group selection DDL
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Indicators_NightlightOptions_NightlightColourControlGroup),
            Description = nameof(PropertyEditor.Indicators_NightlightOptions_NightlightColourControlGroup),
            GroupName = nameof(PropertyEditor.Indicators_NightlightOptionsNestedInIndicators),
            ResourceType = typeof(PropertyEditor),
            Order = 6)
        ]
        [Editor(
            typeof(ObservableGroupCustomPropertyEditor),
            typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)
        )]
        public CbusObservableGroup NightlightColourControlGroup
        {
            get => nightlightColourControlGroup;
            set => this.SetPropertyIfChanged(ref nightlightColourControlGroup, value);
        }

        public override void InitialiseFromAttributes(
            IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            Boolean isInitializing = true,
            Boolean isCancel = false
        )
        {
            // The database attributes are reduced through GetOidEntryFromDbAttribute before the
            // base call, and the pp and custom dictionaries are filtered to this subsection's key
            // lists.
            IDictionary<AttribueDetail, IDictionary<string, string>> modifiedAttributes = GetOidEntryFromDbAttribute(attributes);
            // Only keep the relevant subsection ppAttribute
            Dictionary<string, string> modifiedPPAttributes =
                new(ppattributes.Where(d => subsectionPpAttributesName.Contains(d.Key)));
            // Only keep the relevant subsection customAttribute
            Dictionary<string, string> modifiedCustomAttributes =
                new(customattributes.Where(d => subsectionCustomAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(modifiedAttributes, modifiedPPAttributes, modifiedCustomAttributes,
                daliattributes, isInitializing, isCancel);

            // Enable or disable nightlight Layer and Ignore First Keypress Layer
            if (ppattributes.ContainsKey("FeatureEnableNightlight"))
            {
                // The key is tested on the unfiltered ppattributes but read from
                // modifiedPPAttributes; this works because every key tested below is in
                // subsectionPpAttributesName and so survives the filter.
                var arrayEnableProperties =
                    DataHelper.ConvertHexaBoolArrayToBoolArray(modifiedPPAttributes["FeatureEnableNightlight"]);
                // Copies from index 0, so the decoded array must be no longer than
                // supportedProfileCount for Array.CopyTo to succeed; a shorter one leaves the
                // later profiles unchanged.
                arrayEnableProperties.CopyTo(arrayEnableNightlight, 0);
                // Only the displayed profile's slot is observable through the property, so one
                // notification is enough.
                this.RaisePropertyChanged(nameof(EnableNightlight));
            }

            if (ppattributes.ContainsKey("FeatureEnableIgnoreFirstKeypress"))
            {
                var arrayEnableProperties =
                    DataHelper.ConvertHexaBoolArrayToBoolArray(modifiedPPAttributes["FeatureEnableIgnoreFirstKeypress"]);
                arrayEnableProperties.CopyTo(arrayEnableIgnoreFirstKeypress, 0);
                this.RaisePropertyChanged(nameof(EnableIgnoreFirstKeypress));
            }

            if (ppattributes.ContainsKey("NightlightColour"))
            {
                // Parsed with the CBusConstants.Hexa base and stored directly as the colour
                // selection.
                NightlightColour.ColourSelection =
                    DataHelper.ConvertToInteger(modifiedPPAttributes["NightlightColour"], CBusConstants.Hexa);
            }

            // Custom user color 
            if (ppattributes.ContainsKey("UserColourSaturation")
                && ppattributes.ContainsKey("UserColourAngle")
                && ppattributes.ContainsKey("UserColourSextant"))
            {
                // Each of the three values is a space-separated list in which position i belongs
                // to user colour i; for example, saturations "1A 20" give "1A" to the first colour
                // and "20" to the second.
                string[] saturations = modifiedPPAttributes["UserColourSaturation"].Split(' ');
                string[] angles = modifiedPPAttributes["UserColourAngle"].Split(' ');
                string[] sextants = modifiedPPAttributes["UserColourSextant"].Split(' ');
                // The custom properties cannot represent a large number of unit yet per CL2886563, we will restrict to the first two color.
                for (int i = 0; i < 2; i++)
                {
                    string customPropertyKey =
                        CBusConstants.KeyInputUnitUserColourNameCustomPropertyKeys[i];
                    // The name comes from the custom attributes when present, otherwise from the
                    // default list at the same index.
                    string colorName = customattributes.ContainsKey(customPropertyKey)
                        ? modifiedCustomAttributes[customPropertyKey]
                        : CBusConstants.KeyInputUnitUserColourNameCustomPropertyDefaultValues[i];
                    CustomUserColor userColor = new CustomUserColor
                    {
                        UserColourName = colorName,
                        Saturation = DataHelper.ConvertToInteger(saturations[i], CBusConstants.Hexa),
                        Angle = DataHelper.ConvertToInteger(angles[i], CBusConstants.Hexa),
                        Sextant = DataHelper.ConvertToInteger(sextants[i], CBusConstants.Hexa)
                    };
                    // User colours are placed at data source indices 9 and 10;
                    // SerialiseAllAttributes reads back exactly that range, so both sides must
                    // agree.
                    _nightlightColoursDataSource.UpdateCustomUserColors(9 + i, userColor);
                }
            }

            // Dynamic color control
            if (ppattributes.ContainsKey("DynamicIndicatorColourControlGroup"))
            {
                // The space-separated list must hold at least five entries, one for each dynamic
                // colour in DynamicColors order.
                var groups = modifiedPPAttributes["DynamicIndicatorColourControlGroup"].Split(' ');
                for (var i = 0; i < 5; i++)
                {
                    var groupNumber = DataHelper.ConvertToInteger(groups[i], CBusConstants.Hexa);
                    var dynamicColourProvider = _nightlightColoursDataSource.DynamicColors[i];
                    // by setting the index instead of the value we don't need to worry if the network/applications change
                    dynamicColourProvider.ModelProvider.PropertyModelValue.SelectedGroupAddress = groupNumber;
                }
            }

            // Nightlight colour control
            if (ppattributes.ContainsKey("NightlightColourControlGroup"))
            {
                // Sets the address on the existing group object rather than replacing it, so the
                // parent binding made in the constructor stays in place.
                NightlightColourControlGroup.SelectedGroupAddress =
                    DataHelper.ConvertToInteger(modifiedPPAttributes["NightlightColourControlGroup"], CBusConstants.Hexa);
            }
        }

        public override void SerialiseAllAttributes(
            out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes,
            out IDictionary<string, string> ppattributes,
            out IDictionary<string, string> customattributes,
            out IDictionary<int, IDictionary<string, string>> daliattributes
        )
        {
            // The base class fills the dictionaries first; this method then adds or overwrites
            // this subsection's keys.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            // Only customattributes is replaced here when null.
            customattributes ??= new Dictionary<string, string>();

            // Custom user color 
            var userColourToStore = _nightlightColoursDataSource.CustomUserColors
                .Where(x => x.ColorIndex >= 9 && x.ColorIndex < 11)
                .OrderBy(x => x.ColorIndex);
            // userColourToStore is a deferred LINQ query, so each Select and ToArray below re-runs
            // it over CustomUserColors; it yields the colours at indices 9 and 10 in index order.
            var arrayUserColorName = userColourToStore.Select(x => x.UserColourName).ToArray();
            // The custom properties cannot represent a large number of unit yet per CL2886563, we will restrict to the first two color.
            for (int i = 0; i < 2; i++)
            {
                string customPropertyKey =
                    CBusConstants.KeyInputUnitUserColourNameCustomPropertyKeys[i];
                // A null name falls back to the default at the same index, matching the fallback
                // used on load.
                customattributes[customPropertyKey] = arrayUserColorName[i] ??
                                                       CBusConstants.KeyInputUnitUserColourNameCustomPropertyDefaultValues[i];
            }

            /* PP attributes */
            ppattributes["FeatureEnableNightlight"] =
                DataHelper.ConvertToHexaBoolArray(arrayEnableNightlight);
            // Each per-profile array is encoded whole, so every profile is written, not only the
            // displayed one.
            ppattributes["FeatureEnableIgnoreFirstKeypress"] =
                DataHelper.ConvertToHexaBoolArray(arrayEnableIgnoreFirstKeypress);
            ppattributes["NightlightColourControlGroup"] =
                DataHelper.ConvertToHexaDecimal(NightlightColourControlGroup.SelectedGroupAddress);
            ppattributes["NightlightColour"] =
                DataHelper.ConvertToHexaDecimal(NightlightColour.ColourSelection);

            // Saturation, sextant and angle lists are joined with spaces in ColorIndex order, the
            // same positions InitialiseFromAttributes splits them into; two colours give a value
            // shaped like "1A 20".
            var arraySaturations= userColourToStore.Select(c => DataHelper.ConvertToHexaDecimal(c.Saturation)).ToArray();
            var arraySextants = userColourToStore.Select(c => DataHelper.ConvertToHexaDecimal(c.Sextant)).ToArray();
            var arrayAngles = userColourToStore.Select(c => DataHelper.ConvertToHexaDecimal(c.Angle)).ToArray();
            ppattributes["UserColourSaturation"] = String.Join(" ", arraySaturations);
            ppattributes["UserColourSextant"] = String.Join(" ", arraySextants);
            ppattributes["UserColourAngle"] = String.Join(" ", arrayAngles);
            // The selected group address of every dynamic colour is written as a space-separated
            // list in DynamicColors order; loading reads the first five entries.
            var arrayDynamicGroups = _nightlightColoursDataSource.DynamicColors
                .Select(d => d.ModelProvider.PropertyModelValue.SelectedGroupAddress)
                .Select(DataHelper.ConvertToHexaDecimal)
                .ToArray();
            ppattributes["DynamicIndicatorColourControlGroup"] =
                String.Join(" ", arrayDynamicGroups);
        }

        /// <summary>
        /// The methods <c>GetPropertyEnabled</c> and <c>GetPropertyReadOnly</c>
        /// are used by <c>ActiproSoftware.Windows.Grids.PropertyEditors.PropertyEditorReadOnlyAdaptor</c> (and
        /// also <c>ActiproSoftware.Windows.Grids.PropertyEditors.PropertyEditorEnabledAdaptor</c>) to
        /// determine the status of the property bound to the editor.
        /// See <see cref="PropertyEditorReadOnlyAdaptor"/> for the appropriate implementation of both methods
        /// and the corresponding <c>PropertyGridcontrol.Subscribe</c>
        /// for the binding from the business logic properties to the MVVM properties.
        /// </summary>
        
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(EnableIgnoreFirstKeypress):
                    // Ignore first keypress is editable only while the nightlight is enabled for
                    // the displayed profile; all other properties use the base rule.
                    return EnableNightlight;
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }
        
        private T GetFromBackingArray<T>(T[] backingArray)
        {
            // Indexes by the current DisplayedProfile, which must lie between 0 and
            // supportedProfileCount minus one.
            return backingArray[DisplayedProfile];
        }

        private T RaiseAndStoreInBackingArray<T>(T newValue, T[] backingArray, [CallerMemberName] string propertyname = null)
        {
            // Passes a reference to the array slot so SetPropertyIfChanged writes it in place;
            // CallerMemberName supplies the calling property's name, so the notification names
            // EnableNightlight or EnableIgnoreFirstKeypress.
            return this.SetPropertyIfChanged(ref backingArray[DisplayedProfile], newValue, propertyname);
        }

        /// <summary>
        /// Returns an empty string, so anything that shows this object through ToString displays no
        /// text.
        /// </summary>
        public override string ToString() => string.Empty;

        protected override void SetIsModified()
        {
            // Raises the notification on the parent device, so its IsModified state is read again.
            parentDevice.RaisePropertyChanged(nameof(IsModified));
        }

        /* The next methods and properties are related something blackly related to custom PropertyEditors
         * use MSDN or article's link for more information
         *
         https://code.msdn.microsoft.com/How-to-use-the-DropDownList-d762a648/sourcecode?fileId=166838&pathId=200798151
         http://www.actiprosoftware.com/community/forum/post?threadId=34164#Post34164
        */

        // Property for the Standard Values click
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            // Only DisplayedProfile gets a standard value list here; other names defer to the base
            // class.
            if (propertyname.Equals(nameof(DisplayedProfile))) return true;
            else return base.GetPropertyHasStandardValues(propertyname);
        }

        // Get the values to be displayed in the Standard Values ddl
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // Returns the live bound collection, so the combo sees renamed or re-enabled profiles
            // without a fresh query.
            if (propertyname.Equals(nameof(DisplayedProfile))) return _filteredProfileCollection;
            else return base.GetStandardValuesForProperty(propertyname);
        }

    }
}
