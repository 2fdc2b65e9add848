using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Classes.Extensions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Dali;
using IxneNor.CBus.PropertyEditor.Validation;
using IxneNor.CBus.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using IxneNor.CBus.PropertyEditor.CGate;
using System.Reactive;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// The device itself shows the gateway-wide properties on the main tab, while LineA and LineB
    /// carry the per-line objects. It serves INetworkPathSupport through explicit members near the
    /// measurement region, and IClockGeneratorDevice through the clock flags in the Data region.
    /// </summary>
    public class SysDal2Device : CBusDevice, IClockGeneratorDevice, INetworkPathSupport
    {
        #region Consts

        /// <summary>
        /// Key of the gateway's own entry in the DALI attribute dictionary. The load and save code
        /// index that entry with the literal -1, which equals this value.
        /// </summary>
        public const int GatewayIndex = -1;
        /// <summary>
        /// Key of line A's entry in the DALI attribute dictionary. A line is loaded or merged on
        /// save only when its key is present.
        /// </summary>
        public const int LineAIndex = 0;
        /// <summary>
        /// Key of line B's entry, checked the same way as line A's before the line tab is loaded or
        /// saved.
        /// </summary>
        public const int LineBIndex = 1;
        #endregion

        #region Services

        /// <summary>
        /// These services are filled once in the constructor and then used by every handler below.
        /// Network lookups and dialogs go through them rather than through the locator.
        /// </summary>
        private INetworkService networkService = null;
        private IDialogService dialogService = null;
        private ISchedulerService schedulerService = null;
        private IDeviceService deviceService = null;
        #endregion

        /// <summary>
        /// Builds the gateway's four application slots, its error reporting and measurement groups,
        /// the sixteen logic groups and the two line tabs. Trigger groups hide groups that another
        /// trigger already uses: global triggers hide every used trigger group, scene triggers hide
        /// the global ones and those of their own line. Services passed as null are resolved from
        /// the Splat locator.
        /// </summary>
        public SysDal2Device(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null)
        {
            // A service passed in wins. Otherwise the Splat locator is asked, and the "as" cast
            // leaves null if nothing of that type is registered.
            networkService = nsvc ?? Splat.Locator.Current.GetService(typeof(INetworkService)) as INetworkService;
            dialogService = dgsvc ?? Splat.Locator.Current.GetService(typeof(IDialogService)) as IDialogService;
            schedulerService = schsvc ?? Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService;
            // The device service has no constructor parameter, so it always comes from the
            // locator. GetAvailableDeviceIdsAsync is the only place that uses it.
            deviceService = Splat.Locator.Current.GetService(typeof(IDeviceService)) as IDeviceService;

            // Emits the Network for each NetworkAddress value, starting with the current one.
            // Addresses the network service cannot resolve are dropped, so every consumer
            // downstream only ever sees a real network.
            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(networkService.LookupNetwork)
                                        .WhereNotNull();
            // Follows application 203 on whichever network is current. The mode control group
            // built below lists its groups from this stream.
            var applicationEnableControlObservable = networkObservable.TryLatestApplicationObservable(Observable.Return(203), networkService);
            // Follows the trigger application on the current network. All trigger groups and
            // action selectors built in this constructor and handed to the lines draw on it.
            var applicationTriggerObservable = networkObservable.TryLatestApplicationObservable(Observable.Return((int)KnownApplication.TRIGGER), networkService);
            // One bundle of scheduler, network and dialog services, shared by every group built
            // here. A second bundle is shared by every level.
            var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
            var levelServices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);

            // Applications: four slots.
            applications.Connect().Bind(out applicationCollection).Subscribe();
            var applicationConfig = new CbusObservableApplication.ApplicationConfig { Sort = CbusObservableApplication.ApplicationConfig.SortNameAsc };
            // The Bind on applications.Connect() just above keeps applicationCollection in step
            // with the source list. Once the four slots below have been added, it holds four
            // entries in insertion order, and ForEachApplicationChanged depends on that.
            for (var i = 0; i < 4; i++)
            {
                // Every slot follows the same network stream and sorts its list by name ascending.
                // Slot i (zero-based) is what the rest of the code calls application index i+1.
                var application = new CbusObservableApplication(networkObservable, null, applicationConfig, new BaseApplicationVM.ApplicationServices(schedulerService, networkService, dialogService));
                // A change inside any slot marks the whole device as modified.
                application.BindIsModifiedTo(this);
                applications.Add(application);
            }

            // The helper follows the device's network and unit addresses. Every missing-group and
            // missing-level check and every creation request below goes through it.
            missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress), this.WhenAnyValue(x => x.UnitAddress));
            // Starts empty. GetStandardValuesForProperty hands this same collection instance to
            // the grid for both device id properties.
            availabledeviceids = new ObservableCollectionExtended<KeyValueSelectionPair>();

            // Error reporting and measurement.
            var groupConfig = new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc };
            // The mode control group lists groups of application 203, while the three trigger
            // groups that follow list groups of the trigger application.
            _modeControlGroup = new CbusObservableGroup(networkObservable, applicationEnableControlObservable, null, groupConfig, groupServices);
            // Each call registers the new group's selected address in
            // AllSelectedGlobalTriggerGroups. These three calls are the only registrations, so the
            // global set is built from exactly these three trigger groups.
            _errorReportTriggerGroup = CreateGlobalTriggerGroup(networkObservable, applicationTriggerObservable, groupServices);
            _sendTriggerGroup = CreateGlobalTriggerGroup(networkObservable, applicationTriggerObservable, groupServices);
            _clearTriggerGroup = CreateGlobalTriggerGroup(networkObservable, applicationTriggerObservable, groupServices);

            // Emits the group the error report trigger group currently points at. Both error
            // reporting action selectors list their levels under that group.
            var errorReportTriggerGroupObservable = networkObservable.TryLatestGroupObservable(applicationTriggerObservable, _errorReportTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress), networkService);
            var levelConfig = new CbusObservableLevel.LevelConfig { Sort = CbusObservableLevel.LevelConfig.SortNameAsc };
            // Resend and acknowledge-all share the network, application and group streams, so both
            // always offer levels under the same trigger group.
            _resendActionSelector = new CbusObservableLevel(networkObservable, applicationTriggerObservable, errorReportTriggerGroupObservable, null, levelConfig, levelServices);
            _acknowledgeAllActionSelector = new CbusObservableLevel(networkObservable, applicationTriggerObservable, errorReportTriggerGroupObservable, null, levelConfig, levelServices);

            // Any edit to the mode control group or to one of the three trigger groups marks the
            // device as modified.
            foreach (var group in new[] { _modeControlGroup, _errorReportTriggerGroup, _sendTriggerGroup, _clearTriggerGroup })
            {
                group.BindIsModifiedTo(this);
            }
            _resendActionSelector.BindIsModifiedTo(this);
            _acknowledgeAllActionSelector.BindIsModifiedTo(this);

            // Fires on the current address as well as on every later change, so property-changed
            // is raised for both action selectors whenever the trigger group moves.
            // GetPropertyVisibility decides from that group whether they are shown.
            _errorReportTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(RaiseActionSelectorsChanged);
            // Buffer(2, 1) with the Count filter turns the address stream into pairs of previous
            // and current values. For example, 255 then 12 then 40 gives the pairs (255, 12) and
            // (12, 40), and the lone buffer left over when the stream completes is dropped.
            _errorReportTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress)
                .Buffer(2, 1)
                .Where(x => x.Count == 2)
                .Subscribe(async x => await OnErrorReportingTriggerGroupChange(x[0], x[1], new[] { _resendActionSelector, _acknowledgeAllActionSelector }));

            // Logic groups: sixteen.
            _logicGroupMembership = Enumerable.Range(0, 16)
                .Select(i => new DaliLogicGroupSectionObject(i, this, networkObservable, applications.Connect(), schedulerService, networkService, dialogService))
                .ToList();
            // Each of the sixteen logic groups is watched for a move to a different application
            // slot. OnApplicationGroupIndexChange then decides whether to clear the group or to
            // create what is missing.
            foreach (var logicGroup in _logicGroupMembership)
            {
                // Captured per iteration, so each subscription reports changes against its own
                // logic group.
                var appGroup = logicGroup.LogicObservableGroup;
                appGroup.WhenAnyValue(x => x.ApplicationIndex)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(async x => await OnApplicationGroupIndexChange(x[0], x[1], appGroup));
            }

            // Lines.
            var displayNameObservable = this.WhenAnyValue(x => x.DisplayName);
            var imageSourceObservable = this.WhenAnyValue(x => x.ImageSource);
            var isNetworkDeviceObservable = this.WhenAnyValue(x => x.IsNetworkDevice);
            // Line B does not exist yet while line A is built, so the other line's display name is
            // passed as a lambda that is read later. The null-conditional gives null for a read
            // made before LineB is assigned.
            LineA = new SysDal2DeviceLineATab(applicationCollection, schedulerService, networkService, dialogService, networkObservable,
                applicationEnableControlObservable, applicationTriggerObservable, SetupSceneTriggerGroupFiltersForLine(0),
                () => LineB?.DisplayName, displayNameObservable, imageSourceObservable, isNetworkDeviceObservable);
            // Line B receives the same shared streams and the scene filter setup for line index 1.
            // Line A's name is read lazily in the same way.
            LineB = new SysDal2DeviceLineBTab(applicationCollection, schedulerService, networkService, dialogService, networkObservable,
                applicationEnableControlObservable, applicationTriggerObservable, SetupSceneTriggerGroupFiltersForLine(1),
                () => LineA?.DisplayName, displayNameObservable, imageSourceObservable, isNetworkDeviceObservable);
            // Three headers are added but only the two line tabs go into tabs, because header 0
            // belongs to the device itself.
            HasTabs = true;
            // Main (0) shows the whole gateway; the line tabs show their own objects.
            TabHeaders.Add(PropertyEditorTabHeader.SysDal2MainTabHeader);
            // The header order (main, then A, then B) must match the tab indexes the editor uses.
            TabHeaders.Add(PropertyEditorTabHeader.SysDal2LineATabHeader);
            TabHeaders.Add(PropertyEditorTabHeader.SysDal2LineBTabHeader);
            // AddOrUpdate puts both line tabs into the tab source; the main view is not one of its
            // entries.
            tabs.AddOrUpdate(LineA);
            tabs.AddOrUpdate(LineB);

            // Both broadcast groups and every DALI and virtual group of both lines are watched. A
            // member moved to another application slot is checked by
            // OnApplicationGroupMemberIndexChange.
            foreach (var member in new[] { LineA.BroadcastGroup, LineB.BroadcastGroup }
                         .Concat(LineA.DaliGroups).Concat(LineB.DaliGroups)
                         .Concat(LineA.VirtualGroups).Concat(LineB.VirtualGroups)
                         .Select(x => x.ObservableApplicationGroup))
            {
                // The same pairing as for the trigger group: each change of ApplicationIndex
                // reaches the handler together with the index it had before.
                member.WhenAnyValue(x => x.ApplicationIndex)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(async x => await OnApplicationGroupMemberIndexChange(x[0], x[1], member));
            }

            // A scene trigger group that changes passes its own action selectors to
            // OnSceneTriggerGroupChange, so only that scene's levels are cleared or created.
            foreach (var sceneTriggerMap in LineA.SceneTriggerMap.Concat(LineB.SceneTriggerMap))
            {
                // The lambda below captures this local, so each subscription reports to its own
                // scene map.
                var map = sceneTriggerMap;
                map.TriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(async x => await OnSceneTriggerGroupChange(x[0], x[1], map.ActionSelectors));
            }

            // Publish the trigger group sets the filters wait for; 255 (no group) is never taken.
            static ISet<int> ToSet(IList<int> addresses) => new HashSet<int>(addresses.Where(x => x != 255));
            // CombineLatest over an empty list would never emit, so with no registered groups an
            // empty set is returned at once and the filters waiting on it can still run.
            static IObservable<ISet<int>> SelectedSet(List<IObservable<int>> groups) =>
                groups.Count == 0 ? Observable.Return<ISet<int>>(new HashSet<int>()) : groups.CombineLatest().Select(ToSet);
            // The registration lists are read here, so all three global trigger groups and every
            // scene trigger group of both lines must already have registered before these lines
            // run.
            var globalSet = SelectedSet(AllSelectedGlobalTriggerGroups);
            var lineASet = SelectedSet(AllSelectedLinesSceneTriggerGroups[0]);
            var lineBSet = SelectedSet(AllSelectedLinesSceneTriggerGroups[1]);
            // The subjects do not replay, and each filter combines its group's address with one of
            // them. The pick lists therefore only start filtering once these subscriptions push
            // their first sets.
            globalSet.Subscribe(SelectedGlobalTriggerGroupAddressSetSubject);
            lineASet.Subscribe(SelectedLinesSceneTriggerGroupAddressSetSubject[0]);
            lineBSet.Subscribe(SelectedLinesSceneTriggerGroupAddressSetSubject[1]);
            // The inclusive set is the union of the global and both line sets. For example, with
            // globals {10} and scene triggers {20} on line A and {30} on line B, a global trigger
            // group's list hides 10, 20 and 30 apart from its own pick.
            globalSet.CombineLatest(lineASet, lineBSet, (global, lineA, lineB) => (ISet<int>)new HashSet<int>(global.Concat(lineA).Concat(lineB)))
                .Subscribe(SelectedInclusiveGlobalTriggerGroupAddressSetSubject);

            // Runs last, once applicationCollection holds all four slots, so each slot gets its
            // change handler.
            ForEachApplicationChanged();
        }

        /// <summary>
        /// A trigger group of the gateway itself: its list hides trigger groups used elsewhere.
        /// </summary>
        private CbusObservableGroup CreateGlobalTriggerGroup(IObservable<Network> networkObservable, IObservable<Application> applicationTriggerObservable, BaseGroupVM.GroupServices groupServices)
        {
            // The group receives the filter through Switch, which follows the latest inner
            // observable pushed into this subject. Because a Subject does not replay, the filter
            // pushed by SetupTriggerGroupFilters reaches only what has subscribed to Switch() by
            // then.
            Subject<IObservable<Func<Group, bool>>> filter = new();
            // suppressEmptyChangeSets: true stops a new filter that changes nothing from sending
            // an empty change set to the list.
            var group = new CbusObservableGroup(networkObservable, applicationTriggerObservable, null,
                new CbusObservableGroup.GroupConfig
                {
                    Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
                    Filter = o => o.Filter(filter.Switch(), suppressEmptyChangeSets: true)
                }, groupServices);
            // Pushes this group's filter and registers its selected address in the global list.
            // The address then counts in the sets that every other trigger group filters against.
            SetupTriggerGroupFilters(group, filter);
            return group;
        }

        /// <summary>
        /// Runs OnApplicationChange for every slot whose selected application changes, with the
        /// slot's one-based index.
        /// </summary>
        private void ForEachApplicationChanged()
        {
            // Iterates the four slots in their bound order.
            for (var i = 0; i < applicationCollection.Count; i++)
            {
                // Copied per iteration so that each handler keeps its own one-based slot number: 1
                // for Applications[0] through 4 for Applications[3].
                var index = i + 1;
                // Only real changes reach OnApplicationChange, as a pair of the previous and the
                // new address. The first value from WhenAnyValue only opens the first pair.
                applicationCollection[i].WhenAnyValue(x => x.SelectedApplicationAddress)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(x => OnApplicationChange(x[0], x[1], index));
            }
        }

        #region Tabs

        /// <summary>
        /// Line A tab object
        /// </summary>
        [Browsable(false)]
        public SysDal2DeviceLineATab LineA { get; set; } // Not Bindable

        /// <summary>
        /// Line B tab object
        /// </summary>
        [Browsable(false)]
        public SysDal2DeviceLineBTab LineB { get; set; } // Not Bindable
        #endregion

        #region Applications

        /// <summary>
        /// Source of the four application slots. It is filled once in the constructor and is only
        /// read afterwards.
        /// </summary>
        private readonly SourceList<CbusObservableApplication> applications = new SourceList<CbusObservableApplication>();
        /// <summary>
        /// Read-only view of the slots, assigned by Bind(out ...) in the constructor. That is why
        /// the field can stay readonly.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CbusObservableApplication> applicationCollection = null;

        [Browsable(true),
        Display(Name = "CbusApplication",
            Description = "ApplicationDescription",
            GroupName = "CategoryApplication",
            ResourceType = typeof(PropertyEditor),
            Order = 1),
        Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)), PromoteItems(UseExpandableObjectConverter = false)]
        public ReadOnlyObservableCollection<CbusObservableApplication> Applications
        {
            // Exposes the bound view, so indexes 0 to 3 match the app1 to app4 keys in load and
            // save.
            get => applicationCollection;
        }

        /// <summary>
        /// Set once in the constructor and shared by every missing check and creation request.
        /// </summary>
        private readonly DaliMissingHelper missingHelper = null;
        #endregion

        #region Change Tracking

        /// <summary>
        /// Receives false at the start of InitialiseFromAttributes and true in that method's
        /// finally block, bracketing the load.
        /// </summary>
        [Browsable(false)]
        private readonly Subject<bool> ShouldTrackChangesSubject = new Subject<bool>();

        /// <summary>
        /// Carries the set of addresses picked by the three global trigger groups, with 255 left
        /// out. Scene trigger filters hide these addresses on both lines.
        /// </summary>
        [Browsable(false)]
        private readonly Subject<ISet<int>> SelectedGlobalTriggerGroupAddressSetSubject = new Subject<ISet<int>>();

        /// <summary>
        /// Carries the union of the global set and both line sets. The global trigger group filters
        /// hide everything in it except their own pick.
        /// </summary>
        [Browsable(false)]
        private readonly Subject<ISet<int>> SelectedInclusiveGlobalTriggerGroupAddressSetSubject = new Subject<ISet<int>>();

        /// <summary>
        /// Filled by SetupTriggerGroupFilters, one entry per global trigger group. It must be
        /// complete before the constructor builds the sets.
        /// </summary>
        [Browsable(false)]
        private readonly List<IObservable<int>> AllSelectedGlobalTriggerGroups = new List<IObservable<int>>();

        /// <summary>
        /// Index 0 is line A and index 1 is line B, matching the lineIndex passed to
        /// SetupSceneTriggerGroupFilters.
        /// </summary>
        [Browsable(false)]
        private readonly Subject<ISet<int>>[] SelectedLinesSceneTriggerGroupAddressSetSubject = Enumerable.Range(0, 2).Select(x => new Subject<ISet<int>>()).ToArray();

        /// <summary>
        /// Per-line lists of scene trigger group addresses, filled by SetupSceneTriggerGroupFilters
        /// through the action each line tab receives.
        /// </summary>
        [Browsable(false)]
        private readonly List<IObservable<int>>[] AllSelectedLinesSceneTriggerGroups = Enumerable.Range(0, 2).Select(x => new List<IObservable<int>>()).ToArray();
        #endregion


        #region Config: CDG Configuration

        /// <summary>
        /// Loaded from and saved to frontPanelUiControl/factoryResetDisabled on the gateway entry.
        /// </summary>
        private bool _disableFactoryReset = false;
        [Browsable(true),
        Display(Name = "CDG_Configuration_DisableFactoryReset",
            Description = "CDG_Configuration_DisableFactoryResetDescription",
            GroupName = "Category_CDG_Configuration",
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DisableFactoryReset
        {
            get => _disableFactoryReset;
            // SetPropertyIfChanged raises change notification only when the value actually
            // differs.
            set => this.SetPropertyIfChanged(ref _disableFactoryReset, value);
        }
        #endregion

        #region Config: CDG Broken Device Reporting

        /// <summary>
        /// The eighteen flags from here on are loaded from and saved to keys under
        /// brokenDeviceDefinitionMask/ on the gateway entry, each as "True" or "False".
        /// </summary>
        private bool _controlGearFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_ControlGearFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_ControlGearFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public bool ControlGearFailure
        {
            get => _controlGearFailure;
            set => this.SetPropertyIfChanged(ref _controlGearFailure, value);
        }

        private bool _lampFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_LampFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_LampFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 2)]
        public bool LampFailure
        {
            get => _lampFailure;
            set => this.SetPropertyIfChanged(ref _lampFailure, value);
        }

        private bool _circuitFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_EmControlGearFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_EmControlGearFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 3)]
        public bool CircuitFailure
        {
            get => _circuitFailure;
            set => this.SetPropertyIfChanged(ref _circuitFailure, value);
        }

        private bool _batteryDurationFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_BatteryDurationFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_BatteryDurationFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 4)]
        public bool BatteryDurationFailure
        {
            get => _batteryDurationFailure;
            set => this.SetPropertyIfChanged(ref _batteryDurationFailure, value);
        }

        private bool _batteryFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_BatteryFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_BatteryFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool BatteryFailure
        {
            get => _batteryFailure;
            set => this.SetPropertyIfChanged(ref _batteryFailure, value);
        }

        private bool _emergencyLampFailure = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_EmergencyLampFailure",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_EmergencyLampFailureDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 6)]
        public bool EmergencyLampFailure
        {
            get => _emergencyLampFailure;
            set => this.SetPropertyIfChanged(ref _emergencyLampFailure, value);
        }

        private bool _functionTestMaxDelayExceeded = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestMaxDelayExceeded",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestMaxDelayExceededDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 7)]
        public bool FunctionTestMaxDelayExceeded
        {
            get => _functionTestMaxDelayExceeded;
            set => this.SetPropertyIfChanged(ref _functionTestMaxDelayExceeded, value);
        }

        private bool _durationTestMaxDelayExceeded = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_DurationTestMaxDelayExceeded",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_DurationTestMaxDelayExceededDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 8)]
        public bool DurationTestMaxDelayExceeded
        {
            get => _durationTestMaxDelayExceeded;
            set => this.SetPropertyIfChanged(ref _durationTestMaxDelayExceeded, value);
        }

        private bool _functionTestFailed = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestFailed",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestFailedDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 9)]
        public bool FunctionTestFailed
        {
            get => _functionTestFailed;
            set => this.SetPropertyIfChanged(ref _functionTestFailed, value);
        }

        private bool _durationTestFailed = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_DurationTestFailed",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_DurationTestFailedDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 10)]
        public bool DurationTestFailed
        {
            get => _durationTestFailed;
            set => this.SetPropertyIfChanged(ref _durationTestFailed, value);
        }

        private bool _openCircuit = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_OpenCircuit",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_OpenCircuitDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 11)]
        public bool OpenCircuit
        {
            get => _openCircuit;
            set => this.SetPropertyIfChanged(ref _openCircuit, value);
        }

        private bool _shortCircuit = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_ShortCircuit",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_ShortCircuitDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 12)]
        public bool ShortCircuit
        {
            get => _shortCircuit;
            set => this.SetPropertyIfChanged(ref _shortCircuit, value);
        }

        private bool _loadDecrease = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_LoadDecrease",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_LoadDecreaseDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 13)]
        public bool LoadDecrease
        {
            get => _loadDecrease;
            set => this.SetPropertyIfChanged(ref _loadDecrease, value);
        }

        private bool _loadIncrease = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_LoadIncrease",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_LoadIncreaseDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 14)]
        public bool LoadIncrease
        {
            get => _loadIncrease;
            set => this.SetPropertyIfChanged(ref _loadIncrease, value);
        }

        private bool _currentProtectorActive = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_CurrentProtectorActive",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_CurrentProtectorActiveDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 15)]
        public bool CurrentProtectorActive
        {
            get => _currentProtectorActive;
            set => this.SetPropertyIfChanged(ref _currentProtectorActive, value);
        }

        private bool _thermalShutdown = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalShutdown",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalShutdownDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 16)]
        public bool ThermalShutdown
        {
            get => _thermalShutdown;
            set => this.SetPropertyIfChanged(ref _thermalShutdown, value);
        }

        /// <summary>
        /// The key for this flag is
        /// brokenDeviceDefinitionMask/thermalOverloadWithLightLevelReduction, not a key named after
        /// the property.
        /// </summary>
        private bool _thermalOverload = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalOverload",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalOverloadDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 17)]
        public bool ThermalOverload
        {
            get => _thermalOverload;
            set => this.SetPropertyIfChanged(ref _thermalOverload, value);
        }

        private bool _referenceMeasurementFailed = false;
        [Browsable(true),
        Display(Name = "Configuration_BrokenDeviceReportingNestedInConfiguration_ReferenceMeasurementFailed",
            Description = "Configuration_BrokenDeviceReportingNestedInConfiguration_ReferenceMeasurementFailedDescription",
            GroupName = "CDG_Configuration_BrokenDeviceReportingNestedInConfiguration",
            ResourceType = typeof(PropertyEditor),
            Order = 18)]
        public bool ReferenceMeasurementFailed
        {
            get => _referenceMeasurementFailed;
            set => this.SetPropertyIfChanged(ref _referenceMeasurementFailed, value);
        }
        #endregion

        #region Config: ER Error Reporting
        /// <summary>
        /// One field backs both DeviceIDER and DeviceId, so the two grid rows in different
        /// categories always show the same id.
        /// </summary>
        private int deviceid = 0;
        [Browsable(true),
        Display(Name = "Measurement_DeviceID",
            Description = "Measurement_DeviceID",
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 1),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.ErrorReporting_DeviceIDInfo)),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DeviceIDER
        {
            // The error reporting copy of the device id. It reads and writes the same field as
            // DeviceId.
            get => deviceid;
            set
            {
                // The other property over the shared field is notified too, so its row refreshes.
                this.SetPropertyIfChanged(ref deviceid, value);
                this.RaisePropertyChanged(nameof(DeviceId));
            }
        }

        /// <summary>
        /// Lists groups of application 203. Its address is saved as errorReportingEnableGroup.
        /// </summary>
        private readonly CbusObservableGroup _modeControlGroup;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.CDG_ErrorReporting_ModeControlGroup),
            Description = nameof(PropertyEditor.CDG_ErrorReporting_ModeControlGroupDescription),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 2),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup ModeControlGroup
        {
            get => _modeControlGroup;
        }

        /// <summary>
        /// Choices are 0, 1 and 2, as listed in GetStandardValuesForProperty.
        /// </summary>
        private int _errorReportingMode = 0;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.CDG_ErrorReporting_Mode),
            Description = nameof(PropertyEditor.CDG_ErrorReporting_ModeDescription),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 3),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ErrorReportingMode
        {
            get => _errorReportingMode;
            set
            {
                this.SetPropertyIfChanged(ref _errorReportingMode, value);
                // Whether RegularReportInterval is read-only depends on this mode, so its row is
                // told to re-evaluate.
                this.RaisePropertyChanged(nameof(RegularReportInterval));
            }
        }

        /// <summary>
        /// Saved under enableGroupLevelStoreOptions/errorReportingEnable.
        /// </summary>
        private bool _errorReportingRestoreMode = false;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.CDG_RestoreOnPowerFailure),
            Description = nameof(PropertyEditor.CDG_RestoreOnPowerFailure),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 4)]

        public bool ErrorReportingRestoreMode
        {
            get => _errorReportingRestoreMode;
            set
            {
                this.SetPropertyIfChanged(ref _errorReportingRestoreMode, value);
            }
        }

        /// <summary>
        /// One of the interval values listed in GetStandardValuesForProperty. It is read-only while
        /// ErrorReportingMode is 0.
        /// </summary>
        private int _regularReportInterval = 0;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.CDG_ErrorReporting_RegularReportInterval),
            Description = nameof(PropertyEditor.CDG_ErrorReporting_RegularReportIntervalDescription),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 4),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RegularReportInterval
        {
            get => _regularReportInterval;
            set => this.SetPropertyIfChanged(ref _regularReportInterval, value);
        }

        /// <summary>
        /// Its selected address drives the level lists and visibility of both action selectors, and
        /// its changes go to OnErrorReportingTriggerGroupChange.
        /// </summary>
        private readonly CbusObservableGroup _errorReportTriggerGroup;
        [Browsable(true),
       Display(Name = nameof(PropertyEditor.CDG_ErrorReporting_TriggerGroup),
            Description = nameof(PropertyEditor.CDG_ErrorReporting_TriggerGroupDescription),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 5),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup ErrorReportTriggerGroup
        {
            get => _errorReportTriggerGroup;
        }

        /// <summary>
        /// Sets up the filter of one global trigger group and registers its address for the shared
        /// sets. Each group must go through this exactly once, because the subject is completed
        /// afterwards.
        /// </summary>
        private void SetupTriggerGroupFilters(CbusObservableGroup cbusObservableTriggerGroup, Subject<IObservable<Func<Group, bool>>> triggerGroupFilterSubject)
        {
            // Rebuilds the predicate whenever this group's own pick or the inclusive set changes.
            // Nothing is emitted until the inclusive subject has pushed a set.
            triggerGroupFilterSubject.OnNext(cbusObservableTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress).CombineLatest(SelectedInclusiveGlobalTriggerGroupAddressSetSubject).Select(selectedGroup => new Func<Group, bool>(testGroup =>
            {
                // The group's own current pick and 255 always stay in its list, so the selection
                // can be kept or cleared.
                if (testGroup.Address == selectedGroup.Item1 || testGroup.Address == 255)
                {
                    return true;
                }

                // Any other address is hidden if another trigger anywhere uses it. For example,
                // with inclusive set {10, 20} and this group on 10, address 20 is hidden and 10
                // stays.
                return !selectedGroup.Item2.Contains(testGroup.Address);
            })));

            // Completing the outer subject is safe, because Switch keeps the inner filter stream
            // running after the outer one ends.
            triggerGroupFilterSubject.OnCompleted();

            // Now listen for group address changes, so triggers can be set up.
            AllSelectedGlobalTriggerGroups.Add(cbusObservableTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress));
        }

        /// <summary>
        /// Scene trigger version of the filter setup for one line. Each line tab reaches it through
        /// the action that SetupSceneTriggerGroupFiltersForLine returns.
        /// </summary>
        private void SetupSceneTriggerGroupFilters(int lineIndex, CbusObservableGroup cbusObservableTriggerGroup, Subject<IObservable<Func<Group, bool>>> triggerGroupFilterSubject)
        {
            // Only 0 (line A) and 1 (line B) have subjects and lists. Any other index throws
            // before anything is pushed.
            if (lineIndex < 0 || lineIndex >= 2)
            {
                throw new ArgumentOutOfRangeException(nameof(lineIndex));
            }

            // Combines this group's pick with the global set and with its own line's scene set.
            // The other line's scene triggers play no part.
            triggerGroupFilterSubject.OnNext(cbusObservableTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress).CombineLatest(SelectedGlobalTriggerGroupAddressSetSubject, SelectedLinesSceneTriggerGroupAddressSetSubject[lineIndex]).Select(selectedGroup => new Func<Group, bool>(testGroup =>
            {
                if (testGroup.Address == selectedGroup.Item1 || testGroup.Address == 255)
                {
                    return true;
                }

                // A scene trigger hides the global picks and the picks of its own line. For
                // example, with globals {10}, line A {20} and line B {30}, a line A scene list
                // hides 10 and 20 but still offers 30.
                return !selectedGroup.Item2.Contains(testGroup.Address) && !selectedGroup.Item3.Contains(testGroup.Address);
            })));

            // As with the global filter, the outer subject completes after its single push while
            // Switch keeps the filter running.
            triggerGroupFilterSubject.OnCompleted();

            // Now listen for group address changes on this line.
            AllSelectedLinesSceneTriggerGroups[lineIndex].Add(cbusObservableTriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress));
        }

        /// <summary>
        /// Fixes the line index in a closure, so a line tab can set up its scene trigger groups
        /// without knowing which line it is.
        /// </summary>
        private Action<CbusObservableGroup, Subject<IObservable<Func<Group, bool>>>> SetupSceneTriggerGroupFiltersForLine(int lineIndex)
            => (group, sub) => SetupSceneTriggerGroupFilters(lineIndex, group, sub);

        #region Actions

        /// <summary>
        /// Lists levels under the error report trigger group. It is visible only while that group
        /// is not 255.
        /// </summary>
        private readonly CbusObservableLevel _resendActionSelector;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.ErrorReporting_ResendActionSelector),
            Description = nameof(PropertyEditor.ErrorReporting_ResendActionSelector),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 7),
        Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableLevel ResendActionSelector
        {
            get => _resendActionSelector;
        }

        /// <summary>
        /// Shares the resend selector's group stream and the same visibility rule.
        /// </summary>
        private readonly CbusObservableLevel _acknowledgeAllActionSelector;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.ErrorReporting_AcknowledgeAllActionSelector),
            Description = nameof(PropertyEditor.ErrorReporting_AcknowledgeAllActionSelector),
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 8),
        Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableLevel AcknowledgeAllActionSelector
        {
            get => _acknowledgeAllActionSelector;
        }
        #endregion

        /// <summary>
        /// Error reporting copy of the destination network. It shares the destinationnetwork field
        /// with DestinationNetwork.
        /// </summary>
        [Browsable(true),
        Display(Name = "Measurement_DestinationNetwork",
            Description = "Measurement_DestinationNetwork",
            GroupName = "CategoryErrorReporting",
            ResourceType = typeof(PropertyEditor),
            Order = 9),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.ErrorReporting_DestinationNetworkInfo)),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DestinationNetworkER
        {
            get => destinationnetwork;
            set
            {
                // Notifies the measurement copy as well, so both rows show the shared value.
                this.SetPropertyIfChanged(ref destinationnetwork, value);
                this.RaisePropertyChanged(nameof(DestinationNetwork));
            }
        }
        #endregion

        #region Config: Measurement

        /// <summary>
        /// Destination network
        /// </summary>
        private int destinationnetwork = 0;

        /// <summary>
        /// Available device ids
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> availabledeviceids = null;

        /// <summary>
        /// overridden device id
        /// </summary>
        [Browsable(true),
        Display(Name = "Measurement_DeviceID",
        Description = "Measurement_DeviceID",
        GroupName = "CategoryMeasurement",
        ResourceType = typeof(PropertyEditor),
        Order = 1),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.Measurement_DeviceIDDesc)),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DeviceId
        {
            // Measurement copy of the device id over the shared field. GetPropertyReadOnly returns
            // false for it, and it is the only device id property reported as having standard
            // values.
            get => deviceid; set
            {
                this.SetPropertyIfChanged(ref deviceid, value);
                this.RaisePropertyChanged(nameof(DeviceIDER));
            }
        }

        /// <summary>
        /// A global trigger group, so its list hides addresses used by the other triggers. Saved as
        /// measurementRequestTriggerGroup.
        /// </summary>
        private readonly CbusObservableGroup _sendTriggerGroup;
        [Browsable(true),
       Display(Name = nameof(PropertyEditor.Measurement_SendTriggerGroup),
            Description = nameof(PropertyEditor.Measurement_SendTriggerGroup),
            GroupName = "CategoryMeasurement",
            ResourceType = typeof(PropertyEditor),
            Order = 2),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.Measurement_SendTriggerGroupDesc)),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup SendTriggerGroup
        {
            get => _sendTriggerGroup;
        }

        /// <summary>
        /// A global trigger group saved as measurementClearTriggerGroup.
        /// </summary>
        private readonly CbusObservableGroup _clearTriggerGroup;
        [Browsable(true),
       Display(Name = nameof(PropertyEditor.Measurement_ClearTriggerGroup),
            Description = nameof(PropertyEditor.Measurement_ClearTriggerGroup),
            GroupName = "CategoryMeasurement",
            ResourceType = typeof(PropertyEditor),
            Order = 3),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.Measurement_ClearTriggerGroupDesc)),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup ClearTriggerGroup
        {
            get => _clearTriggerGroup;
        }

        /// <summary>
        /// Both destination network properties offer connectednetworksbindable as their choices.
        /// </summary>
        [Browsable(true),
        Display(Name = "Measurement_DestinationNetwork",
            Description = "Measurement_DestinationNetwork",
            GroupName = "CategoryMeasurement",
            ResourceType = typeof(PropertyEditor),
            Order = 4),
        Info(typeof(PropertyEditor), nameof(PropertyEditor.Measurement_DestinationNetworkDesc)),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DestinationNetwork {
            get => destinationnetwork;
            set {
                this.SetPropertyIfChanged(ref destinationnetwork, value);
                // Notifies the error reporting copy by its name written as a string, which has to
                // match that property's name.
                this.RaisePropertyChanged("DestinationNetworkER");
            } 
            
        }
        /// <summary>
        /// Reaches the INetworkPathSupport members through the interface type, because the explicit
        /// implementations below are not visible on the class itself.
        /// </summary>
        private INetworkPathSupport NetworkPathSupport => this;

        #region INetworkPathSupport

        /// <summary>
        /// The collection GetStandardValuesForProperty hands out for both destination network
        /// properties.
        /// </summary>
        ObservableCollectionExtended<KeyValueSelectionPair> INetworkPathSupport.ConnectedNetworksBindable => connectednetworksbindable;
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> connectednetworksbindable = new ObservableCollectionExtended<KeyValueSelectionPair>();

        /// <summary>
        /// The network tree root. Its setter raises change notification only when the node actually
        /// changes.
        /// </summary>
        TreeNode<Network, int> INetworkPathSupport.NetworkRootNode { get => rootnode; set => this.SetPropertyIfChanged(ref rootnode, value); }
        private TreeNode<Network, int> rootnode = null;

        /// <summary>
        /// Hands the interface the same network service the constructor resolved.
        /// </summary>
        INetworkService INetworkPathSupport.NetworkService => networkService;

        #endregion
        #endregion




        #region Logic: LogicGroup

        /// <summary>
        /// Built in the constructor with sixteen entries. Load and save index 0 to 15 and map entry
        /// i to key number i+1.
        /// </summary>
        private List<DaliLogicGroupSectionObject> _logicGroupMembership = null;
        [Browsable(true),
        Display(Name = nameof(PropertyEditor.Logic_LogicGroup),
            Description = nameof(PropertyEditor.Logic_LogicGroupDescription),
            GroupName = "Logic",
            ResourceType = typeof(PropertyEditor)),
        IsExpanded(false), PromoteItems]
        public List<DaliLogicGroupSectionObject> LogicGroupMembership
        {
            get => _logicGroupMembership;
            set => this.SetPropertyIfChanged(ref _logicGroupMembership, value);
        }

        #endregion

        #region Data

        /// <summary>
        /// Is Clock Generation Enabled
        /// </summary>
        private bool isclockgenerationeneabled;

        /// <summary>
        /// Is Clock rendering
        /// </summary>
        private bool isclockactive;

        /// <summary>
        /// Is Clock Generation Enabled
        /// </summary>
        [Browsable(true),
        Display(ShortName = "IsClockGenerationEnabled",
            Description = "IsClockGenerationEnabledDescription",
            GroupName = "CategoryGlobal",
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public bool IsClockGenerationEnabled
        {
            // Saved to the post-programming key ClockGenEnable and read from the same key.
            get => isclockgenerationeneabled;
            set => this.SetPropertyIfChanged(ref isclockgenerationeneabled, value);
        }

        /// <summary>
        /// Is Clock Rendering
        /// </summary>
        [Browsable(true),
        Display(Name = "IsCbusClockActive",
        Description = "IsCbusClockActiveDescription",
            GroupName = "CategoryStatus",
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public bool IsClockActive
        {
            // Loaded from ClockGenActive and read-only in the grid, as GetPropertyReadOnly returns
            // true for it.
            get => isclockactive;
            set => this.SetPropertyIfChanged(ref isclockactive, value);
        }
        #endregion

        #region Load/Save

        /// <summary>
        /// Initialise from Attributes
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="ppattributes"></param>
        /// <param name="customattributes"></param>
        /// <param name="daliattributes"></param>
        /// <param name="isInitializing"></param>
        /// <param name="isCancel"></param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // Base load first
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // Set these flags first.
            IsInitialising = isInitializing;
            // The flags are set after the base load.
            IsCancel = isCancel;

            // Announces that loading has begun; the finally block below announces the end.
            ShouldTrackChangesSubject.OnNext(false);

            // The finally block resets IsInitialising and pushes true even if a conversion below
            // throws.
            try
            {
                // Attributes
                if (attributes != null)
                {
                }

                // Post Programming
                if (ppattributes != null)
                {
                    // Project
                    ProjectName = ppattributes.ContainsKey("Project") ? ppattributes["Project"] : string.Empty;

                    // Clock Generator Active
                    IsClockActive = ppattributes.ContainsKey("ClockGenActive") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenActive"]);

                    // Enabled
                    IsClockGenerationEnabled = ppattributes.ContainsKey("ClockGenEnable") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenEnable"]);
                }

                // A missing key yields the null default, which Convert turns into 0 or false. A
                // present value that is not a number or a boolean makes Convert throw.
                if (daliattributes != null)
                {
                    // Without a gateway entry the gateway settings keep their current values, but
                    // the line entries are still checked.
                    if (daliattributes.ContainsKey(-1))
                    {
                        // The gateway's flat key and value map, shared by every read below.
                        var gateway = daliattributes[-1];

                        // Gateway Name
                        if (IsNetworkDevice == false)
                        {
                            // Only a device that is not a network device takes its name from the
                            // gateway entry.
                            var gatewayName = gateway.GetValueOrDefault("dbParams/gatewayName", null);
                            // A name that is already set is never overwritten, and a blank gateway
                            // name is ignored.
                            if (string.IsNullOrWhiteSpace(DeviceName) && !string.IsNullOrWhiteSpace(gatewayName))
                            {
                                DeviceName = gatewayName;
                            }
                        }

                        // Device ID
                        DeviceId = Convert.ToInt32(gateway.GetValueOrDefault("deviceID", null));

                        // DisableFactoryReset
                        DisableFactoryReset = Convert.ToBoolean(gateway.GetValueOrDefault("frontPanelUiControl/factoryResetDisabled", null));

                        // ControlGearFailure
                        ControlGearFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/controlGearFailure", null));

                        // LampFailure
                        LampFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/lampFailure", null));

                        // CircuitFailure
                        CircuitFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/circuitFailure", null));

                        // BatteryDurationFailure
                        BatteryDurationFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/batteryDurationFailure", null));

                        // BatteryFailure
                        BatteryFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/batteryFailure", null));

                        // EmergencyLampFailure
                        EmergencyLampFailure = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/emergencyLampFailure", null));

                        // FunctionTestMaxDelayExceeded
                        FunctionTestMaxDelayExceeded = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/functionTestMaxDelayExceeded", null));

                        // DurationTestMaxDelayExceeded
                        DurationTestMaxDelayExceeded = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/durationTestMaxDelayExceeded", null));

                        // FunctionTestFailed
                        FunctionTestFailed = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/functionTestFailed", null));

                        // DurationTestFailed
                        DurationTestFailed = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/durationTestFailed", null));

                        // OpenCircuit
                        OpenCircuit = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/openCircuit", null));

                        // ShortCircuit
                        ShortCircuit = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/shortCircuit", null));

                        // LoadDecrease
                        LoadDecrease = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/loadDecrease", null));

                        // LoadIncrease
                        LoadIncrease = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/loadIncrease", null));

                        // CurrentProtectorActive
                        CurrentProtectorActive = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/currentProtectorActive", null));

                        // ThermalShutdown
                        ThermalShutdown = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/thermalShutdown", null));

                        // ThermalOverload
                        ThermalOverload = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/thermalOverloadWithLightLevelReduction", null));

                        // ReferenceMeasurementFailed
                        ReferenceMeasurementFailed = Convert.ToBoolean(gateway.GetValueOrDefault("brokenDeviceDefinitionMask/referenceMeasurementFailed", null));


                        // App1 Obj
                        Applications[0].SelectedApplicationAddress = Convert.ToInt32(gateway.GetValueOrDefault("lightingApplications/app1", null));

                        // App2 Obj
                        Applications[1].SelectedApplicationAddress = Convert.ToInt32(gateway.GetValueOrDefault("lightingApplications/app2", null));

                        // App3 Obj
                        Applications[2].SelectedApplicationAddress = Convert.ToInt32(gateway.GetValueOrDefault("lightingApplications/app3", null));

                        // App4 Obj
                        Applications[3].SelectedApplicationAddress = Convert.ToInt32(gateway.GetValueOrDefault("lightingApplications/app4", null));


                        // Trigger Group
                        ModeControlGroup.SelectedGroupAddress = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingEnableGroup", null));

                        // ErrorReportingMode
                        ErrorReportingMode = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingMode", null));

                        // RegularReportInterval
                        RegularReportInterval = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingRegularReportInterval", null));

                        // ErrorReportTriggerGroup
                        ErrorReportTriggerGroup.SelectedGroupAddress = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingTriggerGroup", null));


                        // App Group 1
                        for (int i = 0; i < 16; i++)
                        {
                            // Stored zero-based but held one-based. A stored "0" becomes
                            // ApplicationIndex 1, which selects Applications[0], and a missing key
                            // also gives 1.
                            LogicGroupMembership[i].LogicObservableGroup.ApplicationIndex = Convert.ToInt32(gateway.GetValueOrDefault(DaliConstants.KeyDaliLogicGroupXApplicationIndex(i + 1), null)) + 1;
                            // Set after ApplicationIndex and after the four application slots.
                            // Moving to a slot whose address is 255 clears the group to 255
                            // synchronously, so the loaded address must be applied last to
                            // survive.
                            LogicGroupMembership[i].LogicObservableGroup.SelectedGroupAddress = Convert.ToInt32(gateway.GetValueOrDefault(DaliConstants.KeyDaliLogicGroupXGroupAddress(i + 1), null));

                            // Store Options
                            LogicGroupMembership[i].RestoreToPreviousLevel = Convert.ToBoolean(gateway.GetValueOrDefault(DaliConstants.KeyDaliLogicGroupXRestoreToPreviousLevel(i + 1), null));
                            // Each logic group keys its four values by its one-based number i+1.
                            LogicGroupMembership[i].RestoreLevel = Convert.ToInt32(gateway.GetValueOrDefault(DaliConstants.KeyDaliLogicGroupXRestoreLevel(i + 1), null));
                        }

                        // ErrorReportingEnable
                        ErrorReportingRestoreMode = Convert.ToBoolean(gateway.GetValueOrDefault("enableGroupLevelStoreOptions/errorReportingEnable", null));


                        // Send Trigger Group
                        SendTriggerGroup.SelectedGroupAddress = Convert.ToInt32(gateway.GetValueOrDefault("measurementRequestTriggerGroup", null));
                        // Clear Trigger Group
                        ClearTriggerGroup.SelectedGroupAddress = Convert.ToInt32(gateway.GetValueOrDefault("measurementClearTriggerGroup", null));


                        // Resend Action
                        ResendActionSelector.SelectedLevelAddress = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingResendActionSelector", null));
                        // Acknowledge Action
                        AcknowledgeAllActionSelector.SelectedLevelAddress = Convert.ToInt32(gateway.GetValueOrDefault("errorReportingAcknowledgeAllActionSelector", null));

                        // ErrorReporting DestinationNetwork
                        var extStringER = gateway.GetValueOrDefault("networkPathErrorReportAndMeasurements", null);

                        // The value is JSON holding the path; the null-conditional below allows
                        // for a null result.
                        NetworkPathErrorReportAndMeasurements exErReport = DaliJsonConvert.DeserializeObject<NetworkPathErrorReportAndMeasurements>(extStringER);

                        // The stored path, or null, is turned back into a destination network
                        // number relative to this device's own NetworkAddress.
                        DestinationNetwork = NetworkPathSupport.ParseInitialiseDestinationNetwork(exErReport?.Path, NetworkAddress);
                    }

                    // Each line tab receives the full dictionaries and reads its own entry from
                    // them.
                    if (daliattributes.ContainsKey(LineAIndex))
                    {
                        // Line A loads only if its key is present, so a dictionary without it
                        // leaves the tab untouched.
                        LineA.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    }

                    // Same rule for line B.
                    if (daliattributes.ContainsKey(LineBIndex))
                    {
                        LineB.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    }
                }
            }
            finally
            {
                // Always ends with IsInitialising false, whatever value was passed in.
                IsInitialising = false;
                // Closes the bracket opened at the start of the load.
                ShouldTrackChangesSubject.OnNext(true);
            }
        }

        /// <summary>
        /// Serialise All Attributes
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="ppattributes"></param>
        /// <param name="customattributes"></param>
        /// <param name="daliattributes"></param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // Base save first
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // Attributes
            if (attributes == null) attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();


            // PP Attributes
            if (ppattributes == null) ppattributes = new Dictionary<string, string>();

            // Project
            ppattributes["Project"] = ProjectName;

            // Enabled
            ppattributes["ClockGenEnable"] = PPValue.ConvertToPPValue(IsClockGenerationEnabled, false, true);


            // DALI attributes
            if (daliattributes == null) daliattributes = new Dictionary<int, IDictionary<string, string>>();
            // Creates the gateway entry if the base save did not supply one, so the writes below
            // always have a target.
            if (!daliattributes.ContainsKey(-1))
            {
                daliattributes[-1] = new Dictionary<string, string>();
            }

            // Every gateway key below is written into this one map.
            var gateway = daliattributes[-1];

            // Gateway Name
            if (IsNetworkDevice == false)
            {
                // Mirrors the load, so the name is written only for a device that is not a network
                // device.
                gateway["dbParams/gatewayName"] = DeviceName;
            }


            // Device ID
            gateway["deviceID"] = DeviceId.ToString();


            // DisableFactoryReset
            gateway["frontPanelUiControl/factoryResetDisabled"] = DisableFactoryReset.ToString();


            // ControlGearFailure
            gateway["brokenDeviceDefinitionMask/controlGearFailure"] = ControlGearFailure.ToString();

            // LampFailure
            gateway["brokenDeviceDefinitionMask/lampFailure"] = LampFailure.ToString();

            // CircuitFailure
            gateway["brokenDeviceDefinitionMask/circuitFailure"] = CircuitFailure.ToString();

            // BatteryDurationFailure
            gateway["brokenDeviceDefinitionMask/batteryDurationFailure"] = BatteryDurationFailure.ToString();

            // BatteryFailure
            gateway["brokenDeviceDefinitionMask/batteryFailure"] = BatteryFailure.ToString();

            // EmergencyLampFailure
            gateway["brokenDeviceDefinitionMask/emergencyLampFailure"] = EmergencyLampFailure.ToString();

            // FunctionTestMaxDelayExceeded
            gateway["brokenDeviceDefinitionMask/functionTestMaxDelayExceeded"] = FunctionTestMaxDelayExceeded.ToString();

            // DurationTestMaxDelayExceeded
            gateway["brokenDeviceDefinitionMask/durationTestMaxDelayExceeded"] = DurationTestMaxDelayExceeded.ToString();

            // FunctionTestFailed
            gateway["brokenDeviceDefinitionMask/functionTestFailed"] = FunctionTestFailed.ToString();

            // DurationTestFailed
            gateway["brokenDeviceDefinitionMask/durationTestFailed"] = DurationTestFailed.ToString();

            // OpenCircuit
            gateway["brokenDeviceDefinitionMask/openCircuit"] = OpenCircuit.ToString();

            // ShortCircuit
            gateway["brokenDeviceDefinitionMask/shortCircuit"] = ShortCircuit.ToString();

            // LoadDecrease
            gateway["brokenDeviceDefinitionMask/loadDecrease"] = LoadDecrease.ToString();

            // LoadIncrease
            gateway["brokenDeviceDefinitionMask/loadIncrease"] = LoadIncrease.ToString();

            // CurrentProtectorActive
            gateway["brokenDeviceDefinitionMask/currentProtectorActive"] = CurrentProtectorActive.ToString();

            // ThermalShutdown
            gateway["brokenDeviceDefinitionMask/thermalShutdown"] = ThermalShutdown.ToString();

            // ThermalOverload
            gateway["brokenDeviceDefinitionMask/thermalOverloadWithLightLevelReduction"] = ThermalOverload.ToString();

            // ReferenceMeasurementFailed
            gateway["brokenDeviceDefinitionMask/referenceMeasurementFailed"] = ReferenceMeasurementFailed.ToString();


            // App1 Obj
            gateway["lightingApplications/app1"] = Applications[0].SelectedApplicationAddress.ToString();

            // App2 Obj
            gateway["lightingApplications/app2"] = Applications[1].SelectedApplicationAddress.ToString();

            // App3 Obj
            gateway["lightingApplications/app3"] = Applications[2].SelectedApplicationAddress.ToString();

            // App4 Obj
            gateway["lightingApplications/app4"] = Applications[3].SelectedApplicationAddress.ToString();


            // Trigger Group
            gateway["errorReportingEnableGroup"] = ModeControlGroup.SelectedGroupAddress.ToString();

            // ErrorReportingMode
            gateway["errorReportingMode"] = ErrorReportingMode.ToString();

            // ErrorReportingEnable Store Options
            gateway["enableGroupLevelStoreOptions/errorReportingEnable"] = ErrorReportingRestoreMode.ToString();

            // RegularReportInterval
            gateway["errorReportingRegularReportInterval"] = RegularReportInterval.ToString();

            // ErrorReportTriggerGroup
            gateway["errorReportingTriggerGroup"] = ErrorReportTriggerGroup.SelectedGroupAddress.ToString();


            // Send Trigger Group
            gateway["measurementRequestTriggerGroup"] = SendTriggerGroup.SelectedGroupAddress.ToString();

            // Clear Trigger Group
            gateway["measurementClearTriggerGroup"] = ClearTriggerGroup.SelectedGroupAddress.ToString();


            // Resend Action
            gateway["errorReportingResendActionSelector"] = ResendActionSelector.SelectedLevelAddress.ToString();

            // Acknowledge Action
            gateway["errorReportingAcknowledgeAllActionSelector"] = AcknowledgeAllActionSelector.SelectedLevelAddress.ToString();

            // errorReport Destination Network
            int[] NetworkPathER = NetworkPathSupport.GetDestinationNetworkPathArray(NetworkAddress, DestinationNetwork);
            
            // Wraps the computed path array in the same type the load deserialises, keeping the
            // JSON shape symmetric.
            var exEr = new NetworkPathErrorReportAndMeasurements
            {
                Path = NetworkPathER
            };
            // DaliJsonConvert turns the wrapper into the JSON string the load expects.
            var extStringER = DaliJsonConvert.SerializeObject(exEr);
            // The error reporting and measurement copies share one field, so one path serves both.
            gateway["networkPathErrorReportAndMeasurements"] = extStringER;

            // DALI Panel Logic Group
            for (int i = 0; i < 16; i++)
            {
                // App Group
                gateway[DaliConstants.KeyDaliLogicGroupXApplicationIndex(i + 1)] = (LogicGroupMembership[i].LogicObservableGroup.ApplicationIndex - 1).ToString();
                // The application index written just above goes out zero-based: ApplicationIndex
                // minus one, so slot 3 becomes "2". This matches the +1 on load. The group address
                // is written unchanged.
                gateway[DaliConstants.KeyDaliLogicGroupXGroupAddress(i + 1)] = LogicGroupMembership[i].LogicObservableGroup.SelectedGroupAddress.ToString();

                // Store Options
                gateway[DaliConstants.KeyDaliLogicGroupXRestoreToPreviousLevel(i + 1)] = LogicGroupMembership[i].RestoreToPreviousLevel.ToString();
                // Booleans go out as "True" or "False", which Convert.ToBoolean reads back on
                // load.
                gateway[DaliConstants.KeyDaliLogicGroupXRestoreLevel(i + 1)] = LogicGroupMembership[i].RestoreLevel.ToString();
            }


            // DALI LineA and LineB attributes
            if (daliattributes.ContainsKey(LineAIndex))
            {
                // A line is merged only if its key is already in daliattributes after the base
                // save. If the key is absent, that line's settings are not written.
                LineA.MergeSerialiseAllAttributes(in attributes, in ppattributes, in daliattributes);
            }

            if (daliattributes.ContainsKey(LineBIndex))
            {
                LineB.MergeSerialiseAllAttributes(in attributes, in ppattributes, in daliattributes);
            }
        }
        #endregion

        #region GetStandardValuesForProperty
        /// <summary>
        /// Get Standard Values For Property
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // Supplies the drop-down entries for the properties that use a combo box editor.
            switch (propertyname)
            {
                case nameof(DeviceId):
                case nameof(DeviceIDER):
                    // Both device id rows share one collection instance.
                    return availabledeviceids;

                case nameof(ErrorReportingMode): ///ER Mode
                    // Stored values 0 to 2, in the same order as the labels.
                    return new List<KeyValueSelectionPair>
                    {
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_Mode_TriggeredOnly, SelectedValue = 0},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_Mode_AlwaysOnMostRecentOnly, SelectedValue = 1},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_Mode_AlwaysOnMostRecentAndMostSevere, SelectedValue = 2},
                    };

                case nameof(RegularReportInterval): ///ER Regular Reports
                    // Each value is paired with the label beside it. The values grow in the same
                    // proportion as the labelled durations, from 1 for the 15-minute entry to 192
                    // for the 48-hour one, and 0 stands for no regular reports.
                    return new List<KeyValueSelectionPair>
                    {
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_NoRegularReports, SelectedValue = 0},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_15Minutes, SelectedValue = 1},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_30Minutes, SelectedValue = 2},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_60Minutes, SelectedValue = 4},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_2Hours, SelectedValue = 8},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_4Hours, SelectedValue = 16},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_6Hours, SelectedValue = 24},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_12Hours, SelectedValue = 48},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_24Hours, SelectedValue = 96},
                        new KeyValueSelectionPair() {DisplayValue = PropertyEditor.ErrorReporting_RegularReportInterval_48Hours, SelectedValue = 192},
                    };

                case nameof(DestinationNetwork):
                case nameof(DestinationNetworkER):
                    // Both destination network rows use the connected networks collection exposed
                    // through INetworkPathSupport.
                    return connectednetworksbindable;

                default:
                    // Names not listed fall back to the base device's values.
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
        #endregion

        #region GetPropertyReadOnly

        /// <summary>
        /// Get Property Read Only
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            // Every case above the first return falls through to false, so all those properties
            // stay editable.
            switch (propertyname)
            {
                // Config: General
                case "StatusUpdateInterval":
                case nameof(DeviceId):

                // Config: CDG Configuration
                case nameof(DisableFactoryReset):

                // Config: CDG Broken Device Reporting  
                case nameof(ControlGearFailure):
                case nameof(LampFailure):
                case nameof(CircuitFailure):
                case nameof(BatteryDurationFailure):
                case nameof(BatteryFailure):
                case nameof(EmergencyLampFailure):
                case nameof(FunctionTestMaxDelayExceeded):
                case nameof(DurationTestMaxDelayExceeded):
                case nameof(FunctionTestFailed):
                case nameof(DurationTestFailed):
                case nameof(OpenCircuit):
                case nameof(ShortCircuit):
                case nameof(LoadDecrease):
                case nameof(LoadIncrease):
                case nameof(CurrentProtectorActive):
                case nameof(ThermalShutdown):
                case nameof(ThermalOverload):
                case nameof(ReferenceMeasurementFailed):

                // Config: ER Error Reporting
                case nameof(ModeControlGroup):
                case nameof(ErrorReportingMode):
                case nameof(LogicGroupMembership):
                    // The last of the editable group; everything above falls through to this
                    // false.
                    return false;


                case nameof(FirmwareVersion):
                case nameof(IsClockActive):
                    // Firmware version and clock status are shown but cannot be edited.
                    return true;

                case nameof(RegularReportInterval):
                    // Depends on the current mode, which is why the ErrorReportingMode setter
                    // notifies this property.
                    return GetReadOnlyForRegularReportInterval();

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <summary>
        /// Returns if the RegularReportInterval is Read Only, TimeBase aka Disabled
        /// </summary>
        /// <returns></returns>
        private bool GetReadOnlyForRegularReportInterval()
        {
            // Mode 0 makes the interval read-only, while modes 1 and 2 leave it editable.
            switch (ErrorReportingMode)
            {
                case 0:
                    return true; // "Only send when triggered"
                case 1:
                case 2:
                    return false;
            }
            // Any mode outside 0 to 2 also leaves the interval editable.
            return false;
        }
        #endregion

        #region GetPropertyVisibility

        /// <summary>
        /// Get Property Visibility
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override bool GetPropertyVisibility(string propertyname)
        {
            // Only the two action selectors have their own rule. Everything else uses the base.
            switch (propertyname)
            {
                // Config: ER Error Reporting
                case nameof(ResendActionSelector):
                case nameof(AcknowledgeAllActionSelector):
                    // Hidden while the error report trigger group is 255.
                    // RaiseActionSelectorsChanged raises change notification for both selectors
                    // whenever that group changes.
                    return !(ErrorReportTriggerGroup.SelectedGroupAddress == 255);

                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }
        #endregion

        #region GetPropertyEnabled

        /// <summary>
        /// Get Property Enabled
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override bool GetPropertyEnabled(string propertyname)
        {
            // Nothing is overridden here; every property defers to the base.
            switch (propertyname)
            {
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }
        #endregion

        #region GetPropertyHasStandardValues
        /// <summary>
        /// Get Property Has Standard Values
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public override bool GetPropertyHasStandardValues(string propertyName)
        {
            // Names listed here report true; all others defer to the base.
            switch (propertyName)
            {                
                case nameof(RegularReportInterval):
                case nameof(DestinationNetwork):
                case nameof(DestinationNetworkER):
                case nameof(DeviceId):
                    return true;

                default:
                    return base.GetPropertyHasStandardValues(propertyName);
            }
        }
        #endregion

        #region GetIsExpandedDefaultForCategory
        /// <summary>
        /// Get Is Expanded Default For Category
        /// </summary>
        /// <param name="categoryname"></param>
        /// <returns></returns>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            switch (categoryname)
            {
                // Resource strings are not compile-time constants, so each category is matched
                // with a pattern guard instead of a constant case.
                case var s when s.Equals(PropertyEditor.Category_CDG_Configuration):
                case var s2 when s2.Equals(PropertyEditor.CDG_Configuration_BrokenDeviceReportingNestedInConfiguration):
                case var s3 when s3.Equals(PropertyEditor.CDG_Configuration_BrokenDeviceReporting):
                case var s4 when s4.Equals(PropertyEditor.CategoryApplication):
                case var s5 when s5.Equals(PropertyEditor.CategoryGlobal):
                    return true;

                default:
                    return base.GetIsExpandedDefaultForCategory(categoryname);
            }
        }
        #endregion

        #region GetSortedCategoryList
        /// <summary>
        /// Get Sorted Category List
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetSortedCategoryList()
        {
            // Categories appear in this order, starting with the application slots and ending with
            // the status category.
            return new List<string>
            {
                PropertyEditor.CategoryApplication,
                PropertyEditor.Category_CDG_Configuration,
                PropertyEditor.CDG_Configuration_BrokenDeviceReportingNestedInConfiguration,
                PropertyEditor.CDG_Configuration_BrokenDeviceReporting,
                PropertyEditor.CategoryErrorReporting,
                PropertyEditor.CategoryMeasurement,
                PropertyEditor.Logic,
                PropertyEditor.CategoryGlobal,
                PropertyEditor.CategoryUnitIdentification,
                PropertyEditor.CategoryStatus,
            };
        }

        /// <summary>
        /// Async method to get available Ids from a network.
        /// </summary>
        /// <param name="networkAddress">The C-Bus network address.</param>
        /// <returns>An availabledeviceids parameter.</returns>
        private async Task<ObservableCollectionExtended<KeyValueSelectionPair>> GetAvailableDeviceIdsAsync(int networkAddress)
        {
            // Builds a fresh list on every call rather than editing the shared availabledeviceids
            // collection.
            var newavailabledeviceids = new ObservableCollectionExtended<KeyValueSelectionPair>();

            // The device service returns the ids already in use on that network, or null.
            var response = await deviceService.GetAllDevicesIDAsync(networkAddress);

            // Offers ids 0 to 254 only; 255 is added separately as the not-assigned entry.
            for (int indx = 0; indx < 255; indx++)
            {
                // An id is skipped if another device already uses it. This device's own id is
                // always kept, and a null response skips nothing.
                if ((DeviceId != indx) && (response != null) && response.Any(x => x == indx)) continue;

                newavailabledeviceids.Add(new KeyValueSelectionPair() { SelectedValue = indx, DisplayValue = $"{indx}" });
            }

            // Add not assigned
            newavailabledeviceids.Insert(0, new KeyValueSelectionPair() { SelectedValue = 255, DisplayValue = "<Not Assigned>" });

            // The not-assigned entry sits first. For example, with ids {3, 5} in use and DeviceId
            // 5, the result is 255, 0, 1, 2, 4, 5, 6 and so on up to 254.
            return newavailabledeviceids;
        }
        #endregion

        #region Validation
        /// <summary>
        /// Get Validator
        /// </summary>
        /// <returns></returns>
        protected override IValidator GetValidator()
        {
            // Return the validator
            return new SysDal2DeviceValidator();
        }
        #endregion

        #region HelperMethods

        /// <summary>
        /// Raises the PropertyChanged() event on all DALI action selectors.
        /// </summary>
        /// <param name="groupAddress">The newly selected group address.</param>
        private void RaiseActionSelectorsChanged(int groupAddress)
        {
            // Change notification for both selectors lets the grid re-read their visibility, which
            // depends on the trigger group's address.
            this.RaisePropertyChanged(nameof(ResendActionSelector));
            this.RaisePropertyChanged(nameof(AcknowledgeAllActionSelector));
        }

        /// <summary>
        /// Returns a tuple contianing all required data for missing checks.
        /// Must only be called when missing checks could be necessary.
        /// </summary>
        /// <returns></returns>
        private (List<DaliObservableApplicationGroupMember> daliAppGroupMembers,
            List<CbusObservableGroup> cbusGroups,
            List<CbusObservableApplicationGroup> cbusAppGroups) GetAllGroupObservables()
        {
            // Starts with both broadcast groups, then adds every DALI and virtual group of both
            // lines. The set matches the members watched in the constructor.
            var daliAppGroupMembers = new List<DaliObservableApplicationGroupMember>
            {
                LineA.BroadcastGroup.ObservableApplicationGroup,
                LineB.BroadcastGroup.ObservableApplicationGroup
            };
            daliAppGroupMembers.AddRange(LineA.DaliGroups.Concat(LineB.DaliGroups).Concat(LineA.VirtualGroups).Concat(LineB.VirtualGroups).Select(x => x.ObservableApplicationGroup));

            // The six fixed C-Bus groups: mode control, the three global triggers, and each line's
            // WBO enable group.
            var cbusGroups = new List<CbusObservableGroup>
            {
                ModeControlGroup,
                ErrorReportTriggerGroup,
                SendTriggerGroup,
                ClearTriggerGroup,
                LineA.WboEnableGroup,
                LineB.WboEnableGroup
            };
            // Adds the trigger group of every scene on both lines.
            cbusGroups.AddRange(LineA.SceneTriggerMap.Concat(LineB.SceneTriggerMap).Select(x => x.TriggerGroup));

            // The sixteen logic groups, in order.
            var cbusAppGroups = LogicGroupMembership.Select(x => x.LogicObservableGroup).ToList();

            return (daliAppGroupMembers, cbusGroups, cbusAppGroups);
        }

        /// <summary>
        /// Method triggered when the application changes; responsible for determining if group changes are necessary via 
        /// the DaliHelper method.
        /// </summary>
        /// <param name="previousApplication">The previously selected application.</param>
        /// <param name="applicationAddress">The newly selected application.</param>
        /// <param name="applicationIndex">The index of the application.</param>
        private async void OnApplicationChange(int? previousApplication, int applicationAddress, int applicationIndex)
        {
            // Since we DataBind to the indexes + 1
            // The applicationIndex should be 1-4, not 0-3.
            var application = networkService.LookupApplication(NetworkAddress, applicationAddress);
            // An async void handler, so every failure is caught and logged here and an error
            // dialog is shown instead of the exception escaping.
            try
            {
                // An unknown application other than 255 stops here before anything is loaded or
                // cleared.
                if ((application == null) && (applicationAddress != 255))
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                    return;
                }

                // Loads the new application's groups when CbusObservableHelper allows it, before
                // any missing checks look at them.
                if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                {
                    // ConfigureAwait(true) resumes on the captured context, so the property
                    // changes that follow happen where they began.
                    await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                }

                // Can't be missing if there never was anything to miss.
                if (!previousApplication.HasValue || previousApplication == 255)
                {
                    // A slot that was empty (255) or had no previous value cannot leave references
                    // behind.
                    return;
                }

                // The full set is gathered only once a previous application is known, so the
                // missing checks below see every member that could refer to a slot.
                var (daliAppGroupMembers, cbusGroups, cbusAppGroups) = GetAllGroupObservables();

                // Change it do 255 if need be.
                if (applicationAddress == 255)
                {
                    // Find any members using this application index, as well as groups with the application address, to be set to 255.
                    foreach (var appGroup in daliAppGroupMembers)
                    {
                        // Members bound to this slot number lose their group.
                        if (appGroup.ApplicationIndex == applicationIndex)
                        {
                            // 255 stands for no group, matching the value the filters always keep
                            // and the sets leave out.
                            appGroup.SelectedGroupAddress = 255;
                            // Also move it to Application A if it's at the other index by mistake, to avoid an unnecessary exception after.
                            // Check the bool to save speed for 3/4 appIndex tabs.
                            if (applicationAddress == 255)
                            {
                                // Moves the member back to slot 1.
                                appGroup.ApplicationIndex = 1;
                            }
                        }
                    }
                    // Plain C-Bus groups are matched by application address, not by slot.
                    foreach (var group in cbusGroups)
                    {
                        // Matched on the application that has just been removed from the slot.
                        if (group.ApplicationAddress == previousApplication)
                        {
                            group.SelectedGroupAddress = 255;
                        }
                    }
                    // Logic groups on this slot are cleared and moved back to slot 1 in the same
                    // way as DALI members.
                    foreach (var appGroup in cbusAppGroups)
                    {
                        if (appGroup.ApplicationIndex == applicationIndex)
                        {
                            appGroup.SelectedGroupAddress = 255;
                            // Also move it to Application A if it's at the other index by mistake, to avoid an unnecessary exception after.
                            // Check the bool to save speed for 3/4 appIndex tabs.
                            if (applicationAddress == 255)
                            {
                                appGroup.ApplicationIndex = 1;
                            }
                        }
                    }

                    // After clearing there is nothing left to check, so no missing checks run.
                    return;
                }

                // With a real new application, the helper is asked which of the referenced groups
                // do not exist under it.
                var missingGroups = missingHelper.GetMissingGroups(cbusAppGroups, cbusGroups, daliAppGroupMembers);
                if (missingGroups.Any())
                {
                    Log.Trace($"UserConfirmation Requested {nameof(OnApplicationChange)}");
                    // The user is asked once for the whole set of missing groups.
                    var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements().ConfigureAwait(true);
                    if (confirmed == true)
                    {
                        // On consent every missing group is created and the selections stay as
                        // they are.
                        await missingHelper.TryCreateGroups(missingGroups).ConfigureAwait(true);
                    }
                    else
                    {
                        // Find any members using this application index, as well as groups with the application address, to be set to 255.
                        foreach (var appGroup in daliAppGroupMembers)
                        {
                            // On refusal, members on this slot are cleared, keeping their slot
                            // number.
                            if (appGroup.ApplicationIndex == applicationIndex)
                            {
                                appGroup.SelectedGroupAddress = 255;
                                // Also move it to Application A if it's at the other index by mistake, to avoid an unnecessary exception after.
                                // Check the bool to save speed for 3/4 appIndex tabs.
                                if (applicationAddress == 255)
                                {
                                    appGroup.ApplicationIndex = 1;
                                }
                            }
                        }
                        foreach (var group in cbusGroups)
                        {
                            // Plain groups on the new application address are cleared in this
                            // branch.
                            if (group.ApplicationAddress == applicationAddress)
                            {
                                group.SelectedGroupAddress = 255;
                            }
                        }
                        foreach (var appGroup in cbusAppGroups)
                        {
                            if (appGroup.ApplicationIndex == applicationIndex)
                            {
                                appGroup.SelectedGroupAddress = 255;
                                // Also move it to Application A if it's at the other index by mistake, to avoid an unnecessary exception after.
                                // Check the bool to save speed for 3/4 appIndex tabs.
                                if (applicationAddress == 255)
                                {
                                    appGroup.ApplicationIndex = 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any failure in the lookup, the loading or the helper lands here.
                await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData, null);
            }

        }

        /// <summary>
        /// Responsible for creating missing hardcoded and populated applications, which will initiate the creation of groups automatically.
        /// Then, creates any missing groups for application members, triggers, or application groups.
        /// The delays are to give other more important C-Bus tasks a chance to finish first.
        /// </summary>
        /// <returns></returns>
        private async Task OnCreateMissingExecuteAsync()
        {
            // Works in stages: applications first, then groups, then levels, each stage followed
            // by a pause on the thread pool scheduler.
            Log.Trace($"Entered {nameof(OnCreateMissingExecuteAsync)}");
            // Check the easy stuff first.
            var missingHardcoded = missingHelper.GetMissingHardcodedApps();
            var missingApps = missingHelper.GetMissingApps(Applications.ToList());
            // Distinct keeps an application that is both hardcoded and missing from a slot from
            // being created twice.
            var appsToCreate = missingHardcoded.Concat(missingApps).Distinct().ToList();
            // A 250 ms pause comes before creation starts.
            await TaskUtilities.Delay(250, schedulerService.ThreadPool).ConfigureAwait(true);

            if (appsToCreate.Any())
            {
                // Creating applications comes first, because the groups checked below belong to
                // them.
                await missingHelper.TryCreateApplications(appsToCreate).ConfigureAwait(true);
                await TaskUtilities.Delay(250, schedulerService.ThreadPool).ConfigureAwait(true);
            }

            // Then the relatively trivial ones for the current device.
            await TaskUtilities.Delay(500, schedulerService.ThreadPool).ConfigureAwait(true);

            // Collected after the applications exist, so the group check runs against the new
            // applications.
            var (daliAppGroupMembers, cbusGroups, cbusAppGroups) = GetAllGroupObservables();

            var missingGroups = missingHelper.GetMissingGroups(cbusAppGroups, cbusGroups, daliAppGroupMembers);
            if (missingGroups.Any())
            {
                await missingHelper.TryCreateGroups(missingGroups).ConfigureAwait(true);
                // A longer 750 ms pause follows group creation, before the level checks.
                await TaskUtilities.Delay(750, schedulerService.ThreadPool).ConfigureAwait(true);
            }

            // Then the hardest stuff on the panel (lengthy waits).
            var baseActionSelectors = new List<BaseLevelVM>
            {
                ResendActionSelector,
                AcknowledgeAllActionSelector
            };
            // Both error reporting selectors plus every action selector of every scene on both
            // lines.
            baseActionSelectors.AddRange(LineA.SceneTriggerMap.SelectMany(x => x.ActionSelectors).Concat(LineB.SceneTriggerMap.SelectMany(x => x.ActionSelectors)));

            var missingLevels = missingHelper.GetMissingLevels(baseActionSelectors);
            if (missingLevels.Any())
            {
                // Creates every missing level in one call, after the groups they belong to.
                await missingHelper.TryCreateLevels(missingLevels, null).ConfigureAwait(true);
            }

            Log.Trace($"Exited {nameof(OnCreateMissingExecuteAsync)}");
        }

        /// <summary>
        /// Method triggered when the application group member changes; responsible for determining if group changes are necessary via 
        /// the DaliHelper method.
        /// </summary>
        /// <param name="previous">The previous application index of the member.</param>
        /// <param name="current">The current application index of the member.</param>
        /// <param name="appGroupMem">The changed application group member.</param>
        private async Task OnApplicationGroupMemberIndexChange(int previous, int current, DaliObservableApplicationGroupMember appGroupMem)
        {
            // ApplicationIndex is one-based, so index n reads Applications[n-1]. For example, a
            // move from 2 to 4 compares the addresses of slots 1 and 3 zero-based.
            var appAddresses = Applications.Select(x => x.SelectedApplicationAddress).ToList();
            // The four slot addresses are read fresh on each change.
            var previousAppAddress = appAddresses[previous - 1];
            var currentAppAddress = appAddresses[current - 1];

            // A member coming from an empty slot has nothing that could be missing.
            if (previousAppAddress == 255) // Can't be missing if there never was anything to miss.
            {
                return;
            }

            // Change it do 255 if need be.
            if (currentAppAddress == 255)
            {
                // Moving onto an empty slot simply clears the member's group, with no prompt.
                appGroupMem.SelectedGroupAddress = 255;
                return;
            }

            // Checks only this one member, passing empty lists for the other two kinds.
            var missingGroups = missingHelper.GetMissingGroups(Enumerable.Empty<CbusObservableApplicationGroup>(), Enumerable.Empty<CbusObservableGroup>(), new[] { appGroupMem });
            if (missingGroups.Any())
            {
                Log.Trace($"UserConfirmation Requested {nameof(OnApplicationGroupMemberIndexChange)}");
                var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements().ConfigureAwait(true);
                // As in OnApplicationChange, consent creates the missing groups.
                if (confirmed == true)
                {
                    await missingHelper.TryCreateGroups(missingGroups).ConfigureAwait(true);
                }
                else
                {
                    // Refusal clears only this member's group and leaves its new slot index in
                    // place.
                    appGroupMem.SelectedGroupAddress = 255;
                }
            }
        }

        /// <summary>
        /// Method triggered when the application group changes; responsible for determining if group changes are necessary via 
        /// the DaliHelper method.
        /// </summary>
        /// <param name="previous">The previous application index of the group.</param>
        /// <param name="current">The current application index of the group.</param>
        /// <param name="appGroup">The changed application group.</param>
        private async Task OnApplicationGroupIndexChange(int previous, int current, CbusObservableApplicationGroup appGroup)
        {
            // The same one-based slot lookup as for DALI members, applied to a logic group.
            var appAddresses = Applications.Select(x => x.SelectedApplicationAddress).ToList();
            var previousAppAddress = appAddresses[previous - 1];
            var currentAppAddress = appAddresses[current - 1];

            if (previousAppAddress == 255) // Can't be missing if there never was anything to miss.
            {
                return;
            }

            // Change it do 255 if need be.
            if (currentAppAddress == 255)
            {
                appGroup.SelectedGroupAddress = 255;
                return;
            }

            // Checks only this logic group, with empty lists for the other two kinds.
            var missingGroups = missingHelper.GetMissingGroups(new[] { appGroup }, Enumerable.Empty<CbusObservableGroup>(), Enumerable.Empty<DaliObservableApplicationGroupMember>());
            if (missingGroups.Any())
            {
                Log.Trace($"UserConfirmation Requested {nameof(OnApplicationGroupIndexChange)}");
                var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements().ConfigureAwait(true);
                if (confirmed == true)
                {
                    await missingHelper.TryCreateGroups(missingGroups).ConfigureAwait(true);
                }
                else
                {
                    // Refusal clears only this logic group's address.
                    appGroup.SelectedGroupAddress = 255;
                }
            }
        }

        /// <summary>
        /// Method triggered when the scene trigger group changes; responsible for determining if level changes
        /// are necessary via the DaliHelper method.
        /// </summary>
        /// <param name="previous">The previous trigger group.</param>
        /// <param name="current">The newly selected trigger group.</param>
        /// <param name="actionSelectors">The action selectors of the scene.</param>
        private async Task OnSceneTriggerGroupChange(int previous, int current, IEnumerable<SceneTriggerMapObservableLevel> actionSelectors)
        {
            // A scene trigger that had no group before cannot have missing levels.
            if (previous == 255) // Can't be missing if there never was anything to miss.
            {
                return;
            }

            // Change them do 255 if need be.
            if (current == 255)
            {
                // Scene action selectors use 256, not 255, as their no-level value, so only
                // selectors not already at 256 are reset.
                var usedSelectors = actionSelectors.Where(x => x.SelectedLevelAddress != 256);
                foreach (var usedSelector in usedSelectors)
                {
                    usedSelector.SelectedLevelAddress = 256;
                }
                return;
            }

            // If every selector is still at 256 there is nothing to look up.
            var anySelectorsUsed = actionSelectors.Select(x => x.SelectedLevelAddress).Where(x => x != 256).Any();
            if (!anySelectorsUsed)
            {
                return; // Nothing actually selected, no point running missing checks.
            }

            // The missing check covers all of this scene's selectors together.
            var missingSelectors = missingHelper.GetMissingLevels(actionSelectors);
            if (missingSelectors.Any())
            {
                Log.Trace($"UserConfirmation Requested {nameof(OnSceneTriggerGroupChange)}");
                var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements().ConfigureAwait(true);
                if (confirmed == true)
                {
                    await missingHelper.TryCreateLevels(missingSelectors, null).ConfigureAwait(true);
                }
                else
                {
                    // Refusal resets every used selector of this scene to 256, the same reset as
                    // when the trigger group is cleared.
                    var usedSelectors = actionSelectors.Where(x => x.SelectedLevelAddress != 256);
                    foreach (var usedSelector in usedSelectors)
                    {
                        usedSelector.SelectedLevelAddress = 256;
                    }
                }
            }
        }

        /// <summary>
        /// OnSceneTriggerGroupChange for ER tab.
        /// </summary>
        /// <param name="previous"></param>
        /// <param name="current"></param>
        /// <param name="actionSelectors"></param>
        /// <returns></returns>
        private async Task OnErrorReportingTriggerGroupChange(int previous, int current, IEnumerable<CbusObservableLevel> actionSelectors)
        {
            // Leaving 255 means there was no group before, so there is nothing to check.
            if (previous == 255) // Can't be missing if there never was anything to miss.
            {
                return;
            }

            // Unlike scenes, moving the error report trigger group to 255 leaves both selectors'
            // levels as they are.
            if (current == 255)
            {
                return;
            }

            // Both error reporting selectors are checked together under the new trigger group.
            var missingSelectors = missingHelper.GetMissingLevels(actionSelectors);
            if (missingSelectors.Any())
            {
                Log.Trace($"UserConfirmation Requested {nameof(OnErrorReportingTriggerGroupChange)}");
                var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements().ConfigureAwait(true);
                if (confirmed == true)
                {
                    await missingHelper.TryCreateLevels(missingSelectors, null).ConfigureAwait(true);
                }
                else
                {
                    // Refusal keeps both selectors' levels unchanged.
                    return; // No nulling out for ER.
                }
            }
        }
        #endregion
    }
}
