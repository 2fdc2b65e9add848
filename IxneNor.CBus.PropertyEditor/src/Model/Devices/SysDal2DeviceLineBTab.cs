/*
 * Backs a property-editor tab for the second line of a DALI gateway device and the gateway-wide
 * flags that belong to that line. The constructor subscribes to incoming observables for the
 * network address, tab name, tab image and network-device flag. It also builds fixed sections: one
 * enable group, sixteen DALI group sections, a broadcast section, sixteen virtual group sections
 * and seventeen scene trigger map sections. InitialiseFromAttributes reads the gateway entry (key
 * -1) and the line entry (key 1) of the DALI attribute dictionary into these properties and
 * sections. MergeSerialiseAllAttributes writes them back under the same keys, overlaying each JSON
 * entry on the copy held in initialdaliattributes. The Get... overrides tell the property grid
 * which properties are read-only, visible, expanded by default or limited to a fixed list of
 * choices.
 */
#nullable enable

using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Classes.Extensions;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Dali;
using IxneNor.CBus.PropertyEditor.Validation;
using IxneNor.CBus.Services;

using System.Collections.ObjectModel;
using System.Reactive.Subjects;

using DynamicData;
using ReactiveUI;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

/// <summary>
/// Backing class for 'DALI Line B' Property Editor Tab.
/// </summary>
public class SysDal2DeviceLineBTab
    : ValidatableDevice, IPropertyEditorTab, ISysDal2DeviceLineTab
{
    private int _statusUpdateInterval;
    private int _missingDeviceThreshold;

    private readonly ReadOnlyObservableCollection<CbusObservableApplication> _applicationCollection;
    private readonly ObjectPropertiesSection _broadcastGroup;

    private bool wboRecovery;
    private int wboRecoveryLevel;
    /// <summary>
    /// Choice lists built once in the constructor and handed to the grid by
    /// GetStandardValuesForProperty for the three combo-box properties.
    /// </summary>
    private readonly List<KeyValueSelectionPair> wboRecoveryLevelItems;
    private readonly List<KeyValueSelectionPair> missingDeviceThresholdItems;
    private readonly List<KeyValueSelectionPair> statusUpdateIntervalItems;

    private bool enableLocalToggle;
    private bool enableCommissioning;
    private bool enableCBusPriority;
    private string firmwareversion;

    private string lineName;

    /// <summary>
    /// Keys into the DALI attribute dictionary: -1 holds the gateway-wide entry, whose "...B" keys
    /// this tab reads and writes, and 1 holds this line's own entry.
    /// </summary>
    private const int GatewayIndex = -1;
    private const int LineBIndex = 1;

    /// <summary>
    /// Used on load and on save, when an object-property key is absent. 255 fills the group
    /// address fields.
    /// </summary>
    private const string DefaultObjectPropertiesJson = "{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}";
    /// <summary>
    /// Fallback scene trigger map used on load when a map key is absent: an empty action selector
    /// and trigger group 255.
    /// </summary>
    private const string DefaultSceneTriggerMapJson = "{\"actionSelector\":{},\"triggerGroup\":255}";

    /// <summary>
    /// Standalone group picker whose selected address is loaded from and saved to the line's
    /// "wboEnableGroup" key.
    /// </summary>
    private readonly CbusObservableGroup wboEnableGroup;

    /// <summary>
    /// Called on every validated LineName assignment, so the new name is checked against the other
    /// line's name as it stands at that moment.
    /// </summary>
    private readonly Func<string> _otherLineNameGetter;

    /// <summary>
    /// List position is the section index: DaliGroups[i] and VirtualGroups[i] match loop index i.
    /// SceneTriggerMap[0] is the broadcast map, and positions 1 to 16 are the indexed maps. Load
    /// and save depend on this order.
    /// </summary>
    private readonly List<ObjectPropertiesSection> _daliGroups;
    private readonly List<ObjectPropertiesSection> _virtualGroups;
    private readonly List<SceneTriggerMapSection> _sceneTriggerMap;

    /// <summary>
    /// Hidden from the grid. It exposes the line key (1) used for this tab's entry in the DALI
    /// attribute dictionary.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public int KeyLineIndex => LineBIndex;

    /// <summary>
    /// All sections are created here with a fixed count, so the lists never change size after
    /// construction. Load and save index into them with fixed bounds of 16 and 17.
    /// </summary>
    public SysDal2DeviceLineBTab(
        ReadOnlyObservableCollection<CbusObservableApplication> applicationCollection,
        ISchedulerService schedulerService,
        INetworkService networkService,
        IDialogService dialogService,
        IObservable<Network> networkObservable,
        IObservable<Application> applicationEnableControlObservable,
        IObservable<Application> applicationTriggerObservable,
        Action<CbusObservableGroup, Subject<IObservable<Func<Group, bool>>>> SetupTriggerGroupFilters,
        Func<string> otherLineNameGetter,
        IObservable<string> peTabDisplayNameObservable,
        IObservable<string> peTabImageSourceObservable,
        IObservable<bool> isNetworkDeviceObservable)
    {
        _applicationCollection = applicationCollection;

        // Updates are applied on the dispatcher scheduler. A null network sets the address to 255.
        networkObservable.ObserveOn(schedulerService.Dispatcher).Subscribe(x =>
        {
            NetworkAddress = x?.Address ?? 255;
        });

        // Null names and image sources are dropped, so the last non-null value stays in place.
        peTabDisplayNameObservable.WhereNotNull().ObserveOn(schedulerService.Dispatcher).Subscribe(x =>
        {
            DisplayName = x;
        });

        peTabImageSourceObservable.WhereNotNull().ObserveOn(schedulerService.Dispatcher).Subscribe(x =>
        {
            ImageSource = x;
        });

        isNetworkDeviceObservable.ObserveOn(schedulerService.Dispatcher).Subscribe(x =>
        {
            IsNetworkDevice = x;
        });

        var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);

        //level% Restore Level
        wboRecoveryLevelItems = ComboBoxItemsHelper.MakeDefaultPercentageOptions();

        //devices missing Threshold
        missingDeviceThresholdItems = ComboBoxItemsHelper.MakeInclusiveLevelOptions(1, 255);
        // The interval choices start at 2, while the missing-device threshold choices start at 1.
        // Both end at 255.
        statusUpdateIntervalItems = ComboBoxItemsHelper.MakeInclusiveLevelOptions(2, 255);

        // Shared base configuration. The scene sections below receive copies made with a
        // with-expression, which add a filter and keep LoadGroupsIfNotLoadedByOwner set.
        var groupConfig = new CbusObservableGroup.GroupConfig()
        {
            LoadGroupsIfNotLoadedByOwner = true,
        };

        #region One-Off Additional Groups
        wboEnableGroup = new CbusObservableGroup(
            networkObservable,
            applicationEnableControlObservable,
            null,
            groupConfig,
            groupServices);

        // Passes this tab to the group's BindIsModifiedTo.
        wboEnableGroup.BindIsModifiedTo(this);
        #endregion

        var objPropsServices = new ObjectPropertiesSection.ObjectPropertiesServices(schedulerService, networkService, dialogService);

        #region Add Simple Groups
        _daliGroups = new List<ObjectPropertiesSection>();
        //add DALI groups 1-16
        for (int i = 0; i < 16; i++)
        {
            // Group i in this list is loaded from and saved to object-property index 65 + i, so i
            // = 0 uses index 65 and i = 15 uses index 80.
            _daliGroups.Add(new ObjectPropertiesSection(
                this,
                networkObservable,
                applicationCollection,
                objPropsServices,
                new ObjectPropertiesSection.ObjectPropertiesConfig()
                {
                    Index = i,
                    IndexedDisplayName = Language.PropertyEditor.DaliGroup,
                }));
        }

        // ApplyIndexedFormat is false, so this single section uses the broadcast name without an
        // index. It maps to object-property index 81.
        _broadcastGroup = new ObjectPropertiesSection(
            this,
            networkObservable,
            applicationCollection,
            objPropsServices,
            new ObjectPropertiesSection.ObjectPropertiesConfig() { ApplyIndexedFormat = false, IndexedDisplayName = Language.PropertyEditor.Category_Dali_BroadcastGroup });

        // Same section type as the DALI groups, but the logic part is hidden. Virtual group i maps
        // to object-property index 82 + i.
        _virtualGroups = new List<ObjectPropertiesSection>();
        //add Virtual groups 1-16
        for (int i = 0; i < 16; i++)
        {
            //virtual groups DisplayName-s are indexed, DisplayName is the prefix
            _virtualGroups.Add(new ObjectPropertiesSection(
                this,
                networkObservable,
                applicationCollection,
                objPropsServices,
                new ObjectPropertiesSection.ObjectPropertiesConfig()
                {
                    Index = i,
                    IndexedDisplayName = Language.PropertyEditor.ControlMapping_VirtualGroups_VirtualGroup,
                    IsLogicSectionVisible = false
                }));
        }
        #endregion

        var sceneTriggerMapServices = new SceneTriggerMapSection.SceneTriggerMapServices(schedulerService, networkService, dialogService);

        _sceneTriggerMap = new List<SceneTriggerMapSection>();
        // Add broadcast group so it appears before the others
        {
            // Each section gets its own subject. Switch keeps only the latest filter observable
            // pushed into it, and DynamicData's Filter re-applies whatever predicate that
            // observable emits to the trigger group's list.
            var sceneTriggerMapGroupFilter = new Subject<IObservable<Func<Group, bool>>>();
            var sceneTriggerMapSection = new SceneTriggerMapSection(
                this,
                networkObservable,
                applicationTriggerObservable,
                sceneTriggerMapServices,
                new SceneTriggerMapSection.SceneTriggerMapConfig()
                {
                    ApplyIndexedFormat = false,
                    IndexedDisplayName = Language.PropertyEditor.CDG_Line_Scenes_BroadcastScene
                },
                groupConfig with
                {
                    Filter = o => o.Filter(sceneTriggerMapGroupFilter.Switch())
                });
            // The owner receives the section's trigger group and its subject, so it can push the
            // filter observables that decide which groups are offered.
            SetupTriggerGroupFilters(sceneTriggerMapSection.TriggerGroup, sceneTriggerMapGroupFilter);
            _sceneTriggerMap.Add(sceneTriggerMapSection);
        }
        // The indexed maps fill SceneTriggerMap positions 1 to 16, after the broadcast map at
        // position 0.
        for (int i = 0; i < 16; i++)
        {
            var sceneTriggerMapGroupFilter = new Subject<IObservable<Func<Group, bool>>>();
            var sceneTriggerMapSection = new SceneTriggerMapSection(
                this,
                networkObservable,
                applicationTriggerObservable,
                sceneTriggerMapServices,
                new SceneTriggerMapSection.SceneTriggerMapConfig() { Index = i, IndexedDisplayName = Language.PropertyEditor.CDG_Line_Scenes_NamedMembership },
                groupConfig with
                {
                    Filter = o => o.Filter(sceneTriggerMapGroupFilter.Switch())
                });
            SetupTriggerGroupFilters(sceneTriggerMapSection.TriggerGroup, sceneTriggerMapGroupFilter);
            _sceneTriggerMap.Add(sceneTriggerMapSection);
        }

        _otherLineNameGetter = otherLineNameGetter;
    }

    /// <summary>
    /// Shown in the application category. The collection is passed in by the owner and is not
    /// copied.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.CbusApplication),
        Description = nameof(Language.PropertyEditor.ApplicationDescription),
        GroupName = nameof(Language.PropertyEditor.CategoryApplication),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [System.ComponentModel.Editor(
        typeof(ObservableApplicationCustomPropertyEditor),
        typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    [PromoteItems(UseExpandableObjectConverter = false)]
    public ReadOnlyObservableCollection<CbusObservableApplication> Applications => _applicationCollection;

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_LineNameB),
        Description = nameof(Language.PropertyEditor.Dali_LineNameDescription),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    public string LineName
    {
        get => lineName;
        // An empty or whitespace-only value is stored as null. Otherwise only trailing whitespace
        // is removed, so "Hall " becomes "Hall" and leading spaces are kept.
        set
        {
            value = string.IsNullOrWhiteSpace(value) ? null! : value.TrimEnd();
            // Validation is skipped while loading or cancelling, so a stored name is accepted as
            // it is.
            if (!IsInitialising && !IsCancel)
            {
                bool valid = SysDal2DeviceValidator.ValidateLineName(value, out string error, _otherLineNameGetter());
                if (!valid)
                {
                    // Throwing here leaves lineName unchanged, because the assignment below is
                    // never reached.
                    throw new ArgumentException(error);
                }
            }

            this.SetPropertyIfChanged(ref lineName, value);
        }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_WboEnableGroup),
        Description = nameof(Language.PropertyEditor.Dali_WboEnableGroupDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [System.ComponentModel.Editor(
    typeof(ObservableGroupCustomPropertyEditor),
    typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableGroup WboEnableGroup => wboEnableGroup;

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_WboEnableGroup_Restore),
        Description = nameof(Language.PropertyEditor.Dali_WboEnableGroup_RestoreDescription),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    public bool WboRecovery
    {
        get => wboRecovery;
        set
        {
            this.SetPropertyIfChanged(ref wboRecovery, value);
            // A change notification for WboRecoveryLevel is raised on every set, even when the
            // value is unchanged. This makes the grid re-query the level, whose visibility depends
            // on this flag.
            this.RaisePropertyChanged(nameof(WboRecoveryLevel));
        }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_WboEnableGroup_RestoreLevel),
        Description = nameof(Language.PropertyEditor.Dali_WboEnableGroup_RestoreLevelDescription),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [System.ComponentModel.Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int WboRecoveryLevel
    {
        get => wboRecoveryLevel;
        set
        {
            // Each incoming value, whether typed in or loaded, passes through
            // DaliLevelHelper.CbusLevelToNormalisedCbusLevel before it is stored.
            value = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(value, true);
            this.SetPropertyIfChanged(ref wboRecoveryLevel, value);
        }
    }

    /// <summary>
    /// The three front-panel flags are stored inverted in the gateway entry, as "...DisabledB"
    /// keys. For example, EnableLocalToggle true is saved as localToggleDisabledB "False".
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.CDG_Configuration_EnableLocalToggle),
        Description = nameof(Language.PropertyEditor.CDG_Configuration_EnableLocalToggleDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 2)]
    public bool EnableLocalToggle
    {
        get => enableLocalToggle;
        set => this.SetPropertyIfChanged(ref enableLocalToggle, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.CDG_Configuration_EnableCommissioning),
        Description = nameof(Language.PropertyEditor.CDG_Configuration_EnableCommissioningDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 3)]
    public bool EnableCommissioning
    {
        get => enableCommissioning;
        set => this.SetPropertyIfChanged(ref enableCommissioning, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.CDG_Configuration_EnableCBusPriority),
        Description = nameof(Language.PropertyEditor.CDG_Configuration_EnableCBusPriorityDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 4)]
    public bool EnableCBusPriority
    {
        get => enableCBusPriority;
        set => this.SetPropertyIfChanged(ref enableCBusPriority, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_MissingDeviceThreshold),
        Description = nameof(Language.PropertyEditor.Dali_MissingDeviceThresholdDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 5)]
    [System.ComponentModel.Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int MissingDeviceThreshold
    {
        // Offered as a combo box with the choices built from MakeInclusiveLevelOptions(1, 255).
        get => _missingDeviceThreshold;
        set => this.SetPropertyIfChanged(ref _missingDeviceThreshold, value);
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.ReadOnly(false)]
    [System.ComponentModel.DataAnnotations.Display(
        Name = nameof(Language.PropertyEditor.Dali_StatusUpdateInterval),
        Description = nameof(Language.PropertyEditor.Dali_StatusUpdateIntervalDescriptionB),
        GroupName = nameof(Language.PropertyEditor.LineB),
        ResourceType = typeof(Language.PropertyEditor), Order = 6)]
    [System.ComponentModel.Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int StatusUpdateInterval
    {
        // Offered as a combo box with the choices built from MakeInclusiveLevelOptions(2, 255). It
        // is saved under the key "statusUpdatingInterval".
        get => _statusUpdateInterval;
        set => this.SetPropertyIfChanged(ref _statusUpdateInterval, value);
    }

    #region categorylists
    /// <summary>
    /// Shown expanded in its own nested category.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DataAnnotations.Display(
        Name=nameof(Language.PropertyEditor.Category_Dali_BroadcastGroup),
        Description = nameof(Language.PropertyEditor.Category_Dali_BroadcastGroup),
        GroupName = nameof(Language.PropertyEditor.Category_Dali_BroadcastGroupNestedInGroups),
        ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [IsExpanded(true)]
    public ObjectPropertiesSection BroadcastGroup => _broadcastGroup;

    /// <summary>
    /// With PromoteItems, the sixteen sections are listed as items rather than as one collection
    /// value.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DataAnnotations.Display(
        Name=nameof(Language.PropertyEditor.Category_Dali_DaliGroups),
        Description = nameof(Language.PropertyEditor.Category_Dali_DaliGroups),
        GroupName = nameof(Language.PropertyEditor.Category_Dali_DaliGroupsNestedInGroups),
        ResourceType = typeof(Language.PropertyEditor), Order = 2)]
    [IsExpanded(false)]
    [PromoteItems]
    public List<ObjectPropertiesSection> DaliGroups
    {
        get { return _daliGroups; }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DataAnnotations.Display(
        Name=nameof(Language.PropertyEditor.Category_Dali_VirtualGroups),
        Description = nameof(Language.PropertyEditor.Category_Dali_VirtualGroups),
        GroupName = nameof(Language.PropertyEditor.Category_Dali_VirtualGroupsNestedInGroups),
        ResourceType = typeof(Language.PropertyEditor), Order = 3)]
    [IsExpanded(false)]
    [PromoteItems]
    public List<ObjectPropertiesSection> VirtualGroups
    {
        get { return _virtualGroups; }
    }

    /// <summary>
    /// No Name is given, only a description and a group name. Position 0 is the broadcast map.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DataAnnotations.Display(
        Description = nameof(Language.PropertyEditor.Category_Dali_Scene),
        GroupName = nameof(Language.PropertyEditor.Category_Dali_Scenes),
        ResourceType = typeof(Language.PropertyEditor))]
    [IsExpanded(false)]
    [PromoteItems]
    public List<SceneTriggerMapSection> SceneTriggerMap
    {
        get { return _sceneTriggerMap; }
    }
    #endregion

    #region hidden
    /// <summary>
    /// Hidden and read-only in the grid. It is filled from the base database attribute on load, and
    /// its parsed form competes with the JSON config version.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.ReadOnly(true)]
    public string FirmwareVersion
    {
        get { return firmwareversion; }
        set { this.RaiseAndSetIfChanged(ref firmwareversion, value); }
    }
    #endregion

    /// <summary>
    /// Fixed header for this line's tab.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public IPropertyEditorTabHeader TabHeader => PropertyEditorTabHeader.SysDal2LineBTabHeader;

    /// <summary>
    /// Category order in the grid: application first, then this line's settings, then group,
    /// broadcast, DALI group, virtual group and scene categories.
    /// </summary>
    public override IEnumerable<string> GetSortedCategoryList()
    {
        return new List<string>()
        {
            Language.PropertyEditor.CategoryApplication,
            Language.PropertyEditor.LineB,
            Language.PropertyEditor.Category_Dali_Groups,
            Language.PropertyEditor.Category_Dali_BroadcastGroup,
            Language.PropertyEditor.Category_Dali_DaliGroups,
            Language.PropertyEditor.Category_Dali_VirtualGroups,
            Language.PropertyEditor.Category_Dali_Scenes,
        };
    }

    /// <summary>
    /// The application, line, groups and broadcast categories always open expanded. Any other name
    /// is decided by the base class.
    /// </summary>
    public override bool GetIsExpandedDefaultForCategory(string categoryname)
    {
        if (!categoryname.Equals(Language.PropertyEditor.CategoryApplication)
            && !categoryname.Equals(Language.PropertyEditor.LineB)
            && !categoryname.Equals(Language.PropertyEditor.Category_Dali_Groups)
            && !categoryname.Equals(Language.PropertyEditor.Category_Dali_BroadcastGroup)
            )
        {
            return base.GetIsExpandedDefaultForCategory(categoryname);
        }
        return true;
    }

    public override void InitialiseFromAttributes(
        IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
        IDictionary<string, string> ppattributes,
        IDictionary<string, string> customattributes,
        IDictionary<int, IDictionary<string, string>> daliattributes,
        bool isInitializing = true,
        bool isCancel = false)
    {
        // The base call runs first. IsInitialising is then set, so the property setters below,
        // LineName in particular, skip validation.
        base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
        IsInitialising = isInitializing;
        IsCancel = isCancel;

        // The finally block clears IsInitialising even if a conversion or deserialisation throws
        // partway through. Properties already set keep their loaded values.
        try
        {
            if (attributes != null && attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
            {
                // The firmware version is read before the gateway entry, because the config
                // version below parses FirmwareVersion.
                if (attributes[AttribueDetail.BaseDbAttribute] != null)
                    FirmwareVersion = CBusDevice.GetFirmwareVersion(attributes[AttribueDetail.BaseDbAttribute]);
            }

            if (ppattributes != null)
            {
                // common-pp are handled in base call
            }

            if (daliattributes != null)
            {
                // Stays null when there is no gateway entry. The sections then receive a null
                // version.
                ConfigVersion? daliLineConfigVersion = null;
                if (daliattributes.ContainsKey(GatewayIndex))
                {
                    var gwAttrs = daliattributes[GatewayIndex];
                    // Stored flags mean "disabled", so they are negated. If the lookup yields
                    // null, Convert.ToBoolean returns false, and the feature shows as enabled.
                    EnableLocalToggle = !Convert.ToBoolean(gwAttrs.GetValueOrDefault("frontPanelUiControl/localToggleDisabledB"));
                    EnableCommissioning = !Convert.ToBoolean(gwAttrs.GetValueOrDefault("frontPanelUiControl/commissioningDisabledB"));
                    EnableCBusPriority = !Convert.ToBoolean(gwAttrs.GetValueOrDefault("frontPanelUiControl/cbusPriorityDisabledB"));
                    WboRecovery = Convert.ToBoolean(gwAttrs.GetValueOrDefault("enableGroupLevelStoreOptions/wboEnableB"));

                    var dbVersion = ConfigVersion.FromString(FirmwareVersion);
                    // "null" is the fallback text when the key is absent, and it deserialises to a
                    // null version.
                    var jsonVersion = DaliJsonConvert.DeserializeObject<ConfigVersion>(gwAttrs.GetValueOrDefault("configVersion", "null"));
                    // The greater of the firmware-derived version and the JSON version is kept and
                    // passed to every object-property section.
                    daliLineConfigVersion = (dbVersion >= jsonVersion) ? dbVersion : jsonVersion;
                }

                if (daliattributes.ContainsKey(LineBIndex))
                {
                    var lineBAttrs = daliattributes[LineBIndex];

                    // For a network device the line name is not read here, so LineName keeps its
                    // previous value. Save applies the same rule.
                    if (!IsNetworkDevice)
                    {
                        LineName = lineBAttrs.GetValueOrDefault("dbParams/lineName");
                    }
                    // Convert.ToInt32 turns a null lookup into 0 and throws on non-numeric text.
                    MissingDeviceThreshold = Convert.ToInt32(lineBAttrs.GetValueOrDefault("missingDeviceThreshold"));
                    StatusUpdateInterval = Convert.ToInt32(lineBAttrs.GetValueOrDefault("statusUpdatingInterval"));

                    // Sets the picker's selected address directly from the stored group address.
                    WboEnableGroup.SelectedGroupAddress = Convert.ToInt32(lineBAttrs.GetValueOrDefault("wboEnableGroup"));

                    // Goes through the setter, so the stored level is normalised before it is
                    // kept.
                    WboRecoveryLevel = Convert.ToInt32(lineBAttrs.GetValueOrDefault("wboEnableGroupRestoreLevel"));

                    //DALI groups objectProperties
                    for (int i = 0; i < 16; i++)
                    {
                        // Worked index: i = 0 gives 65 and i = 15 gives 80. These must match the
                        // indices used in MergeSerialiseAllAttributes.
                        var attrIndex = 64 + i + 1;
                        var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                        DaliLineObjectPropertyResponse? objProp;
                        if (lineBAttrs.ContainsKey(objKey))
                        {
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineBAttrs[objKey]);
                        }
                        else
                        {
                            Log.Error("InitialiseFromAttributes missing object props: " + objKey);
                            // A missing key is logged and replaced with default properties, so the
                            // section still gets initialised. Save starts from the same defaults
                            // for this key.
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(DefaultObjectPropertiesJson)!;
                        }
                        // Copies the parsed properties into the section, using the config version
                        // derived above.
                        ObjectPropertiesSection.InitialiseToObjectPropertiesSection(objProp, DaliGroups[i], daliLineConfigVersion);
                    }

                    //Broadcast objectProperties
                    {
                        // 81 is the single broadcast slot between the DALI group range (65–80) and
                        // the virtual group range (82–97).
                        int attrIndex = 81;
                        var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                        DaliLineObjectPropertyResponse? objProp;
                        if (lineBAttrs.ContainsKey(objKey))
                        {
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineBAttrs[objKey]);
                        }
                        else
                        {
                            Log.Error("InitialiseFromAttributes missing object props: " + objKey);
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(DefaultObjectPropertiesJson)!;
                        }
                        ObjectPropertiesSection.InitialiseToObjectPropertiesSection(objProp, BroadcastGroup, daliLineConfigVersion);
                    }

                    //Virtual Group objectProperties
                    for (int i = 0; i < 16; i++)
                    {
                        // Worked index: i = 0 gives 82 and i = 15 gives 97.
                        var attrIndex = 81 + i + 1;
                        var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                        DaliLineObjectPropertyResponse? objProp;
                        if (lineBAttrs.ContainsKey(objKey))
                        {
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineBAttrs[objKey]);
                        }
                        else
                        {
                            Log.Error("InitialiseFromAttributes missing object props: " + objKey);
                            objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(DefaultObjectPropertiesJson)!;
                        }
                        ObjectPropertiesSection.InitialiseToObjectPropertiesSection(objProp, VirtualGroups[i], daliLineConfigVersion);
                    }

                    //sceneTriggerMaps
                    for (int i = 0; i < 17; i++)
                    {
                        // Map keys run from 1 to 17.
                        var key = DaliConstants.KeyDaliSceneTriggerMapsX(i+1);
                        DaliLineSceneTriggerMapResponse? daliEntry;
                        if (lineBAttrs.ContainsKey(key))
                        {
                            daliEntry = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(lineBAttrs[key]);
                        }
                        else
                        {
                            Log.Error("InitialiseFromAttributes missing scene trigger map: " + key);
                            daliEntry = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(DefaultSceneTriggerMapJson)!;
                        }
                        // Key 17 (i = 16) is the broadcast map and goes to SceneTriggerMap[0].
                        // Keys 1–16 go to positions 1–16, so for example i = 0 uses key 1 and
                        // lands at position 1.
                        var index = (i == 16) ? 0 : i + 1;
                        SceneTriggerMapSection.InitialiseToSceneTriggerMapSection(daliEntry!, SceneTriggerMap[index]);
                    }
                }
            }
        }
        finally
        {
            // Only IsInitialising is reset. IsCancel keeps the value passed in.
            IsInitialising = false;
        }
    }

    public override void SerialiseAllAttributes(
        out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
        out IDictionary<string, string> ppattributes,
        out IDictionary<string, string> customattributes,
        out IDictionary<int, IDictionary<string, string>> daliattributes)
    {
        // The base fills the out dictionaries first. This tab's line and gateway values are then
        // merged into them.
        base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);
        MergeSerialiseAllAttributes(in attributes, in ppattributes, in daliattributes);
    }

    /// <summary>
    /// Writes this tab's values into dictionaries supplied by the caller, creating the line entry
    /// and the gateway entry if they are absent. Existing keys are overwritten, and other keys are
    /// left as they are.
    /// </summary>
    public void MergeSerialiseAllAttributes(
        in IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
        in IDictionary<string, string> ppattributes,
        in IDictionary<int, IDictionary<string, string>> daliattributes)
    {
        if (!daliattributes.ContainsKey(LineBIndex))
        {
            daliattributes[LineBIndex] = new Dictionary<string, string>();
        }
        var lineBAttrs = daliattributes[LineBIndex];

        // When there are no initial attributes, only a warning is logged. None of this tab's
        // values, including the gateway flags, are written, and the line entry stays as found or
        // newly empty.
        if (initialdaliattributes == null) //well that shouldn't happen!
        {
            Log.Warn("initialdaliattributes is null");
        }
        else
        {
            // Indexed directly, so the initial attributes must contain a line entry under key 1.
            var initLineBAttrs = initialdaliattributes[LineBIndex];

            if (!IsNetworkDevice)
            {
                // Mirrors the load rule: for a network device the line name is not written.
                lineBAttrs["dbParams/lineName"] = LineName;
            }
            lineBAttrs["missingDeviceThreshold"] = MissingDeviceThreshold.ToString();
            lineBAttrs["statusUpdatingInterval"] = StatusUpdateInterval.ToString();

            lineBAttrs["wboEnableGroup"] = WboEnableGroup.SelectedGroupAddress.ToString();

            // The level saved is the normalised value the setter stored.
            lineBAttrs["wboEnableGroupRestoreLevel"] = WboRecoveryLevel.ToString();


            for (int i = 0; i < 16; i++)
            {
                // Same index mapping as on load: 65 + i for DALI group i.
                var attrIndex = 64 + i + 1;
                var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                // The loaded JSON is deserialised again and only the section's fields are overlaid
                // on it. Properties the section does not edit are written back exactly as they
                // were loaded. A key absent from the initial line attributes starts from the
                // default properties.
                var objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initLineBAttrs.GetValueOrDefault(objKey, DefaultObjectPropertiesJson))!;
                // The section overwrites only its own fields on the object parsed from the loaded
                // JSON, and the result is serialised back under the same key.
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(DaliGroups[i], objProp);
                lineBAttrs[objKey] = DaliJsonConvert.SerializeObject(objProp);
            }
            {
                // Broadcast properties at index 81, rebuilt the same way.
                int attrIndex = 81;
                var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                var objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initLineBAttrs.GetValueOrDefault(objKey, DefaultObjectPropertiesJson))!;
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(BroadcastGroup, objProp);
                lineBAttrs[objKey] = DaliJsonConvert.SerializeObject(objProp);
            }
            for (int i = 0; i < 16; i++)
            {
                // Virtual group i is written to 82 + i, matching the load loop.
                var attrIndex = 81 + i + 1;
                var objKey = DaliConstants.KeyDaliObjectPropertiesX(attrIndex);
                var objProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initLineBAttrs.GetValueOrDefault(objKey, DefaultObjectPropertiesJson))!;
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(VirtualGroups[i], objProp);
                lineBAttrs[objKey] = DaliJsonConvert.SerializeObject(objProp);
            }
            for (int i = 0; i < 17; i++)
            {
                // This is the reverse of the load mapping: position 0 (broadcast) is written to
                // key 17, and positions 1–16 are written to keys 1–16.
                var daliindex = i == 0 ? 17 : i;
                var key = DaliConstants.KeyDaliSceneTriggerMapsX(daliindex);
                // Read with the indexer and without a default, so every scene map key must be
                // present in the loaded line attributes.
                var daliEntry = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(initLineBAttrs[key])!;
                SceneTriggerMapSection.SerialiseToDaliLineAttributes(SceneTriggerMap[i], daliEntry);
                lineBAttrs[key] = DaliJsonConvert.SerializeObject(daliEntry);
            }

            //gateway attributes
            if (!daliattributes.ContainsKey(GatewayIndex))
            {
                // Gateway flags are merged into any gateway entry the base or another tab already
                // produced, replacing only these four keys.
                daliattributes[GatewayIndex] = new Dictionary<string, string>();
            }

            var gatewayAttrs = daliattributes[GatewayIndex];
            // Written negated to match the load, so true is saved as "False". bool.ToString
            // produces "True" or "False".
            gatewayAttrs["frontPanelUiControl/localToggleDisabledB"] = (!EnableLocalToggle).ToString();
            gatewayAttrs["frontPanelUiControl/commissioningDisabledB"] = (!EnableCommissioning).ToString();
            gatewayAttrs["frontPanelUiControl/cbusPriorityDisabledB"] = (!EnableCBusPriority).ToString();
            gatewayAttrs["enableGroupLevelStoreOptions/wboEnableB"] = WboRecovery.ToString();
        }
    }


    #region Property Editor Annotations

    // from Objecteditor overrides

    public override bool GetPropertyReadOnly(string propertyname)
    {
        // The two combo-box thresholds are always editable and the firmware version is always
        // read-only. Other properties are decided by the base class.
        switch (propertyname)
        {
            case nameof(MissingDeviceThreshold):
            case nameof(StatusUpdateInterval):
                return false;

            case nameof(FirmwareVersion):
                return true;

            default:
                return base.GetPropertyReadOnly(propertyname);
        }
    }

    /// <summary>
    /// Defers entirely to the base class.
    /// </summary>
    public override bool GetPropertyEnabled(string propertyname)
    {
        return base.GetPropertyEnabled(propertyname);
    }

    /// <summary>
    /// These three properties report fixed choice lists, which GetStandardValuesForProperty
    /// supplies.
    /// </summary>
    public override bool GetPropertyHasStandardValues(string propertyName)
    {
        switch (propertyName)
        {


            case nameof(WboRecoveryLevel):
            case nameof(MissingDeviceThreshold):
            case nameof(StatusUpdateInterval):

                return true;

            default:
                return base.GetPropertyHasStandardValues(propertyName);
        }
    }

    /// <summary>
    /// Identifies this object to the editor as a DALI line.
    /// </summary>
    public override PropertyEditorObjectType GetObjectType()
    {
        return PropertyEditorObjectType.DaliLine;
    }

    /// <summary>
    /// Returns the same list instances built in the constructor on every call.
    /// </summary>
    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        switch (propertyname)
        {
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

    public override bool GetPropertyVisibility(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(WboRecoveryLevel):
                // The level is visible only while WboRecovery is false. The WboRecovery setter
                // raises a change for WboRecoveryLevel, so the grid picks up each toggle.
                return !WboRecovery;
            default:
                return base.GetPropertyVisibility(propertyname);
        }
    }

    #endregion

}
