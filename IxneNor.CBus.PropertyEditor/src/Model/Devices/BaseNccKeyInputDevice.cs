/*
 * Models a key input unit for a property grid. It holds per-profile key assignments, a list of
 * sixteen widgets built on load, scenes, sequences, custom key functions, and indicator, corridor
 * linking, error reporting and measurement settings, and converts all of them to and from string
 * attribute dictionaries. The constructor wires every group, level and option list to the unit's
 * network address and application slots, and it must finish before InitialiseFromAttributes reads
 * stored attributes into those objects. SerialiseAllAttributes writes them back in a matching
 * order, and sub-section output is merged only into keys the base output already holds. Several
 * public properties alias one backing value, while KeySection and EnableLinkedWidgets read
 * per-profile arrays indexed by DisplayedProfile. The application change handler reconciles
 * selected groups when a slot changes and asks the user before creating or pasting groups that are
 * absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
#nullable enable
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DynamicData;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData.Binding;
using DynamicData.Kernel;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Model.Devices.CBus.Interfaces;
using PropertyEditorResources = IxneNor.CBus.Language.PropertyEditor;
#pragma warning disable IDE1006


namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    /// <summary>
    /// Acts as the parent for key sections and widgets (INccKeyInputWidgetParent), supplies stepper
    /// limits by property name (ITimerStepperControlOptions) and exposes its reachable-network list
    /// through explicitly implemented INetworkPathSupport members. Grid attributes on the
    /// properties choose category, order and editor. The overrides further down decide, by property
    /// name, which properties are enabled and visible and which drop-down values they get.
    /// </summary>
    public class BaseNccKeyInputDevice : CbusObservableApplicationSupport, INetworkPathSupport, INccKeyInputWidgetParent, ITimerStepperControlOptions
    {
        /// <summary>
        /// Its Dispatcher is the scheduler on which RaiseKeySectionChange,
        /// RefreshKeyWidgetAssignements, RaiseIsModified and the profile-name error dialog run
        /// their work. Grid notifications from those methods are therefore raised there rather than
        /// on the calling thread.
        /// </summary>
        protected readonly ISchedulerService schedulerService;
        /// <summary>
        /// Unlike the other services, this one is never taken from a constructor argument. It comes
        /// only from the Splat locator, and GetAvailableDeviceIdsAsync uses it to learn which
        /// device ids are already taken on the unit's network.
        /// </summary>
        private readonly IDeviceService deviceservice;
        /// <summary>
        /// Shared with the group and level service bundles and with the paste handler.
        /// ChangeWidgetType also uses it directly for the confirmation it shows before turning
        /// linked widgets into lighting widgets.
        /// </summary>
        private readonly IDialogService dialogservice;
        /// <summary>
        /// Emits the resolved network each time NetworkAddress changes. WhereNotNull drops
        /// addresses that LookupNetwork cannot resolve, so every group, level, widget and
        /// sub-section built on this observable keeps its last network instead of receiving null.
        /// </summary>
        private readonly IObservable<Network> networkObservable;
        /// <summary>
        /// Holds the options for DeviceID and DeviceIDER. GetAvailableDeviceIdsAsync swaps in a new
        /// collection rather than clearing this one, so GetStandardValuesForProperty returns
        /// whichever instance is current when the grid asks.
        /// </summary>
        private DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> availabledeviceids;

        /// <summary>
        /// Raised on the dispatcher with the displayed profile's key sections whenever key
        /// assignments are refreshed. Listeners get the collection for whatever DisplayedProfile is
        /// at the moment the queued work runs.
        /// </summary>
        public event INccKeyInputWidgetParent.KeySectionRefreshTriggeredDelegate? KeySectionRefreshTriggered;

        /// <summary>
        /// A key input unit with <paramref name="buttonCount"/> keys in each of its
        /// <paramref name="rockerCount"/> profiles and backlight levels 0 to
        /// <paramref name="backlightBrightnessLevelMax"/>. Groups picked by application index
        /// (indicator, corridor linking, alarms) follow the unit's application slot with that
        /// index; enable and profile groups come from the enable control application (203), trigger
        /// groups from the trigger control application (202). Services passed as null are
        /// resolved from the Splat locator.
        /// </summary>
        public BaseNccKeyInputDevice(int buttonCount, int rockerCount, int backlightBrightnessLevelMax, int rockerFunctionsPairCount, INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null)
            : base(rockerCount, nsvc, dgsvc, schsvc)
        {
            // A service passed in wins. Otherwise the locator is asked, and the as cast yields
            // null when nothing of that type is registered.
            schedulerService = schsvc ?? Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService;
            dialogservice = dgsvc ?? Splat.Locator.Current.GetService(typeof(IDialogService)) as IDialogService;
            deviceservice = Splat.Locator.Current.GetService(typeof(IDeviceService)) as IDeviceService;
            // networkService is already set here because the base constructor has run with the
            // same arguments. The paste handler is used when groups have to be copied into a newly
            // chosen application.
            PasteHandler = new PEPasteHandler(networkService, dialogservice, schedulerService);
            // UpdateDeviceStatus later casts DeviceStatus back to this type, so anything that
            // replaces it needs to keep it an NccKeyInputDeviceStatus.
            DeviceStatus = new NccKeyInputDeviceStatus();

            // These three counts are fixed for the object's lifetime. Every per-profile array,
            // every per-key loop and the profile cache are sized from them, and the serialisers
            // index by them, so they must not change after construction.
            _supportedKeyCount = buttonCount;
            _supportedProfileCount = rockerCount;
            _supportedSceneCount = rockerFunctionsPairCount;

            // WhenAnyValue emits the current NetworkAddress immediately and then every change, so
            // the pipeline produces a network as soon as the address resolves.
            networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                    .Select(networkService.LookupNetwork)
                                    .WhereNotNull();
            // The enable control application is found by a fixed address, and the trigger
            // application by KnownApplication.TRIGGER. Both follow only the unit's network, not
            // any application slot, so profile enable, mode control and trigger groups stay put
            // when the user edits the slots.
            var enableControlApplication = networkObservable.TryLatestApplicationObservable(Observable.Return(203), networkService);
            var triggerApplication = networkObservable.TryLatestApplicationObservable(Observable.Return((int)KnownApplication.TRIGGER), networkService);
            // Slot-based applications react both to a slot's selected address and to the chosen
            // 1-based index. An index with no slot falls back to address 255, and whatever
            // LookupApplication cannot resolve is filtered out, so the dependent groups keep their
            // previous application rather than being cleared.
            var indicatorApplication = ApplicationAtIndex(this.WhenAnyValue(x => x.IndicatorAppIndex));
            var corridorApplication = ApplicationAtIndex(this.WhenAnyValue(x => x.CorridorLinkingAppIndex));
            var alarmApplication = ApplicationAtIndex(this.WhenAnyValue(x => x.AlarmAppIndex));
            // Handed to the nightlight options and the two alarm sections, so each of them can
            // switch its own per-profile values when the displayed profile changes.
            var displayProfileObservable = this.WhenAnyValue(x => x.DisplayedProfile);
            // One bundle of services is shared by every group created below, and the next bundle
            // by both level selectors. All of them therefore use the same scheduler, network
            // service and dialog service as the device.
            var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogservice);
            var levelServices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogservice);
            // Every group built here is sorted by name and bound to this device's modified state,
            // so editing any group marks the whole unit as modified. Groups on the same
            // application are still separate objects, each with its own selection.
            CbusObservableGroup NewGroup(IObservable<Application> application)
            {
                var group = new CbusObservableGroup(networkObservable, application, null,
                    new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);
                group.BindIsModifiedTo(this);
                return group;
            }

            // Option lists.
            availabledeviceids = new();
            // The option lists must exist before InitializeStandardValues fills them and before
            // the grid asks for standard values. They are later refilled in place with Clear and
            // Add.
            appNames = new();
            connectednetworksbindable = new();
            modes = new();
            regularreportingintervals = new();
            temperatureOffsets = new();
            activebrightnesslist = new();
            standbybrightnesslist = new();
            // The loop bound is inclusive: with backlightBrightnessLevelMax 5, each list gets six
            // entries, 0 to 5, each shown as its own number. Two separate lists are kept because
            // GetStandardValuesForProperty filters each one against the other property's current
            // value.
            for (var level = 0; level <= backlightBrightnessLevelMax; level++)
            {
                activebrightnesslist.Add(new KeyValueSelectionPair { SelectedValue = level, DisplayValue = $"{level}" });
                standbybrightnesslist.Add(new KeyValueSelectionPair { SelectedValue = level, DisplayValue = $"{level}" });
            }
            // Returned by ITimerStepperControlOptions.Minimum for StandbyTimeout, so the stepper
            // is bounded below at one minute.
            standbyTimeoutLimitLower = new TimeSpan(0, 1, 0);

            // Follows the unit's network and unit addresses. OnApplicationChange uses it to create
            // groups when the previous application no longer resolves.
            missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress), this.WhenAnyValue(x => x.UnitAddress));
            sequenceDataSource = new NccKeyInputSequencesDataSource();
            // Built before the key sections because every key section and the nightlight options
            // receive this same instance. It follows the indicator application chosen through
            // IndicatorAppIndex.
            nightlightColoursDataSource = new ObservableNightlightColoursDataSource(this, networkObservable, indicatorApplication);

            // Widgets and custom functions.
            ReadonlyWidgetSourceCache = widgetSourceCache.AsObservableCache();
            // Keyed by CustomFunctionIndex, so adding a section with an existing index replaces it
            // rather than adding a duplicate.
            customFunctionEventCache = new SourceCache<NccKeyInputCustomFunctionEventsSection, int>(x => x.CustomFunctionIndex);
            // Bind keeps customFunctionEventSectionCollection in step with the cache. Lighting and
            // MultiToggle widgets receive this collection when they are created.
            customFunctionEventCache.Connect().Bind(out customFunctionEventSectionCollection).Subscribe();
            // Creates four sections, indexes 0 to 3, up front.
            // InitialiseCustomFunctionsFromAttributes and SerialiseCustomFunctionsToAttributes
            // look up these same four indexes and read .Value without checking, so they rely on
            // this loop.
            for (var index = 0; index < 4; index++)
            {
                customFunctionEventCache.AddOrUpdate(new NccKeyInputCustomFunctionEventsSection(index));
            }

            // Profiles and their keys.
            profileCache.Connect().Sort(SortExpressionComparer<NccKeyInputProfile>.Ascending(x => x.Index)).Bind(out profileCollection).Subscribe();
            // Only profile 0 starts enabled. InitialiseFromAttributes later applies the stored
            // masks but keeps profile 0 enabled whatever is stored.
            for (var profile = 0; profile < _supportedProfileCount; profile++)
            {
                profileCache.AddOrUpdate(new NccKeyInputProfile { Index = profile, IsEnabled = profile == 0 });
            }
            // The profile enable group belongs to the enable control application and shares
            // profileCache, so the profile section and this device work on the same
            // NccKeyInputProfile objects.
            profileEnableGroupSection = new ObservableNccKeyInputUnitProfileEnableGroupVM(this, NewGroup(enableControlApplication), profileCache);

            // There is one slot per profile. GetFromBackingArray and RaiseAndStoreInBackingArray
            // index these arrays with DisplayedProfile, which therefore has to stay between 0 and
            // the profile count minus one.
            arrayEnableLinkedWidgets = new bool[_supportedProfileCount];
            arrayKeySourceCache = new SourceCache<NccKeyInputWidgetKeySection, int>[_supportedProfileCount];
            arrayKeySectionCollection = new ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[_supportedProfileCount];
            // Each profile gets its own cache keyed by KeyIndex and its own sorted read-only
            // collection. With 4 profiles and 8 keys there are 32 key sections, and editing a key
            // in one profile leaves the same key in other profiles unchanged.
            for (var profile = 0; profile < _supportedProfileCount; profile++)
            {
                arrayKeySourceCache[profile] = new SourceCache<NccKeyInputWidgetKeySection, int>(x => x.KeyIndex);
                arrayKeySourceCache[profile].Connect()
                    .Sort(SortExpressionComparer<NccKeyInputWidgetKeySection>.Ascending(x => x.KeyIndex))
                    .Bind(out arrayKeySectionCollection[profile])
                    .Subscribe();
                for (var key = 0; key < _supportedKeyCount; key++)
                {
                    // Every key section receives this device as its parent, plus the shared
                    // read-only widget cache and nightlight colours. Keys of all profiles
                    // therefore refer to the same widget instances.
                    arrayKeySourceCache[profile].AddOrUpdate(new NccKeyInputWidgetKeySection(key, this, ReadonlyWidgetSourceCache, nightlightColoursDataSource));
                }
            }

            // Created only after the key loops, because it receives arrayKeySectionCollection,
            // whose slots are filled by Bind(out ...) inside those loops. It also follows Scenes
            // and shares the sequence source and the profile cache.
            GlobalSection = new NccKeyInputGlobalSection(this, this.WhenAnyValue(x => x.Scenes), sequenceDataSource, networkObservable, applicationsPropertyChangeSet, profileCache, arrayKeySectionCollection);

            // Indicator, corridor linking and nightlight.
            indicatorActiveBrightnessControlGroup = NewGroup(indicatorApplication);
            standbyBrightnessControlGroup = NewGroup(indicatorApplication);
            linkGroup = NewGroup(corridorApplication);
            corridorGroup = NewGroup(corridorApplication);
            officeGroup = NewGroup(corridorApplication);
            // Nightlight options get the profile count and the displayed profile so they can hold
            // per-profile values. They also get the indicator application, so their colour group
            // follows IndicatorAppIndex.
            nightlightOptions = new NccKeyInputIndicatorNightlightOptions(networkObservable, indicatorApplication, displayProfileObservable, profileCache, _supportedProfileCount, nightlightColoursDataSource, this);

            // Error reporting and measurement.
            modecontrolgroup = NewGroup(enableControlApplication);
            triggergroup = NewGroup(triggerApplication);
            requesttriggergroup = NewGroup(triggerApplication);
            // Follows the trigger group's selected address, so both level selectors below list the
            // levels of whichever trigger group is chosen.
            var triggerGroupObservable = networkObservable.TryLatestGroupObservable(triggerApplication, triggergroup.WhenAnyValue(x => x.SelectedGroupAddress), networkService);
            // A single sort configuration object is shared by both level selectors.
            var levelConfig = new CbusObservableLevel.LevelConfig { Sort = CbusObservableLevel.LevelConfig.SortNameAsc };
            resendactionselector = new CbusObservableLevel(networkObservable, triggerApplication, triggerGroupObservable, null, levelConfig, levelServices);
            acknowledgeallactionselector = new CbusObservableLevel(networkObservable, triggerApplication, triggerGroupObservable, null, levelConfig, levelServices);
            // Level selectors are bound to the device's modified state in the same way NewGroup
            // binds groups.
            resendactionselector.BindIsModifiedTo(this);
            acknowledgeallactionselector.BindIsModifiedTo(this);
            // Its attributes are loaded and saved through InitialiseFromAttributes and
            // SerialiseAllAttributes, after the widgets and the keys.
            ErrorReportingAdvancedSection = new NccKeyInputErrorReportingAdvanced(this);

            // The stepper is bound to the modified state. Its SelectedTime is stored as whole
            // minutes; see ProcessPowerSensorStablizationDelayPpAttribute and
            // SerialiseAllAttributes.
            sensorStabilizationDelay = new StepperControlVM();
            sensorStabilizationDelay.BindIsModifiedTo(this);
            measurementTemperature = new NccKeyInputMeasurementTemperature(this);
            measurementHumidity = new NccKeyInputMeasurementHumidity(this);
            // Both alarm sections follow the alarm application chosen through AlarmAppIndex. They
            // also receive the enable control application and the displayed profile, so their
            // groups and per-profile values move with those choices.
            measurementTemperatureAlarms = new NccKeyInputMeasurementTemperatureAlarms(networkObservable, alarmApplication, enableControlApplication, displayProfileObservable, _supportedProfileCount, this);
            measurementHumidityAlarms = new NccKeyInputMeasurementHumidityAlarms(networkObservable, alarmApplication, enableControlApplication, displayProfileObservable, _supportedProfileCount, this);

            // Runs only after every option list and NetworkPathSupport member exists. It fills
            // reachable networks, modes, reporting intervals and temperature offsets.
            InitializeStandardValues();

            // Lists that follow the unit's network and applications.
            this.WhenAnyValue(x => x.NetworkAddress).Skip(1).Subscribe(_ => NetworkPathSupport.UpdateGetReachableNetworks(NetworkAddress));
            // AutoRefresh re-emits when any slot's SelectedApplicationAddress changes. appNames is
            // then rebuilt and the three application index properties are announced again after
            // each slot edit.
            applicationsPropertyChangeSet.AutoRefresh(x => x.SelectedApplicationAddress).Subscribe(_ => UpdateAppNames());
            // Runs once at subscription with the current group and again on every change of the
            // profile enable group. Each run reloads profile names and, through
            // UpdateSelectedDisplayProfile, may move the displayed profile back to 0. Subscribe
            // does not await the async lambda; UpdateProfileNames catches its own errors.
            profileEnableGroupSection.ProfileEnableGroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(async _ => await UpdateProfileNames());
            // The handler receives a slot index and adds one to it. That makes it comparable with
            // IndicatorAppIndex, CorridorLinkingAppIndex and AlarmAppIndex, which are 1-based.
            ForEachApplicationAddressChanged((previousAddress, newAddress, appIndex) => OnApplicationChange(previousAddress, newAddress, appIndex + 1));
        }

        /// <summary>
        /// The application chosen in the unit's application slot with the given 1-based index.
        /// </summary>
        private IObservable<Application> ApplicationAtIndex(IObservable<int> applicationIndexObservable) =>
            applicationsPropertyChangeSet.AutoRefresh(x => x.SelectedApplicationAddress)
                .ToCollection()
                .CombineLatest(applicationIndexObservable, (apps, index) => apps.ElementAtOrDefault(index - 1)?.SelectedApplicationAddress ?? 255)
                .CombineLatest(this.WhenAnyValue(x => x.NetworkAddress), (applicationAddress, networkAddress) => networkService.LookupApplication(networkAddress, applicationAddress))
                .WhereNotNull();

        #region common
        /// <summary>
        /// Hidden from the grid; gives views and child sections a read-only view of the widgets.
        /// </summary>
        [Browsable(false)]
        public DynamicData.IObservableCache<BaseNccKeyInputWidget, int> ReadonlyWidgetSourceCache { get; }

        /// <summary>
        /// <Global Category Parameters/>
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CategoryGlobal), Description = nameof(PropertyEditorResources.CategoryGlobal), GroupName = nameof(PropertyEditorResources.CategoryGlobal), ResourceType = typeof(PropertyEditorResources), Order = 1)]
        [PromoteObject]
        public NccKeyInputGlobalSection GlobalSection { get; protected set; }
        #endregion

        #region "Key Category"
        /// <summary>
        /// <Key Category Parameter/>
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.KeyInputUnit_ProfileEnableGroup), Description = nameof(PropertyEditorResources.KeyInputUnit_ProfileEnableGroupDescription), GroupName = nameof(PropertyEditorResources.CategoryKeys), ResourceType = typeof(PropertyEditorResources), Order = 5)]
        [Editor(typeof(NccKeyInputProfileEnableGroupEditor), typeof(PropertyEditor))]
        public ObservableNccKeyInputUnitProfileEnableGroupVM ProfileEnableGroupSection => profileEnableGroupSection;
        
        /// <summary>
        /// Selects which profile's slot KeySection and EnableLinkedWidgets read and write. Outside
        /// the 0 to profile-count-minus-one range, those array reads throw.
        /// </summary>
        private int displayedProfile; // only one public property is showing current profile for editing and testing
        /// <summary>
        /// <Key Category Parameter/>
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditorResources.KeyInputUnit_Profile), Description = nameof(PropertyEditorResources.KeyInputUnit_ProfileDescription), GroupName = nameof(PropertyEditorResources.CategoryKeys), ResourceType = typeof(PropertyEditorResources), Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DisplayedProfile
        {
            get => displayedProfile;
            // The three notifications below run on every assignment, even when
            // SetPropertyIfChanged finds the value unchanged. Assigning the same profile therefore
            // still refreshes the key views.
            set
            {
                this.SetPropertyIfChanged(ref displayedProfile, value);
                // KeySection now resolves to a different array slot, so the grid has to read it
                // again.
                this.RaisePropertyChanged(nameof(KeySection));                
                //  below to refresh ui when swithcing profiles
                this.RaisePropertyChanged(nameof(DisplayedProfile0));
                // Also queues KeySectionRefreshTriggered on the dispatcher so the key editors
                // rebuild for the new profile.
                RaiseKeySectionChange();
            }
        }
        
        /// <summary>
        /// <Key Category Parameter/>
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [PromoteItems]
        [Display(Name = nameof(PropertyEditorResources.KeyInputUnit_KeyX), Description = nameof(PropertyEditorResources.KeyInputUnit_KeySectionDescription), GroupName = nameof(PropertyEditorResources.CategoryKeys), ResourceType = typeof(PropertyEditorResources), Order = 7)]
        public ReadOnlyObservableCollection<NccKeyInputWidgetKeySection> KeySection
        {
            // Reads the slot for DisplayedProfile. Setting stores into that slot only and raises
            // KeySection, leaving the other profiles' collections untouched.
            get => GetFromBackingArray(arrayKeySectionCollection);
            set => RaiseAndStoreInBackingArray(value, arrayKeySectionCollection);
        }
        

        #endregion
        #region "Scene Category"
        /// <summary>
        /// Filled by Bind(out ...) in InitialiseScenes, which writes the field directly and so
        /// raises no SceneRowModelCollection change. Listeners learn of new rows through the Scenes
        /// change that follows.
        /// </summary>
        private ReadOnlyObservableCollection<SceneLabelRowModel> sceneRowModelCollection;
        [Browsable(false)]
        public ReadOnlyObservableCollection<SceneLabelRowModel> SceneRowModelCollection
        {
            get => sceneRowModelCollection;
            set => this.SetPropertyIfChanged(ref sceneRowModelCollection, value);
        }

        /// <summary>
        /// Null until InitialiseScenesFromAttributes finds all three scene attributes. After that,
        /// InitialiseScenes replaces it with a new object on each load.
        /// </summary>
        private ObservableSceneLabels scenes;
        /// <summary>
        /// Observable collection contains all Scenes for standard value of scene items 
        /// </summary>
        [Browsable(false)]
        public ObservableSceneLabels Scenes
        {
            get => scenes;
            set => this.SetPropertyIfChanged(ref scenes, value);
        }
        #endregion
        #region "IndicatorCategory"

        /// <summary>
        /// True only while UpdateWidgetFunction copies a function onto keys. During that time
        /// ShouldEvaluateComplementary reports false.
        /// </summary>
        [Browsable(false)]
        public bool IsWidgetFunctionSyncing { get; set; } = false;
        /// <summary>
        /// Holds one flag per profile, read and written for DisplayedProfile only. It is filled
        /// from FeatureEnableLinkedWidgets and written back as a whole array.
        /// </summary>
        private bool[] arrayEnableLinkedWidgets;
        [Browsable(false)]
        public bool EnableLinkedWidgets
        {
            get => GetFromBackingArray(arrayEnableLinkedWidgets);
            set => RaiseAndStoreInBackingArray(value, arrayEnableLinkedWidgets);
        }

        /// <summary>
        /// 1-based position of the application slot that the indicator groups use. The value 0
        /// matches no slot, which ApplicationAtIndex turns into address 255.
        /// </summary>
        private int indicatorAppIndex; // there is only one public property that proprty is being used for current profile
        /// <summary>
        /// Drop-down entries for the three application index properties, one per slot that has an
        /// application selected. UpdateAppNames rebuilds it in place.
        /// </summary>
        private DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> appNames;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_Application), Description = nameof(PropertyEditorResources.Indicators_Application), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int IndicatorAppIndex
        {
            get => indicatorAppIndex;
            set => this.SetPropertyIfChanged(ref indicatorAppIndex, value);
        }
        
        private int activebrightness;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_ActiveBrightness), Description = nameof(PropertyEditorResources.Indicators_ActiveBrightness), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 6)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Indicators_ActiveBrightnessInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int ActiveBrightness
        {
            get => activebrightness;
            // StandbyBrightness is announced again because its choices are filtered to values not
            // above ActiveBrightness.
            set { this.SetPropertyIfChanged(ref activebrightness, value); this.RaisePropertyChanged(nameof(StandbyBrightness)); }
        }

        /// <summary>
        /// Hold the full brightness ranges. The grid only sees filtered views of them, built in
        /// GetStandardValuesForProperty.
        /// </summary>
        private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> activebrightnesslist;
        private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> standbybrightnesslist;
        /// <summary>
        /// Offsets from -125 to 125, filled by UpdateOffsets.
        /// </summary>
        private readonly DynamicData.Binding.ObservableCollectionExtended<SbyteKeyValueSelectionPair> temperatureOffsets;

        /// <summary>
        /// Saved as whole seconds under IdleTimeout, so any fraction of a second is dropped on
        /// save.
        /// </summary>
        private TimeSpan standbyTimeout;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_StandbyTimeout), Description = nameof(PropertyEditorResources.Indicators_StandbyTimeout), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 8)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Indicators_StandbyTimeoutInfo))]
        [Editor(typeof(TimeStepperUnitParameterPropertyEditor), typeof(PropertyEditor))]
        public TimeSpan StandbyTimeout
        {
            get => standbyTimeout;
            set => this.SetPropertyIfChanged(ref standbyTimeout, value);
        }

        private TimeSpan standbyTimeoutLimitLower;
        private readonly DaliMissingHelper missingHelper;

        /// <summary>
        /// Only CorridorTimer gets an upper bound from here. Any other name returns null, meaning
        /// this device sets no upper bound for it.
        /// </summary>
        TimeSpan? ITimerStepperControlOptions.Maximum(string timerStepperOptionName)
        {
            return timerStepperOptionName switch
            {
                nameof(CorridorTimer) => new TimeSpan(18, 12, 14),
                _ => null
            };
        }

        /// <summary>
        /// CorridorTimer has a fixed one-minute minimum, and StandbyTimeout uses
        /// standbyTimeoutLimitLower. Names are matched with nameof, so renaming either property
        /// keeps the match.
        /// </summary>
        TimeSpan? ITimerStepperControlOptions.Minimum(string timerStepperOptionName)
        {
            return timerStepperOptionName switch
            {
                nameof(CorridorTimer) => new TimeSpan(0, 1, 0),
                nameof(StandbyTimeout) => standbyTimeoutLimitLower,
                _ => null
            };
        }

        private int standbybrightness;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_StandbyBrightness), Description = nameof(PropertyEditorResources.Indicators_StandbyBrightness), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 9)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Indicators_StandbyBrightnessInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int StandbyBrightness
        {
            get => standbybrightness;
            // ActiveBrightness is announced again because its choices are filtered to values not
            // below StandbyBrightness.
            set { this.SetPropertyIfChanged(ref standbybrightness, value); this.RaisePropertyChanged(nameof(ActiveBrightness)); }
        }
        #endregion
        #region "OptionCategory"
        #region indicator
        /// <summary>
        /// Both indicator groups are created in the constructor on the indicator application. Their
        /// selected addresses are saved as IndicatorActiveBrightnessControlGroup and
        /// IndicatorIdleBrightnessControlGroup.
        /// </summary>
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup indicatorActiveBrightnessControlGroup;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup standbyBrightnessControlGroup;

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_ActiveBrightnessControlGroup), Description = nameof(PropertyEditorResources.Indicators_ActiveBrightnessControlGroup), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup IndicatorActiveBrightnessControlGroup
        {
            get => indicatorActiveBrightnessControlGroup;
            set => this.SetPropertyIfChanged(ref indicatorActiveBrightnessControlGroup, value);
        }

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_StandbyBrightnessControlGroup), Description = nameof(PropertyEditorResources.Indicators_StandbyBrightnessControlGroup), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 10)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup StandbyBrightnessControlGroup
        {
            get => standbyBrightnessControlGroup;
            set => this.SetPropertyIfChanged(ref standbyBrightnessControlGroup, value);
        }

        // Nightlight options
        private readonly NccKeyInputIndicatorNightlightOptions nightlightOptions;
        /// <summary>
        /// Unit Nightlight options
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Indicators_NightlightOptions), Description = nameof(PropertyEditorResources.Indicators_NightlightOptions), GroupName = "CategoryIndicators", ResourceType = typeof(PropertyEditorResources), Order = 11)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputIndicatorNightlightOptions NightlightOptions { get => nightlightOptions; }
        #endregion

        #region Corridorlinking
        /// <summary>
        /// 1-based slot index for the three corridor linking groups. It is stored 0-based, one
        /// less, under ControlGroupOptionsApplicationIndexForCorridorLinkingGroups.
        /// </summary>
        private int corridorLinkingAppIndex;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup linkGroup;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup corridorGroup;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup officeGroup;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CorridorLinking_Application), Description = nameof(PropertyEditorResources.CorridorLinking_Application), GroupName = "CategoryCorridorLinking", ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int CorridorLinkingAppIndex
        {
            get => corridorLinkingAppIndex;
            set => this.SetPropertyIfChanged(ref corridorLinkingAppIndex, value);
        }

        // there is only one public property that property is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CorridorLinking_LinkGroup), Description = nameof(PropertyEditorResources.CorridorLinking_LinkGroup), GroupName = "CategoryCorridorLinking", ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.CorridorLinking_LinkGroupDesc))]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup LinkGroup
        {
            get => linkGroup;
            set => this.SetPropertyIfChanged(ref linkGroup, value);
        }

        // there is only one public property that property is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CorridorLinking_CorridorGroup), Description = nameof(PropertyEditorResources.CorridorLinking_CorridorGroup), GroupName = "CategoryCorridorLinking", ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.CorridorLinking_CorridorGroupDesc))]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup CorridorGroup
        {
            get => corridorGroup;
            set => this.SetPropertyIfChanged(ref corridorGroup, value);
        }

        // there is only one public property that property is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CorridorLinking_OfficeGroup), Description = nameof(PropertyEditorResources.CorridorLinking_OfficeGroup), GroupName = "CategoryCorridorLinking", ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.CorridorLinking_OfficeGroupDesc))]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup OfficeGroup
        {
            get => officeGroup;
            set => this.SetPropertyIfChanged(ref officeGroup, value);
        }

        /// <summary>
        /// Saved as whole seconds under CorridorTimer. ITimerStepperControlOptions bounds it
        /// between the one-minute minimum and the fixed maximum.
        /// </summary>
        private TimeSpan corridorTimer;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.CorridorLinking_CorridorTimer), Description = nameof(PropertyEditorResources.CorridorLinking_CorridorTimer), GroupName = "CategoryCorridorLinking", ResourceType = typeof(PropertyEditorResources), Order = 8)]
        [Editor(typeof(TimeStepperHourPropertyEditor), typeof(PropertyEditor))]
        public TimeSpan CorridorTimer
        {
            get => corridorTimer;
            set => this.SetPropertyIfChanged(ref corridorTimer, value);
        }
        #endregion
        #endregion

        #region Error Reporting Side
        /// <summary>
        /// Taken from rockerFunctionsPairCount at construction.
        /// </summary>
        private readonly int _supportedSceneCount;
        private readonly int _supportedKeyCount;
        private readonly int _supportedProfileCount;

        private readonly IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup requesttriggergroup;
        private int modecontrolgroupapplicationaddress;
        private DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> connectednetworksbindable;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup modecontrolgroup;
        /// <summary>
        /// Error reporting mode, 0 to 4 as listed by UpdateModes. Setting it to 0 forces
        /// RegularReportingInterval to 0.
        /// </summary>
        private int mode;

        /// <summary>
        /// Shared backing value for DeviceIDER and DeviceID; each setter raises the other property
        /// so both grid rows show the same id. The value 255 is the Not Assigned choice in the
        /// drop-down, and several properties are disabled while it is selected.
        /// </summary>
        private int deviceid;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_DeviceID), Description = nameof(PropertyEditorResources.Measurement_DeviceID), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 1)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.ErrorReporting_DeviceIDInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DeviceIDER
        {
            get => deviceid;
            set { this.SetPropertyIfChanged(ref deviceid, value); this.RaisePropertyChanged(nameof(DeviceID)); }
        }

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_ModeControlGroup), Description = nameof(PropertyEditorResources.ErrorReporting_ModeControlGroup), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup ModeControlGroup => modecontrolgroup;

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_RegularReporting), Description = nameof(PropertyEditorResources.ErrorReporting_RegularReporting), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 3)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.RegularReportingTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int Mode
        {
            get => mode;
            // The order matters. The new Mode is stored first so UpdateRegularReportingInterval
            // sees it. RegularReportingInterval is then announced again because both its value and
            // its enabled state depend on Mode.
            set { this.SetPropertyIfChanged(ref mode, value); UpdateRegularReportingInterval(); this.RaisePropertyChanged(nameof(RegularReportingInterval)); }
        }

        // there is only one public property that property is being used for current profile and raise property changed also only for current profile
        private const int defaultregularreportinginterval = 2;
        /// <summary>
        /// Starts at 2, which the interval list labels as 30 minutes, until attributes or the user
        /// change it.
        /// </summary>
        private int regularreportinginterval = defaultregularreportinginterval;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_RegularReportingInterval), Description = nameof(PropertyEditorResources.ErrorReporting_RegularReportingInterval), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int RegularReportingInterval
        {
            get => regularreportinginterval;
            set
            {                
                _ = this.SetPropertyIfChanged(ref regularreportinginterval, value);                
            }
        }

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_TriggerGroup), Description = nameof(PropertyEditorResources.ErrorReporting_TriggerGroup), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup TriggerGroup => triggergroup;

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_ResendActionSelector), Description = nameof(PropertyEditorResources.ErrorReporting_ResendActionSelector), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 7)]
        [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableLevel ResendActionSelector => resendactionselector;

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.ErrorReporting_AcknowledgeAllActionSelector), Description = nameof(PropertyEditorResources.ErrorReporting_AcknowledgeAllActionSelector), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 8)]
        [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableLevel AcknowledgeAllActionSelector => acknowledgeallactionselector;

        /// <summary>
        /// Shared backing value for DestinationNetworkER and DestinationNetwork. It is saved as a
        /// network path computed from NetworkAddress and this destination.
        /// </summary>
        private int destinationnetwork;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_DestinationNetwork), Description = nameof(PropertyEditorResources.Measurement_DestinationNetwork), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 9)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.ErrorReporting_DestinationNetworkInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DestinationNetworkER
        {
            get => destinationnetwork;
            set { this.SetPropertyIfChanged(ref destinationnetwork, value); this.RaisePropertyChanged(nameof(DestinationNetwork));
            }
        }


        /// <summary> Advanced section for editing ppattributes to fit different protocol verions </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.DimmerChannelAdvanced), Description = nameof(PropertyEditorResources.DimmerChannelAdvanced), GroupName = nameof(PropertyEditorResources.CategoryErrorReporting), ResourceType = typeof(PropertyEditorResources), Order = 10)]
        public NccKeyInputErrorReportingAdvanced ErrorReportingAdvancedSection { get; protected set; }

        #endregion

        #region Measurement Side
        /// <summary>
        /// Holds a raw signed step value. UpdateOffsets shows each step as 0.2 ℃, so 10 is listed
        /// as 2.0 ℃ and -5 as -1.0 ℃.
        /// </summary>
        private sbyte temperatureOffset;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_DeviceID), Description = nameof(PropertyEditorResources.Measurement_DeviceID), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 2)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Measurement_DeviceIDDesc))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DeviceID
        {
            get => deviceid;
            set { this.SetPropertyIfChanged(ref deviceid, value); this.RaisePropertyChanged(nameof(DeviceIDER)); }
        }

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_RequestTriggerGroup), Description = nameof(PropertyEditorResources.Measurement_RequestTriggerGroup), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 3)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Measurement_RequestTriggerGroupDesc))]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableGroup RequestTriggerGroup => requesttriggergroup;

        // there is only one public property that proprty is being used for current profile and raise property changed also only for current profile
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_DestinationNetwork), Description = nameof(PropertyEditorResources.Measurement_DestinationNetwork), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 4)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Measurement_DestinationNetworkDesc))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DestinationNetwork
        {
            get => destinationnetwork;
            set { this.SetPropertyIfChanged(ref destinationnetwork, value); this.RaisePropertyChanged(nameof(DestinationNetworkER)); }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_Temperature_Offset), Description = nameof(PropertyEditorResources.Measurement_Temperature_Offset), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 5)]        
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public sbyte TemperatureOffset
        {
            get => temperatureOffset;
            set { this.SetPropertyIfChanged(ref temperatureOffset, value);}
        }

        /// <summary>
        /// Holds the stabilisation delay as a TimeSpan. Only whole minutes survive a save and load
        /// cycle.
        /// </summary>
        private StepperControlVM sensorStabilizationDelay;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_SensorStabilizationDelay), Description = nameof(PropertyEditorResources.Measurement_SensorStabilizationDelay), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 6)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.SensorStabillizationDelayInfoMessage))]
        [Editor(typeof(StepperPropertyEditor), typeof(PropertyEditor))]
        public StepperControlVM SensorStabilizationDelay => sensorStabilizationDelay;

        /// <summary>
        /// Root of the reachable network tree. It is set through
        /// INetworkPathSupport.NetworkRootNode with change notification.
        /// </summary>
        private TreeNode<Network, int> rootnode;
        /// <summary>
        /// Views this object through the interface, so INetworkPathSupport members, including the
        /// explicitly implemented ones, can be called by name.
        /// </summary>
        private INetworkPathSupport NetworkPathSupport => this;
        /// <summary>
        /// Drop-down list for both destination network properties, refreshed by
        /// UpdateGetReachableNetworks.
        /// </summary>
        ObservableCollectionExtended<KeyValueSelectionPair> INetworkPathSupport.ConnectedNetworksBindable => connectednetworksbindable;
        TreeNode<Network, int> INetworkPathSupport.NetworkRootNode { get => rootnode; set => this.SetPropertyIfChanged(ref rootnode, value); }
        INetworkService INetworkPathSupport.NetworkService => networkService;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_TemperatureBroadcast), Description = nameof(PropertyEditorResources.Measurement_TemperatureBroadcast), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 7)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputMeasurementTemperature MeasurementTemperature => measurementTemperature;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_HumidityBroadcast), Description = nameof(PropertyEditorResources.Measurement_HumidityBroadcast), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 8)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputMeasurementHumidity MeasurementHumidity => measurementHumidity;

        /// <summary>
        /// Second grid row for the DisplayedProfile value, shown in the Measurement category. The
        /// metadata overrides fold any name starting with DisplayedProfile into DisplayedProfile,
        /// so both rows follow the same rules.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.KeyInputUnit_Profile), Description = nameof(PropertyEditorResources.KeyInputUnit_ProfileDescription), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 9)]
        [Info(typeof(PropertyEditorResources), nameof(PropertyEditorResources.Measurement_HumidityProfileDesc))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int DisplayedProfile0 { get => DisplayedProfile; set => DisplayedProfile = value; }

        /// <summary>
        /// The Application index chosen. Will be 1 if not (yet) configured or all possible applications are unused.
        /// </summary>
        private int alarmAppIndex;
        /// <summary>
        /// Stored 0-based, one less than this value, under
        /// ControlGroupOptionsApplicationIndexForSensorAlarmGroups.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Alarm_Application), Description = nameof(PropertyEditorResources.Alarm_Application), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 10)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int AlarmAppIndex
        {
            get => alarmAppIndex;
            set => this.SetPropertyIfChanged(ref alarmAppIndex, value);
        }

        private readonly NccKeyInputMeasurementTemperatureAlarms measurementTemperatureAlarms;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_TemperatureAlarms), Description = nameof(PropertyEditorResources.Measurement_TemperatureAlarms), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 11)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputMeasurementTemperatureAlarms MeasurementTemperatureAlarms => measurementTemperatureAlarms;

        private readonly NccKeyInputMeasurementHumidityAlarms measurementHumidityAlarms;
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditorResources.Measurement_HumidityAlarms), Description = nameof(PropertyEditorResources.Measurement_HumidityAlarms), GroupName = nameof(PropertyEditorResources.CategoryMeasurement), ResourceType = typeof(PropertyEditorResources), Order = 12)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputMeasurementHumidityAlarms MeasurementHumidityAlarms => measurementHumidityAlarms;
        #endregion

        #region "Custom functions section"
        private readonly ObservableNightlightColoursDataSource nightlightColoursDataSource;
        /// <summary>
        /// Fixed set of four custom function sections, indexes 0 to 3, created in the constructor.
        /// </summary>
        private readonly SourceCache<NccKeyInputCustomFunctionEventsSection, int> customFunctionEventCache;

        /// <summary>
        /// Sorted view passed to Lighting and MultiToggle widgets.
        /// </summary>
        private readonly ReadOnlyObservableCollection<NccKeyInputCustomFunctionEventsSection> customFunctionEventSectionCollection;
        #endregion
        #region "Widget section"
        /// <summary>
        /// Main widget list for entire nccKeyInput. Similar to scene rows. 16 widgets in list
        /// </summary>
        private readonly SourceCache<BaseNccKeyInputWidget, int> widgetSourceCache = new(guid => guid.WidgetIndex);


        #endregion
        #region "Key Section"
        /// <summary> 
        /// Main profile list for entire nccKeyInput. Similar to scene rows. 4 profile in list  
        /// </summary> 
        private readonly SourceCache<NccKeyInputProfile, int> profileCache = new(profile => profile.Index);
        private readonly ReadOnlyObservableCollection<NccKeyInputProfile> profileCollection;
        /// <summary>
        /// Owns the profile enable group. Its selected address decides whether DisplayedProfile is
        /// editable and which profiles its drop-down offers.
        /// </summary>
        private readonly ObservableNccKeyInputUnitProfileEnableGroupVM profileEnableGroupSection;

        /// <summary>
        /// This is the array of source cache that represent List of different profile of each having 8 keys in the list
        /// </summary>
        private readonly SourceCache<NccKeyInputWidgetKeySection, int>[] arrayKeySourceCache;
        /// <summary>
        /// Sorted views of arrayKeySourceCache, one per profile; KeySection returns the one for
        /// DisplayedProfile.
        /// </summary>
        private readonly ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] arrayKeySectionCollection;
        #endregion


        #region "Measurement section"
        private readonly NccKeyInputMeasurementTemperature measurementTemperature;
        private readonly NccKeyInputMeasurementHumidity measurementHumidity;

        /// <summary>
        /// Both lists are filled once by InitializeStandardValues.
        /// </summary>
        private DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> modes;
        private DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> regularreportingintervals;

        /// <summary>
        /// Trigger group for error reports. ResendActionSelector and AcknowledgeAllActionSelector
        /// are hidden while it has no group selected.
        /// </summary>
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup triggergroup;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableLevel resendactionselector;
        private IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableLevel acknowledgeallactionselector;

        #endregion
        #region private members

        /// <summary>
        /// The information regarding renmant after adding the Scene group and Scene events custom function in pp 
        /// </summary>
        private readonly NccKeyInputSequencesDataSource sequenceDataSource;
        
        #endregion
        #region "Override methods"
        /// <summary>
        /// Loads every section from the attribute dictionaries, and the order below matters:
        /// applications first, scenes before widgets, widgets before keys. The flags set here make
        /// ShouldEvaluateComplementary false for the whole load.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            if (IsNetworkDevice)
            {
                // For a network device, the caller's custom attributes are discarded and replaced
                // by a fresh copy of the default custom properties before anything reads them.
                customattributes = GetCustomAttributesForDeviceWithDefaultValues();
            }
            // The base class loads first. IsInitialising and IsCancel are set afterwards and
            // cleared in finally, so they cover only this class's part of the load.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                // With no pp attributes, nothing below is loaded except the device id list
                // refresh.
                if (ppattributes != null)
                {
                    // main data acquired from device
                    // the attributes for keys are alread initializes the order of key index and position of key in menu pans 
                    // regardless of profile
                    // 
                    if (ppattributes.ContainsKey(nameof(Application)))
                    {
                        // Applications are loaded first so that slot-based observables, appNames
                        // and the scene name lookups see the unit's slots before any application
                        // index or group is set.
                        InitializeApplications(ppattributes[nameof(Application)]);
                    }

                    if (ppattributes.ContainsKey(nameof(DeviceID)))
                    {
                        // Assigning DeviceID also raises DeviceIDER, since both share one value.
                        DeviceID = ppattributes[nameof(DeviceID)].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("ProfileEnableGroup"))
                    {
                        // Changing this group fires the subscription set up in the constructor,
                        // which reloads profile names and may reset DisplayedProfile.
                        profileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress = ppattributes["ProfileEnableGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("ProfileEnableGroupRestoreLevel"))
                    {
                        profileEnableGroupSection.RestoreProfileIndex = ppattributes["ProfileEnableGroupRestoreLevel"].ConvertToInteger(16);
                    }

                    // A stored mask is applied only when both the attribute and the profile exist.
                    // A stored false for profile 2 disables it, while a stored false for profile 0
                    // still leaves profile 0 enabled.
                    for(int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
                    {
                        string key = $"ProfileUsedMaskProfile{profileindex}";
                        if (ppattributes.ContainsKey(key) && profileCache.Lookup(profileindex).HasValue)
                        {
                            NccKeyInputProfile profile = profileCache.Lookup(profileindex).Value;
                            profile.IsEnabled = profileindex == 0 || ppattributes[key].ConvertToBoolean();
                        }
                    }

                    if (ppattributes.ContainsKey("IdleTimeout"))
                    {
                        int standbyTimeoutInSeconds = ppattributes["IdleTimeout"].ConvertToInteger(16);
                        // Stored as seconds: 120 becomes a StandbyTimeout of two minutes.
                        StandbyTimeout = TimeSpan.FromSeconds(standbyTimeoutInSeconds);
                    }

                    #region "Option Category"

                    #region corridor linking

                    if (ppattributes.ContainsKey("CorridorLinkingLinkGroup"))
                    {
                        // Group attributes go straight to the groups created in the constructor.
                        // Elsewhere 255 is compared against as the no-group value.
                        LinkGroup.SelectedGroupAddress = ppattributes["CorridorLinkingLinkGroup"].ConvertToInteger(16);
                    }
                    if (ppattributes.ContainsKey("CorridorLinkingCorridorGroup"))
                    {
                        CorridorGroup.SelectedGroupAddress = ppattributes["CorridorLinkingCorridorGroup"].ConvertToInteger(16);
                    }
                    if (ppattributes.ContainsKey("CorridorLinkingOfficeGroup"))
                    {
                        OfficeGroup.SelectedGroupAddress = ppattributes["CorridorLinkingOfficeGroup"].ConvertToInteger(16);
                    }
                    if (ppattributes.ContainsKey("ControlGroupOptionsApplicationIndexForCorridorLinkingGroups"))
                    {
                        // Stored 0-based and shown 1-based: a stored 0 selects the first
                        // application slot, and SerialiseAllAttributes subtracts the one again.
                        CorridorLinkingAppIndex = ppattributes["ControlGroupOptionsApplicationIndexForCorridorLinkingGroups"].ConvertToInteger(16) + 1;
                    }
                    if (ppattributes.ContainsKey(nameof(CorridorTimer)))
                    {
                        int timeInSeconds = ppattributes[nameof(CorridorTimer)].ConvertToInteger(16);
                        // Whole seconds, the same unit SerialiseAllAttributes writes back.
                        CorridorTimer = TimeSpan.FromSeconds(timeInSeconds);
                    }

                    #endregion

                    #region error reports and measurements

                    if (ppattributes.ContainsKey("MeasurementRequestTriggerGroup"))
                    {
                        RequestTriggerGroup.SelectedGroupAddress = ppattributes["MeasurementRequestTriggerGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("NetworkPathForErrorReportsAndMeasurements"))
                    {
                        // The stored path is a space-separated list; each element is trimmed and
                        // converted. ParseInitialiseDestinationNetwork then picks the destination
                        // relative to the unit's own NetworkAddress, and assigning
                        // DestinationNetwork also updates DestinationNetworkER.
                        var network = ppattributes["NetworkPathForErrorReportsAndMeasurements"].Split(" ").Select(x => x.Trim().ConvertToInteger(16));
                        DestinationNetwork = NetworkPathSupport.ParseInitialiseDestinationNetwork(network, NetworkAddress);
                    }

                    if (ppattributes.ContainsKey(nameof(TemperatureOffset)))
                    {
                        // The existence check uses nameof and the read uses the same name as a
                        // literal, so both refer to one key.
                        TemperatureOffset = ppattributes["TemperatureOffset"].ConvertToSbyte(16);
                    }

                    if (ppattributes.ContainsKey("TemperatureStabilisationDelay"))
                    {
                        // sensorStabilizationDelay =: update local object of this propery
                        sensorStabilizationDelay.SelectedTime = ProcessPowerSensorStablizationDelayPpAttribute(ppattributes["TemperatureStabilisationDelay"]);
                    }

                    if (ppattributes.ContainsKey("ErrorReportingEnableGroup"))
                    {
                        ModeControlGroup.SelectedGroupAddress = ppattributes["ErrorReportingEnableGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("ErrorReportingEnableLevel"))
                    {
                        // Mode is applied before the interval. When both attributes exist, a Mode
                        // of 0 first zeroes the interval and the stored interval then replaces it,
                        // so the stored interval is kept.
                        Mode = ppattributes["ErrorReportingEnableLevel"].ConvertToInteger(16);
                    }
                    if (ppattributes.ContainsKey("ErrorReportingRegularReportInterval"))
                    {
                        RegularReportingInterval = ppattributes["ErrorReportingRegularReportInterval"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("ErrorReportingTriggerGroup"))
                    {
                        TriggerGroup.SelectedGroupAddress = ppattributes["ErrorReportingTriggerGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("ErrorReportingResendActionSelector"))
                    {
                        // Level selectors take a level address, not a group address. The levels
                        // offered depend on the trigger group set just above.
                        ResendActionSelector.SelectedLevelAddress = ppattributes["ErrorReportingResendActionSelector"].ConvertToInteger(16);
                    }
                    if (ppattributes.ContainsKey("ErrorReportingAcknowledgeAllActionSelector"))
                    {
                        AcknowledgeAllActionSelector.SelectedLevelAddress = ppattributes["ErrorReportingAcknowledgeAllActionSelector"].ConvertToInteger(16);
                    }

                    // child soubscribe do same for parent 
                    // Child drive modifiedproperty change on behalf of parent
                    MeasurementTemperature.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    // Each measurement sub-section reads its own keys from the same dictionaries
                    // and receives the same initialising and cancel flags.
                    MeasurementHumidity.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    MeasurementTemperatureAlarms.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    MeasurementHumidityAlarms.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    #endregion
                    #region sensor alarms
                    if (ppattributes.ContainsKey("ControlGroupOptionsApplicationIndexForSensorAlarmGroups"))
                    {
                        // Stored 0-based; adding one gives the slot position used by
                        // AlarmAppIndex.
                        AlarmAppIndex = ppattributes["ControlGroupOptionsApplicationIndexForSensorAlarmGroups"].ConvertToInteger(16) + 1;
                    }
                    #endregion

                    #region indicator

                    if (ppattributes.ContainsKey(nameof(IndicatorActiveBrightnessControlGroup)))
                    {
                        // Here too the nameof check and the literal read name the same key.
                        IndicatorActiveBrightnessControlGroup.SelectedGroupAddress = ppattributes["IndicatorActiveBrightnessControlGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("IndicatorIdleBrightnessControlGroup"))
                    {
                        StandbyBrightnessControlGroup.SelectedGroupAddress = ppattributes["IndicatorIdleBrightnessControlGroup"].ConvertToInteger(16);
                    }

                    if (ppattributes.ContainsKey("IndicatorActiveBrightness"))
                    {
                        // Stored values pass through LevelToPercentage before being assigned.
                        // SerialiseAllAttributes applies PercentageToLevel on the way out, so the
                        // property holds the converted form.
                        ActiveBrightness = ppattributes["IndicatorActiveBrightness"].ConvertToInteger(16).LevelToPercentage();
                    }

                    if (ppattributes.ContainsKey("IndicatorIdleBrightness"))
                    {
                        // The loader does not compare this value with ActiveBrightness; only the
                        // two drop-down lists are filtered against each other.
                        StandbyBrightness = ppattributes["IndicatorIdleBrightness"].ConvertToInteger(16).LevelToPercentage();
                    }

                    // child subscribe do same for parent
                    // Child drive modifiedproperty change on behalf of parent
                    NightlightOptions.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    if (ppattributes.ContainsKey("ControlGroupOptionsApplicationIndexForIndicatorControlGroups"))
                    {
                        // Set after the nightlight options have loaded, using the same 0-based to
                        // 1-based shift as the other slot indexes.
                        IndicatorAppIndex = ppattributes["ControlGroupOptionsApplicationIndexForIndicatorControlGroups"].ConvertToInteger(16) + 1;
                    }

                    #endregion
                    #endregion
                    #region "scene category"

                    // Scenes load before widgets because CreateNewNccWidgetInstance hands each
                    // Scene widget the Scenes object current at creation.
                    InitialiseScenesFromAttributes(ppattributes, customattributes);

                    #endregion
                    #region "sequence category"
                    // Sequences load into the existing sequenceDataSource, which every Sequence
                    // widget shares.
                    InitialiseSequencesFromAttributes(ppattributes, customattributes);
                    #endregion
                    #region "custom function category"
                    // Custom functions load into the four sections made in the constructor;
                    // sections without an attribute keep their values.
                    InitialiseCustomFunctionsFromAttributes(ppattributes);
                    #endregion
                    #region "Widgets category"
                    // All widgets are recreated here. Keys load afterwards, and their assignment
                    // flags refer to widgets by index.
                    InitialiseWidgetFromAttributes(ppattributes);
                    #endregion
                    #region "Keys category with one key and one profile"
                    // Keys load after widgets so the raised key refresh shows the new widget
                    // instances.
                    InitialiseKeysFromAttributes(ppattributes);
                    #endregion
                    #region "Error reporting advanced"
                    // The advanced error reporting section reads its own keys after widgets and
                    // keys are in place.
                    ErrorReportingAdvancedSection.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    #endregion

                    #region "Global Category - Adding at end, because need widget to provide atomic list to show and select from linked widget"
                    // The global section loads last so it can list the widgets already created.
                    GlobalSection.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    if (ppattributes.ContainsKey("FeatureEnableLinkedWidgets"))
                    {
                        // Stored flags are copied into the per-profile array starting at position
                        // 0, and CopyTo throws if the stored array has more entries than there are
                        // profiles. Only EnableLinkedWidgets for the displayed profile is
                        // announced, because that is the only slot the property reads.
                        ppattributes["FeatureEnableLinkedWidgets"].ConvertHexaBoolArrayToBoolArray().CopyTo(arrayEnableLinkedWidgets, 0);
                        this.RaisePropertyChanged(nameof(EnableLinkedWidgets));
                    }
                    #endregion
                }
                // Started without being awaited. The device id list is rebuilt when the device
                // service answers, and the DeviceID loaded above stays selectable.
                GetAvailableDeviceIdsAsync();
            }
            finally
            {
                // Cleared even if a step above throws, so later edits are evaluated normally
                // again.
                IsInitialising = false;
                IsCancel = false;
            }
        }
        /// <summary>
        /// Scenes load only when the count, offsets and bucket attributes are all present.
        /// Otherwise Scenes and the scene rows keep their previous values.
        /// </summary>
        private void InitialiseScenesFromAttributes(IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes)
        {
            if (ppattributes.ContainsKey("SceneCount") && ppattributes.ContainsKey("SceneOffsets") && ppattributes.ContainsKey("SceneBucket"))
            {
                int scenecount = ppattributes["SceneCount"].ConvertToInteger(16);
                int[] sceneoffsets = ppattributes["SceneOffsets"].ConvertHexaIntArrayToIntArray();
                int[] scenebucket = ppattributes["SceneBucket"].ConvertHexaIntArrayToIntArray();

                // keys - KeyInputUnitSceneLabelCustomPropertyKeys - Scene1 .. Scene8
                // Blank - KeyInputUnitSceneLabelCustomPropertyDefaultValues - Scene 1 .. Scene 8
                var scenesl = NccKeyInputSceneMemoryMapper.InitialiseFromBucket(scenecount, sceneoffsets, scenebucket);
                // There are always eight label slots. A custom attribute wins when present;
                // otherwise the default label for that slot is used.
                string[] labledisplayarray = new string[8];
                for (int index = 0; index < 8; index++)
                {
                    string key = CBusConstants.KeyInputUnitSceneLabelCustomPropertyKeys[index];
                    labledisplayarray[index] = customattributes.ContainsKey(key) ? customattributes[key] : CBusConstants.KeyInputUnitSceneLabelCustomPropertyDefaultValues[index];
                }
                // Turns the decoded scenes and labels into grid rows and a new Scenes object.
                InitialiseScenes(scenesl.Scenes, labledisplayarray);
            }
        }
        /// <summary>
        /// For each of the four sections whose attribute exists, the first four decoded values
        /// become the short press, short release, long press and long release functions, in that
        /// order. An attribute with fewer than four values throws IndexOutOfRangeException.
        /// </summary>
        private void InitialiseCustomFunctionsFromAttributes(IDictionary<string, string> ppattributes)
        {
            for (int index = 0; index < 4; index++)
            {
                string key = $"CustomKeyFunction{index}";
                if (ppattributes.ContainsKey(key))
                {
                    int[] values = ppattributes[key].ConvertHexaIntArrayToIntArray();
                    NccKeyInputCustomFunctionEventsSection section = customFunctionEventCache.Lookup(index).Value;
                    section.ShortPress = (NccKeyInputWidgetMicroFunctionType)values[0];
                    section.ShortRelease = (NccKeyInputWidgetMicroFunctionType)values[1];                                  
                    section.LongPress = (NccKeyInputWidgetMicroFunctionType)values[2];
                    section.LongRelease = (NccKeyInputWidgetMicroFunctionType)values[3];
                }
            }
        }


        /// <summary>
        /// Rebuilds the scene rows from scratch. A new SourceCache is bound into
        /// sceneRowModelCollection, decoded scenes get row numbers from 1, rows are padded to
        /// eight, and Scenes is replaced by a new object built on these rows and the resolvable
        /// applications.
        /// </summary>
        private void InitialiseScenes(List<NccKeyInputScene> sceneList, string[] sceneLabelArray)
        {
            SourceCache<SceneLabelRowModel, int> datasource = new(s => s.Index);
            datasource.Connect().Sort(SortExpressionComparer<SceneLabelRowModel>.Ascending(s => s.Index)).Bind(out sceneRowModelCollection).Subscribe();
            int sceneindex = 0;
            foreach (NccKeyInputScene scene in sceneList)
            {
                // Incremented before use, so the first scene becomes row 1 and takes label slot 0.
                sceneindex++;
                List<NccKeyInputSceneItem> items = scene.SceneItems;
                List<SceneItemRowModel> siitems = new();
                foreach (NccKeyInputSceneItem item in items)
                {

                    // Scene items store a 1-based application index, and ElementAtOrDefault
                    // returns null for an index with no slot. The names then fall back to text
                    // built from the index or the group address.
                    CbusObservableApplication selectedApp = Applications.ElementAtOrDefault(item.ApplicationIndex - 1);
                    string appName = selectedApp?.SelectedApplicationName ?? $"App Index {item.ApplicationIndex}";
                    // The group name takes three lookups in a row: the slot's chosen application
                    // among its items, the group in that application's cache, and its Name. Any
                    // miss gives Group followed by the address.
                    string groupName = selectedApp?.ApplicationItemsSource.FirstOrDefault(x => x.Address == selectedApp.SelectedApplicationAddress)?.ObservableGroupsCache.Items.FirstOrDefault(x => x.Address == item.GroupAddress)?.Name ?? $"Group {item.GroupAddress}";
                    siitems.Add(new SceneItemRowModel(appName, groupName, item.ApplicationIndex, item.GroupAddress, item.Level, item.RampRate, item.IsEditable));
                }
                //check for   Re : manual conversion to allowed data flow type to string[]                
                datasource.AddOrUpdate(new SceneLabelRowModel(sceneindex, sceneLabelArray[sceneindex - 1], scene.IsEditable, scene.TriggerGroupAddress, scene.TriggerActionSelector, new ObservableCollectionExtended<SceneItemRowModel>(siitems)));
            }

            // Pads the list to eight rows. With three decoded scenes, rows 4 to 8 are added as
            // non-editable, with trigger group 255, action 0, no items and their own labels.
            while (sceneindex < 8)
            {
                sceneindex++;
                datasource.AddOrUpdate(new SceneLabelRowModel(sceneindex, sceneLabelArray[sceneindex - 1], false, 255, 0, new ObservableCollectionExtended<SceneItemRowModel>(new List<SceneItemRowModel>(0))));
            }

            // Lists the unit's slot applications that the network can resolve. Transform with
            // transformOnRefresh re-creates an entry when AutoRefresh reports a changed address or
            // name, and Bind keeps cbo_appset current for the scene editor.
            var cbo_appset = new DynamicData.Binding.ObservableCollectionExtended<Application>();
            applicationsPropertyChangeSet
                .AutoRefresh(source => source.SelectedApplicationAddress)
                .AutoRefresh(source => source.SelectedApplicationName)
                .Filter(source => source is not null && networkService.LookupApplication(NetworkAddress, source.SelectedApplicationAddress) is not null)
                .Transform(SelectedApplication, true)
                .WhereNotNull()
                .Bind(cbo_appset)
                .Subscribe();

            // The extra raise after the assignment tells listeners even if SetPropertyIfChanged
            // judged the new object equal to the old one.
            Scenes = new(this, networkObservable, sceneRowModelCollection, cbo_appset);
            this.RaisePropertyChanged(nameof(Scenes));
        }

        /// <summary>
        /// Used by the transform above. When the lookup fails, it returns a placeholder with the
        /// slot's address and an empty name rather than null.
        /// </summary>
        private Application SelectedApplication(CbusObservableApplication app)
        {
            Application initializedapp = networkService.LookupApplication(NetworkAddress, app.SelectedApplicationAddress);
            initializedapp ??= new Application
            {
                Address = app.SelectedApplicationAddress,
                Name = string.Empty,
            };

            return initializedapp;
        }

        /// <summary>
        /// Follows the same pattern as scenes: count, offsets and bucket must all be present. Four
        /// block labels come from custom attributes or their defaults, and eight sequence labels
        /// come from the SequenceStringsLabel attributes.
        /// </summary>
        private void InitialiseSequencesFromAttributes(IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes)
        {
            if (ppattributes.ContainsKey("SequenceCount") && ppattributes.ContainsKey("SequenceOffsets") && ppattributes.ContainsKey("SequenceBucket"))
            {
                int scenecount = ppattributes["SequenceCount"].ConvertToInteger(16);
                int[] sceneoffsets = ppattributes["SequenceOffsets"].ConvertHexaIntArrayToIntArray();
                int[] scenebucket = ppattributes["SequenceBucket"].ConvertHexaIntArrayToIntArray();
                // SequenceCount
                string[] sequenceblocklabeldisplay = new string[4];
                for (int indx = 0; indx < 4; indx++)
                {
                    string key = CBusConstants.KeyInputUnitSequenceLabelCustomPropertyKeys[indx];
                    sequenceblocklabeldisplay[indx] = customattributes.ContainsKey(key) ? customattributes[key] : CBusConstants.KeyInputUnitSequenceLabelCustomPropertyDefaultValues[indx];
                }
                // SequenceStringsLabel0
                string[] sequencelabeldisplay = new string[8];
                for (int indx = 0; indx < 8; indx++)
                {
                    string key = $"SequenceStringsLabel{indx}";
                    // An absent or empty label becomes the numbered blank placeholder: with no
                    // SequenceStringsLabel2, slot 2 shows 3 followed by the Blank text.
                    // SerialiseSequencesToAttributes turns that placeholder back into an empty
                    // string.
                    sequencelabeldisplay[indx] = ppattributes.ContainsKey(key) ? string.IsNullOrEmpty(ppattributes[key]) ? GetBlankLableNameForUI(indx + 1) : ppattributes[key] : GetBlankLableNameForUI(indx + 1);
                }
                var sequences = NccKeyInputSequenceMemoryMapper.InitialiseFromBucket(scenecount, sceneoffsets, scenebucket);
                // The labels and the decoded sequences go into the shared data source together.
                sequenceDataSource.Initialise(sequences, sequenceblocklabeldisplay, sequencelabeldisplay);
            }
        }

        /// <summary>
        /// Rebuilds all sixteen widgets from the stored types, then applies the on colour, off
        /// colour, restore level and each widget's specific property bucket. Short or absent
        /// attributes are logged and replaced by defaults, so after this call indexes 0 to 15 are
        /// always present in widgetSourceCache.
        /// </summary>
        private void InitialiseWidgetFromAttributes(IDictionary<string, string> ppattributes)
        {
            #region types 
            // first initialize the types, which create the entire nccKeyInputWidgets list of 16 widgets with its types
            if (ppattributes.ContainsKey("WidgetPropertiesWidgetType"))
            {
                int[] intarraywidgettypes = ppattributes["WidgetPropertiesWidgetType"].ConvertHexaIntArrayToIntArray();
                // Widgets are first built into an array and then added in a single AddOrUpdate.
                // That replaces every widget with the same WidgetIndex in one change.
                BaseNccKeyInputWidget[] widgets = new BaseNccKeyInputWidget[16];                
                for (int indx = 0; indx < 16; indx++)
                {
                    NccKeyInputWidgetType widgetType = NccKeyInputWidgetType.Unused;                    
                    // Positions beyond the stored array, and codes that TryParseFromInt rejects,
                    // both produce an Unused widget and an error log. For example, a stored array
                    // of 12 types leaves widgets 12 to 15 Unused.
                    if (intarraywidgettypes.Length > indx)
                    {
                        bool success = NccKeyInputWidgetTypeHelper.TryParseFromInt(intarraywidgettypes[indx], out widgetType);
                        if (!success) Log.Error($"{nameof(InitialiseWidgetFromAttributes)} unknown widget type: {intarraywidgettypes[indx]} fallback to unused");
                    }
                    else Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesWidgetType length: {intarraywidgettypes.Length} <= {indx} fallback to unused");
                    widgets[indx] = CreateNewNccWidgetInstance(indx, widgetType);
                }
                // adding
                widgetSourceCache.AddOrUpdate(widgets);
            }
            else
            {
                // Without any stored types, all sixteen widgets are created Unused.
                Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesWidgetType not found in ppattributes fallback to unused");
                BaseNccKeyInputWidget[] widgets = new BaseNccKeyInputWidget[16];
                for (int indx = 0; indx < 16; indx++)
                {
                    widgets[indx] = CreateNewNccWidgetInstance(indx, NccKeyInputWidgetType.Unused);
                }
                // adding
                widgetSourceCache.AddOrUpdate(widgets);
            }

            #endregion

            #region Widget indicator on color
            // ppattributes indicator on colour
            if (ppattributes.ContainsKey("WidgetPropertiesIndicatorOnColour"))
            {
                int[] intarray = ppattributes["WidgetPropertiesIndicatorOnColour"].ConvertHexaIntArrayToIntArray();
                for (int indx = 0; indx < 16; indx++)
                {
                    // Lookup(indx).Value cannot fail here, because the type step above created all
                    // sixteen indexes.
                    BaseNccKeyInputWidget widget = widgetSourceCache.Lookup(indx).Value;
                    // The on colour defaults to 1 for positions beyond a short stored array. Off
                    // colour and restore level below default to 0.
                    int stateon = 1;
                    if (intarray.Length > indx)
                    {
                        stateon = intarray[indx];
                    }
                    else
                    {
                        Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesIndicatorOnColour length: {intarray.Length} <= {indx} fallback to default");
                    }
                    widget.IndicatorOnColour = stateon;
                }
            }
            else
            {
                // Without the attribute, the widgets keep their current on colour.
                Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesIndicatorOnColour not found in ppattributes fallback to default");
            }

            if (ppattributes.ContainsKey("WidgetPropertiesIndicatorOffColour"))
            {
                int[] intarray = ppattributes["WidgetPropertiesIndicatorOffColour"].ConvertHexaIntArrayToIntArray();
                for (int indx = 0; indx < 16; indx++)
                {
                    BaseNccKeyInputWidget widget = widgetSourceCache.Lookup(indx).Value;
                    int stateoff = 0;
                    if (intarray.Length > indx)
                    {
                        stateoff = intarray[indx];
                    }
                    else
                    {
                        Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesIndicatorOffColour length: {intarray.Length} <= {indx} fallback to default");
                    }
                    widget.IndicatorOffColour = stateoff;
                }
            }
            else
            {
                Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetPropertiesIndicatorOffColour not found in ppattributes fallback to default");
            }
            #endregion

            #region Widget restored levels
            // ppattributes widget restore levels
            if (ppattributes.ContainsKey("WidgetRestoreLevels"))
            {
                int[] intarray = ppattributes["WidgetRestoreLevels"].ConvertHexaIntArrayToIntArray();
                for (int indx = 0; indx < 16; indx++)
                {
                    BaseNccKeyInputWidget widget = widgetSourceCache.Lookup(indx).Value;
                    int restorelevel = 0;
                    if (intarray.Length > indx)
                    {
                        restorelevel = intarray[indx];
                    }
                    else
                    {
                        Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetRestoreLevels length: {intarray.Length} <= {indx} fallback to default");
                    }
                    widget.RestoreLevel = restorelevel;
                }
            }
            else
            {
                Log.Error($"{nameof(InitialiseWidgetFromAttributes)} WidgetRestoreLevels not found in ppattributes fallback to default");
            }
            #endregion


            #region Widget specific property struct bucket
            // bucket struct for widget's specific property is upto 14 size long
            for (int indx = 0; indx < 16; indx++)
            {

                BaseNccKeyInputWidget widget = widgetSourceCache.Lookup(indx).Value;
                // Starts from the widget's own default bucket and replaces it only with a stored
                // array of exactly 14 values. Arrays of any other length are logged and ignored.
                int[] bucket = widget.InitialWidgetPropertyStructBucket;
                string key = $"WidgetPropertiesSpecificPropertyStructBucket{indx}";
                if (ppattributes.ContainsKey(key))
                {
                    int[] intarray = ppattributes[key].ConvertHexaIntArrayToIntArray();
                    if (intarray.Length == 14)
                    {
                        bucket = intarray;
                    }
                    else
                    {
                        Log.Error($"{nameof(InitialiseWidgetFromAttributes)} {key} length: {intarray.Length} <= {14} fallback to widget specific default");
                    }
                }
                else
                {
                    Log.Error($"{nameof(InitialiseWidgetFromAttributes)} {key} not found in ppattributes fallback to widget specific default");
                }
                // initialize widget custom properties from array of intergers
                widget.InitialiseFromBucket(bucket);
            }
            #endregion
        }

        /// <summary>
        /// Loads per-profile key data: each key has a 16-bit value saying which of the sixteen
        /// widgets it uses, plus one indicator widget index. Short attributes fall back to 0 for
        /// the assignment and 255 for the indicator.
        /// </summary>
        private void InitialiseKeysFromAttributes(IDictionary<string, string> ppattributes)
        {
            #region key profiles index array initialisation
            for (int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
            {
                string key = $"KeyToWidgetAssignmentBitmaskArrayProfile{profileindex}";
                if (ppattributes.ContainsKey(key))
                {
                    int[] intarray = ppattributes[key].ConvertHexaIntArrayToIntArray();
                    for (int keyindex = 0; keyindex < _supportedKeyCount; keyindex++)
                    {
                        int bitmask16 = 0;
                        // A key section exists for every key below _supportedKeyCount because the
                        // constructor created them.
                        NccKeyInputWidgetKeySection keysection = arrayKeySourceCache[profileindex].Lookup(keyindex).Value;
                        if (intarray.Length > keyindex)
                        {
                            bitmask16 = intarray[keyindex];
                        }
                        else
                        {
                            Log.Error($"{nameof(InitialiseKeysFromAttributes)} {key} length: {intarray.Length} <= {keyindex} fallback to default");
                        }
                        // ParseBitmask16 expands the value into sixteen flags. They are copied one
                        // by one into the existing WidgetAssignmentArray, which stays the same
                        // object, and then a change is raised for each key.
                        var array = BitmaskUtilities.ParseBitmask16(bitmask16);
                        for (int index = 0; index < 16; ++index)
                        {
                            keysection.WidgetAssignmentArray[index] = array[index];
                        }
                        keysection.RaisePropertyChanged(nameof(keysection.WidgetAssignmentArray));
                    }
                }
                else
                {
                    // Without the attribute, that profile's key assignments stay as they were.
                    Log.Error($"{nameof(InitialiseKeysFromAttributes)} {key} not found in ppattributes fallback to default");
                }
            }
            // Raised once, after all profiles have loaded, so the key editors rebuild a single
            // time.
            RaiseKeySectionChange();
            #endregion
            #region indicator profiles index initialisation
            for (int indx = 0; indx < _supportedProfileCount; indx++)
            {
                string key = $"IndicatorAssignmentProfile{indx}";
                if (ppattributes.ContainsKey(key))
                {
                    int[] intarray = ppattributes[key].ConvertHexaIntArrayToIntArray();
                    for (int keyindex = 0; keyindex < _supportedKeyCount; keyindex++)
                    {
                        int widgetindex = 255;
                        NccKeyInputWidgetKeySection keysection = arrayKeySourceCache[indx].Lookup(keyindex).Value;
                        if (intarray.Length > keyindex)
                        {
                            widgetindex = intarray[keyindex];
                        }
                        else
                        {
                            Log.Error($"{nameof(InitialiseKeysFromAttributes)} {key} length: {intarray.Length} <= {keyindex} fallback to default");
                        }
                        // Each key's indicator widget index is stored as loaded, or as 255 where
                        // the stored array is too short.
                        keysection.Indicator.IndicatorWidgetIndex = widgetindex;
                    }
                }
                else
                {
                    // Without the attribute, that profile's indicator indexes stay as they were.
                    Log.Error($"{nameof(InitialiseKeysFromAttributes)} {key} not found in ppattributes fallback to default");
                }
            }
            #endregion


        }
        #endregion
        #region private

        /// <summary>
        /// Convert the  hrs,min as int in to TimeSpan of hrs, min. (seconds=0)
        /// </summary>
        /// <param name="sensorStablizationDelayFromPpAttribute"></param>
        /// <returns></returns>
        private static TimeSpan ProcessPowerSensorStablizationDelayPpAttribute(string sensorStablizationDelayFromPpAttribute)
        {
            // The attribute holds total minutes: 127 gives hour part 2 and minute part 7, so the
            // result is 2:07:00. A total of 1440 minutes or more produces a TimeSpan of one day or
            // longer.
            int minuteTotal = sensorStablizationDelayFromPpAttribute.ConvertToInteger(16);
            int hourPart = minuteTotal / 60; // Get hour like int 2
            int minutePart = minuteTotal % 60; // Get minutes like int 7

            //TimeSpan without Seconds like hrs: 2, Min: 7
            return new TimeSpan(hourPart, minutePart, 0);
        }

        #endregion

        #region "override method which needs to use common methods"

        public override IDictionary<string, string> GetCustomAttributesForDeviceWithDefaultValues()
        {
            // Returns a new dictionary on each call, so callers can change it without affecting
            // the shared defaults.
            return new Dictionary<string, string>(CBusConstants.KeyInputUnitCustomProperties);
        }
        /// <summary>
        /// Writes every section back, starting from the base output. Sub-sections serialise into
        /// their own dictionaries, and UpdateRelevantAttributes copies only keys already present in
        /// this output, so a sub-section key the base did not emit is not saved.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);
            // When the base returns null pp attributes, a new dictionary is used; custom
            // attributes are handled the same way further down.
            ppattributes ??= new Dictionary<string, string>();
            
            ppattributes[nameof(Application)] = SerializeApplicationValues();
            // DeviceID and DeviceIDER share one value, so it is written once.
            ppattributes[nameof(DeviceID)] = DeviceID.ConvertToHexaDecimal();

            // Profile enable group
            ppattributes["ProfileEnableGroup"] = profileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["ProfileEnableGroupRestoreLevel"] = profileEnableGroupSection.RestoreProfileIndex.ConvertToHexaDecimal();
            // For profile enabling and disabling in pp
            NccKeyInputProfile[] profilelist = profileEnableGroupSection.ProfileList.ToArray();
            // ProfileList entries are read by position. ProfileList must therefore hold at least
            // _supportedProfileCount profiles in index order, and each mask is written as 1 or 0.
            for(int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
            {
                string isenabled = profilelist[profileindex].IsEnabled ? "1" : "0";                
                string key = $"ProfileUsedMaskProfile{profileindex}";
                ppattributes[key] = isenabled;
            }
            
            #region custom attsributes dictionary for holding data of sections

            customattributes ??= new Dictionary<string, string>();
            #endregion
            #region "Option Category"
            #region error reports and measurements section
            ppattributes["MeasurementRequestTriggerGroup"] = RequestTriggerGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            // The shared destination value is written as a path computed from NetworkAddress and
            // the destination.
            ppattributes["NetworkPathForErrorReportsAndMeasurements"] = NetworkPathSupport.GetDestinationNetworkPath(NetworkAddress, DestinationNetworkER);

            ppattributes["ErrorReportingEnableGroup"] = ModeControlGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["ErrorReportingEnableLevel"] = Mode.ConvertToHexaDecimal();
            // Saved even while Mode is 0, in which case it holds 0.
            ppattributes["ErrorReportingRegularReportInterval"] = RegularReportingInterval.ConvertToHexaDecimal();

            ppattributes["ErrorReportingTriggerGroup"] = TriggerGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["ErrorReportingResendActionSelector"] = ResendActionSelector.SelectedLevelAddress.ConvertToHexaDecimal();
            ppattributes["ErrorReportingAcknowledgeAllActionSelector"] = AcknowledgeAllActionSelector.SelectedLevelAddress.ConvertToHexaDecimal();
            // The signed offset is written through ConvertSbyteToHexaDecimal, matching the
            // ConvertToSbyte used on load.
            ppattributes[nameof(TemperatureOffset)] = TemperatureOffset.ConvertSbyteToHexaDecimal();

            // Process to convert TimeSpan to Minutes in Int for pp attributes
            ppattributes["TemperatureStabilisationDelay"] = ((int)SensorStabilizationDelay.SelectedTime.TotalMinutes).ConvertToHexaDecimal();
            #endregion
            #region Corridor linking section
            ppattributes["CorridorLinkingLinkGroup"] = LinkGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["CorridorLinkingCorridorGroup"] = CorridorGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["CorridorLinkingOfficeGroup"] = OfficeGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            // Stored 0-based: a CorridorLinkingAppIndex of 1 is written as 0.
            ppattributes["ControlGroupOptionsApplicationIndexForCorridorLinkingGroups"] = (CorridorLinkingAppIndex - 1).ConvertToHexaDecimal();
            // The (int) cast truncates, so a timer of 90.9 seconds would be saved as 90.
            ppattributes[nameof(CorridorTimer)] = ((int)CorridorTimer.TotalSeconds).ConvertToHexaDecimal();
            #endregion
            #region measurement side
            // Temperature etc section
            MeasurementTemperature.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_temperature, out IDictionary<string, string> pp_temperature, out _, out _);
            // Overwrites only keys already present in attributes and ppattributes; see
            // UpdateRelevantAttributes.
            UpdateRelevantAttributes(attributes, ppattributes, db_temperature, pp_temperature);


            MeasurementHumidity.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_humidity, out IDictionary<string, string> pp_humidity, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, db_humidity, pp_humidity);


            MeasurementTemperatureAlarms.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_tempalarm, out IDictionary<string, string> pp_tempalarm, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, db_tempalarm, pp_tempalarm);


            MeasurementHumidityAlarms.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_humidityalarms, out IDictionary<string, string> pp_humidityalarms, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, db_humidityalarms, pp_humidityalarms);
            #endregion
            #region sensor alarms section
            // Stored one less than AlarmAppIndex, the same shift used for the other slot indexes.
            ppattributes["ControlGroupOptionsApplicationIndexForSensorAlarmGroups"] = (AlarmAppIndex - 1).ConvertToHexaDecimal();
            #endregion
            #region indicator
            ppattributes[nameof(IndicatorActiveBrightnessControlGroup)] = IndicatorActiveBrightnessControlGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            ppattributes["IndicatorIdleBrightnessControlGroup"] = StandbyBrightnessControlGroup.SelectedGroupAddress.ConvertToHexaDecimal();
            // Converted back with PercentageToLevel, the opposite direction to the load step.
            ppattributes["IndicatorActiveBrightness"] = ActiveBrightness.PercentageToLevel().ConvertToHexaDecimal();
            ppattributes["IndicatorIdleBrightness"] = StandbyBrightness.PercentageToLevel().ConvertToHexaDecimal();
            ppattributes["ControlGroupOptionsApplicationIndexForIndicatorControlGroups"] = (IndicatorAppIndex - 1).ConvertToHexaDecimal();

            NightlightOptions.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_nightlightoptions, out IDictionary<string, string> pp_nightlightoptions, out IDictionary<string, string> pp_custom_nightlightoptions, out _);
            UpdateRelevantAttributes(attributes, ppattributes, db_nightlightoptions, pp_nightlightoptions);
            // Nightlight custom attributes also replace only keys already present in
            // customattributes, since overwriteMissingKey stays false.
            UpdateRelevantSubAttributes(customattributes, pp_custom_nightlightoptions);
            #endregion
            #endregion
            #region "scene category"
            // Scenes, sequences and custom functions are written from their models before widgets
            // and keys.
            SerialiseScenesToAttributes(ppattributes, customattributes);
            #endregion
            #region "sequence category"
            SerialiseSequencesToAttributes(ppattributes, customattributes);
            #endregion
            #region "custom function category"
            SerialiseCustomFunctionsToAttributes(ppattributes);
            #endregion
            #region "Widgets category"
            // Writes the widget lists and buckets for all sixteen indexes.
            SerialiseWidgetsToAttributes(ppattributes);
            #endregion
            #region "Keys category with one key and one profile"
            // Writes the key and indicator assignments for every profile, not only the displayed
            // one.
            SerialiseKeysToAttributes(ppattributes);
            #endregion  
            #region "Error reporting advanced"
            ErrorReportingAdvancedSection.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_errorreportingadvdb, out IDictionary<string, string> pp_errorreportingadvpp, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, db_errorreportingadvdb, pp_errorreportingadvpp);
            #endregion
            #region "Global Category - Adding at end, because need widget to provide atomic list to show and select from linked widget"
            GlobalSection.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> db_globals, out IDictionary<string, string> pp_globals, out _, out _);
            // The global section is merged last, after the widgets it refers to have been written.
            UpdateRelevantAttributes(attributes, ppattributes, db_globals, pp_globals);

            // Written in seconds, matching how IdleTimeout is read; any fraction is truncated.
            ppattributes["IdleTimeout"] = ((int)StandbyTimeout.TotalSeconds).ConvertToHexaDecimal();
            #region "widget config section feature enabled or not"
            // The flags of all profiles are written, not only the displayed one.
            ppattributes["FeatureEnableLinkedWidgets"] = arrayEnableLinkedWidgets.ConvertToHexaBoolArray();
            #endregion
            #endregion
        }
        /// <summary>
        /// Rebuilds the scene collection from the grid rows and packs it into count, offsets and
        /// bucket with SerialiseToBucket. It then writes the eight scene labels as custom
        /// attributes, with a slot that has no label falling back to its default.
        /// </summary>
        private void SerialiseScenesToAttributes(IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes)
        {
            (NccKeyInputSceneCollection sclcollection, string[] slabel) = GetUpdatedSceneCollection();
            (int pp_scenecount, int[] pp_scenearray, int[] pp_bucketarray) = NccKeyInputSceneMemoryMapper.SerialiseToBucket(sclcollection);
                                                                                                 // SceneCount
            ppattributes["SceneCount"] = pp_scenecount.ConvertToHexaDecimal();
                                                                                                 // SceneOffsets
            ppattributes["SceneOffsets"] = pp_scenearray.ConvertIntArrayToHexaIntArray();
                                                                                                 // SceneBucket
            ppattributes["SceneBucket"] = pp_bucketarray.ConvertIntArrayToHexaIntArray();

            // keys - KeyInputUnitSceneLabelCustomPropertyKeys - Scene1 .. Scene8
            // Blank - KeyInputUnitSceneLabelCustomPropertyDefaultValues - Scene 1 .. Scene 8
            for (int indx = 0; indx < 8; indx++)
            {
                string key = CBusConstants.KeyInputUnitSceneLabelCustomPropertyKeys[indx];
                customattributes[key] = slabel.ElementAtOrDefault(indx) ?? CBusConstants.KeyInputUnitSceneLabelCustomPropertyDefaultValues[indx];
            }

        }
        /// <summary>
        /// Mirrors InitialiseSequencesFromAttributes. Four block titles go to custom attributes,
        /// with defaults for absent ones, and eight sequence labels go to pp attributes.
        /// </summary>
        private void SerialiseSequencesToAttributes(IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes)
        {
            (NccKeyInputSequenceCollection sqlcollection, IEnumerable<string> labelblocktitles, IEnumerable<string> labelsequencetitles) = sequenceDataSource.Serialise();
            (int pp_count, int[] pp_array, int[] pp_bucketarray) = NccKeyInputSequenceMemoryMapper.SerialiseToBucket(sqlcollection);

            ppattributes["SequenceCount"] = pp_count.ConvertToHexaDecimal();
            ppattributes["SequenceOffsets"] = pp_array.ConvertIntArrayToHexaIntArray();
            ppattributes["SequenceBucket"] = pp_bucketarray.ConvertIntArrayToHexaIntArray();
             
            for(int indx = 0; indx<4; indx++)
            {
                string key = CBusConstants.KeyInputUnitSequenceLabelCustomPropertyKeys[indx];
                customattributes[key] = labelblocktitles.ElementAtOrDefault(indx) ?? CBusConstants.KeyInputUnitSequenceLabelCustomPropertyDefaultValues[indx];
            }
            for (int indx = 0; indx < 8; indx++)
            {
                var key = $"SequenceStringsLabel{indx}";
                // Empty labels and the blank placeholder are both saved as an empty string: if
                // slot 0 still shows 1 followed by the Blank text, it is written as empty.
                ppattributes[key] = string.IsNullOrEmpty(labelsequencetitles.ElementAtOrDefault(indx)) ? "" : 
                    (labelsequencetitles.ElementAtOrDefault(indx) == GetBlankLableNameForUI(indx + 1) ? "" : labelsequencetitles.ElementAtOrDefault(indx));
            }
        }
        /// <summary>
        /// Writes four values per section in the order the loader reads them: short press, short
        /// release, long press, long release.
        /// </summary>
        private void SerialiseCustomFunctionsToAttributes(IDictionary<string, string> ppattributes)
        {
            for (int index = 0; index < 4; index++)
            {
                string key = $"CustomKeyFunction{index}";
                NccKeyInputCustomFunctionEventsSection section = customFunctionEventCache.Lookup(index).Value;
                int[] values = new[] { (int)section.ShortPress, (int)section.ShortRelease, (int)section.LongPress, (int)section.LongRelease };
                ppattributes[key] = values.ConvertIntArrayToHexaIntArray();
            }
        }
        /// <summary>
        /// The four per-widget arrays follow the enumeration order of widgetSourceCache.Items. The
        /// sixteen bucket attributes instead look up each widget by index, so every index from 0 to
        /// 15 must exist in the cache.
        /// </summary>
        private void SerialiseWidgetsToAttributes(IDictionary<string, string> ppattributes)
        {
            {
                int[] widgettypearray = widgetSourceCache.Items.Select((x) => (int)x.ClassWidgetType).ToArray();
                ppattributes["WidgetPropertiesWidgetType"] = widgettypearray.ConvertIntArrayToHexaIntArray();

                int[] onarray = widgetSourceCache.Items.Select((x) => x.IndicatorOnColour).ToArray();
                ppattributes["WidgetPropertiesIndicatorOnColour"] = onarray.ConvertIntArrayToHexaIntArray();

                int[] offarray = widgetSourceCache.Items.Select((x) => x.IndicatorOffColour).ToArray();
                ppattributes["WidgetPropertiesIndicatorOffColour"] = offarray.ConvertIntArrayToHexaIntArray();

                int[] restorelevelarray = widgetSourceCache.Items.Select((x) => x.RestoreLevel).ToArray();
                ppattributes["WidgetRestoreLevels"] = restorelevelarray.ConvertIntArrayToHexaIntArray();

                for (int indx = 0; indx < 16; indx++)
                {
                    var widget = widgetSourceCache.Lookup(indx).Value;
                    var intarray = widget.SerialiseToBucket();
                    string key = $"WidgetPropertiesSpecificPropertyStructBucket{indx}";
                    ppattributes[key] = intarray.ConvertIntArrayToHexaIntArray();
                }
            }
        }
        /// <summary>
        /// Writes key assignments and indicator indexes per profile. Each attribute starts from
        /// eight defaults, overlays the values loaded at initialisation (InitialPpAttributes), then
        /// overwrites the first _supportedKeyCount slots from the model.
        /// </summary>
        private void SerialiseKeysToAttributes(IDictionary<string, string> ppattributes)
        {
            {
                #region keys per profile data serialised
                for (int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
                {
                    string key = $"KeyToWidgetAssignmentBitmaskArrayProfile{profileindex}";
                    // A unit with 6 keys writes new values into slots 0 to 5, while slots 6 and 7
                    // keep the earlier stored values, or 0 if there were none. Array.Copy throws
                    // if the earlier attribute holds more than eight values.
                    int[] values = new int[8];
                    Array.Fill(values, 0);
                    if (InitialPpAttributes.ContainsKey(key))
                    {
                        int[] oldValues = InitialPpAttributes[key].ConvertHexaIntArrayToIntArray();
                        System.Array.Copy(oldValues, values, oldValues.Length);
                    }
                    for (int keyindex = 0; keyindex < _supportedKeyCount; keyindex++)
                    {
                        NccKeyInputWidgetKeySection keysection = arrayKeySourceCache[profileindex].Lookup(keyindex).Value;
                        // ConvertToBitmask16 folds the sixteen flags back into one value per key.
                        int bitmask16 = keysection.WidgetAssignmentArray.ConvertToBitmask16();
                        values[keyindex] = bitmask16;
                    }
                    ppattributes[key] = values.ConvertIntArrayToHexaIntArray();
                }
                #endregion

                #region indicator per profile data serialised
                for (int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
                {
                    string key = $"IndicatorAssignmentProfile{profileindex}";
                    int[] values = new int[8];
                    // Indicator slots default to 255, the same fallback the loader uses.
                    Array.Fill(values, 255);
                    if (InitialPpAttributes.ContainsKey(key))
                    {
                        int[] oldValues = InitialPpAttributes[key].ConvertHexaIntArrayToIntArray();
                        System.Array.Copy(oldValues, values, oldValues.Length);
                    }
                    for (int keyindex = 0; keyindex < _supportedKeyCount; keyindex++)
                    {
                        NccKeyInputWidgetKeySection keysection = arrayKeySourceCache[profileindex].Lookup(keyindex).Value;
                        int intindicatorarrayindex = keysection.Indicator.IndicatorWidgetIndex;
                        values[keyindex] = intindicatorarrayindex;
                    }
                    ppattributes[key] = values.ConvertIntArrayToHexaIntArray();
                }
                #endregion                
            }
        }
        #endregion
        #region "Paste Handlers"
        /// <summary>
        /// Used by OnApplicationChange and OnApplicationIndexChanged to paste groups from the
        /// previous application.
        /// </summary>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }
        #endregion

        #region General property update


        #region "default get property behaviour overrider - Breakdown by category"
        /// <summary>
        /// Applies property-specific enable rules; any other name goes to the base class.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            // Names such as DisplayedProfile0 are folded into DisplayedProfile so that the alias
            // follows the same rules; the comparison ignores case.
            if (propertyname.StartsWith(nameof(DisplayedProfile), StringComparison.OrdinalIgnoreCase)) propertyname = nameof(DisplayedProfile);  // when ppname like fakedisplay are used in future
            switch (propertyname)
            {
                case nameof(RegularReportingInterval):
                    // Needs both a Mode above 0 and an assigned device id. With Mode 0 or DeviceID
                    // 255, the interval cannot be edited.
                    return Mode > 0 && DeviceID != 255;
                case nameof(RequestTriggerGroup):
                case nameof(DestinationNetwork):
                case nameof(ModeControlGroup):
                case nameof(Mode):
                case nameof(TriggerGroup):
                case nameof(DestinationNetworkER):
                    // These error reporting and measurement fields can be edited only while a
                    // device id other than 255 is assigned.
                    return DeviceID != 255;
                case nameof(DisplayedProfile):
                    // Profiles can be switched only once a profile enable group is chosen.
                    return profileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress != 255;

            }

            return base.GetPropertyEnabled(propertyname);
        }
        /// <summary>
        /// Every property listed here is shown with a drop-down, and GetStandardValuesForProperty
        /// supplies the values.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            if (propertyname.StartsWith(nameof(DisplayedProfile), StringComparison.OrdinalIgnoreCase)) propertyname = nameof(DisplayedProfile);  // when ppname like fakedisplay are used in future
            switch (propertyname)
            {
                case nameof(DeviceID):
                case nameof(DeviceIDER):
                case nameof(DestinationNetwork):
                case nameof(DestinationNetworkER):
                case nameof(Mode):
                case nameof(DisplayedProfile):
                case nameof(RegularReportingInterval):
                case nameof(CorridorTimer):
                case nameof(IndicatorAppIndex):
                case nameof(CorridorLinkingAppIndex):
                case nameof(AlarmAppIndex):
                case nameof(ActiveBrightness):
                case nameof(StandbyBrightness):
                case nameof(TemperatureOffset):
                    return true;
            }

            return base.GetPropertyHasStandardValues(propertyname);
        }
        /// <summary>
        /// Returns the option list for each property. Device id options are whichever collection is
        /// current at call time, since GetAvailableDeviceIdsAsync replaces it.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            if (propertyname.StartsWith(nameof(DisplayedProfile), StringComparison.OrdinalIgnoreCase)) propertyname = nameof(DisplayedProfile);  // when ppname like fakedisplay are used in future
            switch (propertyname)
            {
                case nameof(ActiveBrightness):
                    // Active choices are those at or above the standby value, and standby choices
                    // those at or below the active value. With standby 3 and active 7, active
                    // offers 3 and up and standby offers 0 to 7.
                    return activebrightnesslist.Where(x => x.SelectedValue >= StandbyBrightness);
                case nameof(StandbyBrightness):
                    return standbybrightnesslist.Where(x => x.SelectedValue <= ActiveBrightness);


                case nameof(DeviceID):
                case nameof(DeviceIDER):
                    return availabledeviceids;
                case nameof(DestinationNetwork):
                case nameof(DestinationNetworkER):
                    return connectednetworksbindable;
                case nameof(Mode):
                    return modes;
                case nameof(IndicatorAppIndex):
                case nameof(CorridorLinkingAppIndex):
                case nameof(AlarmAppIndex):
                    // All three application index properties share appNames, whose values are
                    // 1-based slot positions.
                    return appNames;
                case nameof(DisplayedProfile):

                    // Only the profiles the profile enable group section lets through are offered.
                    return profileEnableGroupSection.FilteredProfileList;
                case nameof(RegularReportingInterval):
                    return regularreportingintervals;
                case nameof(TemperatureOffset):
                    return temperatureOffsets;
            }

            return base.GetStandardValuesForProperty(propertyname);
        }
        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(ResendActionSelector):
                case nameof(AcknowledgeAllActionSelector):
                    // The two level selectors are shown only after a trigger group is chosen,
                    // since their levels come from that group.
                    return TriggerGroup.SelectedGroupAddress != 255;
            }

            return base.GetPropertyVisibility(propertyname);
        }
        #endregion

        #region status update

        public override void UpdateStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            // IsStatusUpdating is set while UpdateDeviceStatus runs and cleared after it returns.
            IsStatusUpdating = true;
            UpdateDeviceStatus(attributes, ppattributes, isInitialRequest);           
            IsStatusUpdating = false;
        }
        #endregion

        #region category sorting
        public override IEnumerable<string> GetSortedCategoryList()
        {
            // Fixes the order of categories in the grid; each nested category comes straight after
            // its parent.
            return new List<string>
            {
                PropertyEditorResources.CategoryApplication,
                PropertyEditorResources.CategoryKeys,
                PropertyEditorResources.CategoryIndicators,
                PropertyEditorResources.CategoryCorridorLinking,
                PropertyEditorResources.CategoryErrorReporting,
                PropertyEditorResources.CategoryMeasurement, PropertyEditorResources.CategoryTemperatureNestedInMeasurement, PropertyEditorResources.CategoryHumidityNestedInMeasurement, PropertyEditorResources.CategoryTemperatureAlarmsNestedInMeasurement, PropertyEditorResources.CategoryHumidityAlarmsNestedInMeasurement,
                PropertyEditorResources.CategoryGlobal, PropertyEditorResources.CategoryUnitParametersNestedInGlobal,
                PropertyEditorResources.CategoryUnitIdentification,
                PropertyEditorResources.CategoryStatus, PropertyEditorResources.DeviceStatus
            };
        }
        /// <summary>
        /// Expand and shrink the category default from clusure
        /// </summary>
        /// <param name="categoryname"></param>
        /// <returns></returns>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            // Category status should not expand default
            return categoryname == PropertyEditorResources.CategoryApplication || categoryname == PropertyEditorResources.CategoryKeys || categoryname == PropertyEditorResources.DeviceStatus;
        }
        #endregion
        #endregion

        #region "helpers"
        /// <summary>
        /// Turns the grid's scene rows back into an NccKeyInputSceneCollection in row order. Each
        /// row's Name goes into a parallel label array, so label slot n belongs to row n.
        /// </summary>
        public (NccKeyInputSceneCollection, string[]) GetUpdatedSceneCollection()
        {
            NccKeyInputSceneCollection collection = new();
            List<string> slabels = new();
            foreach (SceneLabelRowModel sceneLabelRow in SceneRowModelCollection)
            {
                NccKeyInputScene scene = new()
                {
                    IsEditable = sceneLabelRow.IsEditable,
                    TriggerGroupAddress = sceneLabelRow.GroupAddress,
                    TriggerActionSelector = sceneLabelRow.ActionSelected,
                    SceneItems = new List<NccKeyInputSceneItem>()
                };
                slabels.Add(sceneLabelRow.Name);

                foreach (SceneItemRowModel item in sceneLabelRow.SceneItems)
                {
                    NccKeyInputSceneItem sceneItem = new()
                    {
                        ApplicationIndex = item.AppIndex,
                        RampRate = item.RampRate,
                        IsEditable = item.SceneEditable,
                        GroupAddress = item.GroupAddress,
                        Level = item.Level
                    };
                    scene.SceneItems.Add(sceneItem);
                }
                collection.Scenes.Add(scene);
            }
            return (collection, slabels.ToArray());
        }
        /// <summary>
        /// Replaces the widget at currentIndex with a new instance of newWidgetType that keeps its
        /// common settings. Unless the new type is Lighting or Timer, Linked widgets pointing at it
        /// are first turned into Lighting widgets after the user confirms. keyIndex names a key of
        /// the displayed profile and is used to set up a new Linked widget.
        /// </summary>
        public void ChangeWidgetType(int currentIndex, NccKeyInputWidgetType newWidgetType, int keyIndex)
        {
            Log.Trace($"Entered {nameof(ChangeWidgetType)}");
            var widgetChangeCallerOptional = widgetSourceCache.Lookup(currentIndex);
            // Nothing changes when no widget has that index, or when the type is already the
            // requested one.
            if (!widgetChangeCallerOptional.HasValue)
            {
                Log.Warn($"{nameof(ChangeWidgetType)} Cannot change widget at index {currentIndex} as not assigned");
                Log.Trace($"Exited {nameof(ChangeWidgetType)}");
                return;
            }
            if (widgetChangeCallerOptional.Value.ClassWidgetType == newWidgetType)
            {
                Log.Warn($"{nameof(ChangeWidgetType)} Same widgetType {newWidgetType} at index {currentIndex} hence do nothing");
                Log.Trace($"Exited {nameof(ChangeWidgetType)}");
                return;
            }

            // A change to Lighting or Timer never prompts. Any other type prompts only if some
            // Linked widget has WidgetIndexSelected equal to currentIndex.
            bool hasLinkedWidget = newWidgetType is not (NccKeyInputWidgetType.Lighting or NccKeyInputWidgetType.Timer) && widgetSourceCache.Items.Any(x => x is NccKeyInputWidgetLinked linked && linked.WidgetIndexSelected == currentIndex);
            if (hasLinkedWidget)
            {
                DialogResult userChoiceToPursuePreviousTypeChange = dialogservice.ShowCustomDialog(Common.Confirmation, PropertyEditorResources.UpdateWidgetConfirmation, PropertyEditorResources.LinkedWidgetRemovalWarning, new[] { DialogButton.Ok, DialogButton.Cancel }, DialogButton.Cancel, DialogType.Information);
                // Cancel leaves every widget as it was and only refreshes the key views.
                if (userChoiceToPursuePreviousTypeChange.Reason == DialogReason.Cancel)
                {
                    // no action required, since PropertyEditor includes checks to prevent function clusters
                    RaiseKeySectionChange();
                    return;
                }

                var linkedWidgets = widgetSourceCache.Items.Where(x => x is NccKeyInputWidgetLinked linked && linked.WidgetIndexSelected == currentIndex);
                if (linkedWidgets.Any())
                {
                    foreach (var currentLinkedWidget in linkedWidgets)
                    {
                        // Each linked widget is replaced by a Lighting widget at the same index,
                        // which copies its common settings through InitializeFromWidget.
                        widgetSourceCache.AddOrUpdate(CreateNewNccWidgetInstanceAndCopyCommonFromOld(currentLinkedWidget.WidgetIndex, currentLinkedWidget, NccKeyInputWidgetType.Lighting));
                    }
                }

            }

            Log.Debug($"{nameof(ChangeWidgetType)} Changing widget at index {currentIndex} from {widgetChangeCallerOptional.Value.ClassWidgetType} to {newWidgetType}");
            // The replacement keeps the same index, so key assignments that refer to it stay in
            // place.
            widgetSourceCache.AddOrUpdate(CreateNewNccWidgetInstanceAndCopyCommonFromOld(currentIndex, widgetChangeCallerOptional.Value, newWidgetType));

            // Looked up again to get the newly created instance rather than the old one.
            widgetChangeCallerOptional = widgetSourceCache.Lookup(currentIndex);

            // When the new widget is Linked, the other widgets assigned to the same key are
            // checked. The first Lighting or Timer among them makes the linked widget update from
            // that key section, and the loop stops there.
            if (widgetChangeCallerOptional.HasValue && widgetChangeCallerOptional.Value is NccKeyInputWidgetLinked linkedWidget)
            {
                BitArray oneKeywidgets = KeySection[keyIndex].WidgetAssignmentArray;
                for (int index = 0; index < 16; ++index)
                {
                    if (index != currentIndex && oneKeywidgets[index]) // this keylEVEL/3rd or 4th panel widgets
                    {
                        if (widgetSourceCache.Items.Any(x => x.WidgetIndex == index && (x.ClassWidgetType == NccKeyInputWidgetType.Lighting || x.ClassWidgetType == NccKeyInputWidgetType.Timer)))
                        { // if any of those is lighting or timer widget
                            linkedWidget.UpdateWidget(KeySection[keyIndex]);
                            break;
                        }
                    }
                }
            }

            // cleanup saved functions on the keys of the displayed profile for the desired widget index
            foreach (var key in KeySection)
            {
                // Runs only for the keys of the displayed profile; keys of other profiles are not
                // cleaned here.
                key.CleanupLinkedWidgetsIfControlWidgetChange(currentIndex, newWidgetType);
            }

            // Refreshes the key views once all replacements and cleanups are done.
            RaiseKeySectionChange();
            Log.Trace($"Exited {nameof(ChangeWidgetType)}");
        }
        /// <summary>
        /// On key pairedKeyIndex of the displayed profile, finds the first assigned widget that is
        /// neither selectedWidgetIndex nor Linked and returns it from the cache. Returns null when
        /// the key or such a widget is absent.
        /// </summary>
        public BaseNccKeyInputWidget GetComplementaryWidget(int pairedKeyIndex, int selectedWidgetIndex)
        {
            NccKeyInputWidgetKeySection foundAssignment = KeySection.FirstOrDefault(x => x.KeyIndex == pairedKeyIndex);
            NccKeyInputWidgetIndexTypeSection? foundWidgetAssignment = foundAssignment?.WidgetsCollection.FirstOrDefault(x => x.WidgetIndexSelected != selectedWidgetIndex && x.Widget.ClassWidgetType != NccKeyInputWidgetType.Linked);
            return foundWidgetAssignment is not null
                ? widgetSourceCache.Lookup(foundWidgetAssignment.WidgetIndexSelected).Value
                : null;
        }
        public void UpdateWidgetFunction(int updatedWidgetIndex, NccKeyInputWidgetCustomFunctionType func)
        {
            // While the flag is set, ShouldEvaluateComplementary reports false for the function
            // changes applied below.
            IsWidgetFunctionSyncing = true;
            // Collects the keys of the displayed profile whose widget list includes
            // updatedWidgetIndex. The query is lazy and runs during the loop.
            var relevantKeyIndexes = KeySection
                .Where(x => x.WidgetsCollection.Select(x => x.WidgetIndexSelected)
                    .Contains(updatedWidgetIndex))
                .Select(x => x.KeyIndex);
            foreach (int keyIndex in relevantKeyIndexes)
            {
                ChangeKeyWidgetFunctionType(keyIndex, updatedWidgetIndex, func);
            }

            IsWidgetFunctionSyncing = false;
        }
        /// <summary>
        /// Sets KeyFunctionProxy on the assignment of widgetIndex on key keyIndex of the displayed
        /// profile; an absent key or assignment is ignored.
        /// </summary>
        public void ChangeKeyWidgetFunctionType(int keyIndex, int widgetIndex, NccKeyInputWidgetCustomFunctionType keyFunc)
        {
            NccKeyInputWidgetKeySection? foundKeyAssignment = KeySection.FirstOrDefault(x => x.KeyIndex == keyIndex);
            if (foundKeyAssignment is not null)
            {
                NccKeyInputWidgetIndexTypeSection? foundWidgetAssignment = foundKeyAssignment?.WidgetsCollection.FirstOrDefault(x => x.WidgetIndexSelected == widgetIndex);
                if (foundWidgetAssignment is not null)
                {
                    foundWidgetAssignment.KeyFunctionProxy = keyFunc;
                }
            }
        }
        /// <summary>
        /// Maps each widget type to its class and the shared sources that class needs; unknown
        /// values become Unused. Scene widgets get Scenes as it is at this moment, so scene loading
        /// must come first for them to see the current scenes.
        /// </summary>
        private BaseNccKeyInputWidget CreateNewNccWidgetInstance(int index, NccKeyInputWidgetType newWidgetType)
        {
            return newWidgetType switch
            {
                NccKeyInputWidgetType.Lighting => new NccKeyInputWidgetLighting(index, this, applicationsPropertyChangeSet, networkObservable, customFunctionEventSectionCollection),
                NccKeyInputWidgetType.Timer => new NccKeyInputWidgetTimer(index, this, applicationsPropertyChangeSet, networkObservable),
                NccKeyInputWidgetType.ShutterRelay => new NccKeyInputWidgetShutterRelay(index, this, applicationsPropertyChangeSet, networkObservable),
                NccKeyInputWidgetType.Enable => new NccKeyInputWidgetEnable(index, this, networkObservable),
                NccKeyInputWidgetType.FanCycle => new NccKeyInputWidgetFanCycle(index, this, applicationsPropertyChangeSet, networkObservable),
                NccKeyInputWidgetType.Scene => new NccKeyInputWidgetScene(index, this, Scenes, networkObservable),
                NccKeyInputWidgetType.Sequence => new NccKeyInputWidgetSequence(index, this, sequenceDataSource, networkObservable, applicationsPropertyChangeSet),
                NccKeyInputWidgetType.MultiToggle => new NccKeyInputWidgetMultiToggle(index, this, applicationsPropertyChangeSet, networkObservable, customFunctionEventSectionCollection),
                NccKeyInputWidgetType.Audio => new NccKeyInputWidgetAudio(index, this),
                NccKeyInputWidgetType.Linked => new NccKeyInputWidgetLinked(index, this, widgetSourceCache.AsObservableCache(), applicationsPropertyChangeSet, networkObservable),
                NccKeyInputWidgetType.Unused => new NccKeyInputWidgetUnused(index, this),
                _ => new NccKeyInputWidgetUnused(index, this),
            };
        }
        /// <summary>
        /// The new widget copies common settings from the old one through InitializeFromWidget. A
        /// null old widget gives a fresh default widget.
        /// </summary>
        private BaseNccKeyInputWidget CreateNewNccWidgetInstanceAndCopyCommonFromOld(int index, BaseNccKeyInputWidget oldWidget, NccKeyInputWidgetType newWidgetType)
        {
            BaseNccKeyInputWidget newWidget = CreateNewNccWidgetInstance(index, newWidgetType);
            if (oldWidget is not null)
            {
                newWidget.InitializeFromWidget(oldWidget);
            }
            return newWidget;
        }
        /// <summary>
        /// Observable.Start runs the action on the dispatcher without needing a subscriber, so
        /// discarding its result is enough. The event and the change both report the displayed
        /// profile's KeySection at the moment the action runs.
        /// </summary>
        public void RaiseKeySectionChange()
        {
            _ = Observable.Start(() =>
            {
                KeySectionRefreshTriggered?.Invoke(KeySection);
                this.RaisePropertyChanged(nameof(KeySection));
            }, schedulerService.Dispatcher);
        }
        /// <summary>
        /// Works like RaiseKeySectionChange, but first raises a WidgetAssignmentArray change on
        /// each key of the displayed profile so views bound to the flags refresh.
        /// </summary>
        public void RefreshKeyWidgetAssignements()
        {
            _ = Observable.Start(() =>
            {
                foreach (NccKeyInputWidgetKeySection ks in KeySection)
                {
                    ks.RaisePropertyChanged(nameof(ks.WidgetAssignmentArray));
                }
                KeySectionRefreshTriggered?.Invoke(KeySection);
                this.RaisePropertyChanged(nameof(KeySection));
            }, schedulerService.Dispatcher);
        }
        // this is used when the second widget selection combo box is rendered in the UI it will check if the widgets state are being used on the other info
        // there is no info being used as in old menupan ui where we checked if lighting and revert to linking and vice versa
        public bool IsWidgetConfiguredInAnyProfileKeys(int widgetIndex, int currentKeyIndex)
        {
            // profile index  
            for (int profileindex = 0; profileindex < _supportedProfileCount; profileindex++)
            {
                // Returns true when any key in any profile uses widgetIndex, not counting the
                // current key of the displayed profile. A widget used only by key 2 of profile 0
                // gives false for key 2 while profile 0 is displayed, and true while profile 1 is
                // displayed.
                if (arrayKeySectionCollection[profileindex].Any(x => x.WidgetAssignmentArray[widgetIndex] && !(x.KeyIndex == currentKeyIndex && DisplayedProfile == profileindex)))
                {
                    return true;
                }
            }
            return false;
        }
        public void RaiseIsModified()
        {
            _ = Observable.Start(() =>
            {
                // Marks the unit as modified on the dispatcher rather than on the calling thread.
                SetIsModified();
            }, schedulerService.Dispatcher);
        }
        // not initializing or not cancelling or not ncc function syncing
        public bool ShouldEvaluateComplementary() => !IsInitialising && !IsCancel && !IsWidgetFunctionSyncing;
        #endregion

        /// <summary>
        /// Builds a new option list: ids 0 to 254, except those the device service reports as in
        /// use, while the unit's own DeviceID stays listed; 255 labelled Not Assigned goes first.
        /// Reported ids 3 and 7 with DeviceID 7 give 255, 0, 1, 2, 4, 5, 6, 7, 8 and so on, and a
        /// null response excludes nothing.
        /// </summary>
        private async Task GetAvailableDeviceIdsAsync()
        {
            availabledeviceids = new();

            var response = await deviceservice.GetAllDevicesIDAsync(NetworkAddress);

            for (int indx = 0; indx < 255; indx++)
            {
                if (DeviceID != indx && response is not null && response.Any(x => x == indx)) continue;
                availabledeviceids.Add(new KeyValueSelectionPair { SelectedValue = indx, DisplayValue = $"{indx}" });
            }
            availabledeviceids.Insert(0, new KeyValueSelectionPair { SelectedValue = 255, DisplayValue = "<Not Assigned>" });
        }
        private void InitializeStandardValues()
        {
            // Called once, from the constructor; reachable networks are refreshed later by the
            // NetworkAddress subscription.
            NetworkPathSupport.UpdateGetReachableNetworks(NetworkAddress);
            UpdateModes();
            UpdateRegularReportingIntervals();
            UpdateOffsets();
        }
        private void UpdateAppNames()
        {
            // Entry values are slot positions counted over every slot, unused ones included. Slots
            // with addresses 10, 255 and 20 therefore give entries with values 1 and 3.
            appNames.Clear();
            int index = 1;
            foreach (CbusObservableApplication app in Applications)
            {
                if (app.SelectedApplicationAddress != 255)
                {
                    appNames.Add(new KeyValueSelectionPair { SelectedValue = index, DisplayValue = app.SelectedApplicationName });
                }

                index++;
            }
            UpdateGroupOptions();
        }
        /// <summary> Control group selected property has no default options collection for dropdowns - it is inline populated when app change event is fired </summary>
        private void UpdateGroupOptions()
        {
            // Announces the three index properties again so the grid reloads them against the
            // rebuilt appNames.
            this.RaisePropertyChanged(nameof(IndicatorAppIndex));
            this.RaisePropertyChanged(nameof(CorridorLinkingAppIndex));
            this.RaisePropertyChanged(nameof(AlarmAppIndex));
        }
        private void UpdateModes()
        {
            // setting profile mode combobox standard values
            modes.Clear();
            // Mode values 0 to 4, each with its resource label.
            modes.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditorResources.ErrorReporting_Mode_TriggerOnly });
            modes.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = PropertyEditorResources.ErrorReporting_Mode_MostRecentOnly });
            modes.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = PropertyEditorResources.ErrorReporting_Mode_MostRecentAndSever });
            modes.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = PropertyEditorResources.ErrorReporting_Mode_MinErrorMostRecent });
            modes.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = PropertyEditorResources.ErrorReporting_Mode_MinErrorMostRecentMostSevere });
        }
        /// <summary> Collecton of options to update Regular Reporting Interval Property </summary>
        private void UpdateRegularReportingIntervals()
        {
            regularreportingintervals.Clear();
            // Each value is a multiple of 15 minutes, as its label shows: 4 is 60 minutes and 192
            // is 48 hours. The value 0 means no regular reports.
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditorResources.ErrorReporting_NoRegularReports });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "15 " + PropertyEditorResources.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "30 " + PropertyEditorResources.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "60 " + PropertyEditorResources.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 8, DisplayValue = "2 " + PropertyEditorResources.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 16, DisplayValue = "4 " + PropertyEditorResources.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 48, DisplayValue = "12 " + PropertyEditorResources.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 96, DisplayValue = "24 " + PropertyEditorResources.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair { SelectedValue = 192, DisplayValue = "48 " + PropertyEditorResources.hours });
        }
        private void UpdateRegularReportingInterval()
        {
            // Only Mode 0 forces the interval; other modes keep whatever interval was chosen.
            if (Mode == 0)
            {
                RegularReportingInterval = 0;
            }
        }
        private void UpdateOffsets()
        {
            temperatureOffsets.Clear();
            // Steps from -125 to 125 are shown as the step times 0.2 with one decimal: -125 shows
            // -25.0 ℃, 1 shows 0.2 ℃, and 0 shows the None label.
            for (sbyte index = -125; index < 0; index++)
            {
                temperatureOffsets.Add(new SbyteKeyValueSelectionPair() { SelectedValue = index, DisplayValue = (index * 0.2).ToString("N1")+" ℃" });
            }
            temperatureOffsets.Add(new SbyteKeyValueSelectionPair() { SelectedValue = 0, DisplayValue = PropertyEditorResources.None });
            for (sbyte index = 1; index <= 125; index++)
            {
                temperatureOffsets.Add(new SbyteKeyValueSelectionPair() { SelectedValue = index, DisplayValue = (index * 0.2).ToString("N1") + " ℃" });
            }
        }
        /// <summary>
        /// Names each profile after the level with the same index in the profile enable group,
        /// loading the group's levels first if none are cached. With no group selected, or for an
        /// index with no level, the default name for that index is used; if the group cannot be
        /// found, names stay unchanged.
        /// </summary>
        internal async Task UpdateProfileNames()
        {
            Log.Trace("Entered");
            try
            {
                CbusObservableGroup enablegroup = profileEnableGroupSection.ProfileEnableGroup;
                if (enablegroup.SelectedGroupAddress != 255)
                {
                    Group group = networkService.LookupGroup(enablegroup.NetworkAddress, enablegroup.ApplicationAddress, enablegroup.SelectedGroupAddress);
                    if (group is not null)
                    {
                        if (group.ObservableLevelsCache.Count is 0)
                        {
                            await networkService.LoadLevelsForGroupAsync(enablegroup.NetworkAddress, enablegroup.ApplicationAddress, enablegroup.SelectedGroupAddress);
                        }
                        for (int index = 0; index < _supportedProfileCount; index++)
                        {
                            Optional<Level> foundlevel = group.ObservableLevelsCache.Lookup(index);
                            Optional<NccKeyInputProfile> foundprofile = profileCache.Lookup(index);
                            // A profile index without a matching level gets the default name for
                            // that index.
                            foundprofile.Value.Name = foundlevel.HasValue ? foundlevel.Value.Name : CBusConstants.KeyInputUnitProfileNameDefaultValues[index];
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < _supportedProfileCount; index++)
                    {
                        Optional<NccKeyInputProfile> foundprofile = profileCache.Lookup(index);
                        foundprofile.Value.Name = CBusConstants.KeyInputUnitProfileNameDefaultValues[index];
                    }
                }
                // Runs after the names are updated, also when the group could not be found.
                UpdateSelectedDisplayProfile();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any exception is logged and shown in an error dialog on the dispatcher; the
                // method itself does not rethrow.
                _ = await Observable.Start(async () => await dialogService.ShowErrorDialogAsync(PropertyEditorResources.KeyInputUnit_EditProfilesWindow_Error_FailedLoad, ex.Message), schedulerService.Dispatcher);
            }
            finally { Log.Trace("Exited"); }
        }
        private void UpdateSelectedDisplayProfile()
        {
            CbusObservableGroup enablegroup = profileEnableGroupSection.ProfileEnableGroup;
            // With an enable group, a disabled displayed profile goes back to 0; without one, any
            // profile other than 0 goes back to 0. Both properties are announced again in every
            // case so both grid rows refresh.
            if (enablegroup.SelectedGroupAddress != 255 && !profileCache.Lookup(DisplayedProfile).Value.IsEnabled)
            {
                DisplayedProfile = 0;
            }
            else if (enablegroup.SelectedGroupAddress == 255 && DisplayedProfile != 0)
            {
                DisplayedProfile = 0;
            }
            this.RaisePropertyChanged(nameof(DisplayedProfile));
            this.RaisePropertyChanged(nameof(DisplayedProfile0));

        }
        /// <summary>
        /// Application change for index and address, meant to update control dropdowns for options.
        /// via missing helper.
        /// </summary>
        /// <param name="previousapplication"></param>
        /// <param name="applicationAddress"></param>
        /// <param name="applicationIndex"></param>
        private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
        {
            // Handles a change of one application slot. It gathers every group whose category or
            // widget uses that slot, checks which selected addresses exist in the new application,
            // and asks the user before creating or pasting the rest. The method is async void, so
            // exceptions inside the try are caught below and shown in a dialog.
            bool isApplicationSetToUnused = applicationAddress == 255;

            if (isApplicationSetToUnused)
            {
                // When the slot becomes unused (255), the address of the first selected
                // application is used instead. The captured value is read right after Subscribe,
                // so only an emission during Subscribe is picked up; otherwise address 0 is looked
                // up.
                int selectedApp1Address = 0;
                _ = SelectedApplicationsObservable
                        .Select(apps => apps.Item1)
                        .Subscribe(value => { selectedApp1Address = value; });
                applicationAddress = selectedApp1Address;
            }

            var application = networkService.LookupApplication(NetworkAddress, applicationAddress);

            try
            {
                // An unresolvable application ends the handler with a warning and leaves every
                // group unchanged.
                if (application is null)
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                    return;
                }

                // Groups are loaded into the cache only when CanLoadGroups allows it, so the
                // checks below see them.
                if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                {
                    await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                }

                // Keeps separate lists for device-level groups and widget groups, plus the
                // selected addresses they hold. Groups set to 255 are listed but add no address.
                var groupsWithSelectedApplication = new List<BaseGroupVM>();
                var groupsWidgetWithSelectedApplication = new List<BaseAppGroupVM>();
                var selectedGroupsFromChangedApplication = new List<int>();
                // Each category is compared with the changed 1-based slot, so a slot shared by
                // several categories collects all their groups.
                if (IndicatorAppIndex == applicationIndex)
                {
                    GetGroupWithSelectedAppAndSelectedGroup(IndicatorActiveBrightnessControlGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(StandbyBrightnessControlGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(NightlightOptions.NightlightColourControlGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    // Every dynamic nightlight colour group is treated like the other indicator
                    // groups.
                    var dynamicColorGroups = nightlightColoursDataSource.DynamicColors.Select(d => d.ModelProvider.PropertyModelValue);
                    foreach (var group in dynamicColorGroups)
                    {
                        GetGroupWithSelectedAppAndSelectedGroup(group,
                            groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    }
                }
                if (CorridorLinkingAppIndex == applicationIndex)
                {
                    GetGroupWithSelectedAppAndSelectedGroup(LinkGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(CorridorGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(OfficeGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                }
                if (AlarmAppIndex == applicationIndex)
                {
                    GetGroupWithSelectedAppAndSelectedGroup(
                        MeasurementTemperatureAlarms.HighTemperatureAlarmGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(
                        MeasurementTemperatureAlarms.LowTemperatureAlarmGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(
                        MeasurementHumidityAlarms.HighHumidityAlarmGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                    GetGroupWithSelectedAppAndSelectedGroup(
                        MeasurementHumidityAlarms.LowHumidityAlarmGroup,
                        groupsWithSelectedApplication, selectedGroupsFromChangedApplication);
                }
                // Widgets with a group setting are included when their group's ApplicationIndex is
                // the changed slot.
                foreach (var widget in widgetSourceCache.Items)
                {
                    if (widget is IGroupWidgetProperty widgetGroup
                        && widgetGroup.Group.ApplicationIndex == applicationIndex)
                    {
                        GetGroupWithSelectedAppAndSelectedWidgetGroup(widgetGroup.Group,
                                            groupsWidgetWithSelectedApplication, selectedGroupsFromChangedApplication);
                    }
                }
                
                // With no group selected at all there is nothing to carry over. For an unused slot
                // the indexes are reset to 1 and listeners are notified.
                if (!selectedGroupsFromChangedApplication.Any())
                {
                    // Reset control groups to unassigned and unused to ensure a consistent state
                    ApplicationSetToUnusedResetWidgetGroups(isApplicationSetToUnused, groupsWidgetWithSelectedApplication);
                    ApplicationSetToUnusedResetGroups(isApplicationSetToUnused, groupsWithSelectedApplication);
                    return;
                }

                var groupsInCurrentSelectedApplication = await networkService
                    .GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);

                // Lists the selected addresses the new application does not have; Distinct removes
                // addresses chosen by several groups.
                var missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).Distinct();
                // When every selected address exists in the new application, no prompt is needed.
                if (!missingGroups.Any())
                {
                    // Reset control groups to unassigned and unused to ensure a consistent state
                    ApplicationSetToUnusedResetWidgetGroups(isApplicationSetToUnused, groupsWidgetWithSelectedApplication);
                    ApplicationSetToUnusedResetGroups(isApplicationSetToUnused, groupsWithSelectedApplication);
                    return;
                }

                // If the slot had no application before, nothing is prompted or copied.
                if (previousapplication is null || previousapplication == 255)
                    return;

                bool usersChoice = await IsUserWillingToCreateGroup(application.Name).ConfigureAwait(true);

                // Declining clears only groups whose address is absent in the new application,
                // setting them to 255. For an unused slot, the category index, or the widget
                // group's index on the changed slot, goes back to 1.
                if (!usersChoice)
                {                    
                    foreach (var group in groupsWithSelectedApplication)
                    {
                        if (!missingGroups.Contains(group.SelectedGroupAddress))
                            continue;
                        group.SelectedGroupAddress = 255;
                        if (isApplicationSetToUnused)
                        {
                            ResetGroupAppIndex(group);
                        }
                    }
                    foreach (var WidGetgroup in groupsWidgetWithSelectedApplication)
                    {
                        if (!missingGroups.Contains(WidGetgroup.SelectedGroupAddress))
                            continue;
                        WidGetgroup.SelectedGroupAddress = 255;
                        if (isApplicationSetToUnused)
                        {
                            if (WidGetgroup.ApplicationIndex == applicationIndex)
                                WidGetgroup.ApplicationIndex = 1;
                        }                         
                    }
                    return;
                }

                // User should be able to replace the previous application with own app, if that app is in use
                if (networkService.LookupApplication(NetworkAddress, previousapplication.Value) is null)
                {
                    // If the previous application no longer resolves, groups are created fresh at
                    // the absent addresses. Otherwise they are pasted from the previous
                    // application.
                    await missingHelper.TryCreateGroups(new Dictionary<int, IEnumerable<int>>
                    {
                        { applicationAddress, missingGroups }
                    });
                }
                else
                {
                    var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, Convert.ToInt32(previousapplication), missingGroups.ToList()));
                    // The paste is given Range(0, 254) as its address range.
                    Range range = new Range(0, 254);
                    await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, applicationAddress, range, pastedata).ConfigureAwait(true);
                }
                // Check any groups are still missing via the observbale. 
                groupsInCurrentSelectedApplication = await networkService
                    .GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);

                // Checked again after creation or paste to find the addresses that are still
                // absent.
                missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));

                //Resetting Control Group and Widget Control Group and ApplicationIndex To unused property When Application Is changed To Unused. 
                //Here checking selectedgroups is absent in LookupGroup

                foreach (var group in groupsWithSelectedApplication)
                {
                    if (isApplicationSetToUnused)
                    {
                        ResetGroupAppIndex(group);
                    }
                    // The notification raised here is for the name SelectedGroupAddress on this
                    // device, not on the group.
                    if (!missingGroups.Contains(group.SelectedGroupAddress))
                    {
                        // Notify the observable, bit hacky as no functional relation enablers 
                        this.RaisePropertyChanged(nameof(BaseGroupVM.SelectedGroupAddress));
                    }
                    // Any group whose address is not in the new application's group cache is
                    // cleared to 255, whether or not creation succeeded.
                    if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(group.SelectedGroupAddress)))
                        group.SelectedGroupAddress = 255;
                }
                foreach (var widgetGroup in groupsWidgetWithSelectedApplication)
                {
                    if (isApplicationSetToUnused)
                    {
                        // When the slot became unused, widget groups on it move to slot 1.
                        if (widgetGroup.ApplicationIndex == applicationIndex)
                            widgetGroup.ApplicationIndex = 1;
                    }
                    if (!missingGroups.Contains(widgetGroup.SelectedGroupAddress))
                    {
                        // Notify the observable, bit hacky as no functional relation enablers 
                        widgetGroup.RaisePropertyChanged(nameof(BaseAppGroupVM.SelectedGroupAddress));
                    }
                    // Widget groups are cleared to 255 by the same cache check as device-level
                    // groups.
                    if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(widgetGroup.SelectedGroupAddress)))
                        widgetGroup.SelectedGroupAddress = 255;
                }                
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Errors from loading, querying or pasting end here with a log entry and a dialog.
                await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
            }
        }
        /// <summary>
        /// Used when nothing has to be copied. For an unused slot each group's category index is
        /// reset, and a SelectedGroupAddress change is raised on this device once per group.
        /// </summary>
        private void ApplicationSetToUnusedResetGroups(bool isApplicationSetToUnused, List<BaseGroupVM> groupsWithSelectedApplication)
        {
            foreach (var group in groupsWithSelectedApplication)
             {
                if (isApplicationSetToUnused)
                {
                    ResetGroupAppIndex(group);
                }
                this.RaisePropertyChanged(nameof(BaseGroupVM.SelectedGroupAddress));
            }
        }
        /// <summary>
        /// Acts only for an unused slot: every collected widget group moves to application index 1
        /// and announces SelectedGroupAddress. Otherwise it does nothing.
        /// </summary>
        private void ApplicationSetToUnusedResetWidgetGroups(bool isApplicationSetToUnused,List<BaseAppGroupVM> groupsWithSelectedApplication)
        {
            foreach (var group in groupsWithSelectedApplication)
            {
                if (isApplicationSetToUnused)
                {
                    group.ApplicationIndex = 1;
                    group.RaisePropertyChanged(nameof(BaseAppGroupVM.SelectedGroupAddress));
                }
            }
        }
        /// <summary>
        /// Resets to 1 every category index whose groups share this group's application address.
        /// One group can reset several categories if they use the same application.
        /// </summary>
        private void ResetGroupAppIndex(BaseGroupVM group)
        {
            if (group.ApplicationAddress == IndicatorActiveBrightnessControlGroup.ApplicationAddress
                    || group.ApplicationAddress == StandbyBrightnessControlGroup.ApplicationAddress
                    || group.ApplicationAddress == NightlightOptions.NightlightColourControlGroup.ApplicationAddress)
            {
                IndicatorAppIndex = 1;
            }
            if (group.ApplicationAddress == LinkGroup.ApplicationAddress
                    || group.ApplicationAddress == CorridorGroup.ApplicationAddress
                    || group.ApplicationAddress == OfficeGroup.ApplicationAddress)
            {
                CorridorLinkingAppIndex = 1;
            }
            if (group.ApplicationAddress == MeasurementTemperatureAlarms.HighTemperatureAlarmGroup.ApplicationAddress
                        || group.ApplicationAddress == MeasurementTemperatureAlarms.LowTemperatureAlarmGroup.ApplicationAddress
                        || group.ApplicationAddress == MeasurementHumidityAlarms.HighHumidityAlarmGroup.ApplicationAddress
                        || group.ApplicationAddress == MeasurementHumidityAlarms.LowHumidityAlarmGroup.ApplicationAddress)
            {
                AlarmAppIndex = 1;
            }
        }

        /// <summary>
        /// Adds the group to the list, and adds its address only when a group is selected (not
        /// 255); duplicate addresses are kept.
        /// </summary>
        private void GetGroupWithSelectedAppAndSelectedGroup(BaseGroupVM group, List<BaseGroupVM> groupsWithSelectedApplication, List<int> selectedGroupsFromChangedApplication)
        {
            groupsWithSelectedApplication.Add(group);
            if (group.SelectedGroupAddress != 255)
            {
                selectedGroupsFromChangedApplication.Add(group.SelectedGroupAddress);
            }
        }

        /// <summary>
        /// Does the same for widget groups.
        /// </summary>
        private void GetGroupWithSelectedAppAndSelectedWidgetGroup(BaseAppGroupVM group, List<BaseAppGroupVM> groupsWithSelectedApplication, List<int> selectedGroupsFromChangedApplication)
        {
            groupsWithSelectedApplication.Add(group);
            if (group.SelectedGroupAddress != 255)
            {
                selectedGroupsFromChangedApplication.Add(group.SelectedGroupAddress);
            }
        }
        /// <summary>
        /// Reconciles groups when a category moves from one slot to another. Indexes are 1-based,
        /// and 0 on either side means there is nothing to do. If either slot's application does not
        /// resolve, every group is cleared to 255; otherwise absent addresses lead to a prompt, a
        /// paste from the previous application on consent, and a recheck.
        /// </summary>
        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex, IEnumerable<BaseGroupVM> groups)
        {
            if (previousAppIndex == 0 || currentAppIndex == 0) return;
            // ElementAt throws when an index exceeds the number of slots.
            int? previousAppAddress = Applications.ElementAt(previousAppIndex - 1)?.SelectedApplicationAddress;
            var currentAppAddress = Applications.ElementAt(currentAppIndex - 1).SelectedApplicationAddress;

            if (previousAppAddress is null)
            {
                return;
            }


            Application previousApplication = networkService.LookupApplication(NetworkAddress, Convert.ToInt32(previousAppAddress));
            Application newApplication = networkService.LookupApplication(NetworkAddress, currentAppAddress);

            List<BaseGroupVM> unavailableGroupInSelectedApp = new();
            List<int> missingGroups = new();


            foreach (var group in groups)
            {
                // Without both applications, every passed group is cleared, whatever it held.
                if (previousApplication is null || newApplication is null)
                {
                    group.SelectedGroupAddress = 255;
                    continue;
                }
                if (group.SelectedGroupAddress == 255)
                {
                    continue;
                }

                if (newApplication is null)
                {
                    Log.Warn($"C-Bus application  {currentAppAddress}  not found in cache");
                    return;
                }

                bool isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(g => g.Address.Equals(group.SelectedGroupAddress));

                if (!isGroupAvailableInCurrentSelectedApplication)
                {
                    unavailableGroupInSelectedApp.Add(group);
                    // Each absent address is recorded once, even when several groups use it.
                    if (!missingGroups.Contains(group.SelectedGroupAddress))
                    {
                        missingGroups.Add(group.SelectedGroupAddress);
                    }
                }
            }

            if (unavailableGroupInSelectedApp.Any())
            {
                bool usersChoice = await IsUserWillingToCreateGroup(newApplication.Name);
                // Declining clears only the groups that were found absent.
                if (!usersChoice)
                {
                    foreach (var group in unavailableGroupInSelectedApp)
                    {
                        group.SelectedGroupAddress = 255;
                    }
                    return;
                }


                // This Second iteration one is taken care by paste it sets whether sequence and scenelabel were done in network or not and if not it does it in paste
                var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, previousApplication.Address, missingGroups.ToList()));
                // The paste is given Range(0, 254) as its address range.
                Range range = new Range(0, 254);
                await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, newApplication.Address, range, pastedata).ConfigureAwait(true);


                IEnumerable<Group> groupsInCurrentSelectedApplication = await networkService
                .GetGroupsAsync(CurrentProjectName, NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);

                // Only the addresses still absent after the paste remain in the list.
                missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToList();

                foreach (var group in groups)
                {
                    if (!missingGroups.Contains(group.SelectedGroupAddress))
                    {
                        // Notify the observable, bit hacky as no functional relation enablers 
                        group.RaisePropertyChanged(nameof(BaseGroupVM.SelectedGroupAddress));
                    }
                    // Groups whose address is not in the new application's cache end up cleared to
                    // 255.
                    if (!newApplication.ObservableGroupsCache.Items.Any(g => g.Address.Equals(group.SelectedGroupAddress)))
                        group.SelectedGroupAddress = 255;
                }
            }
        }
        #region more from NetworkPathSupport

        /// <summary>
        /// Merges a sub-section's output into the main dictionaries, overwriting only attribute
        /// groups and keys already present. Keys the main dictionary lacks are ignored, so a
        /// sub-section cannot add new entries this way.
        /// </summary>
        public static void UpdateRelevantAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes, IDictionary<string, string> subCategoryPpattributes)
        {
            foreach (KeyValuePair<AttribueDetail, IDictionary<string, string>> item in subCategoryDbAttributes)
            {
                if (attributes.ContainsKey(item.Key))
                {
                    foreach (KeyValuePair<string, string> attribute in item.Value)
                    {
                        if (attributes[item.Key].ContainsKey(attribute.Key)) attributes[item.Key][attribute.Key] = attribute.Value;
                    }
                }
            }
            foreach (KeyValuePair<string, string> item in subCategoryPpattributes)
            {
                if (ppattributes.ContainsKey(item.Key)) ppattributes[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// AdditionalDescriptors(Custom Attributes) like error retry count in keystateswith custom attributes for values
        /// </summary>
        /// <param name="original"></param>
        /// <param name="subSectionAttributes"></param>
        public static void UpdateRelevantSubAttributes(IDictionary<string, string> original, IDictionary<string, string> subSectionAttributes, bool overwriteMissingKey = false)
        {
            foreach (KeyValuePair<string, string> item in subSectionAttributes)
            {
                // With overwriteMissingKey false only existing keys are replaced; with true every
                // key is copied, new ones included.
                if (overwriteMissingKey || original.ContainsKey(item.Key)) original[item.Key] = item.Value;
            }
        }

        #endregion

        #region "device status update"

        /// <summary>
        /// Update hardware status like voltage and  temperature and humidity. More are there with future requirements
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="ppattributes"></param>
        /// <param name="isInitialRequest"></param>
        protected virtual void UpdateDeviceStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            // An initial request changes nothing. Later requests copy voltage, temperature and
            // humidity when those attributes are present.
            if (isInitialRequest) return;

            NccKeyInputDeviceStatus? status = (NccKeyInputDeviceStatus?)DeviceStatus;

            if (attributes.ContainsKey("NetVoltage")) status.Voltage = Convert.ToDouble(attributes["NetVoltage"]);
            if (attributes.ContainsKey("AdjustedUnitTemperature")) status.UnitTemperature = attributes["AdjustedUnitTemperature"];
            if (attributes.ContainsKey("AdjustedUnitHumidity")) status.UnitHumidity = attributes["AdjustedUnitHumidity"];

        }
        #endregion

        #region Backing reference update helpers

        //Exists to protect profile selection/navigation from inadvertently changing related values of the other profiles via property aliases.
        //Critical when dealing with backing fields of value types (int, bool, TimeSpan, etc).
        //Not so critical (but still very helpful!) with interconnected reference fields (PropertyEditor object types).
        private T GetFromBackingArray<T>(T[] backingArray) => backingArray[DisplayedProfile];


        //Works for both value types and reference types.
        private T RaiseAndStoreInBackingArray<T>(T newValue, T[] backingArray, [CallerMemberName] string propertyname = null)
        {
            // Writes into the slot for DisplayedProfile and raises the change under the caller's
            // name, for example KeySection when called from that setter. The other profiles' slots
            // stay untouched.
            return this.SetPropertyIfChanged(ref backingArray[DisplayedProfile], newValue, propertyname);
        }
        #endregion
        #region "Helpers from device service"

        /// <summary>
        /// Index 3 gives 3 followed by a colon and the Blank resource text. Sequence loading and
        /// saving compare labels against this exact string.
        /// </summary>
        private string GetBlankLableNameForUI(int index) => $"{index} : {PropertyEditorResources.Blank}";

        #endregion

    }

}
