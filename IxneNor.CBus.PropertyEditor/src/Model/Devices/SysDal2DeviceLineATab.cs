/*
 * Holds the editable DALI Line A settings of a SysDal2 device for a property grid, reading them
 * from and writing them back to dictionaries of attributes keyed by index. The constructor wires
 * subscriptions on the dispatcher for the network, the tab title and the network-device state. It
 * also builds the group, broadcast, virtual group and scene trigger map sections that the grid
 * shows as nested lists. InitialiseFromAttributes fills the properties and sections from the line
 * entry (index 0) and the gateway entry (index -1), while MergeSerialiseAllAttributes writes them
 * back, merging each section onto the JSON held in initialdaliattributes. The remaining overrides
 * tell the grid which properties are read-only, visible, listed or expanded, and in which category
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Classes.Extensions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Dali;
using IxneNor.CBus.PropertyEditor.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices {
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
    using PropertyEditors = ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    /// <summary>
    /// SysDal2 shared dali Line A params
    /// </summary>
    public class SysDal2DeviceLineATab : ValidatableDevice, IPropertyEditorTab, ISysDal2DeviceLineTab {
        /// <summary>
        /// Backing field for StatusUpdateInterval; it is read from and saved to the line key
        /// statusUpdatingInterval.
        /// </summary>
        private int _statusUpdateInterval;
        /// <summary>
        /// Backing field for MissingDeviceThreshold, read from and written to the line key
        /// missingDeviceThreshold.
        /// </summary>
        private int _missingDeviceThreshold;
        // Applications
        private readonly ReadOnlyObservableCollection<CbusObservableApplication> _applicationCollection;

        // Dali - Groups
        private readonly ObjectPropertiesSection _broadcastGroup;

        // Dali - Enable Group WBO
        private bool wboRecovery;
        /// <summary>
        /// Holds only values already passed through the normalising step in the WboRecoveryLevel
        /// setter.
        /// </summary>
        private int wboRecoveryLevel;
        /// <summary>
        /// Choices for WboRecoveryLevel, built once in the constructor and handed out by
        /// GetStandardValuesForProperty.
        /// </summary>
        private readonly List<KeyValueSelectionPair> wboRecoveryLevelItems;

        // Dali - Configuration
        private readonly List<KeyValueSelectionPair> missingDeviceThresholdItems;
        /// <summary>
        /// Choices for StatusUpdateInterval; its list starts at 2, where the missing device
        /// threshold list starts at 1.
        /// </summary>
        private readonly List<KeyValueSelectionPair> statusUpdateIntervalItems;
        /// <summary>
        /// The three front-panel flags below are held in enabled form, but the gateway entry stores
        /// them as disabled flags, so load and save negate them.
        /// </summary>
        private bool enableLocalToggle;
        private bool enableCommissioning;
        private bool enableCBusPriority;
        /// <summary>
        /// Filled from the base database attribute on load and parsed there to pick the
        /// configuration version; MergeSerialiseAllAttributes does not write it.
        /// </summary>
        private string firmwareversion;
        /// <summary>
        /// Holds either null or a string with trailing whitespace removed, as the LineName setter
        /// enforces.
        /// </summary>
        private string lineName;

        /// <summary>
        /// CBus index to include extra sections - not for user editable index
        /// </summary>
        [Browsable(false)]
        public int KeyLineIndex => LineAIndex;

        /// <summary>
        /// Constructor
        /// </summary>
        public SysDal2DeviceLineATab(ReadOnlyObservableCollection<CbusObservableApplication> applicationCollection, ISchedulerService schedulerService, INetworkService networkService, IDialogService dialogService, IObservable<Network> networkObservable, IObservable<Application> applicationEnableControlObservable, IObservable<Application> applicationTriggerObservable, Action<CbusObservableGroup, Subject<IObservable<Func<Group, bool>>>> SetupTriggerGroupFilters, Func<string> otherLineNameGetter, IObservable<string> peTabDisplayNameObservable, IObservable<string> peTabImageSourceObservable, IObservable<bool> isNetworkDeviceObservable) {

            // The same collection instance is exposed through Applications, so changes made by its
            // owner show in the grid.
            _applicationCollection = applicationCollection;
            // Each subscription is discarded rather than stored, and each moves to the dispatcher
            // scheduler before setting a property the grid binds to. A null network sets
            // NetworkAddress to 255.
            _ = networkObservable.ObserveOn(schedulerService.Dispatcher).Subscribe(x => NetworkAddress = x?.Address ?? 255);
            // Null titles and image sources are filtered out, so the last non-null value stays in
            // place.
            _ = peTabDisplayNameObservable.WhereNotNull().ObserveOn(schedulerService.Dispatcher).Subscribe(x => DisplayName = x);
            _ = peTabImageSourceObservable.WhereNotNull().ObserveOn(schedulerService.Dispatcher).Subscribe(x => ImageSource = x);

            // Load and save check IsNetworkDevice to decide whether LineName is read and written,
            // so its value at the time of those calls decides that.
            _ = isNetworkDeviceObservable.ObserveOn(schedulerService.Dispatcher).Subscribe(x => IsNetworkDevice = x);

            // Service bundle for the WBO enable group; the sections below get their own bundles
            // built from the same three services.
            BaseGroupVM.GroupServices groupServices = new(schedulerService, networkService, dialogService);

            // Configuration
            wboRecoveryLevelItems = ComboBoxItemsHelper.MakeDefaultPercentageOptions();

            // Threshold choices are built from the bounds 1 and 255, interval choices from 2 and
            // 255.
            missingDeviceThresholdItems = ComboBoxItemsHelper.MakeInclusiveLevelOptions(1, 255);
            statusUpdateIntervalItems = ComboBoxItemsHelper.MakeInclusiveLevelOptions(2, 255);

            // Dali - Enable Group WBO
            CbusObservableGroup.GroupConfig default_wboEnableGroupConfiguration = new() { LoadGroupsIfNotLoadedByOwner = true };    // override LoadGroupsIfNotLoadedByOwner since observable doesn't push updated collection while cache disposed
            // The WBO enable group follows the enable-control application stream, and
            // BindIsModifiedTo reports its edits as modifications of this tab.
            wboEnableGroup = new(networkObservable, applicationEnableControlObservable, services: groupServices, config: default_wboEnableGroupConfiguration);
            wboEnableGroup.BindIsModifiedTo(this);

            // Dali - Groups
            var objectpropertiesServices = new ObjectPropertiesSection.ObjectPropertiesServices(schedulerService, networkService, dialogService);
            // One section per DALI group, with config Index starting at 0; the list position is
            // also the number that load and save turn into each group's attribute key.
            _daliGroups = [];
            for (var i = 0; i < DaliConstants.MaxGroupIndex; i++) {
                _daliGroups.Add(new(this, networkObservable, applicationCollection, objectpropertiesServices,
                    new() { Index = i, IndexedDisplayName = PropertyEditor.DaliGroup }));
            }

            // Dali - Broadcast Group
            _broadcastGroup = new(this, networkObservable, applicationCollection, objectpropertiesServices,
                new() { ApplyIndexedFormat = false, IndexedDisplayName = PropertyEditor.Category_Dali_BroadcastGroup });

            // Dali - Virtual Groups
            _virtualGroups = [];
            // Virtual group sections hide their logic section; list position i maps to key index i
            // + DaliVirtualGroupOffsetIndexA + 1 on load and save.
            for (var i = 0; i < DaliConstants.VirtGroupsToShow; i++) {
                _virtualGroups.Add(new(this, networkObservable, applicationCollection, objectpropertiesServices,
                    new() { Index = i, IndexedDisplayName = PropertyEditor.ControlMapping_VirtualGroups_VirtualGroup, IsLogicSectionVisible = false }));
            }

            // Dali - Scene Trigger Map
            var sceneTriggerMapServices = new SceneTriggerMapSection.SceneTriggerMapServices(schedulerService, networkService, dialogService);
            // The broadcast scene map is added first, so it sits at SceneTriggerMap[0], and the
            // MaxSceneTriggerMapIndex named maps follow at positions 1 and up; the key-to-section
            // mapping in load and save depends on this layout.
            _sceneTriggerMap = [];
            {                                       // Broadcast
                // Each map owns a subject of filter streams; Switch follows only the most recently
                // pushed stream, so the owner can replace a trigger group's filter at any time.
                Subject<IObservable<Func<Group, bool>>> sceneTriggerMapGroupFilter = new();
                SceneTriggerMapSection.SceneTriggerMapConfig default_sceneTriggerMapConfig = new() { ApplyIndexedFormat = false, IndexedDisplayName = PropertyEditor.CDG_Line_Scenes_BroadcastScene };
                // The with expression copies the WBO group config, keeping
                // LoadGroupsIfNotLoadedByOwner, and adds a filter bound to this map's own subject;
                // suppressEmptyChangeSets stops the filter from emitting change sets that contain
                // no changes.
                CbusObservableGroup.GroupConfig sceneTriggerMapGroupConfig = default_wboEnableGroupConfiguration with {
                    Filter = o => o.Filter(sceneTriggerMapGroupFilter.Switch(), suppressEmptyChangeSets: true)
                };
                var sceneTriggerMapBroadcast = new SceneTriggerMapSection(this, networkObservable, applicationTriggerObservable, sceneTriggerMapServices, default_sceneTriggerMapConfig, sceneTriggerMapGroupConfig);
                // Hands the section's trigger group and its filter subject to the callback
                // supplied by the owner, which decides which filters are pushed.
                SetupTriggerGroupFilters(sceneTriggerMapBroadcast.TriggerGroup, sceneTriggerMapGroupFilter);
                _sceneTriggerMap.Add(sceneTriggerMapBroadcast);
            }

            // Named maps are numbered from 0 in their config, but in the list they occupy
            // positions 1 onward, after the broadcast map.
            for (var i = 0; i < DaliConstants.MaxSceneTriggerMapIndex; i++) {
                Subject<IObservable<Func<Group, bool>>> sceneTriggerMapGroupFilter = new();
                SceneTriggerMapSection.SceneTriggerMapConfig default_sceneTriggerMapConfig = new() { Index = i, IndexedDisplayName = PropertyEditor.CDG_Line_Scenes_NamedMembership };
                CbusObservableGroup.GroupConfig sceneTriggerMapGroupConfig = default_wboEnableGroupConfiguration with {
                    Filter = o => o.Filter(sceneTriggerMapGroupFilter.Switch(), suppressEmptyChangeSets: true)
                };
                var sceneTriggerMapNamed = new SceneTriggerMapSection(this, networkObservable, applicationTriggerObservable, sceneTriggerMapServices, default_sceneTriggerMapConfig, sceneTriggerMapGroupConfig);
                SetupTriggerGroupFilters(sceneTriggerMapNamed.TriggerGroup, sceneTriggerMapGroupFilter);
                _sceneTriggerMap.Add(sceneTriggerMapNamed);
            }

            // Kept for LineName validation, which asks for the other line's current name on each
            // edit.
            _otherLineNameGetter = otherLineNameGetter;
        }

        #region Displayed and Serialised properties

        /// <summary>
        /// The Applications section lists the applications available to the device.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CbusApplication),
            Description = nameof(PropertyEditor.ApplicationDescription),
            GroupName = nameof(PropertyEditor.CategoryApplication),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(PropertyEditors.PropertyEditor))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public ReadOnlyObservableCollection<CbusObservableApplication> Applications => _applicationCollection;


        /// <summary>
        /// Name of the Dali Line
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_LineNameA),
            Description = nameof(PropertyEditor.Dali_LineNameDescription),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public string LineName {
            get => lineName;
            set {
                // Blank input becomes null; other input loses only trailing whitespace, so "  Hall
                // " is stored as "  Hall".
                value = string.IsNullOrWhiteSpace(value) ? null : value.TrimEnd();
                // Validation is skipped while loading or cancelling, so a stored name that breaks
                // the rules can still be loaded and shown.
                if (!IsInitialising && !IsCancel) {
                    var isValid = SysDal2DeviceValidator.ValidateLineName(value, out var errorMessage, _otherLineNameGetter());
                    if (!isValid) {
                        // Throwing before the field is assigned rejects the edit and keeps the
                        // previous name.
                        throw new ArgumentException(errorMessage);
                    }
                }
                _ = this.SetPropertyIfChanged(ref lineName, value);
            }
        }
        /// <summary>
        /// Key of the gateway-wide entry in the dali attributes; the front-panel flags, the WBO
        /// recovery flag and the config version are kept there.
        /// </summary>
        private const int GatewayIndex = -1;
        /// <summary>
        /// Key of this line's entry, also exposed as KeyLineIndex.
        /// </summary>
        private const int LineAIndex = 0;
        /// <summary>
        /// The properties load uses for an absent object-property key, so save starts from them too.
        /// </summary>
        private const string DefaultObjectPropertiesJson = "{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}";
        /// <summary>
        /// Created in the constructor; its selected group address is loaded from and saved to the
        /// wboEnableGroup line key.
        /// </summary>
        private readonly CbusObservableGroup wboEnableGroup;
        /// <summary>
        /// Called on each LineName edit made outside loading or cancelling, to pass the other
        /// line's name to the validator.
        /// </summary>
        private readonly Func<string> _otherLineNameGetter;
        /// <summary>
        /// Holds DaliConstants.MaxGroupIndex sections; position i matches key index i +
        /// DaliGroupOffsetIndexA + 1.
        /// </summary>
        private readonly List<ObjectPropertiesSection> _daliGroups;
        /// <summary>
        /// Holds DaliConstants.VirtGroupsToShow sections, one per virtual group shown.
        /// </summary>
        private readonly List<ObjectPropertiesSection> _virtualGroups;
        /// <summary>
        /// Position 0 is the broadcast scene map; positions 1 and up are the named maps.
        /// </summary>
        private readonly List<SceneTriggerMapSection> _sceneTriggerMap;

        // Dali - Enable Group WBO
        /// <summary>
        /// Enable WBO WBO Group
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_WboEnableGroup),
            Description = nameof(PropertyEditor.Dali_WboEnableGroupDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditors.PropertyEditor))]
        public CbusObservableGroup WboEnableGroup => wboEnableGroup;

        /// <summary>
        /// Used with <see cref="WboRecoveryLevel"/> to specify values to recover to
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_WboEnableGroup_Restore),
            Description = nameof(PropertyEditor.Dali_WboEnableGroup_RestoreDescription),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public bool WboRecovery {
            get => wboRecovery;
            set {
                _ = this.SetPropertyIfChanged(ref wboRecovery, value);
                // Raised even when the value is unchanged, so the grid re-reads WboRecoveryLevel,
                // whose visibility in GetPropertyVisibility depends on this flag.
                this.RaisePropertyChanged(nameof(WboRecoveryLevel));
            }
        }

        /// <summary>
        /// Recovery Level of the WBO enable group, see <see cref="WboRecovery"/>
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_WboEnableGroup_RestoreLevel),
            Description = nameof(PropertyEditor.Dali_WboEnableGroup_RestoreLevelDescription),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditors.PropertyEditor))]
        public int WboRecoveryLevel {
            get => wboRecoveryLevel;
            set {
                // Every assigned value, including one set during load, passes through the DALI
                // level helper before it is stored, so reading it back can return a different
                // number than was set.
                value = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(value, true);

                _ = this.SetPropertyIfChanged(ref wboRecoveryLevel, value);
            }
        }

        #region Dali - Configuration

        /// <summary>
        /// Unit can suppress local control to be overridden
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.CDG_Configuration_EnableLocalToggle),
            Description = nameof(PropertyEditor.CDG_Configuration_EnableLocalToggleDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 2)]
        public bool EnableLocalToggle {
            get => enableLocalToggle;
            set => _ = this.SetPropertyIfChanged(ref enableLocalToggle, value);
        }

        /// <summary>
        /// Units can suppress commissioning (F6)
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.CDG_Configuration_EnableCommissioning),
            Description = nameof(PropertyEditor.CDG_Configuration_EnableCommissioningDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 3)]
        public bool EnableCommissioning {
            get => enableCommissioning;
            set => _ = this.SetPropertyIfChanged(ref enableCommissioning, value);
        }

        /// <summary>
        /// Controls CBus unit front panel configuration mode
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.CDG_Configuration_EnableCBusPriority),
            Description = nameof(PropertyEditor.CDG_Configuration_EnableCBusPriorityDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 4)]
        public bool EnableCBusPriority {
            get => enableCBusPriority;
            set => _ = this.SetPropertyIfChanged(ref enableCBusPriority, value);
        }

        /// <summary>
        /// Threshold of missing devices to trigger diagnostic
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_MissingDeviceThreshold),
            Description = nameof(PropertyEditor.Dali_MissingDeviceThresholdDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditors.PropertyEditor))]
        public int MissingDeviceThreshold {
            // The setter accepts any int; the choice list built from 1 to 255 only limits what the
            // combo editor offers.
            get => _missingDeviceThreshold;
            set => _ = this.SetPropertyIfChanged(ref _missingDeviceThreshold, value);
        }

        /// <summary>
        /// Time in seconds the Unit will wait between the status updaging polls
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(
            Name = nameof(PropertyEditor.Dali_StatusUpdateInterval),
            Description = nameof(PropertyEditor.Dali_StatusUpdateIntervalDescriptionA),
            GroupName = nameof(PropertyEditor.LineA),
            ResourceType = typeof(PropertyEditor),
            Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditors.PropertyEditor))]
        public int StatusUpdateInterval {
            // Loaded and saved as a plain integer string, with no range check in this setter.
            get => _statusUpdateInterval;
            set => _ = this.SetPropertyIfChanged(ref _statusUpdateInterval, value);
        }
        #endregion
        // Dali - Groups
        /// <summary>
        /// Controls logic and broadcast responses to the DALI broadcast group.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Category_Dali_BroadcastGroup),
            Description = nameof(PropertyEditor.Category_Dali_BroadcastGroup),
            GroupName = nameof(PropertyEditor.Category_Dali_BroadcastGroupNestedInGroups),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [IsExpanded(true)]
        public ObjectPropertiesSection BroadcastGroup => _broadcastGroup;

        /// <summary>
        /// Settings for the 16 DALI groups.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Category_Dali_DaliGroups),
            Description = nameof(PropertyEditor.Category_Dali_DaliGroups),
            GroupName = nameof(PropertyEditor.Category_Dali_DaliGroupsNestedInGroups),
            ResourceType = typeof(PropertyEditor),
            Order = 2)]
        [IsExpanded(false)]
        [PromoteItems]
        public List<ObjectPropertiesSection> DaliGroups => _daliGroups;

        /// <summary>
        /// Sets the logic and broadcast responses for the 16 virtual groups.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Category_Dali_VirtualGroups),
            Description = nameof(PropertyEditor.Category_Dali_VirtualGroups),
            GroupName = nameof(PropertyEditor.Category_Dali_VirtualGroupsNestedInGroups),
            ResourceType = typeof(PropertyEditor),
            Order = 3)]
        [IsExpanded(false)]
        [PromoteItems]
        public List<ObjectPropertiesSection> VirtualGroups => _virtualGroups;

        /// <summary>
        /// Scene trigger map assignments, the first entry being the broadcast scene.
        /// </summary>
        [Browsable(true)]
        [Display(
            Description = "Category_Dali_Scene",
            GroupName = nameof(PropertyEditor.Category_Dali_Scenes),
            ResourceType = typeof(PropertyEditor))]
        [IsExpanded(false)]
        [PromoteItems]
        public List<SceneTriggerMapSection> SceneTriggerMap => _sceneTriggerMap;

        /// <summary>
        /// Hidden from the grid, and GetPropertyReadOnly also reports it as read-only; load sets it
        /// from the base database attribute.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public string FirmwareVersion {
            get => firmwareversion;
            set => this.RaiseAndSetIfChanged(ref firmwareversion, value);
        }

        #endregion Displayed and Serialised properties

        /// <summary>
        /// Static header shared by Line A tabs; hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public IPropertyEditorTabHeader TabHeader => PropertyEditorTabHeader.SysDal2LineATabHeader;

        /// <inheritdoc/>
        public override IEnumerable<string> GetSortedCategoryList() {
            // Categories are returned in display order; LineA holds the line name, the WBO
            // settings and the configuration properties.
            return new List<string>
            {
                PropertyEditor.CategoryApplication,
                PropertyEditor.LineA,                               // Dali - Configuration
                PropertyEditor.Category_Dali_Groups,                // Dali - Groups
                PropertyEditor.Category_Dali_BroadcastGroup,        // Dali - Broadcast Group
                PropertyEditor.Category_Dali_DaliGroups,            // Dali - Groups
                PropertyEditor.Category_Dali_VirtualGroups,         // Dali - Virtual Groups
                PropertyEditor.Category_Dali_Scenes                 // Dali - Scene Trigger Map
            };
        }

        /// <inheritdoc/>
        public override bool GetIsExpandedDefaultForCategory(string categoryname) {
            // Equals is called on categoryname, so it must not be null. Application, LineA, the
            // groups category and the broadcast group category open expanded; every other category
            // follows the base rule.
            if (categoryname.Equals(PropertyEditor.CategoryApplication)
                || categoryname.Equals(PropertyEditor.LineA)
                || categoryname.Equals(PropertyEditor.Category_Dali_Groups)
                || categoryname.Equals(PropertyEditor.Category_Dali_BroadcastGroup)) {
                return true;
            }
            return base.GetIsExpandedDefaultForCategory(categoryname);
        }

        /// <remarks>
        /// Main initialise method - called each time the PE opens/refreshes with new or initial values
        /// </remarks>
        /// <inheritdoc/>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            bool isInitializing = true,
            bool isCancel = false) {

            // IsInitialising and IsCancel are set before any property below is assigned, so the
            // LineName setter skips validation for the whole load.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try {
                // The firmware version is set first because the gateway block below parses it to
                // pick the configuration version.
                if (attributes != null && attributes.ContainsKey(AttribueDetail.BaseDbAttribute) && attributes[AttribueDetail.BaseDbAttribute] != null) {
                    FirmwareVersion = CBusDevice.GetFirmwareVersion(attributes[AttribueDetail.BaseDbAttribute]);
                }

                // With no dali attributes only the firmware version is loaded. Without a gateway
                // entry configVersion_parsed stays null, and the sections receive that null.
                if (daliattributes != null) {
                    ConfigVersion configVersion_parsed = null;
                    if (daliattributes.ContainsKey(GatewayIndex)) {
                        var dict_gateway = daliattributes[GatewayIndex];
                        // Dali - Configuration
                        EnableLocalToggle = !Convert.ToBoolean(dict_gateway.GetValueOrDefault("frontPanelUiControl/localToggleDisabledA"));
                        // The stored flags mean disabled, so each is negated; if a missing key
                        // yields null, Convert.ToBoolean turns it into false and the option loads
                        // as enabled.
                        EnableCommissioning = !Convert.ToBoolean(dict_gateway.GetValueOrDefault("frontPanelUiControl/commissioningDisabledA"));
                        EnableCBusPriority = !Convert.ToBoolean(dict_gateway.GetValueOrDefault("frontPanelUiControl/cbusPriorityDisabledA"));
                        // WBO recovery is stored in plain form, unlike the three front-panel flags
                        // above.
                        WboRecovery = Convert.ToBoolean(dict_gateway.GetValueOrDefault("enableGroupLevelStoreOptions/wboEnableA"));

                        // Takes the higher of the version parsed from firmware and the version
                        // stored on the gateway; a missing configVersion key is deserialised from
                        // the JSON text null.
                        var fromDevice = ConfigVersion.FromString(FirmwareVersion);
                        var fromGateway = DaliJsonConvert.DeserializeObject<ConfigVersion>(dict_gateway.GetValueOrDefault("configVersion", "null"));
                        configVersion_parsed = fromDevice >= fromGateway ? fromDevice : fromGateway;
                    }

                    // The line block runs only when index 0 is present; without it, every line
                    // property and section keeps its previous state.
                    if (daliattributes.ContainsKey(LineAIndex)) {
                        var dict = daliattributes[LineAIndex];
                        // Dali - Configuration
                        if (!IsNetworkDevice) {
                            // Network devices skip the line name, and the save path skips it the
                            // same way.
                            LineName = dict.GetValueOrDefault("dbParams/lineName");
                        }
                        // Convert.ToInt32 maps a null string to 0, so if a missing key yields null
                        // the threshold or interval loads as 0, below the first offered choice.
                        MissingDeviceThreshold = Convert.ToInt32(dict.GetValueOrDefault("missingDeviceThreshold"));
                        StatusUpdateInterval = Convert.ToInt32(dict.GetValueOrDefault("statusUpdatingInterval"));

                        // Dali - Enable Group WBO
                        WboEnableGroup.SelectedGroupAddress = Convert.ToInt32(dict.GetValueOrDefault("wboEnableGroup"));
                        // The restore level is normalised by its setter as it loads.
                        WboRecoveryLevel = Convert.ToInt32(dict.GetValueOrDefault("wboEnableGroupRestoreLevel"));

                        // Dali - Groups
                        for (var i = 0; i < DaliConstants.MaxGroupIndex; i++) {
                            // Key indexes start at 1 and are shifted by a per-line offset; with an
                            // offset of 0, group 0 would read key index 1 and group 5 key index 6.
                            var keyIndex = i + DaliConstants.DaliGroupOffsetIndexA + 1;
                            var key = DaliConstants.KeyDaliObjectPropertiesX(keyIndex);
                            DaliLineObjectPropertyResponse obj;
                            if (dict.ContainsKey(key)) {
                                obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(dict[key]);
                            } else {
                                // A missing key is logged and replaced with the default object
                                // properties, so the section is still given a complete object.
                                Log.Error("InitialiseFromAttributes missing object props: " + key);
                                obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>("{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}");
                            }
                            // The section receives the configuration version chosen above, which
                            // can be null.
                            ObjectPropertiesSection.InitialiseToObjectPropertiesSection(obj, DaliGroups[i], configVersion_parsed);
                        }

                        // Dali - Broadcast Group
                        var broadcastKeyIndex = DaliConstants.BroadcastIndex + DaliConstants.DaliGroupOffsetIndexA + 1;
                        // The broadcast group uses the same offset and the same shift by 1, with
                        // DaliConstants.BroadcastIndex in place of a group number.
                        var broadcastKey = DaliConstants.KeyDaliObjectPropertiesX(broadcastKeyIndex);
                        DaliLineObjectPropertyResponse broadcastObj;
                        if (dict.ContainsKey(broadcastKey)) {
                            broadcastObj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(dict[broadcastKey]);
                        } else {
                            // As with the groups, a missing broadcast key is logged and replaced
                            // with the defaults.
                            Log.Error("InitialiseFromAttributes missing object props: " + broadcastKey);
                            broadcastObj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>("{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}");
                        }
                        ObjectPropertiesSection.InitialiseToObjectPropertiesSection(broadcastObj, BroadcastGroup, configVersion_parsed);

                        // Dali - Virtual Groups
                        for (var i = 0; i < DaliConstants.VirtGroupsToShow; i++) {
                            // Virtual groups use their own offset, so their keys do not overlap
                            // those of the DALI groups.
                            var keyIndex = i + DaliConstants.DaliVirtualGroupOffsetIndexA + 1;
                            var key = DaliConstants.KeyDaliObjectPropertiesX(keyIndex);
                            DaliLineObjectPropertyResponse obj;
                            if (dict.ContainsKey(key)) {
                                obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(dict[key]);
                            } else {
                                Log.Error("InitialiseFromAttributes missing object props: " + key);
                                obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>("{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}");
                            }
                            ObjectPropertiesSection.InitialiseToObjectPropertiesSection(obj, VirtualGroups[i], configVersion_parsed);
                        }

                        // Dali - Scene Trigger Map
                        for (var i = 0; i <= DaliConstants.MaxSceneTriggerMapIndex; i++) {
                            // The loop bound is inclusive, so it runs MaxSceneTriggerMapIndex + 1
                            // times, once per section, reading key indexes 1 to
                            // MaxSceneTriggerMapIndex + 1.
                            var key = DaliConstants.KeyDaliSceneTriggerMapsX(i + 1);
                            DaliLineSceneTriggerMapResponse obj;
                            if (dict.ContainsKey(key)) {
                                obj = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(dict[key]);
                            } else {
                                Log.Error("InitialiseFromAttributes missing scene trigger map: " + key);
                                // A missing map defaults to an empty action selector and trigger
                                // group 255.
                                obj = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>("{\"actionSelector\":{},\"triggerGroup\":255}");
                            }
                            var sectionindex = (i == DaliConstants.MaxSceneTriggerMapIndex) ? 0 : i + 1; // map key index [17] onto section [0], and the other key indexes onto the section of the same index
                            // Trace: i = 0 reads key 1 into section 1, and the last pass reads the
                            // highest key into the broadcast section at position 0.
                            SceneTriggerMapSection.InitialiseToSceneTriggerMapSection(obj, SceneTriggerMap[sectionindex]);
                        }
                    }
                }
            } finally {
                // Cleared even when parsing throws, so later user edits are validated again;
                // IsCancel keeps the value passed in.
                IsInitialising = false;
            }
        }

        /// <summary>
        /// Serialise Function
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="ppattributes"></param>
        /// <param name="customattributes"></param>
        /// <param name="daliattributes"></param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes) {
            // The base fills the four output dictionaries first; the merge then adds or overwrites
            // this tab's keys.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);
            MergeSerialiseAllAttributes(attributes, ppattributes, daliattributes);
        }

        /// <summary>
        /// Serialise Function for Mass edit ( Edit Group )
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="ppattributes"></param>
        /// <param name="daliattributes"></param>
        public void MergeSerialiseAllAttributes(in IDictionary<AttribueDetail, IDictionary<string, string>> attributes, in IDictionary<string, string> ppattributes, in IDictionary<int, IDictionary<string, string>> daliattributes) {
            // The dictionaries are changed in place, so keys written by other tabs or earlier
            // merges remain and only this tab's keys are replaced.
            if (!daliattributes.ContainsKey(LineAIndex)) {
                daliattributes[LineAIndex] = new Dictionary<string, string>();
            }
            var dict = daliattributes[LineAIndex];

            // Nothing can be merged without the loaded attributes; returning here leaves the line
            // entry present but without this tab's keys, and writes no gateway flags.
            if (initialdaliattributes == null) {
                Log.Warn("initialdaliattributes is null");
                return;
            }
            // The loaded line dictionary supplies the starting JSON for every section below.
            var initial_dict = initialdaliattributes[LineAIndex];

            // Dali - Configuration
            if (!IsNetworkDevice) {
                // Skipped for network devices, as on load, so any existing line name key is left
                // as it was.
                dict["dbParams/lineName"] = LineName;
            }
            // Values are written as decimal strings under the same keys the load reads.
            dict["missingDeviceThreshold"] = MissingDeviceThreshold.ToString();
            dict["statusUpdatingInterval"] = StatusUpdateInterval.ToString();

            // Dali - Enable Group WBO
            dict["wboEnableGroup"] = WboEnableGroup.SelectedGroupAddress.ToString();
            dict["wboEnableGroupRestoreLevel"] = WboRecoveryLevel.ToString();

            //DALI Groups
            for (var i = 0; i < DaliConstants.MaxGroupIndex; i++) {
                // Same key derivation as on load, so each section is written back to the key it
                // was read from.
                var keyIndex = i + DaliConstants.DaliGroupOffsetIndexA + 1;
                var key = DaliConstants.KeyDaliObjectPropertiesX(keyIndex);
                // Each section is written onto the object first loaded from the device, so fields
                // the section does not manage keep their loaded values. As on load, a key absent
                // from the initial line dictionary starts from the default properties.
                var obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initial_dict.GetValueOrDefault(key, DefaultObjectPropertiesJson));
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(DaliGroups[i], obj);
                // The merged object replaces the whole JSON value under the key.
                dict[key] = DaliJsonConvert.SerializeObject(obj);
            }

            // Dali - Broadcast Group
            var broadcastKeyIndex = DaliConstants.BroadcastIndex + DaliConstants.DaliGroupOffsetIndexA + 1;
            var broadcastKey = DaliConstants.KeyDaliObjectPropertiesX(broadcastKeyIndex);
            // The broadcast group merges the same way, starting from its loaded JSON or from the
            // defaults.
            var broadcastObj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initial_dict.GetValueOrDefault(broadcastKey, DefaultObjectPropertiesJson));
            ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(BroadcastGroup, broadcastObj);
            dict[broadcastKey] = DaliJsonConvert.SerializeObject(broadcastObj);

            //DALI Virtual Groups
            for (var i = 0; i < DaliConstants.VirtGroupsToShow; i++) {
                var keyIndex = i + DaliConstants.DaliVirtualGroupOffsetIndexA + 1;
                var key = DaliConstants.KeyDaliObjectPropertiesX(keyIndex);
                // Virtual groups also start from their loaded JSON or from the defaults before the
                // section's values are applied.
                var obj = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initial_dict.GetValueOrDefault(key, DefaultObjectPropertiesJson));
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(VirtualGroups[i], obj);
                dict[key] = DaliJsonConvert.SerializeObject(obj);
            }

            //DALI Scene Trigger Maps
            for (var i = 0; i <= DaliConstants.MaxSceneTriggerMapIndex; i++) {
                var indexkey = (i == 0) ? DaliConstants.MaxSceneTriggerMapIndex + 1 : i;    // SceneTriggerMap [0] is the broadcast, this map to key index [17] for CBus
                // Trace: i = 0 writes the broadcast section to key MaxSceneTriggerMapIndex + 1 and
                // i = 5 writes section 5 to key 5, the reverse of the load mapping.
                var key = DaliConstants.KeyDaliSceneTriggerMapsX(indexkey);
                // Starts from the loaded map, so fields the section does not manage keep their
                // loaded values.
                var obj = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(initial_dict[key]);
                SceneTriggerMapSection.SerialiseToDaliLineAttributes(SceneTriggerMap[i], obj);
                dict[key] = DaliJsonConvert.SerializeObject(obj);
            }

            // Gateway flags go to index -1, which is created if absent; the configuration version
            // read on load is not written here.
            if (!daliattributes.ContainsKey(GatewayIndex)) {
                daliattributes[GatewayIndex] = new Dictionary<string, string>();
            }
            var dict_gateway = daliattributes[GatewayIndex];

            // The three front-panel flags are negated back into disabled form, while WboRecovery
            // is written unchanged; Boolean.ToString produces True or False, which
            // Convert.ToBoolean reads on the next load.
            dict_gateway["frontPanelUiControl/localToggleDisabledA"] = (!EnableLocalToggle).ToString();
            dict_gateway["frontPanelUiControl/commissioningDisabledA"] = (!EnableCommissioning).ToString();
            dict_gateway["frontPanelUiControl/cbusPriorityDisabledA"] = (!EnableCBusPriority).ToString();
            dict_gateway["enableGroupLevelStoreOptions/wboEnableA"] = WboRecovery.ToString();
        }

        /// <summary>
        /// Returns true if the specified property should use a read-only editor.
        /// </summary>
        /// <param name="propertyname">Property name.</param>
        /// <returns>Indicating whether the specified property should use a read-only editor.</returns>
        public override bool GetPropertyReadOnly(string propertyname) {
            // MissingDeviceThreshold and StatusUpdateInterval are editable whatever the base rule
            // says, and FirmwareVersion is always read-only; all other names defer to the base.
            switch (propertyname) {
                case nameof(MissingDeviceThreshold):
                case nameof(StatusUpdateInterval):
                    return false;
                case nameof(FirmwareVersion):
                    return true;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <inheritdoc/>
        public override bool GetPropertyEnabled(string propertyname) {
            // Every property defers to the base class; the switch has no cases of its own.
            switch (propertyname) {
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        /// <summary>
        /// Returns true if the specified property has standard values.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Indicating whether the specified property has standard values.</returns>
        public override bool GetPropertyHasStandardValues(string propertyName) {
            // These three properties take their values from the lists returned by
            // GetStandardValuesForProperty.
            switch (propertyName) {
                case nameof(WboRecoveryLevel):
                case nameof(MissingDeviceThreshold):
                case nameof(StatusUpdateInterval):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyName);
            }
        }

        /// <inheritdoc/>
        public override PropertyEditorObjectType GetObjectType() {
            // Tells callers that this tab describes a DALI line.
            return PropertyEditorObjectType.DaliLine;
        }

        /// <summary>
        /// Gets a standard list of values supported by the property with specified name.
        /// </summary>
        /// <param name="propertyname">The property name.</param>
        /// <returns>A standard list of values supported by the property with specified name.</returns>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname) {
            // Returns the lists built once in the constructor, so each call gives back the same
            // instances.
            switch (propertyname) {
                case nameof(WboRecoveryLevel):
                    return wboRecoveryLevelItems;
                case nameof(MissingDeviceThreshold):
                    return missingDeviceThresholdItems;
                case nameof(StatusUpdateInterval):
                    return statusUpdateIntervalItems;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Returns true if the specified property is visible.
        /// </summary>
        /// <param name="propertyname">The property to evaluate.</param>
        /// <returns>Indicating whether the property is visible.</returns>
        public override bool GetPropertyVisibility(string propertyname) {
            switch (propertyname) {
                case nameof(WboRecoveryLevel):
                    // WboRecoveryLevel is shown only while WboRecovery is false; the WboRecovery
                    // setter raises a change for the level so that this rule is checked again.
                    return !WboRecovery;
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }
    }
}
