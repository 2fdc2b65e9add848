/*
 * Presents one DALI channel or object of a line as an editable property grid model and converts it
 * to and from the line's string key/value data. InitialiseFromAttributes parses that data with
 * validation and change tracking switched off. It keeps parsed bit arrays and shared object id
 * sets, which SerialiseAllAttributes later writes edits back into together with the initial line
 * data, so a load of the same line must come first. The grid asks the override methods for
 * category order, read-only state, visibility and pick lists, and several answers depend on the
 * loaded device types and emergency subtype. Subscriptions made in the constructor watch the four
 * application slots and the thirty-three application group members, and clear or offer to create
 * groups when an application or application index changes.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Classes.Extensions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Dali;
using IxneNor.CBus.PropertyEditor.Validation;
using IxneNor.CBus.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
    using PropertyEditorControl = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    /// <summary>
    /// Property grid model for one DALI channel or object on a line. Values are read from the
    /// line's key/value data in InitialiseFromAttributes and written back in
    /// SerialiseAllAttributes. ObjectId -1 stands for the channel level and leaves the shared
    /// per-object sets as stored.
    /// </summary>
    public class DaliDevice : ValidatableDevice
    {
        /// <summary>
        /// _networkService resolves networks and applications by address and loads an application's
        /// groups. The network observable built in the constructor and OnApplicationChange both
        /// rely on it, and it is also handed to every application slot, group member and the object
        /// properties section.
        /// </summary>
        private readonly INetworkService _networkService;
        /// <summary>
        /// Supplies the thread pool scheduler used for the fixed pauses in
        /// OnCreateMissingExecuteAsync, and is passed on to the child view models.
        /// </summary>
        private readonly ISchedulerService _schedulerService;
        /// <summary>
        /// Shows the error dialog when OnApplicationChange fails, and is passed on to the child
        /// view models.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Editable DynamicData source of the four application slots. Group members receive its
        /// Connect() stream, so they see the same slots the grid shows.
        /// </summary>
        private readonly SourceList<CbusObservableApplication> _applications;
        /// <summary>
        /// Read-only view bound from _applications and exposed as Applications. Entry 0 is
        /// application 1, so a member's 1-based ApplicationIndex n refers to entry n - 1. The load
        /// keys app1 to app4 fill entries 0 to 3 in that order.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CbusObservableApplication> _applicationCollection;
        /// <summary>
        /// Finds the applications, groups and levels the channel refers to that the network lacks,
        /// asks the user whether to create them, and creates them. It follows NetworkAddress and
        /// UnitAddress through the observables passed in the constructor.
        /// </summary>
        private readonly DaliMissingHelper missingHelper;
        /// <summary>
        /// The properties load uses for an absent object-property key, so save starts from them too.
        /// </summary>
        private const string DefaultObjectPropertiesJson = "{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}";

        /// <summary>
        /// Receives false when InitialiseFromAttributes starts and true in its finally block, so a
        /// subscriber can tell stored values being applied from user edits.
        /// </summary>
        [Browsable(false)]
        private readonly Subject<bool> ShouldTrackChangesSubject = new Subject<bool>();

        /// <summary>
        /// Builds the channel's four application slots (read-only names), its own object
        /// properties, the sixteen DALI group and sixteen virtual group memberships, and the
        /// sixteen scene levels, which are limited by the channel's minimum and maximum level.
        /// Services come from the Splat locator.
        /// </summary>
        public DaliDevice()
        {
            // The three services come from the Splat locator through an as cast, so a missing
            // registration or a wrong type leaves the field null here instead of throwing.
            _networkService = Splat.Locator.Current.GetService(typeof(INetworkService)) as INetworkService;
            _schedulerService = Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService;
            _dialogService = Splat.Locator.Current.GetService(typeof(IDialogService)) as IDialogService;

            // Emits the network looked up for the current NetworkAddress, and again each time
            // NetworkAddress changes. Lookups that return null are dropped by WhereNotNull, so the
            // children only receive resolved networks.
            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(_networkService.LookupNetwork)
                                        .WhereNotNull();

            _applications = new SourceList<CbusObservableApplication>();
            // Bind fills _applicationCollection from the source list, and the Subscribe call
            // starts that binding. The indexing into _applicationCollection further down relies on
            // the four Add calls having already reached it.
            _applications.Connect().Bind(out _applicationCollection).Subscribe();
            // One sort configuration, ascending by name, is shared by all four application slots.
            var applicationConfig = new CbusObservableApplication.ApplicationConfig { Sort = CbusObservableApplication.ApplicationConfig.SortNameAsc };
            // Exactly four slots are created. Application1 to Application4, the load keys app1 to
            // app4 and the 1-based ApplicationIndex values 1 to 4 all assume this count.
            for (var i = 0; i < 4; i++)
            {
                // Each slot follows the network observable, so its choice of applications changes
                // with NetworkAddress.
                _applications.Add(new CbusObservableApplication(networkObservable, null, applicationConfig, new BaseApplicationVM.ApplicationServices(_schedulerService, _networkService, _dialogService)));
            }
            // Each helper follows the selected application name of one slot and raises
            // PropertyChanged for the matching ApplicationN property, which has no setter of its
            // own.
            _applicationName1 = _applicationCollection[0].WhenAnyValue(x => x.SelectedApplicationName).ToProperty(this, nameof(Application1));
            _applicationName2 = _applicationCollection[1].WhenAnyValue(x => x.SelectedApplicationName).ToProperty(this, nameof(Application2));
            _applicationName3 = _applicationCollection[2].WhenAnyValue(x => x.SelectedApplicationName).ToProperty(this, nameof(Application3));
            _applicationName4 = _applicationCollection[3].WhenAnyValue(x => x.SelectedApplicationName).ToProperty(this, nameof(Application4));

            // The helper gets address observables rather than fixed values, so it tracks later
            // changes to NetworkAddress and UnitAddress.
            missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress), this.WhenAnyValue(x => x.UnitAddress));

            var services = new ObjectPropertiesSection.ObjectPropertiesServices(_schedulerService, _networkService, _dialogService);
            // The section must exist before the loops below, because GetAllDaliAppGroupMembers
            // starts its list with the section's application group.
            _channelObjectProperties = new ObjectPropertiesSection(this, networkObservable, _applicationCollection, services);

            // One configuration object is shared by all thirty-two group and virtual group members
            // created below.
            var memberConfig = new DaliObservableApplicationGroupMember.ApplicationGroupConfig();
            // NewMember builds a member that follows the network and the live application slots.
            // It then calls BindIsModifiedTo(this), so a change inside the member reaches this
            // device's modified state.
            DaliObservableApplicationGroupMember NewMember()
            {
                var member = new DaliObservableApplicationGroupMember(networkObservable, _applications.Connect(), _schedulerService, _networkService, _dialogService, memberConfig);
                member.BindIsModifiedTo(this);
                return member;
            }
            // Sixteen DALI group members and sixteen virtual group members are built the same way.
            // The load and save loops map them to object property keys 65 to 80 and 82 to 97.
            _daliGroupMembership = Enumerable.Range(0, 16).Select(_ => NewMember()).ToArray();
            _virtualGroups = Enumerable.Range(0, 16).Select(_ => NewMember()).ToArray();
            // Empty sets, so each virtual group has a set before the first load. Loading an object
            // other than ObjectId -1 replaces each one with the set stored for that group.
            _virtualGroupSetArray = Enumerable.Range(0, 16).Select(_ => new HashSet<int>()).ToArray();

            // The scene levels receive the minimum and maximum levels as observables, so each
            // level's limits follow later edits of MinimumLevel and MaximumLevel without the
            // entries being rebuilt.
            var minimumLevel = this.WhenAnyValue(x => x.MinimumLevel);
            var maximumLevel = this.WhenAnyValue(x => x.MaximumLevel);
            sceneMembershipLevels = Enumerable.Range(0, 16).Select(_ => new DaliSceneMembershipLevel(minimumLevel, maximumLevel)).ToArray();
            foreach (var sceneLevel in sceneMembershipLevels)
            {
                sceneLevel.BindIsModifiedTo(this);
            }

            // A changed application index may leave a member's group missing in the new
            // application.
            foreach (var member in GetAllDaliAppGroupMembers())
            {
                // A local copy per iteration gives each subscription its own member in the
                // closure.
                var appGroupMember = member;
                // WhenAnyValue emits the current index first, and Buffer(2, 1) pairs each value
                // with the next, so the first change produces [old, new]. For example, index 1
                // changed to 3 calls OnApplicationGroupMemberIndexChange(1, 3, member). Where
                // drops the single-item buffer left when the stream ends. Assignments to
                // ApplicationIndex during a load reach this subscription as well.
                appGroupMember.WhenAnyValue(x => x.ApplicationIndex)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(async x => await OnApplicationGroupMemberIndexChange(x[0], x[1], appGroupMember));
            }

            // Each of the four slots gets the same previous/current pairing on its application
            // address. The 1-based slot number is passed on, so OnApplicationChange can find the
            // members whose ApplicationIndex points at that slot. The load's assignments to
            // SelectedApplicationAddress also reach these subscriptions when they change an
            // address.
            for (var i = 0; i < _applicationCollection.Count; i++)
            {
                // A fresh variable each iteration gives each closure its own slot number: slot 0
                // passes 1 and slot 3 passes 4.
                var index = i + 1;
                _applicationCollection[i].WhenAnyValue(x => x.SelectedApplicationAddress)
                    .Buffer(2, 1)
                    .Where(x => x.Count == 2)
                    .Subscribe(x => OnApplicationChange(x[0], x[1], index));
            }
        }

        /// <summary>
        /// Hidden from the grid, which shows the slot names through Application1 to Application4.
        /// The load writes SelectedApplicationAddress of entries 0 to 3 directly through this
        /// collection.
        /// </summary>
        [Browsable(false)]
        public ReadOnlyObservableCollection<CbusObservableApplication> Applications
        {
            get { return _applicationCollection; }
        }

        /// <summary>
        /// Only this first application row carries IsExpanded(false). GetPropertyReadOnly makes all
        /// four rows read only.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Applications_Application1), Description =
            nameof(PropertyEditor.Dali_Applications_Application1Description),
            GroupName = nameof(PropertyEditor.Category_Dali_Applications), ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [IsExpanded(false)]
        public string Application1
        {
            // Read only. The text comes from _applicationName1, which takes its value from an
            // observable instead of a setter.
            get { return _applicationName1.Value; }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Applications_Application2), Description =
            nameof(PropertyEditor.Dali_Applications_Application2Description),
            GroupName = nameof(PropertyEditor.Category_Dali_Applications), ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public string Application2
        {
            get { return _applicationName2.Value; }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Applications_Application3), Description =
            nameof(PropertyEditor.Dali_Applications_Application3Description),
            GroupName = nameof(PropertyEditor.Category_Dali_Applications), ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public string Application3
        {
            get { return _applicationName3.Value; }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Applications_Application4), Description =
            nameof(PropertyEditor.Dali_Applications_Application4Description),
            GroupName = nameof(PropertyEditor.Category_Dali_Applications), ResourceType = typeof(PropertyEditor),
            Order = 1)]
        public string Application4
        {
            get { return _applicationName4.Value; }
        }

        /// <summary>
        /// Created once in the constructor, so the four names stay tied to the four original slots.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _applicationName1;
        private readonly ObservableAsPropertyHelper<string> _applicationName2;
        private readonly ObservableAsPropertyHelper<string> _applicationName3;
        private readonly ObservableAsPropertyHelper<string> _applicationName4;

        /// <summary>
        /// After a load, DeviceUsed shows whether ObjectId is in DeviceUsedArray. Toggling it
        /// changes only the flag, and the shared set gains or loses this id when
        /// SerialiseAllAttributes runs. For ObjectId -1 it loads as false.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceUsed), Description =
            nameof(PropertyEditor.Dali_DeviceUsedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ControlMapping), ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DeviceUsed
        {
            get { return _deviceUsed; }
            set { this.SetPropertyIfChanged(ref _deviceUsed, value); }
        }

        private bool _deviceUsed;

        /// <summary>
        /// Set of object ids on this line that are marked as used. DeviceUsed shows whether
        /// ObjectId is in it.
        /// </summary>
        [Browsable(false)]
        public HashSet<int> DeviceUsedArray { get; set; }

        /// <summary>
        /// Holds the editable fields of this object's own object property record, the key ObjectId
        /// + 1. The save writes the section back only when ObjectId is not -1.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ChannelAddressMapping), Description =
            nameof(PropertyEditor.Dali_ChannelAddressMappingDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ControlMapping), ResourceType = typeof(PropertyEditor),
            Order = 7)]
        public ObjectPropertiesSection ChannelObjectProperties => _channelObjectProperties;

        /// <summary>
        /// Created in the constructor with the network, the four slots and the services; its
        /// ObservableApplicationGroup is the first entry of GetAllDaliAppGroupMembers.
        /// </summary>
        private readonly ObjectPropertiesSection _channelObjectProperties;

        /// <summary>
        /// Raw bitmask behind GroupMembership; bit i belongs to GroupMembership[i]. It is rebuilt
        /// from the membership flags on save.
        /// </summary>
        [Browsable(false)]
        public int GroupMembershipBitmask16 { get; set; }

        /// <summary>
        /// Each of the sixteen entries pairs an IsMember flag with an application index and a group
        /// address. The flag comes from bit i of GroupMembershipBitmask16, and the index and
        /// address come from object property key 65 + i.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DaliGroup_NamedMembership), Description =
            nameof(PropertyEditor.DaliGroupDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ControlMapping), ResourceType = typeof(PropertyEditor),
            Order = 10)]
        [Editor(typeof(ObservableApplicationGroupMemberCustomPropertyEditor), typeof(PropertyEditorControl))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public DaliObservableApplicationGroupMember[] GroupMembership => _daliGroupMembership;

        /// <summary>
        /// One member set per virtual group, indexed like VirtualGroups and shared with the other
        /// objects on the line.
        /// </summary>
        private HashSet<int>[] _virtualGroupSetArray;

        /// <summary>
        /// Unlike GroupMembership, IsMember here is read from and written to a shared set of object
        /// ids per virtual group, not a bitmask of this object. The application index and group
        /// address come from object property key 82 + i.
        /// </summary>
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.Dali_VirtualGroup_NamedMembership), Description =
            nameof(PropertyEditor.ControlMapping_VirtualGroups_VirtualGroupDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_VirtualGroups), ResourceType = typeof(PropertyEditor)
           )]
        [Editor(typeof(ObservableApplicationGroupMemberCustomPropertyEditor), typeof(PropertyEditorControl))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public DaliObservableApplicationGroupMember[] VirtualGroups => _virtualGroups;

        /// <summary>
        /// Created by the load from the stored group mask and changed in place by the save, which
        /// then packs it into GroupMembershipBitmask16.
        /// </summary>
        private System.Collections.BitArray _daliGroupMembershipBitArray;
        private readonly DaliObservableApplicationGroupMember[] _daliGroupMembership;
        /// <summary>
        /// Filled once in the constructor with sixteen members; neither the load nor the save
        /// reassigns it.
        /// </summary>
        private DaliObservableApplicationGroupMember[] _virtualGroups;

        /// <summary>
        /// Kept out of the grid, which shows this value through LampTimeHours divided by 60. The
        /// load reads it from slot ObjectId of LampTimeArray and the save writes it back to that
        /// slot. For ObjectId -1 it stays null.
        /// </summary>
        [Browsable(false)]
        public uint? LampTime
        {
            get { return this._lampTime; }
            set { this.SetPropertyIfChanged(ref _lampTime, value); }
        }

        private uint? _lampTime;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LampTime), Description =
            nameof(PropertyEditor.Dali_LampTimeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_DeviceControl), ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(LampTimeCustomPropertyEditor), typeof(PropertyEditorControl))]
        public uint? LampTimeHours
        {
            get
            {
                // Whole hours from LampTime by integer division, so 150 gives 2 and 59 gives 0. A
                // null LampTime stays null.
                return LampTime / 60u;
            }
            set
            {
                // Any assignment sets LampTime to zero, whatever value was given.
                this.LampTime = new uint?(0);
            }
        }

        /// <summary>
        /// One entry per object id, loaded from lampRunningTime. The load reads slot ObjectId, and
        /// the save replaces that slot and serialises the whole array. For ObjectId -1 it is empty
        /// and the stored text is copied unchanged.
        /// </summary>
        [Browsable(false)]
        public DaliExtParamProxyLineLampRunningTimeResponse[] LampTimeArray { get; set; }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RemoteOn),
            Description = nameof(PropertyEditor.Dali_RemoteOnDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_DeviceControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool RemoteOn
        {
            get { return _remoteOn; }
            set { this.SetPropertyIfChanged(ref _remoteOn, value); }
        }

        private bool _remoteOn;

        /// <summary>
        /// Object ids with remote-on set, shared by the whole line. The save adds or removes only
        /// this ObjectId and writes the whole set. For ObjectId -1 it is empty and the stored
        /// remoteOn text is copied unchanged.
        /// </summary>
        [Browsable(false)]
        public HashSet<int> RemoteOnArray { get; set; }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RemoteOff),
            Description = nameof(PropertyEditor.Dali_RemoteOffDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_DeviceControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool RemoteOff
        {
            get { return _remoteOff; }
            set { this.SetPropertyIfChanged(ref _remoteOff, value); }
        }

        private bool _remoteOff;

        /// <summary>
        /// Handled like RemoteOnArray, with the remoteOff key.
        /// </summary>
        [Browsable(false)]
        public HashSet<int> RemoteOffArray { get; set; }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_MinimumLevel),
            Description = nameof(PropertyEditor.Dali_MinimumLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditorControl))]
        public int MinimumLevel
        {
            get { return _minimumLevel; }
            set
            {
                // Minimum and maximum bound the pick lists of the other level properties. A change
                // raises PropertyChanged for those properties so the grid rebuilds their choices.
                if (_minimumLevel != value)
                {
                    this.SetPropertyIfChanged(ref _minimumLevel, value);
                    this.RaisePropertyChanged(nameof(MaximumLevel));
                    this.RaisePropertyChanged(nameof(RecoveryLevel));
                    this.RaisePropertyChanged(nameof(FailureLevel));
                }
            }
        }
        private int _minimumLevel;

        /// <summary>
        /// A real change raises PropertyChanged for MinimumLevel, RecoveryLevel and FailureLevel,
        /// because their pick lists use MaximumLevel as a bound. A repeated value raises nothing,
        /// which the load relies on when it raises both level names itself.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_MaximumLevel),
            Description = nameof(PropertyEditor.Dali_MaximumLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditorControl))]
        public int MaximumLevel
        {
            get { return _maximumLevel; }
            set
            {
                if (_maximumLevel != value)
                {
                    this.SetPropertyIfChanged(ref _maximumLevel, value);
                    this.RaisePropertyChanged(nameof(MinimumLevel));
                    this.RaisePropertyChanged(nameof(RecoveryLevel));
                    this.RaisePropertyChanged(nameof(FailureLevel));
                }
            }
        }
        private int _maximumLevel;

        /// <summary>
        /// Its pick list runs from the higher of MinimumLevel and PhysicalMinimumLevel up to
        /// MaximumLevel, with Off (0) first and 255 last, as built in GetStandardValuesForProperty.
        /// The setter stores any value; only the pick list applies the range.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RecoveryLevel),
            Description = nameof(PropertyEditor.Dali_RecoveryLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditorControl))]
        public int RecoveryLevel
        {
            get { return _recoveryLevel; }
            set { this.SetPropertyIfChanged(ref _recoveryLevel, value); }
        }
        private int _recoveryLevel;

        /// <summary>
        /// Uses the same range as RecoveryLevel, but 255 carries the ignore-failure text instead of
        /// restore-to-previous. Both rows are hidden for the Blended and LogicOnly subtypes.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FailureLevel),
            Description = nameof(PropertyEditor.Dali_FailureLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditorControl))]
        public int FailureLevel
        {
            get { return _failureLevel; }
            set { this.SetPropertyIfChanged(ref _failureLevel, value); }
        }
        private int _failureLevel;

        /// <summary>
        /// EmergencyLevel, ProlongTime and TestTimeout are read from and written to the
        /// emergencyParams202 keys. They are shown only when DeviceType1 is set, and
        /// GetPropertyReadOnly leaves their editing to the base.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyLevel),
            Description = nameof(PropertyEditor.Dali_EmergencyLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int EmergencyLevel
        {
            get { return _emergencyLevel; }
            set { this.SetPropertyIfChanged(ref _emergencyLevel, value); }
        }
        private int _emergencyLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ProlongTime),
            Description = nameof(PropertyEditor.Dali_ProlongTimeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int ProlongTime
        {
            get { return _prolongTime; }
            set { this.SetPropertyIfChanged(ref _prolongTime, value); }
        }
        private int _prolongTime;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_TestTimeout),
            Description = nameof(PropertyEditor.Dali_TestTimeoutDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int TestTimeout
        {
            get { return _testTimeout; }
            set { this.SetPropertyIfChanged(ref _testTimeout, value); }
        }
        private int _testTimeout;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_PhysicalMinimumLevel),
            Description = nameof(PropertyEditor.Dali_PhysicalMinimumLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int PhysicalMinimumLevel
        {
            get { return _physicalMinimumLevel; }
            set
            {
                // The physical minimum bounds all four level pick lists, so each is refreshed.
                // Validation and the cascade run only when validation is enabled, so a load does
                // neither.
                if (_physicalMinimumLevel != value)
                {
                    this.SetPropertyIfChanged(ref _physicalMinimumLevel, value);
                    this.RaisePropertyChanged(nameof(MinimumLevel));
                    this.RaisePropertyChanged(nameof(MaximumLevel));
                    this.RaisePropertyChanged(nameof(RecoveryLevel));
                    this.RaisePropertyChanged(nameof(FailureLevel));
                    // The new value is already stored when this throws. The cascade below runs
                    // only if the PhysicalMinimumLevel rule set passed.
                    this.ValidateAndThrow(nameof(PhysicalMinimumLevel));
                    this.CascadeEnforceLimits(nameof(PhysicalMinimumLevel));
                }
            }
        }
        private int _physicalMinimumLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyMinimumLevel),
            Description = nameof(PropertyEditor.Dali_EmergencyMinimumLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int EmergencyMinimumLevel
        {
            get { return _emergencyMinimumLevel; }
            set { this.SetPropertyIfChanged(ref _emergencyMinimumLevel, value); }
        }
        private int _emergencyMinimumLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyMaximumLevel),
            Description = nameof(PropertyEditor.Dali_EmergencyMaximumLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int EmergencyMaximumLevel
        {
            get { return _emergencyMaximumLevel; }
            set { this.SetPropertyIfChanged(ref _emergencyMaximumLevel, value); }
        }
        private int _emergencyMaximumLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RatedDuration),
            Description = nameof(PropertyEditor.Dali_RatedDurationDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LevelsNestedInControl),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int RatedDuration
        {
            get { return _ratedDuration; }
            set { this.SetPropertyIfChanged(ref _ratedDuration, value); }
        }
        private int _ratedDuration;

        /// <summary>
        /// Stored as text and compared case-sensitively with DaliEmergencySubType names in
        /// GetPropertyVisibility. A null value matches none of them, so RecoveryLevel and
        /// FailureLevel stay visible and LightSourceLife stays hidden. The save does not write it.
        /// </summary>
        [Browsable(false)]
        public string EmergencySubType { get; set; }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LightSourceLife),
            Description = nameof(PropertyEditor.Dali_LightSourceLifeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_EmergencyLight),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int LightSourceLife
        {
            get { return _lightSourceLife; }
            set
            {
                // Checked with the LightSourceLife rule set after the value is stored. No check
                // runs during a load.
                if (_lightSourceLife != value)
                {
                    this.SetPropertyIfChanged(ref _lightSourceLife, value);
                    this.ValidateAndThrow(nameof(LightSourceLife));
                }
            }
        }
        private int _lightSourceLife;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_BatteryChargePercent),
            Description = nameof(PropertyEditor.Dali_BatteryChargePercentDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_EmergencyLight),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int BatteryChargePercent
        {
            get { return _batteryChargePercent; }
            set { this.SetPropertyIfChanged(ref _batteryChargePercent, value); }
        }
        private int _batteryChargePercent;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestResultMinutes),
            Description = nameof(PropertyEditor.Dali_DurationTestResultMinutesDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_EmergencyLight),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int DurationTestResultMinutes
        {
            get { return _durationTestResultMinutes; }
            set { this.SetPropertyIfChanged(ref _durationTestResultMinutes, value); }
        }
        private int _durationTestResultMinutes;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LampEmergencyTime),
            Description = nameof(PropertyEditor.Dali_LampEmergencyTimeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_EmergencyLight),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int LampEmergencyTime
        {
            get { return _lampEmergencyTime; }
            set { this.SetPropertyIfChanged(ref _lampEmergencyTime, value); }
        }
        private int _lampEmergencyTime;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LampTotalTime),
            Description = nameof(PropertyEditor.Dali_LampTotalTimeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_EmergencyLight),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public int LampTotalTime
        {
            get { return _lampTotalTime; }
            set { this.SetPropertyIfChanged(ref _lampTotalTime, value); }
        }
        private int _lampTotalTime;

        /// <summary>
        /// Bits 0 to 7 of EmergencyModeBitMask, created by the load. The save writes the eight mode
        /// flags into this same array and packs it back, so it holds a value only after a load that
        /// found the line.
        /// </summary>
        private System.Collections.BitArray _emergencyModeBit;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RestModeActive),
            Description = nameof(PropertyEditor.Dali_RestModeActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool RestModeActive
        {
            get { return _restModeActive; }
            set { this.SetPropertyIfChanged(ref _restModeActive, value); }
        }
        private bool _restModeActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_NormalModeActive),
            Description = nameof(PropertyEditor.Dali_NormalModeActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool NormalModeActive
        {
            get { return _normalModeActive; }
            set { this.SetPropertyIfChanged(ref _normalModeActive, value); }
        }
        private bool _normalModeActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyModeActive),
            Description = nameof(PropertyEditor.Dali_EmergencyModeActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool EmergencyModeActive
        {
            get { return _emergencyModeActive; }
            set { this.SetPropertyIfChanged(ref _emergencyModeActive, value); }
        }
        private bool _emergencyModeActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ExtendedEmergencyModeActive),
            Description = nameof(PropertyEditor.Dali_ExtendedEmergencyModeActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool ExtendedEmergencyModeActive
        {
            get { return _extendedEmergencyModeActive; }
            set { this.SetPropertyIfChanged(ref _extendedEmergencyModeActive, value); }
        }
        private bool _extendedEmergencyModeActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FunctionTestInProgress),
            Description = nameof(PropertyEditor.Dali_FunctionTestInProgressDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool FunctionTestInProgress
        {
            get { return _functionTestInProgress; }
            set { this.SetPropertyIfChanged(ref _functionTestInProgress, value); }
        }
        private bool _functionTestInProgress;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestInProgress),
            Description = nameof(PropertyEditor.Dali_DurationTestInProgressDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DurationTestInProgress
        {
            get { return _durationTestInProgress; }
            set { this.SetPropertyIfChanged(ref _durationTestInProgress, value); }
        }
        private bool _durationTestInProgress;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_HardwiredInhibitIsActive),
            Description = nameof(PropertyEditor.Dali_HardwiredInhibitIsActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool HardwiredInhibitIsActive
        {
            get { return _hardwiredInhibitIsActive; }
            set { this.SetPropertyIfChanged(ref _hardwiredInhibitIsActive, value); }
        }
        private bool _hardwiredInhibitIsActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_HardwiredSwitchIsOn),
            Description = nameof(PropertyEditor.Dali_HardwiredSwitchIsOnDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_ModeNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool HardwiredSwitchIsOn
        {
            get { return _hardwiredSwitchIsOn; }
            set { this.SetPropertyIfChanged(ref _hardwiredSwitchIsOn, value); }
        }
        private bool _hardwiredSwitchIsOn;

        /// <summary>
        /// Status bits for InhibitMode through PhysicallySelected, kept and repacked like
        /// _emergencyModeBit with EmergencyStatusBitMask.
        /// </summary>
        private System.Collections.BitArray _emergencyStatusBit;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_InhibitMode),
            Description = nameof(PropertyEditor.Dali_InhibitModeDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool InhibitMode
        {
            get { return _inhibitMode; }
            set { this.SetPropertyIfChanged(ref _inhibitMode, value); }
        }
        private bool _inhibitMode;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FunctionTestDoneAndResultValid),
            Description = nameof(PropertyEditor.Dali_FunctionTestDoneAndResultValidDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool FunctionTestDoneAndResultValid
        {
            get { return _functionTestDoneAndResultValid; }
            set { this.SetPropertyIfChanged(ref _functionTestDoneAndResultValid, value); }
        }
        private bool _functionTestDoneAndResultValid;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestDoneAndResultValid),
            Description = nameof(PropertyEditor.Dali_DurationTestDoneAndResultValidDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DurationTestDoneAndResultValid
        {
            get { return _durationTestDoneAndResultValid; }
            set { this.SetPropertyIfChanged(ref _durationTestDoneAndResultValid, value); }
        }
        private bool _durationTestDoneAndResultValid;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_BatteryFullyCharged),
            Description = nameof(PropertyEditor.Dali_BatteryFullyChargedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool BatteryFullyCharged
        {
            get { return _batteryFullyCharged; }
            set { this.SetPropertyIfChanged(ref _batteryFullyCharged, value); }
        }
        private bool _batteryFullyCharged;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FunctionTestRequestPending),
            Description = nameof(PropertyEditor.Dali_FunctionTestRequestPendingDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool FunctionTestRequestPending
        {
            get { return _functionTestRequestPending; }
            set { this.SetPropertyIfChanged(ref _functionTestRequestPending, value); }
        }
        private bool _functionTestRequestPending;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestRequestPending),
            Description = nameof(PropertyEditor.Dali_DurationTestRequestPendingDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DurationTestRequestPending
        {
            get { return _durationTestRequestPending; }
            set { this.SetPropertyIfChanged(ref _durationTestRequestPending, value); }
        }
        private bool _durationTestRequestPending;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_IdentificationActive),
            Description = nameof(PropertyEditor.Dali_IdentificationActiveDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool IdentificationActive
        {
            get { return _identificationActive; }
            set { this.SetPropertyIfChanged(ref _identificationActive, value); }
        }
        private bool _identificationActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_PhysicallySelected),
            Description = nameof(PropertyEditor.Dali_PhysicallySelectedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_LightStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool PhysicallySelected
        {
            get { return _physicallySelected; }
            set { this.SetPropertyIfChanged(ref _physicallySelected, value); }
        }
        private bool _physicallySelected;

        /// <summary>
        /// Failure bits for CircuitFailure through DurationTestFailed, kept and repacked like
        /// _emergencyModeBit with EmergencyFailureStatusBitMask.
        /// </summary>
        private System.Collections.BitArray _emergencyFailureStatusBit;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyControlGearFailure),
            Description = nameof(PropertyEditor.Dali_EmergencyControlGearFailureDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool CircuitFailure
        {
            get { return _circuitFailure; }
            set { this.SetPropertyIfChanged(ref _circuitFailure, value); }
        }
        private bool _circuitFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_BatteryDurationFailure),
            Description = nameof(PropertyEditor.Dali_BatteryDurationFailureDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool BatteryDurationFailure
        {
            get { return _batteryDurationFailure; }
            set { this.SetPropertyIfChanged(ref _batteryDurationFailure, value); }
        }
        private bool _batteryDurationFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_BatteryFailure),
            Description = nameof(PropertyEditor.Dali_BatteryFailureDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool BatteryFailure
        {
            get { return _batteryFailure; }
            set { this.SetPropertyIfChanged(ref _batteryFailure, value); }
        }
        private bool _batteryFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_EmergencyLampFailure),
            Description = nameof(PropertyEditor.Dali_EmergencyLampFailureDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool EmergencyLampFailure
        {
            get { return _emergencyLampFailure; }
            set { this.SetPropertyIfChanged(ref _emergencyLampFailure, value); }
        }
        private bool _emergencyLampFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FunctionTestMaxDelayExceeded),
            Description = nameof(PropertyEditor.Dali_FunctionTestMaxDelayExceededDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool FunctionTestMaxDelayExceeded
        {
            get { return _functionTestMaxDelayExceeded; }
            set { this.SetPropertyIfChanged(ref _functionTestMaxDelayExceeded, value); }
        }
        private bool _functionTestMaxDelayExceeded;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestMaxDelayExceeded),
            Description = nameof(PropertyEditor.Dali_DurationTestMaxDelayExceededDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DurationTestMaxDelayExceeded
        {
            get { return _durationTestMaxDelayExceeded; }
            set { this.SetPropertyIfChanged(ref _durationTestMaxDelayExceeded, value); }
        }
        private bool _durationTestMaxDelayExceeded;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FunctionTestFailed),
            Description = nameof(PropertyEditor.Dali_FunctionTestFailedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool FunctionTestFailed
        {
            get { return _functionTestFailed; }
            set { this.SetPropertyIfChanged(ref _functionTestFailed, value); }
        }
        private bool _functionTestFailed;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DurationTestFailed),
            Description = nameof(PropertyEditor.Dali_DurationTestFailedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FailureStatusNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool DurationTestFailed
        {
            get { return _durationTestFailed; }
            set { this.SetPropertyIfChanged(ref _durationTestFailed, value); }
        }
        private bool _durationTestFailed;

        /// <summary>
        /// Feature bits for IntegralEmergencyControlGear through RelightInRestModeSupported, kept
        /// and repacked like _emergencyModeBit with EmergencyFeaturesBitMask.
        /// </summary>
        private System.Collections.BitArray _emergencyFeaturesBit;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_IntegralEmergencyControlGear),
            Description = nameof(PropertyEditor.Dali_IntegralEmergencyControlGearDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool IntegralEmergencyControlGear
        {
            get { return _integralEmergencyControlGear; }
            set { this.SetPropertyIfChanged(ref _integralEmergencyControlGear, value); }
        }
        private bool _integralEmergencyControlGear;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_MaintainedControlGear),
            Description = nameof(PropertyEditor.Dali_MaintainedControlGearDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool MaintainedControlGear
        {
            get { return _maintainedControlGear; }
            set { this.SetPropertyIfChanged(ref _maintainedControlGear, value); }
        }
        private bool _maintainedControlGear;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_SwitchedMaintainedControlGear),
            Description = nameof(PropertyEditor.Dali_SwitchedMaintainedControlGearDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool SwitchedMaintainedControlGear
        {
            get { return _switchedMaintainedControlGear; }
            set { this.SetPropertyIfChanged(ref _switchedMaintainedControlGear, value); }
        }
        private bool _switchedMaintainedControlGear;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_AutoTestCapability),
            Description = nameof(PropertyEditor.Dali_AutoTestCapabilityDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool AutoTestCapability
        {
            get { return _autoTestCapability; }
            set { this.SetPropertyIfChanged(ref _autoTestCapability, value); }
        }
        private bool _autoTestCapability;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_AdjustableEmergencyLevel),
            Description = nameof(PropertyEditor.Dali_AdjustableEmergencyLevelDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool AdjustableEmergencyLevel
        {
            get { return _adjustableEmergencyLevel; }
            set { this.SetPropertyIfChanged(ref _adjustableEmergencyLevel, value); }
        }
        private bool _adjustableEmergencyLevel;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_HardwiredInhibitSupported),
            Description = nameof(PropertyEditor.Dali_HardwiredInhibitSupportedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool HardwiredInhibitSupported
        {
            get { return _hardwiredInhibitSupported; }
            set { this.SetPropertyIfChanged(ref _hardwiredInhibitSupported, value); }
        }
        private bool _hardwiredInhibitSupported;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_PhysicalSelectionSupported),
            Description = nameof(PropertyEditor.Dali_PhysicalSelectionSupportedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool PhysicalSelectionSupported
        {
            get { return _physicalSelectionSupported; }
            set { this.SetPropertyIfChanged(ref _physicalSelectionSupported, value); }
        }
        private bool _physicalSelectionSupported;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_RelightInRestModeSupported),
            Description = nameof(PropertyEditor.Dali_RelightInRestModeSupportedDescription),
            GroupName = nameof(PropertyEditor.Category_Dali_FeaturesNestedInEmergency),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public bool RelightInRestModeSupported
        {
            get { return _relightInRestModeSupported; }
            set { this.SetPropertyIfChanged(ref _relightInRestModeSupported, value); }
        }
        private bool _relightInRestModeSupported;

        /// <summary>
        /// Raw emergency mode, status, failure and feature masks. The load parses each one into its
        /// bit array field, and the save replaces each with the mask packed from the flags.
        /// </summary>
        [Browsable(false)]
        public int EmergencyModeBitMask { get; set; }

        [Browsable(false)]
        public int EmergencyStatusBitMask { get; set; }

        [Browsable(false)]
        public int EmergencyFailureStatusBitMask { get; set; }

        [Browsable(false)]
        public int EmergencyFeaturesBitMask { get; set; }

        /// <summary>
        /// Follows the same pattern, with _ledStatusBit and the ledParams207/ledStatusByte key.
        /// </summary>
        [Browsable(false)]
        public int LedStatusBitMask { get; set; }

        /// <summary>
        /// Feeds missingHelper through WhenAnyValue, so the missing-element checks use the current
        /// unit address.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        [Display(Name = nameof(PropertyEditor.UnitAddress), Description = nameof(PropertyEditor.UnitAddressDescription), GroupName = nameof(PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(PropertyEditor), Order = 4)]
        public int UnitAddress
        {
            get { return _address; }
            set { this.SetPropertyIfChanged(ref _address, value); }
        }
        private int _address;

        /// <summary>
        /// Selects this object's entry in daliattributes on load, and in both daliattributes and
        /// initialdaliattributes on save, so it must hold the right line before either call. When
        /// daliattributes has no entry for it, the load leaves every DALI property as it was.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public int LineNumber
        {
            get { return _linenumber; }
            set { this.SetPropertyIfChanged(ref _linenumber, value); }
        }
        private int _linenumber;

        [Browsable(false)]
        [ReadOnly(true)]
        public int? ChannelIndex
        {
            get { return _channelindex; }
            set { this.SetPropertyIfChanged(ref _channelindex, value); }
        }
        private int? _channelindex;

        [Browsable(false)]
        [ReadOnly(true)]
        public int? DeviceIndex
        {
            get { return _deviceindex; }
            set { this.SetPropertyIfChanged(ref _deviceindex, value); }
        }
        private int? _deviceindex;

        [Browsable(false)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliCommon_Name), Description = nameof(PropertyEditor.DaliCommon_NameDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonChannel), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string CommonName
        {
            get { return _commonName; }
            set
            {
                // Blank input becomes null and only trailing spaces are dropped before the name is
                // checked against AllChannelNames. For example, "Hall  " is stored as "Hall".
                value = string.IsNullOrWhiteSpace(value) ? null : value.TrimEnd();
                // No check runs during a load, because IsValidationEnabled is false then. A
                // failure throws ArgumentException with the validator's reason before the field is
                // set, so the old name stays.
                if (this.IsValidationEnabled && !DaliDeviceValidator.ValidateCommonName(value, this.AllChannelNames, out var failureReason))
                {
                    throw new ArgumentException(failureReason);
                }

                this.SetPropertyIfChanged(ref _commonName, value);
            }
        }
        private string _commonName;

        /// <summary>
        /// Names already used by other channels, used for the CommonName check. Only a load of a
        /// non-network device with line data sets it, and the channel's own loaded name is taken
        /// out of it.
        /// </summary>
        [Browsable(false)]
        public ISet<string> AllChannelNames => _allChannelNames;
        private ISet<string> _allChannelNames;

        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliDevice_Name), Description = nameof(PropertyEditor.DaliDevice_NameDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonDevice), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                // Same normalising and check as CommonName, made against AllDeviceNames.
                value = string.IsNullOrWhiteSpace(value) ? null : value.TrimEnd();
                if (this.IsValidationEnabled && !DaliDeviceValidator.ValidateDeviceName(value, this.AllDeviceNames, out var failureReason))
                {
                    throw new ArgumentException(failureReason);
                }

                this.SetPropertyIfChanged(ref _deviceName, value);
            }
        }
        private string _deviceName;

        /// <summary>
        /// Device names used elsewhere, used for the DeviceName check. It is set, and cleared of
        /// this device's own name, in the same way as AllChannelNames.
        /// </summary>
        [Browsable(false)]
        public ISet<string> AllDeviceNames => _allDeviceNames;
        private ISet<string> _allDeviceNames;

        /// <summary>
        /// CommonDescription and CommonLocation store text as given. Whitespace-only text becomes
        /// null only when the save writes it.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliCommon_Description), Description = nameof(PropertyEditor.DaliCommon_DescriptionDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonChannel), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string CommonDescription
        {
            get { return _commonDescription; }
            set { this.SetPropertyIfChanged(ref _commonDescription, value); }
        }
        private string _commonDescription;

        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliDevice_Description), Description = nameof(PropertyEditor.DaliDevice_DescriptionDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonDevice), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string DeviceDescription
        {
            get { return _deviceDescription; }
            set
            {
                // Blank becomes null but, unlike the name setters, the text is not trimmed.
                value = string.IsNullOrWhiteSpace(value) ? null : value;
                this.SetPropertyIfChanged(ref _deviceDescription, value);
            }
        }
        private string _deviceDescription;

        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliCommon_Location), Description = nameof(PropertyEditor.DaliCommon_LocationDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonChannel), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string CommonLocation
        {
            get { return _commonLocation; }
            set { this.SetPropertyIfChanged(ref _commonLocation, value); }
        }
        private string _commonLocation;

        [Browsable(true)]
        [ReadOnly(false)]
        [Display(Name = nameof(PropertyEditor.DaliDevice_Location), Description = nameof(PropertyEditor.DaliDevice_LocationDescription), GroupName = nameof(PropertyEditor.Category_Dali_CommonDevice), ResourceType = typeof(PropertyEditor), Order = 10)]
        public string DeviceLocation
        {
            get { return _deviceLocation; }
            set
            {
                value = string.IsNullOrWhiteSpace(value) ? null : value;
                this.SetPropertyIfChanged(ref _deviceLocation, value);
            }
        }
        private string _deviceLocation;

        /// <summary>
        /// Read from commonReadOnlyParams102/daliVersionSupported and written back unchanged. Its
        /// sign decides both its own visibility and whether PhysicalMinimumLevel can be edited. A
        /// value of -1 makes the physical minimum editable and hides this row, while 0 or above
        /// shows this row and locks the physical minimum.
        /// </summary>
        [ReadOnly(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceIdentification_DaliVersionSupported), Description = nameof(PropertyEditor.Dali_DeviceIdentification_DaliVersionSupportedDescription), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 9)]
        public int DaliVersionSupported
        {
            get { return _daliVersionSupported; }
            set { this.SetPropertyIfChanged(ref _daliVersionSupported, value); }
        }
        private int _daliVersionSupported;

        /// <summary>
        /// PhysicalMinimumLevel can be edited only when DaliVersionSupported is negative. A missing
        /// version loads as 0 and so is not editable. DaliVersionSupported is shown exactly when
        /// PhysicalMinimumLevel is read only.
        /// </summary>
        private bool IsPhysicalMinimumLevelUserEditable => DaliVersionSupported < 0;
        private bool IsDaliVersionSupportedVisible => !IsPhysicalMinimumLevelUserEditable;

        /// <summary>
        /// Raw DALI status byte. The load splits it into ControlGearFailure through PowerCycleSeen
        /// by way of _statusBit, but the save writes this mask as loaded and never repacks those
        /// flags.
        /// </summary>
        [Browsable(false)]
        public int DaliStatusBitmask8
        {
            get { return _daliStatusBitmask8; }
            set { this.SetPropertyIfChanged(ref _daliStatusBitmask8, value); }
        }
        private int _daliStatusBitmask8;

        /// <summary>
        /// Raw scene membership mask. The save rebuilds it from the SceneMembership flags, starting
        /// from the current value so that bits past the sixteen entries are kept.
        /// </summary>
        [Browsable(false)]
        public int SceneMembershipBitmask16 { get; set; }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.DaliScene), Description = nameof(PropertyEditor.DaliSceneDescription), GroupName = nameof(PropertyEditor.Category_Dali_Scenes), ResourceType = typeof(PropertyEditor), Order = 6)]
        [Editor(typeof(MemberComboCustomPropertyEditor), typeof(PropertyEditorControl))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public DaliSceneMembershipLevel[] SceneMembership => this.sceneMembershipLevels;

        /// <summary>
        /// Sixteen entries created in the constructor, each limited by the live MinimumLevel and
        /// MaximumLevel. The load fills IsChecked from the scene mask and DaliLevel from
        /// daliSceneLevelArray.
        /// </summary>
        private readonly DaliSceneMembershipLevel[] sceneMembershipLevels;

        /// <summary>
        /// Holds the enum name picked from the two-entry list, LOGARITHMIC or LINEAR. The save
        /// writes that raw string, null included, to ledParams207/dimmingCurveType.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DimmingCurveType), Description = nameof(PropertyEditor.Dali_DimmingCurveTypeDescription), GroupName = nameof(PropertyEditor.Category_Dali_LedLight), ResourceType = typeof(PropertyEditor), Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditorControl))]
        public string DimmingCurveType
        {
            get { return _dimmingCurveType; }
            set { this.SetPropertyIfChanged(ref _dimmingCurveType, value); }
        }
        private string _dimmingCurveType;

        /// <summary>
        /// ControlGearFailure through PowerCycleSeen mirror bits 0 to 7 of DaliStatusBitmask8. They
        /// are read only in the grid, and the save does not write them back on their own.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ControlGearFailure), Description = nameof(PropertyEditor.Dali_ControlGearFailureDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool ControlGearFailure
        {
            get { return _controlGearFailure; }
            set { this.SetPropertyIfChanged(ref _controlGearFailure, value); }
        }
        private bool _controlGearFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LampFailure), Description = nameof(PropertyEditor.Dali_LampFailureDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool LampFailure
        {
            get { return _lampFailure; }
            set { this.SetPropertyIfChanged(ref _lampFailure, value); }
        }
        private bool _lampFailure;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LampOn), Description = nameof(PropertyEditor.Dali_LampOnDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool LampOn
        {
            get { return _lampOn; }
            set { this.SetPropertyIfChanged(ref _lampOn, value); }
        }
        private bool _lampOn;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LimitError), Description = nameof(PropertyEditor.Dali_LimitErrorDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool LimitError
        {
            get { return _limitError; }
            set { this.SetPropertyIfChanged(ref _limitError, value); }
        }
        private bool _limitError;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_FadeRunning), Description = nameof(PropertyEditor.Dali_FadeRunningDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool FadeRunning
        {
            get { return _fadeRunning; }
            set { this.SetPropertyIfChanged(ref _fadeRunning, value); }
        }
        private bool _fadeRunning;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ResetState), Description = nameof(PropertyEditor.Dali_ResetStateDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool ResetState
        {
            get { return _resetState; }
            set { this.SetPropertyIfChanged(ref _resetState, value); }
        }
        private bool _resetState;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ShortAddressMissing), Description = nameof(PropertyEditor.Dali_ShortAddressMissingDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool ShortAddressMissing
        {
            get { return _shortAddressMissing; }
            set { this.SetPropertyIfChanged(ref _shortAddressMissing, value); }
        }
        private bool _shortAddressMissing;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_PowerCycleSeen), Description = nameof(PropertyEditor.Dali_PowerCycleSeenDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool PowerCycleSeen
        {
            get { return _powerCycleSeen; }
            set { this.SetPropertyIfChanged(ref _powerCycleSeen, value); }
        }
        private bool _powerCycleSeen;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ShortCircuitDetected), Description = nameof(PropertyEditor.Dali_ShortCircuitDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool ShortCircuitDetected
        {
            get { return _shortCircuitDetected; }
            set { this.SetPropertyIfChanged(ref _shortCircuitDetected, value); }
        }
        private bool _shortCircuitDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_OpenCircuitDetected), Description = nameof(PropertyEditor.Dali_OpenCircuitDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool OpenCircuitDetected
        {
            get { return _openCircuitDetected; }
            set { this.SetPropertyIfChanged(ref _openCircuitDetected, value); }
        }
        private bool _openCircuitDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LoadDecreasedDetected), Description = nameof(PropertyEditor.Dali_LoadDecreasedDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool LoadDecreaseDetected
        {
            get { return _loadDecreaseDetected; }
            set { this.SetPropertyIfChanged(ref _loadDecreaseDetected, value); }
        }
        private bool _loadDecreaseDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_LoadIncreasedDetected), Description = nameof(PropertyEditor.Dali_LoadIncreasedDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool LoadIncreaseDetected
        {
            get { return _loadIncreaseDetected; }
            set { this.SetPropertyIfChanged(ref _loadIncreaseDetected, value); }
        }
        private bool _loadIncreaseDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_CurrentProtectorActive), Description = nameof(PropertyEditor.Dali_CurrentProtectorActiveDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool CurrentProtectorActive
        {
            get { return _currentProtectorActive; }
            set { this.SetPropertyIfChanged(ref _currentProtectorActive, value); }
        }
        private bool _currentProtectorActive;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ThermalShutdownDetected), Description = nameof(PropertyEditor.Dali_ThermalShutdownDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool ThermalShutdownDetected
        {
            get { return _thermalShutdownDetected; }
            set { this.SetPropertyIfChanged(ref _thermalShutdownDetected, value); }
        }
        private bool _thermalShutdownDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ThermalOverloadDetected), Description = nameof(PropertyEditor.Dali_ThermalOverloadDetectedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool ThermalOverloadDetected
        {
            get { return _thermalOverloadDetected; }
            set { this.SetPropertyIfChanged(ref _thermalOverloadDetected, value); }
        }
        private bool _thermalOverloadDetected;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ReferenceMeasurementFailed), Description = nameof(PropertyEditor.Dali_ReferenceMeasurementFailedDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool ReferenceMeasurementFailed
        {
            get { return _referenceMeasurementFailed; }
            set { this.SetPropertyIfChanged(ref _referenceMeasurementFailed, value); }
        }
        private bool _referenceMeasurementFailed;

        /// <summary>
        /// Bits of LedStatusBitMask for ShortCircuitDetected through ReferenceMeasurementFailed.
        /// The load creates it and the save writes the eight LED flags back into it.
        /// </summary>
        private System.Collections.BitArray _ledStatusBit;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Reconciled), Description = nameof(PropertyEditor.Dali_ReconciledDescription), GroupName = nameof(PropertyEditor.Category_Dali_Status), ResourceType = typeof(PropertyEditor), Order = 6)]
        public bool Reconciled
        {
            get { return _reconciled; }
            set { this.SetPropertyIfChanged(ref _reconciled, value); }
        }
        private bool _reconciled;

        /// <summary>
        /// Read from shortAddress on load. It is read only in the grid, and the save does not write
        /// it.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ShortAddress), Description = nameof(PropertyEditor.Dali_ShortAddressDescription), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public int ShortAddress
        {
            get { return _shortAddress; }
            set { this.SetPropertyIfChanged(ref _shortAddress, value); }
        }
        private int _shortAddress;

        /// <summary>
        /// Parsed from DaliStatusBitmask8 on load and read only there; the save uses the raw mask
        /// instead.
        /// </summary>
        private System.Collections.BitArray _statusBit;

        /// <summary>
        /// Read from daliOid. The value -1 marks the channel level. Any other value indexes
        /// LampTimeArray and, plus one, selects this object's property key. The load reads it
        /// before every branch that tests for -1.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_ObjectID), Description = nameof(PropertyEditor.Dali_ObjectIDDescription), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public int ObjectId
        {
            get { return _objectId; }
            set { this.SetPropertyIfChanged(ref _objectId, value); }
        }
        private int _objectId;

        /// <summary>
        /// GTIN and Serial load as empty strings when absent. They are read only in the grid and
        /// are not written by the save.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_GTIN), Description = nameof(PropertyEditor.Dali_GTINDescription), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public string GTIN
        {
            get { return _gTIN; }
            set { this.SetPropertyIfChanged(ref _gTIN, value); }
        }
        private string _gTIN;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_Serial), Description = nameof(PropertyEditor.Dali_SerialDescription), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public string Serial
        {
            get { return _serial; }
            set { this.SetPropertyIfChanged(ref _serial, value); }
        }
        private string _serial;

        /// <summary>
        /// DeviceType0 through DeviceType8 come from deviceTypes, or from the catalogue types when
        /// deviceTypes parses to null. They decide which status, LED and emergency rows
        /// GetPropertyVisibility shows, and the save does not write them.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceType0), Description = nameof(PropertyEditor.Dali_DeviceType0Description), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool DeviceType0
        {
            get { return _deviceType0; }
            set { this.SetPropertyIfChanged(ref _deviceType0, value); }
        }
        private bool _deviceType0;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceType1), Description = nameof(PropertyEditor.Dali_DeviceType1Description), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool DeviceType1
        {
            get { return _deviceType1; }
            set { this.SetPropertyIfChanged(ref _deviceType1, value); }
        }
        private bool _deviceType1;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceType6), Description = nameof(PropertyEditor.Dali_DeviceType6Description), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool DeviceType6
        {
            get { return _deviceType6; }
            set { this.SetPropertyIfChanged(ref _deviceType6, value); }
        }
        private bool _deviceType6;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.Dali_DeviceType8), Description = nameof(PropertyEditor.Dali_DeviceType8Description), GroupName = nameof(PropertyEditor.Category_Dali_DeviceIdentification), ResourceType = typeof(PropertyEditor), Order = 5)]
        public bool DeviceType8
        {
            get { return _deviceType8; }
            set { this.SetPropertyIfChanged(ref _deviceType8, value); }
        }
        private bool _deviceType8;

        [Browsable(false)]
        [ReadOnly(true)]
        [Display(Name = nameof(PropertyEditor.CatalogueNumber), Description = nameof(PropertyEditor.CatalogueNumberDescription), GroupName = nameof(PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(PropertyEditor), Order = 7)]
        public string CatalogueNumber
        {
            get { return _catalogueNumber; }
            set { this.SetPropertyIfChanged(ref _catalogueNumber, value); }
        }
        private string _catalogueNumber;

        /// <summary>
        /// Loaded from the Project key of ppattributes, defaulting to an empty string, and written
        /// back to the same key on save.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        [Display(Name = nameof(PropertyEditor.Project), Description = nameof(PropertyEditor.ProjectDescription), GroupName = nameof(PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(PropertyEditor), Order = 7)]
        public string ProjectName
        {
            get { return _projectName; }
            set { this.SetPropertyIfChanged(ref _projectName, value); }
        }
        private string _projectName;

        [Browsable(false)]
        [Display(Name = nameof(PropertyEditor.TagName), Description = nameof(PropertyEditor.TagNameDescription), GroupName = nameof(PropertyEditor.CategoryUnitIdentification), ResourceType = typeof(PropertyEditor), Order = 6)]
        public string TagName
        {
            get { return _tagname; }
            set
            {
                // Unlike the name setters, this check does not depend on IsValidationEnabled, so
                // it also runs during a load.
                if (this.Validator is DaliDeviceValidator daliDeviceValidator && !daliDeviceValidator.ValidateTagName(value, out var failureReason))
                {
                    throw new ArgumentException(failureReason);
                }

                this.SetPropertyIfChanged(ref _tagname, value);
            }
        }
        private string _tagname;

        [Browsable(false)]
        public string DaliSessionId { get; set; }

        /// <summary>
        /// Starts false, so checks that depend on it are skipped until the first
        /// InitialiseFromAttributes finishes. The load turns it off while it runs and back on in
        /// its finally block.
        /// </summary>
        [Browsable(false)]
        public bool IsValidationEnabled { get; private set; }

        /// <summary>
        /// ValidateAndThrow needs this validator to be an AbstractValidator&lt;DaliDevice&gt;,
        /// while CascadeEnforceLimits and the TagName setter need a DaliDeviceValidator. A
        /// validator of any other type makes those calls do nothing.
        /// </summary>
        protected override IValidator GetValidator()
        {
            return new DaliDeviceValidator();
        }

        /// <summary>
        /// Runs only the rule sets named after the given properties, and does nothing while
        /// validation is disabled. All error messages are joined with commas into one
        /// ArgumentException. An invalid result with no errors gets the generic error text.
        /// </summary>
        protected void ValidateAndThrow(params string[] properties)
        {
            if (this.IsValidationEnabled && this.Validator is AbstractValidator<DaliDevice> daliDeviceValidator)
            {
                // IncludeRuleSets limits the run to the rule sets whose names are passed in, so
                // ValidateAndThrow(nameof(PhysicalMinimumLevel)) runs only the
                // PhysicalMinimumLevel rules. Rules outside those sets do not run.
                var results = daliDeviceValidator.Validate(this, options => options.IncludeRuleSets(properties));
                if (!results.IsValid)
                {
                    // Messages are joined with a comma and no space, so two failures A and B give
                    // the message A,B.
                    var reason = results.Errors.Count < 1
                        ? PropertyEditor.ErrorStr
                        : string.Join(',', results.Errors.Select(x => x.ErrorMessage));

                    throw new ArgumentException(reason);
                }
            }
        }

        /// <summary>
        /// Hands the changed property names to the validator's limit cascader. This is skipped
        /// while validation is disabled or when properties is null.
        /// </summary>
        protected void CascadeEnforceLimits(params string[] properties)
        {
            // Called with the names of properties that have just changed. PhysicalMinimumLevel
            // calls it only after its value is stored and its rule set has passed.
            if (this.IsValidationEnabled && this.Validator is DaliDeviceValidator daliDeviceValidator && properties != null)
            {
                daliDeviceValidator.GetDaliLimitCascader().Cascade(this, properties);
            }
        }

        /// <summary>
        /// The category sequence returned to the grid is the order of this list. CommonChannel
        /// comes first and CommonDevice last, and a new category needs an entry here to get a
        /// position.
        /// </summary>
        public override IEnumerable<string> GetSortedCategoryList()
        {
            return new List<string>()
            {
              PropertyEditor.Category_Dali_CommonChannel,
              PropertyEditor.Category_Dali_Applications,
              PropertyEditor.Category_Dali_ControlMapping,
              PropertyEditor.Category_Dali_VirtualGroups,
              PropertyEditor.Category_Dali_DeviceControl,
              PropertyEditor.Category_Dali_LevelsNestedInControl,
              PropertyEditor.Category_Dali_Levels,
              PropertyEditor.Category_Dali_EmergencyLight,
              PropertyEditor.Category_Dali_ModeNestedInEmergency,
              PropertyEditor.Category_Dali_LightStatusNestedInEmergency,
              PropertyEditor.Category_Dali_FailureStatusNestedInEmergency,
              PropertyEditor.Category_Dali_FeaturesNestedInEmergency,
              PropertyEditor.Category_Dali_Scenes,
              PropertyEditor.Category_Dali_LedLight,
              PropertyEditor.Category_Dali_Status,
              PropertyEditor.Category_Dali_Mode,
              PropertyEditor.Category_Dali_FailureStatus,
              PropertyEditor.Category_Dali_Features,
              PropertyEditor.Category_Dali_DeviceIdentification,
              PropertyEditor.Category_Dali_UnitIdentification,
              PropertyEditor.Category_Dali_CommonDevice
            };
        }

        /// <summary>
        /// The listed categories open or closed by default, and any other category is left to the
        /// base.
        /// </summary>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            // string.Equals compares ordinally, so the category text must match exactly, case
            // included. Categories in neither list, such as Mode, Features, UnitIdentification and
            // the nested emergency groups, fall through to the base.
            if (categoryname.Equals(PropertyEditor.Category_Dali_ControlMapping)
                || categoryname.Equals(PropertyEditor.Category_Dali_DeviceControl)
                || categoryname.Equals(PropertyEditor.Category_Dali_LevelsNestedInControl)
                || categoryname.Equals(PropertyEditor.Category_Dali_Levels)
                || categoryname.Equals(PropertyEditor.Category_Dali_EmergencyLight)
                || categoryname.Equals(PropertyEditor.Category_Dali_LedLight)
                || categoryname.Equals(PropertyEditor.Category_Dali_Status)
                || categoryname.Equals(PropertyEditor.Category_Dali_DeviceIdentification))
            {
                return true;
            }

            if (categoryname.Equals(PropertyEditor.Category_Dali_Applications)
                || categoryname.Equals(PropertyEditor.Category_Dali_Scenes)
                || categoryname.Equals(PropertyEditor.Category_Dali_VirtualGroups)
                || categoryname.Equals(PropertyEditor.Category_Dali_CommonChannel)
                || categoryname.Equals(PropertyEditor.Category_Dali_CommonDevice))
            {
                return false;
            }

            return base.GetIsExpandedDefaultForCategory(categoryname);
        }

        /// <summary>
        /// Group, membership, remote and object-property editors are editable, and status and
        /// identification values are read only. PhysicalMinimumLevel depends on
        /// DaliVersionSupported, and any other property is left to the base.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {

            // Names not listed here, such as MinimumLevel, LampTimeHours, DeviceName,
            // EmergencyLevel or ProlongTime, are left to the base.
            switch (propertyname)
            {
                case nameof(Group):
                case nameof(GroupMembership):
                case nameof(RemoteOn):
                case nameof(RemoteOff):
                case nameof(ChannelObjectProperties):
                case nameof(VirtualGroups):
                    return false;

                // Application names, identification, status, emergency state and the loaded
                // bitmask values are shown but cannot be edited; the load sets them from stored
                // data.
                case nameof(Application1):
                case nameof(Application2):
                case nameof(Application3):
                case nameof(Application4):
                case nameof(DaliVersionSupported):
                case nameof(DaliStatusBitmask8):
                case nameof(SceneMembershipBitmask16):
                case nameof(EmergencyMinimumLevel):
                case nameof(EmergencyMaximumLevel):
                case nameof(RatedDuration):
                case nameof(BatteryChargePercent):
                case nameof(DurationTestResultMinutes):
                case nameof(LampEmergencyTime):
                case nameof(LampTotalTime):
                case nameof(LampTime):
                case nameof(ControlGearFailure):
                case nameof(LampFailure):
                case nameof(LampOn):
                case nameof(LimitError):
                case nameof(FadeRunning):
                case nameof(ResetState):
                case nameof(ShortAddressMissing):
                case nameof(PowerCycleSeen):
                case nameof(Reconciled):
                case nameof(ShortCircuitDetected):
                case nameof(OpenCircuitDetected):
                case nameof(LoadIncreaseDetected):
                case nameof(LoadDecreaseDetected):
                case nameof(CurrentProtectorActive):
                case nameof(ThermalShutdownDetected):
                case nameof(ThermalOverloadDetected):
                case nameof(ReferenceMeasurementFailed):
                case nameof(ShortAddress):
                case nameof(ObjectId):
                case nameof(GTIN):
                case nameof(Serial):
                case nameof(DeviceType0):
                case nameof(DeviceType1):
                case nameof(DeviceType6):
                case nameof(DeviceType8):
                case nameof(InhibitMode):
                case nameof(RestModeActive):
                case nameof(NormalModeActive):
                case nameof(EmergencyModeActive):
                case nameof(ExtendedEmergencyModeActive):
                case nameof(FunctionTestInProgress):
                case nameof(DurationTestInProgress):
                case nameof(HardwiredInhibitIsActive):
                case nameof(HardwiredSwitchIsOn):
                case nameof(FunctionTestDoneAndResultValid):
                case nameof(DurationTestDoneAndResultValid):
                case nameof(BatteryFullyCharged):
                case nameof(FunctionTestRequestPending):
                case nameof(DurationTestRequestPending):
                case nameof(IdentificationActive):
                case nameof(PhysicallySelected):
                case nameof(CircuitFailure):
                case nameof(BatteryDurationFailure):
                case nameof(BatteryFailure):
                case nameof(EmergencyLampFailure):
                case nameof(FunctionTestMaxDelayExceeded):
                case nameof(DurationTestMaxDelayExceeded):
                case nameof(FunctionTestFailed):
                case nameof(DurationTestFailed):
                case nameof(IntegralEmergencyControlGear):
                case nameof(MaintainedControlGear):
                case nameof(SwitchedMaintainedControlGear):
                case nameof(AutoTestCapability):
                case nameof(AdjustableEmergencyLevel):
                case nameof(HardwiredInhibitSupported):
                case nameof(PhysicalSelectionSupported):
                case nameof(RelightInRestModeSupported):
                    return true;

                // For example, DaliVersionSupported -1 gives false, so the physical minimum can be
                // edited. DaliVersionSupported 2, or a missing value loaded as 0, gives true.
                case nameof(PhysicalMinimumLevel):
                    return !this.IsPhysicalMinimumLevelUserEditable;
            }

            return base.GetPropertyReadOnly(propertyname);

        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                // These rows are visible whatever the device types or subtype.
                case nameof(Group):
                case nameof(MinimumLevel):
                case nameof(MaximumLevel):
                case nameof(PhysicalMinimumLevel):
                case nameof(Application1):
                case nameof(Application2):
                case nameof(Application3):
                case nameof(Application4):
                case nameof(LampTime):
                case nameof(RemoteOn):
                case nameof(RemoteOff):
                case nameof(ControlGearFailure):
                case nameof(LampFailure):
                case nameof(LampOn):
                case nameof(LimitError):
                case nameof(FadeRunning):
                case nameof(ResetState):
                case nameof(ShortAddressMissing):
                case nameof(PowerCycleSeen):
                case nameof(DeviceUsed):
                case nameof(Reconciled):
                case nameof(DeviceType0):
                case nameof(DeviceType1):
                case nameof(DeviceType6):
                case nameof(DeviceType8):
                    return true;

                // Always hidden, whatever the loaded data.
                case nameof(FirmwareVersion):
                case nameof(DaliStatusBitmask8):
                case nameof(SceneMembershipBitmask16):
                    return false;

                // These are shown only when DeviceType6 is set.
                case nameof(DimmingCurveType):
                case nameof(LoadIncreaseDetected):
                case nameof(LoadDecreaseDetected):
                case nameof(ThermalShutdownDetected):
                case nameof(ThermalOverloadDetected):
                case nameof(ReferenceMeasurementFailed):
                    return DeviceType6;

                // These are shown only when DeviceType8 is set.
                case nameof(CurrentProtectorActive):
                case nameof(ShortCircuitDetected):
                case nameof(OpenCircuitDetected):
                    return DeviceType8;

                // This whole group is shown only when DeviceType1 is set.
                case nameof(EmergencyLevel):
                case nameof(ProlongTime):
                case nameof(TestTimeout):
                case nameof(EmergencyMinimumLevel):
                case nameof(EmergencyMaximumLevel):
                case nameof(RatedDuration):
                case nameof(RestModeActive):
                case nameof(NormalModeActive):
                case nameof(EmergencyModeActive):
                case nameof(ExtendedEmergencyModeActive):
                case nameof(FunctionTestInProgress):
                case nameof(DurationTestInProgress):
                case nameof(HardwiredInhibitIsActive):
                case nameof(HardwiredSwitchIsOn):
                case nameof(InhibitMode):
                case nameof(FunctionTestDoneAndResultValid):
                case nameof(DurationTestDoneAndResultValid):
                case nameof(BatteryFullyCharged):
                case nameof(FunctionTestRequestPending):
                case nameof(DurationTestRequestPending):
                case nameof(IdentificationActive):
                case nameof(PhysicallySelected):
                case nameof(CircuitFailure):
                case nameof(BatteryDurationFailure):
                case nameof(BatteryFailure):
                case nameof(EmergencyLampFailure):
                case nameof(FunctionTestMaxDelayExceeded):
                case nameof(DurationTestMaxDelayExceeded):
                case nameof(FunctionTestFailed):
                case nameof(DurationTestFailed):
                case nameof(IntegralEmergencyControlGear):
                case nameof(MaintainedControlGear):
                case nameof(SwitchedMaintainedControlGear):
                case nameof(AutoTestCapability):
                case nameof(AdjustableEmergencyLevel):
                case nameof(HardwiredInhibitSupported):
                case nameof(PhysicalSelectionSupported):
                case nameof(RelightInRestModeSupported):
                case nameof(BatteryChargePercent):
                case nameof(DurationTestResultMinutes):
                case nameof(LampEmergencyTime):
                case nameof(LampTotalTime):
                    return DeviceType1;

                case nameof(RecoveryLevel):
                case nameof(this.FailureLevel):
                    // Recovery and failure levels are hidden for the Blended and LogicOnly
                    // emergency subtypes.
                    return !string.Equals(EmergencySubType, DaliEmergencySubType.Blended.ToString()) && !string.Equals(EmergencySubType, DaliEmergencySubType.LogicOnly.ToString());

                // Visible when DaliVersionSupported is 0 or more, the same case in which
                // PhysicalMinimumLevel is read only.
                case nameof(DaliVersionSupported):
                    return this.IsDaliVersionSupportedVisible;

                case nameof(CommonDescription):
                case nameof(CommonLocation):
                case nameof(this.DeviceName):
                case nameof(DeviceDescription):
                case nameof(DeviceLocation):
                    // Text fields are hidden for network devices, which also skip them on load and
                    // save.
                    return !this.IsNetworkDevice;

                // Shown only for non-network devices of the EmergencyOnly, Maintained or Blended
                // subtype.
                case nameof(LightSourceLife): return !this.IsNetworkDevice && (string.Equals(EmergencySubType, DaliEmergencySubType.EmergencyOnly.ToString()) || string.Equals(EmergencySubType, DaliEmergencySubType.Maintained.ToString()) || string.Equals(EmergencySubType, DaliEmergencySubType.Blended.ToString()));

                case nameof(CommonName):
                    // CommonName is always hidden, though it is still loaded and saved.
                    return false;

                case nameof(VirtualGroups):
                case nameof(SceneMembership):
                case nameof(this.GroupMembership):
                case nameof(this.ChannelObjectProperties):
                    // Group, scene and object-property editors are hidden for the same two
                    // subtypes as the recovery and failure levels.
                    return !string.Equals(EmergencySubType, DaliEmergencySubType.Blended.ToString()) && !string.Equals(EmergencySubType, DaliEmergencySubType.LogicOnly.ToString());
            }

            // Names not handled above, such as ShortAddress, ObjectId, GTIN or Serial, are left to
            // the base.
            return base.GetPropertyVisibility(propertyname);

        }

        /// <summary>
        /// Adds nothing to the base, so this class decides no property's enabled state itself.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            return base.GetPropertyEnabled(propertyname);
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                // These four levels are offered as pick lists built in
                // GetStandardValuesForProperty.
                case nameof(MinimumLevel):
                case nameof(MaximumLevel):
                case nameof(RecoveryLevel):
                case nameof(FailureLevel):
                    return true;
            }
            return base.GetPropertyHasStandardValues(propertyname);
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {

            switch (propertyname)
            {
                // The SelectedValue of each entry is the enum name as text, the same text that
                // DimmingCurveType holds and the save writes.
                case nameof(DimmingCurveType):
                    return new List<StringKeyValueSelectionPair>() {
                                new StringKeyValueSelectionPair()
                                {
                                    DisplayValue = PropertyEditor.StandardDimmingCurve,
                                    SelectedValue = DaliConstants.DaliDimmingCurveType.LOGARITHMIC.ToString()
                                },
                                new StringKeyValueSelectionPair()
                                {
                                    DisplayValue = PropertyEditor.LinearDimmingCurve,
                                    SelectedValue = DaliConstants.DaliDimmingCurveType.LINEAR.ToString()
                                }
                            };
                case nameof(MinimumLevel):
                    {
                        // When the physical minimum is above the current maximum, the upper bound
                        // becomes 254 so the list is not empty. Example: physical 85 with maximum
                        // 60 gives 85 to 254, and physical 10 with maximum 200 gives 10 to 200.
                        var upper = PhysicalMinimumLevel > this.MaximumLevel ? 254 : this.MaximumLevel;
                        return ComboBoxItemsHelper.MakeInclusiveLevelOptions(PhysicalMinimumLevel, upper, 1);
                    }
                case nameof(MaximumLevel):
                    {
                        // The lower bound is the higher of the two minimums. Example: minimum 20
                        // with physical minimum 85 gives 85 to 254.
                        var lower = Math.Max(this.MinimumLevel, this.PhysicalMinimumLevel);
                        return ComboBoxItemsHelper.MakeInclusiveLevelOptions(lower, 254, 1);
                    }
                case nameof(RecoveryLevel):
                    {
                        var lower = Math.Max(this.MinimumLevel, this.PhysicalMinimumLevel);
                        var result = ComboBoxItemsHelper.MakeInclusiveLevelOptions(lower, this.MaximumLevel, 1);
                        // An Off entry of value 0 is put at the top, so a 0 from the range is
                        // removed first to avoid two entries of 0. Example: lower 0 and maximum
                        // 254 give Off, 1 to 254, then 255.
                        if (lower < 1)
                        {
                            result.RemoveAll(x => x.SelectedValue == 0);
                        }

                        result.Insert(0, new KeyValueSelectionPair() { DisplayValue = PropertyEditor.Dali_Off, SelectedValue = 0 });
                        // 255 is appended after the range under the restore-to-previous text.
                        result.Add(new KeyValueSelectionPair() { DisplayValue = PropertyEditor.Dali_RestoreToPrevious, SelectedValue = 255 });

                        return result;
                    }
                // For example, MinimumLevel 20, PhysicalMinimumLevel 10 and MaximumLevel 200 give
                // Off, then 20 to 200 from the range, then 255. Nothing is removed because the
                // lower bound is at least 1.
                case nameof(FailureLevel):
                    {
                        var lower = Math.Max(this.MinimumLevel, this.PhysicalMinimumLevel);
                        var result = ComboBoxItemsHelper.MakeInclusiveLevelOptions(lower, this.MaximumLevel, 1);
                        if (lower < 1)
                        {
                            result.RemoveAll(x => x.SelectedValue == 0);
                        }

                        result.Insert(0, new KeyValueSelectionPair() { DisplayValue = PropertyEditor.Dali_Off, SelectedValue = 0 });
                        // Same list as RecoveryLevel, except that 255 carries the ignore-failure
                        // text.
                        result.Add(new KeyValueSelectionPair() { DisplayValue = PropertyEditor.Dali_IgnoreFailure, SelectedValue = 255 });

                        return result;
                    }
            }
            return base.GetStandardValuesForProperty(propertyname);
        }

        /// <summary>
        /// Returns DaliChannel for every instance, including objects whose ObjectId is not -1.
        /// </summary>
        public override PropertyEditorObjectType GetObjectType()
        {
            return PropertyEditorObjectType.DaliChannel;
        }

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The base reads its own part of the same dictionaries first. FirmwareVersion, set
            // just below, is later compared with the stored configVersion.
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // IsInitialising takes the caller's value here and is checked after the levels load;
            // the finally block resets it to false.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            // Validation and change tracking are off for the whole load. The setters below can
            // then assign stored values in any order without throwing or being recorded as user
            // edits. The finally block turns both back on even when a read throws.
            this.IsValidationEnabled = false;
            this.ShouldTrackChangesSubject.OnNext(false);

            // There is no catch, so an exception from any read reaches the caller after the
            // finally block runs, and the properties read so far keep their new values.
            try
            {
                // attributes and ppattributes are optional; a null dictionary only skips its own
                // part.
                if (attributes != null)
                {
                    // The firmware text is parsed into liveVersion further down, so it has to be
                    // read before the line data.
                    this.FirmwareVersion = CBusDevice.GetFirmwareVersion(attributes[AttribueDetail.BaseDbAttribute]);
                }
                if (ppattributes != null)
                {
                    this.ProjectName = ppattributes.GetValueOrDefault("Project", string.Empty);
                }
                // Nothing below runs when this line number has no entry, and the properties then
                // keep their previous values.
                if (daliattributes != null && daliattributes.ContainsKey(this.LineNumber))
                {
                    // The SelectedApplicationAddress assignments below reach the subscriptions
                    // made in the constructor. OnApplicationChange can therefore run, and load
                    // groups, for each slot whose address changes.
                    IDictionary<string, string> lineData = daliattributes[this.LineNumber];
                    // Applications must already hold at least four entries; keys app1 to app4 fill
                    // indexes 0 to 3. A missing key gives address 0, because Convert.ToInt32 of a
                    // null string returns 0. The same holds for every numeric key below, and
                    // Convert.ToBoolean of a null string returns false.
                    this.Applications[0].SelectedApplicationAddress = Convert.ToInt32(lineData.GetValueOrDefault("lightingApplications/app1", null));
                    this.Applications[1].SelectedApplicationAddress = Convert.ToInt32(lineData.GetValueOrDefault("lightingApplications/app2", null));
                    this.Applications[2].SelectedApplicationAddress = Convert.ToInt32(lineData.GetValueOrDefault("lightingApplications/app3", null));
                    this.Applications[3].SelectedApplicationAddress = Convert.ToInt32(lineData.GetValueOrDefault("lightingApplications/app4", null));
                    // ObjectId is read before every branch below that tests for -1, so it has to
                    // stay near the top.
                    this.ObjectId = Convert.ToInt32(lineData.GetValueOrDefault("daliOid", null));
                    this.ShortAddress = Convert.ToInt32(lineData.GetValueOrDefault("shortAddress", null));
                    // Reconciled is read only in the grid, and the save does not write it back.
                    this.Reconciled = Convert.ToBoolean(lineData.GetValueOrDefault("dbParams/reconciled", null));

                    // For network devices the text fields and both name lists are skipped.
                    // AllChannelNames and AllDeviceNames are then not set by this method.
                    if (!this.IsNetworkDevice)
                    {
                        // CommonName and DeviceName are assigned before their name lists are
                        // rebuilt. This order only works because validation is off during the
                        // load, so the setters skip the list check.
                        this.CommonName = lineData.GetValueOrDefault("dbParams/PARAM_COMMON_NAME/value", null);
                        this.CommonDescription = lineData.GetValueOrDefault("dbParams/PARAM_COMMON_DESCRIPTION/value", null);
                        this.CommonLocation = lineData.GetValueOrDefault("dbParams/PARAM_COMMON_LOCATION/value", null);
                        // The LightSourceLife setter validates only while validation is enabled,
                        // so any stored value is accepted here.
                        this.LightSourceLife = Convert.ToInt32(lineData.GetValueOrDefault("dbParams/PARAM_NAC_LIGHT_SOURCE_LIFE/value", null));
                        this.DeviceName = lineData.GetValueOrDefault("dbParams/deviceName", null);
                        this.DeviceDescription = lineData.GetValueOrDefault("dbParams/deviceDescription", null);
                        this.DeviceLocation = lineData.GetValueOrDefault("dbParams/deviceLocation", null);

                        var allNetworkChannelNames = lineData.GetValueOrDefault("KeyListAllDaliChannelNames", "[]");
                        // A missing key parses the default [] into an empty set, on which the
                        // Remove call below can run.
                        this._allChannelNames = DaliJsonConvert.DeserializeObject<HashSet<string>>(allNetworkChannelNames);
                        // The channel's own name is removed so that keeping the same name later is
                        // not reported against itself. A null name removes nothing.
                        this._allChannelNames.Remove(this.CommonName);

                        var allNetworkDeviceNames = lineData.GetValueOrDefault("KeyListAllDaliDeviceNames", "[]");
                        this._allDeviceNames = DaliJsonConvert.DeserializeObject<HashSet<string>>(allNetworkDeviceNames);
                        // The device's own name is removed from the device name list for the same
                        // reason.
                        this._allDeviceNames.Remove(this.DeviceName);
                    }

                    // DaliVersionSupported is loaded before PhysicalMinimumLevel. Its sign decides
                    // whether PhysicalMinimumLevel is offered for editing.
                    this.DaliVersionSupported = Convert.ToInt32(lineData.GetValueOrDefault("commonReadOnlyParams102/daliVersionSupported", null));
                    // With validation off, the PhysicalMinimumLevel setter stores the value and
                    // raises its property changes but neither validates nor cascades.
                    this.PhysicalMinimumLevel = Convert.ToInt32(lineData.GetValueOrDefault("commonReadOnlyParams102/physicalMinimumLevel", null));
                    this.DaliStatusBitmask8 = Convert.ToInt32(lineData.GetValueOrDefault("commonReadOnlyParams102/statusBitmask8", null));
                    // Bit 0 maps to ControlGearFailure and bit 7 to PowerCycleSeen. These flags
                    // are read only, and the raw DaliStatusBitmask8 is what gets written back.
                    _statusBit = BitmaskUtilities.ParseBitmask8(this.DaliStatusBitmask8);
                    this.ControlGearFailure = _statusBit[0];
                    this.LampFailure = _statusBit[1];
                    this.LampOn = _statusBit[2];
                    this.LimitError = _statusBit[3];
                    this.FadeRunning = _statusBit[4];
                    this.ResetState = _statusBit[5];
                    this.ShortAddressMissing = _statusBit[6];
                    this.PowerCycleSeen = _statusBit[7];

                    // The higher of the running firmware version and the stored configVersion goes
                    // to the object properties section. Only the >= comparison between the two is
                    // used here.
                    ConfigVersion liveVersion = ConfigVersion.FromString(this.FirmwareVersion);
                    ConfigVersion defaultVersion = DaliJsonConvert.DeserializeObject<ConfigVersion>(lineData.GetValueOrDefault("configVersion", "null"));
                    // On a tie, the live version is kept.
                    ConfigVersion maxVersion = liveVersion >= defaultVersion ? liveVersion : defaultVersion;

                    // ObjectId -1 is the channel-level object, as the note in
                    // SerialiseAllAttributes says. It has no slot in the per-object array or sets,
                    // so each is replaced by an empty one and its flag is cleared.
                    if (this.ObjectId == -1)
                    {
                        // The empty array is never indexed: for ObjectId -1 the save copies
                        // lampRunningTime from the initial data.
                        this.LampTimeArray = new DaliExtParamProxyLineLampRunningTimeResponse[0];
                        this.LampTime = null;
                    }
                    else
                    {
                        string lampTimeStr = lineData.GetValueOrDefault("lampRunningTime", null);
                        // The save writes back into this same array, at the same slot.
                        this.LampTimeArray = DaliJsonConvert.DeserializeObject<DaliExtParamProxyLineLampRunningTimeResponse[]>(lampTimeStr);
                        // LampTimeArray is indexed by ObjectId, so the stored array must be longer
                        // than ObjectId. A null entry leaves LampTime null.
                        var lampTime = this.LampTimeArray[this.ObjectId]?.Time;
                        // The int time is cast to uint, and LampTimeHours divides that value by
                        // 60.
                        this.LampTime = lampTime.HasValue ? (uint)lampTime : null;
                    }

                    if (this.ObjectId == -1)
                    {
                        this.RemoteOnArray = new HashSet<int>();
                        this.RemoteOn = false;
                    }
                    else
                    {
                        string remoteOnStr = lineData.GetValueOrDefault("remoteOn", null);
                        // The whole stored set is kept, so the save can change only this object's
                        // id in it.
                        this.RemoteOnArray = DaliJsonConvert.DeserializeObject<HashSet<int>>(remoteOnStr);
                        // remoteOn, remoteOff and usedDevices each hold a set of object ids shared
                        // by the whole line. This object's flag only records whether its own id is
                        // in the set.
                        this.RemoteOn = this.RemoteOnArray.Contains(this.ObjectId);
                    }

                    if (this.ObjectId == -1)
                    {
                        this.RemoteOffArray = new HashSet<int>();
                        this.RemoteOff = false;
                    }
                    else
                    {
                        string remoteOffStr = lineData.GetValueOrDefault("remoteOff", null);
                        // Same shared-set handling as remoteOn, with the remoteOff key.
                        this.RemoteOffArray = DaliJsonConvert.DeserializeObject<HashSet<int>>(remoteOffStr);
                        this.RemoteOff = this.RemoteOffArray.Contains(this.ObjectId);
                    }

                    if (this.ObjectId == -1)
                    {
                        this.DeviceUsedArray = new HashSet<int>();
                        this.DeviceUsed = false;
                    }
                    else
                    {
                        string usedDevicesStr = lineData.GetValueOrDefault("usedDevices", null);
                        // Same shared-set handling, with the usedDevices key.
                        this.DeviceUsedArray = DaliJsonConvert.DeserializeObject<HashSet<int>>(usedDevicesStr);
                        this.DeviceUsed = this.DeviceUsedArray.Contains(this.ObjectId);
                    }

                    // MaximumLevel is set before MinimumLevel. Neither setter checks the two
                    // values against each other, so any stored pair loads.
                    this.MaximumLevel = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/maximumLevel", null));
                    this.MinimumLevel = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/minimumLevel", null));
                    // When initialising only the first of the two values here is set, propagating PropertyChanged will bring down the other one.
                    // Not when initialising the second of the two values though, there is a value check which prevents the PropertyChanged from being sent.
                    if (IsInitialising)
                    {
                        this.RaisePropertyChanged(nameof(MaximumLevel));
                        this.RaisePropertyChanged(nameof(MinimumLevel));
                    }

                    // Recovery and failure levels are loaded after the minimum and maximum that
                    // bound their pick lists.
                    this.RecoveryLevel = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/recoveryLevel", null));
                    this.FailureLevel = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/failureLevel", null));

                    // A missing mask converts to 0, so every group flag starts cleared.
                    int grpmembership16 = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/groupMembershipBitmask16", null));
                    // The parsed bits are kept in a field so that SerialiseAllAttributes can
                    // update them in place.
                    _daliGroupMembershipBitArray = BitmaskUtilities.ParseBitmask16(grpmembership16);

                    this.GroupMembershipBitmask16 = grpmembership16;

                    for (int i = 0; i < 16; i++)
                    {
                        // Group memberships use object property keys 65 to 80. For i = 0 the key
                        // index is (0 + 64) + 1 = 65, and for i = 15 it is 80.
                        // SerialiseAllAttributes uses the same offset, so both loops must change
                        // together.
                        int _objectId = (i + 64) + 1;
                        string key = DaliConstants.KeyDaliObjectPropertiesX(_objectId);
                        // The save rereads each whole record from initialdaliattributes, so only
                        // the application index and group address are taken from it here.
                        if (lineData.ContainsKey(key))
                        {
                            DaliLineObjectPropertyResponse daliLine = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineData[key]);
                            // Stored application indexes are 0-based and the model's are 1-based.
                            // SerialiseAllAttributes subtracts the 1 again, so a stored 0 shows as
                            // application 1 and is written back as 0.
                            this.GroupMembership[i].ApplicationIndex = daliLine.ApplicationIndex + 1;
                            // A change of ApplicationIndex here reaches the constructor's index
                            // subscription, so OnApplicationGroupMemberIndexChange can run during
                            // the load.
                            this.GroupMembership[i].SelectedGroupAddress = daliLine.GroupAddress;
                        }
                        else
                        {
                            // A missing record is logged and defaulted to application 1 with group
                            // 255 so the row still loads. 255 is the same value this class writes
                            // when it clears a member's group.
                            Log.Error($"InitialiseFromAttributes missing object props: {key}");
                            this.GroupMembership[i].ApplicationIndex = 1;
                            this.GroupMembership[i].SelectedGroupAddress = 255;
                        }

                        if (this.ObjectId == -1)
                        {
                            // For ObjectId -1 every membership shows as cleared, whatever the
                            // stored bitmask holds.
                            this.GroupMembership[i].IsMember = false;
                        }
                        else
                        {
                            this.GroupMembership[i].IsMember = _daliGroupMembershipBitArray[i];
                        }
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        // Virtual groups use object property keys 82 to 97 (i = 0 gives 82, i = 15
                        // gives 97). Their member sets are read from KeyDaliVirtualGroupX(1) to
                        // KeyDaliVirtualGroupX(16). The same offsets are used on save.
                        int _objectId = (i + 81) + 1;
                        string key = DaliConstants.KeyDaliObjectPropertiesX(_objectId);
                        if (lineData.ContainsKey(key))
                        {
                            DaliLineObjectPropertyResponse daliLine = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineData[key]);
                            // Same 1-based shift as for the group memberships; the same index
                            // subscription can run here.
                            this.VirtualGroups[i].ApplicationIndex = daliLine.ApplicationIndex + 1;
                            this.VirtualGroups[i].SelectedGroupAddress = daliLine.GroupAddress;
                        }
                        else
                        {
                            // Same defaults as in the group membership loop: application 1 and
                            // group 255.
                            Log.Error($"InitialiseFromAttributes missing object props: {key}");
                            this.VirtualGroups[i].ApplicationIndex = 1;
                            this.VirtualGroups[i].SelectedGroupAddress = 255;
                        }

                        if (this.ObjectId == -1)
                        {
                            // This empty set is never written, because for ObjectId -1 the save
                            // copies each virtual group key from the initial data.
                            this._virtualGroupSetArray[i] = new HashSet<int>();
                            this.VirtualGroups[i].IsMember = false;
                        }
                        else
                        {
                            // Each virtual group's whole member set is kept in
                            // _virtualGroupSetArray. Saving then changes only this object's id and
                            // keeps every other member.
                            var virtualGroupMembers = lineData.GetValueOrDefault(DaliConstants.KeyDaliVirtualGroupX(i + 1), null);
                            // For example, a stored set {2, 5} with ObjectId 5 shows the member as
                            // checked, and the same set with ObjectId 3 shows it unchecked.
                            _virtualGroupSetArray[i] = DaliJsonConvert.DeserializeObject<HashSet<int>>(virtualGroupMembers);
                            this.VirtualGroups[i].IsMember = _virtualGroupSetArray[i].Contains(this.ObjectId);
                        }
                    }

                    // The record chosen here is loaded into the section shown as
                    // ChannelObjectProperties.
                    DaliLineObjectPropertyResponse daliLineObjectProp;
                    if (this.ObjectId == -1)
                    {
                        // The channel-level object has no per-object key, so it always starts from
                        // this fixed default record.
                        daliLineObjectProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>("{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}");
                    }
                    else
                    {
                        // Object property keys are 1-based, so ObjectId 0 reads key 1 and ObjectId
                        // 3 reads key 4.
                        int addr = this.ObjectId + 1;
                        string key = DaliConstants.KeyDaliObjectPropertiesX(addr);
                        if (lineData.ContainsKey(key))
                        {
                            daliLineObjectProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(lineData[key]);
                        }
                        else
                        {
                            // A missing record is logged and replaced by the same fixed default
                            // used for the channel level, so loading continues.
                            Log.Error($"InitialiseFromAttributes missing object props: {key}");
                            // This text is identical to DefaultObjectPropertiesJson, so the load
                            // and the save start from the same record when the key is absent.
                            daliLineObjectProp = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>("{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}");
                        }
                    }

                    // The section receives the record and the chosen version. The save later
                    // copies the section back into the stored record for the same key.
                    ObjectPropertiesSection.InitialiseToObjectPropertiesSection(daliLineObjectProp, this.ChannelObjectProperties, maxVersion);

                    // A missing mask converts to 0, so no scene starts checked.
                    this.SceneMembershipBitmask16 = Convert.ToInt32(lineData.GetValueOrDefault("commonParams102/sceneMembershipBitmask16", null));
                    var sceneMemberships = BitmaskUtilities.ParseBitmask16(this.SceneMembershipBitmask16);
                    // Missing scene data defaults to sixteen nulls, and each null level then shows
                    // as 0.
                    var sceneLevelsJson = lineData.GetValueOrDefault("daliSceneLevelArray", "[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]");
                    var sceneLevels = DaliJsonConvert.DeserializeObject<DALISceneLevel[]>(sceneLevelsJson);
                    // SceneMembership must have no more entries than the sixteen parsed bits and
                    // the stored level array.
                    for (var index = 0; index < SceneMembership.Length; index++)
                    {
                        DaliSceneMembershipLevel val = SceneMembership[index];
                        val.IsChecked = sceneMemberships[index];
                        val.DaliLevel = sceneLevels[index]?.Level ?? 0;
                    }

                    // GetPropertyVisibility compares EmergencySubType with several subtype names
                    // to show or hide properties.
                    this.EmergencySubType = lineData.GetValueOrDefault("emergencySubType", null);

                    // RatedDuration through LampTotalTime are read only in the grid, while
                    // EmergencyLevel, TestTimeout and ProlongTime are left to the base. The save
                    // writes all of these back to the same keys.
                    this.RatedDuration = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/RatedDuration", null));
                    this.BatteryChargePercent = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/BatteryChargePercent", null));
                    this.DurationTestResultMinutes = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/DurationTestResult", null));
                    this.LampEmergencyTime = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/LampEmergencyTime", null));
                    this.LampTotalTime = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/LampTotalTime", null));

                    this.EmergencyLevel = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/EmergencyLevel", null));
                    this.EmergencyMinimumLevel = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/EmergencyMin", null));
                    this.EmergencyMaximumLevel = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/EmergencyEmergencyMax", null));
                    this.TestTimeout = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/Timeout", null));
                    this.ProlongTime = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/EmergencyProlongTime", null));

                    this.EmergencyModeBitMask = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/EmergencyMode", null));
                    // The emergency mode, status, failure and features bits are kept in fields.
                    // SerialiseAllAttributes writes the flags back into these same arrays, so the
                    // bit order here must match the order there.
                    _emergencyModeBit = BitmaskUtilities.ParseBitmask8(this.EmergencyModeBitMask);
                    this.RestModeActive = _emergencyModeBit[0];
                    this.NormalModeActive = _emergencyModeBit[1];
                    this.EmergencyModeActive = _emergencyModeBit[2];
                    this.ExtendedEmergencyModeActive = _emergencyModeBit[3];
                    this.FunctionTestInProgress = _emergencyModeBit[4];
                    this.DurationTestInProgress = _emergencyModeBit[5];
                    this.HardwiredInhibitIsActive = _emergencyModeBit[6];
                    this.HardwiredSwitchIsOn = _emergencyModeBit[7];

                    // The status, failure and feature masks follow the same parse-and-keep
                    // pattern, and the save reuses each of these arrays.
                    this.EmergencyStatusBitMask = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/EmergencyStatus", null));
                    this._emergencyStatusBit = BitmaskUtilities.ParseBitmask8(this.EmergencyStatusBitMask);
                    this.InhibitMode = _emergencyStatusBit[0];
                    this.FunctionTestDoneAndResultValid = _emergencyStatusBit[1];
                    this.DurationTestDoneAndResultValid = _emergencyStatusBit[2];
                    this.BatteryFullyCharged = _emergencyStatusBit[3];
                    this.FunctionTestRequestPending = _emergencyStatusBit[4];
                    this.DurationTestRequestPending = _emergencyStatusBit[5];
                    this.IdentificationActive = _emergencyStatusBit[6];
                    this.PhysicallySelected = _emergencyStatusBit[7];

                    this.EmergencyFailureStatusBitMask = Convert.ToInt32(lineData.GetValueOrDefault("emergencyStatus202/EmergencyFailureStatus", null));
                    this._emergencyFailureStatusBit = BitmaskUtilities.ParseBitmask8(this.EmergencyFailureStatusBitMask);
                    this.CircuitFailure = _emergencyFailureStatusBit[0];
                    this.BatteryDurationFailure = _emergencyFailureStatusBit[1];
                    this.BatteryFailure = _emergencyFailureStatusBit[2];
                    this.EmergencyLampFailure = _emergencyFailureStatusBit[3];
                    this.FunctionTestMaxDelayExceeded = _emergencyFailureStatusBit[4];
                    this.DurationTestMaxDelayExceeded = _emergencyFailureStatusBit[5];
                    this.FunctionTestFailed = _emergencyFailureStatusBit[6];
                    this.DurationTestFailed = _emergencyFailureStatusBit[7];

                    this.EmergencyFeaturesBitMask = Convert.ToInt32(lineData.GetValueOrDefault("emergencyParams202/EmergencyFeatures", null));
                    this._emergencyFeaturesBit = BitmaskUtilities.ParseBitmask8(this.EmergencyFeaturesBitMask);
                    this.IntegralEmergencyControlGear = _emergencyFeaturesBit[0];
                    this.MaintainedControlGear = _emergencyFeaturesBit[1];
                    this.SwitchedMaintainedControlGear = _emergencyFeaturesBit[2];
                    this.AutoTestCapability = _emergencyFeaturesBit[3];
                    this.AdjustableEmergencyLevel = _emergencyFeaturesBit[4];
                    this.HardwiredInhibitSupported = _emergencyFeaturesBit[5];
                    this.PhysicalSelectionSupported = _emergencyFeaturesBit[6];
                    this.RelightInRestModeSupported = _emergencyFeaturesBit[7];

                    // A missing GTIN or serial loads as an empty string, not as null.
                    this.GTIN = lineData.GetValueOrDefault("gtinSerial/gtin", string.Empty);
                    this.Serial = lineData.GetValueOrDefault("gtinSerial/serial", string.Empty);

                    // A missing curve type loads as null, which the save writes back as null.
                    this.DimmingCurveType = lineData.GetValueOrDefault("ledParams207/dimmingCurveType", null);

                    this.LedStatusBitMask = Convert.ToInt32(lineData.GetValueOrDefault("ledParams207/ledStatusByte", null));
                    this._ledStatusBit = BitmaskUtilities.ParseBitmask8(this.LedStatusBitMask);
                    this.ShortCircuitDetected = _ledStatusBit[0];
                    this.OpenCircuitDetected = _ledStatusBit[1];
                    this.LoadDecreaseDetected = _ledStatusBit[2];
                    this.LoadIncreaseDetected = _ledStatusBit[3];
                    this.CurrentProtectorActive = _ledStatusBit[4];
                    this.ThermalShutdownDetected = _ledStatusBit[5];
                    this.ThermalOverloadDetected = _ledStatusBit[6];
                    this.ReferenceMeasurementFailed = _ledStatusBit[7];

                    // DeviceType0, 1, 6 and 8 drive property visibility in GetPropertyVisibility.
                    // A missing deviceTypes entry leaves all four false unless the catalogue
                    // fallback below applies.
                    string devicetypestring = lineData.GetValueOrDefault("deviceTypes", null);
                    // When the parsed value is null, each ?. chain below gives null and ?? turns
                    // it into false.
                    var devicetypes = DaliJsonConvert.DeserializeObject<DALISupportedDeviceTypeResponse>(devicetypestring);

                    this.DeviceType0 = devicetypes?.DeviceTypes.Contains(DaliDeviceType.LAMP) ?? false;
                    this.DeviceType1 = devicetypes?.DeviceTypes.Contains(DaliDeviceType.EMERGENCY) ?? false;
                    this.DeviceType6 = devicetypes?.DeviceTypes.Contains(DaliDeviceType.LED) ?? false;
                    this.DeviceType8 = devicetypes?.DeviceTypes.Contains(DaliDeviceType.COLOUR_CONTROL) ?? false;

                    // The catalogue list is used only when no deviceTypes were stored and this is
                    // not a network device.
                    if (devicetypes == null && !this.IsNetworkDevice)
                    {
                        string catalogueTypesString = lineData.GetValueOrDefault("catalogChannelTypes", null); // This is a HashSet<DaliCatalogChannelType> when parsed as json, default emergency is not marked in this data
                        var catalogueTypes = DaliJsonConvert.DeserializeObject<HashSet<DaliCatalogChannelType>>(catalogueTypesString);

                        // A null catalogue result leaves all four device type flags false.
                        if (catalogueTypes != null)
                        {
                            this.DeviceType0 = catalogueTypes.Contains(DaliCatalogChannelType.P201_DT0);
                            // DeviceType1 is set when any catalogue type is one of
                            // ValidEmergencyCatalogChannelTypes.
                            this.DeviceType1 = DaliConstants.ValidEmergencyCatalogChannelTypes.Intersect(catalogueTypes).Any();
                            this.DeviceType6 = catalogueTypes.Contains(DaliCatalogChannelType.P207_DT6);
                            this.DeviceType8 = catalogueTypes.Contains(DaliCatalogChannelType.P209_DT8);
                        }
                    }
                }
            }

            finally
            {
                // These always end as not initialising, validation on and tracking on, whatever
                // the caller passed. A later edit is therefore always validated and tracked.
                this.IsInitialising = false;
                this.IsValidationEnabled = true;
                this.ShouldTrackChangesSubject.OnNext(true);
            }

        }

        /// <summary>
        /// Writes the edited values back into the line's key/value data. It relies on the BitArrays
        /// and id sets created by InitialiseFromAttributes and on the initial line data in
        /// initialdaliattributes. It must therefore follow a load of the same line.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base fills the out dictionaries first. The code below adds or overwrites the
            // DALI keys in those same dictionaries.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // The base may return null dictionaries, so each is created here and the writes below
            // always have a target.
            if (attributes == null) attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null) ppattributes = new Dictionary<string, string>();

            // ProjectName is written even when it is empty or null.
            ppattributes["Project"] = this.ProjectName;

            if (daliattributes == null) daliattributes = new Dictionary<int, IDictionary<string, string>>();
            // A line with no entry yet gets an empty one before any key is written.
            if (!daliattributes.ContainsKey(this.LineNumber))
            {
                daliattributes[this.LineNumber] = new Dictionary<string, string>();
            }

            // lineData is the dictionary held in daliattributes, so every write below lands in the
            // caller's output.
            IDictionary<string, string> lineData = daliattributes[this.LineNumber];
            // Text fields are skipped for network devices, as on load. Blank text is written as
            // null, not as an empty string.
            if (!this.IsNetworkDevice)
            {
                // The name setters already store null or trimmed text, but CommonDescription and
                // CommonLocation store text as given. This check is where their whitespace-only
                // text becomes null.
                lineData["dbParams/PARAM_COMMON_NAME/value"] = string.IsNullOrWhiteSpace(this.CommonName) ? null : this.CommonName;
                lineData["dbParams/PARAM_COMMON_DESCRIPTION/value"] = string.IsNullOrWhiteSpace(this.CommonDescription) ? null : this.CommonDescription;
                lineData["dbParams/PARAM_COMMON_LOCATION/value"] = string.IsNullOrWhiteSpace(this.CommonLocation) ? null : this.CommonLocation;
                // LightSourceLife is written as its number, 0 included.
                lineData["dbParams/PARAM_NAC_LIGHT_SOURCE_LIFE/value"] = this.LightSourceLife.ToString();
                lineData["dbParams/deviceName"] = string.IsNullOrWhiteSpace(this.DeviceName) ? null : this.DeviceName;
                lineData["dbParams/deviceDescription"] = string.IsNullOrWhiteSpace(this.DeviceDescription) ? null : this.DeviceDescription;
                lineData["dbParams/deviceLocation"] = string.IsNullOrWhiteSpace(this.DeviceLocation) ? null : this.DeviceLocation;
            }

            // The read-only version, physical minimum and status mask are written back as held, so
            // a load and save round trip keeps them.
            lineData["commonReadOnlyParams102/daliVersionSupported"] = this.DaliVersionSupported.ToString();
            lineData["commonReadOnlyParams102/physicalMinimumLevel"] = this.PhysicalMinimumLevel.ToString();
            lineData["commonReadOnlyParams102/statusBitmask8"] = this.DaliStatusBitmask8.ToString();
            // The four levels are written as the properties hold them, with no check against each
            // other or the pick lists.
            lineData["commonParams102/failureLevel"] = this.FailureLevel.ToString();
            lineData["commonParams102/maximumLevel"] = this.MaximumLevel.ToString();
            lineData["commonParams102/minimumLevel"] = this.MinimumLevel.ToString();
            lineData["commonParams102/recoveryLevel"] = this.RecoveryLevel.ToString();
            for (int i = 0; i < this.GroupMembership.Length; i++)
            {
                // Each record starts from the initial line data, so fields this model never edits
                // are kept. Only the application index and group address are replaced. A key
                // absent from the initial data starts from the default properties, as on load.
                var initialLineData = initialdaliattributes[this.LineNumber];
                // Same key offset as the load: GroupMembership[0] writes key 65 and
                // GroupMembership[15] writes key 80.
                int _objectId = i + 64 + 1;
                string key = DaliConstants.KeyDaliObjectPropertiesX(_objectId);
                var daliLine = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initialLineData.GetValueOrDefault(key, DefaultObjectPropertiesJson));
                // Model application 1 is stored as index 0.
                daliLine.ApplicationIndex = this.GroupMembership[i].ApplicationIndex - 1;
                daliLine.GroupAddress = this.GroupMembership[i].SelectedGroupAddress;
                // The record is written for ObjectId -1 too, before the membership bit is cleared.
                lineData[key] = DaliJsonConvert.SerializeObject(daliLine);

                if (this.ObjectId == -1)
                {
                    // For ObjectId -1 all sixteen group bits are written as 0.
                    this._daliGroupMembershipBitArray[i] = false;
                    continue;
                }

                this._daliGroupMembershipBitArray[i] = this.GroupMembership[i].IsMember;
            }

            // The updated mask is written both to the stored data and back into
            // GroupMembershipBitmask16.
            var _grpno = BitmaskUtilities.ConvertToBitmask16(this._daliGroupMembershipBitArray);
            // The property is updated as well, so it matches the mask just written.
            this.GroupMembershipBitmask16 = _grpno;
            lineData["commonParams102/groupMembershipBitmask16"] = _grpno.ToString();

            if (this.ObjectId == -1)
            {
                // Empty for channel level
            }
            else
            {
                // Only this object's own record receives the channel object properties. Keys are
                // 1-based, so ObjectId 3 writes key 4, and every other field of the stored record
                // is kept.
                int _objectId = this.ObjectId + 1;
                string key = DaliConstants.KeyDaliObjectPropertiesX(_objectId);
                var initialLineData = initialdaliattributes[this.LineNumber];
                var daliLine = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initialLineData.GetValueOrDefault(key, DefaultObjectPropertiesJson));
                // Only the fields the section holds are copied into the record; the rest keep
                // their stored initial values.
                ObjectPropertiesSection.SerialiseToDaliLineObjectProperties(this.ChannelObjectProperties, daliLine);
                lineData[key] = DaliJsonConvert.SerializeObject(daliLine);
            }

            // Starting from the existing bitmask keeps any bits beyond SceneMembership.Length
            // unchanged.
            var bits = BitmaskUtilities.ParseBitmask16(this.SceneMembershipBitmask16);
            for (int index = 0; index < this.SceneMembership.Length; index++)
            {
                DaliSceneMembershipLevel val = this.SceneMembership[index];
                bits[index] = val.IsChecked;
            }

            var bitmask16 = BitmaskUtilities.ConvertToBitmask16(bits);
            this.SceneMembershipBitmask16 = bitmask16;
            lineData["commonParams102/sceneMembershipBitmask16"] = bitmask16.ToString();

            // Every slot is written with a level, so nulls from the loaded array become explicit
            // values. The check below puts the original text back when nothing changed.
            var sceneLevelArray = new DALISceneLevel[this.SceneMembership.Length];
            for(int i = 0; i < this.SceneMembership.Length; i++)
            {
                // Each slot writes DaliLevel, which the load set to 0 wherever the stored level
                // was null.
                var level = this.SceneMembership[i].DaliLevel;
                sceneLevelArray[i] = new DALISceneLevel { Level = level };
            }

            var sceneLevelJson = DaliJsonConvert.SerializeObject(sceneLevelArray);
            lineData["daliSceneLevelArray"] = sceneLevelJson;

            // Decides whether the scene levels can be written back exactly as they were stored.
            // Loading turns each null level into 0, so re-serialising an untouched array can still
            // change its text. When no slot differs in membership or level, the original JSON
            // replaces the rebuilt array.
            var initialLineData2 = initialdaliattributes[this.LineNumber];
            // Missing initial membership parses as 0, meaning no scene was a member.
            int _origscenemembership = Convert.ToInt32(initialLineData2.GetValueOrDefault("commonParams102/sceneMembershipBitmask16", "0"));
            var origsceneMemberships = BitmaskUtilities.ParseBitmask16(_origscenemembership);
            var origsceneLevelsJson = initialLineData2.GetValueOrDefault("daliSceneLevelArray", "[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]");
            var origsceneLevels = DaliJsonConvert.DeserializeObject<DALISceneLevel[]>(origsceneLevelsJson);
            bool useorigjson = true;
            for (int i = 0; i < this.SceneMembership.Length; i++)
            {
                // For example, an original slot with its bit on and a null level compares null
                // with the new level. The two always differ, so the rebuilt array is written.
                bool origsceneMembership = origsceneMemberships[i];
                int? origsceneLevel = origsceneLevels[i]?.Level;
                // A slot that was not a member and whose stored level is null, 255 or 254 is
                // compared as 254. Those three stored forms therefore count as the same unused
                // slot. Example: an original slot with its bit off and level 255, edited to
                // unchecked at 254, counts as unchanged.
                if (!origsceneMembership && (origsceneLevel == null || origsceneLevel == 255 || origsceneLevel == 254))
                {
                    origsceneLevel = 254;
                }
                DaliSceneMembershipLevel val = this.SceneMembership[i];
                bool newsceneMembership = val.IsChecked;
                int newsceneLevel = val.DaliLevel;
                // One differing slot is enough to keep the rebuilt array, so the loop stops at the
                // first one.
                if (origsceneMembership != newsceneMembership || origsceneLevel != newsceneLevel)
                {
                    useorigjson = false;
                    break;
                }
            }
            // Only the level array is restored; the membership mask above is still written from
            // the flags.
            if (useorigjson)
            {
                lineData["daliSceneLevelArray"] = origsceneLevelsJson;
            }

            for (int i = 0; i < this.VirtualGroups.Length; i++)
            {
                var initialLineData = initialdaliattributes[this.LineNumber];
                int _objectId = i + 81 + 1;
                string key = DaliConstants.KeyDaliObjectPropertiesX(_objectId);
                // Same offset as the load: VirtualGroups[0] writes key 82 and VirtualGroups[15]
                // writes key 97.
                var daliLine = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(initialLineData.GetValueOrDefault(key, DefaultObjectPropertiesJson));
                daliLine.ApplicationIndex = this.VirtualGroups[i].ApplicationIndex - 1;
                daliLine.GroupAddress = this.VirtualGroups[i].SelectedGroupAddress;
                lineData[key] = DaliJsonConvert.SerializeObject(daliLine);

                if (this.ObjectId == -1)
                {
                    // For ObjectId -1 each member set is copied unchanged from the initial data.
                    lineData[DaliConstants.KeyDaliVirtualGroupX(i + 1)] = initialLineData[DaliConstants.KeyDaliVirtualGroupX(i + 1)];
                    continue;
                }
                else
                {
                    // Only this object's id is added or removed, so other objects' membership in
                    // the shared set is kept. Add and Remove change nothing when the id is already
                    // in the wanted state.
                    if (!VirtualGroups[i].IsMember) this._virtualGroupSetArray[i].Remove(this.ObjectId);
                    else this._virtualGroupSetArray[i].Add(this.ObjectId);

                    // The whole set is written, so ids of other objects loaded with it are kept.
                    // For example, a loaded {2, 5} with ObjectId 3 checked is written with 2, 5
                    // and 3.
                    lineData[DaliConstants.KeyDaliVirtualGroupX(i + 1)] = DaliJsonConvert.SerializeObject(this._virtualGroupSetArray[i]);
                }
            }

            // Emergency values are written back from the properties, so the read-only ones keep
            // their loaded values.
            lineData["emergencyStatus202/RatedDuration"] = this.RatedDuration.ToString();
            lineData["emergencyStatus202/BatteryChargePercent"] = this.BatteryChargePercent.ToString();
            lineData["emergencyStatus202/DurationTestResult"] = this.DurationTestResultMinutes.ToString();
            lineData["emergencyStatus202/LampEmergencyTime"] = this.LampEmergencyTime.ToString();
            lineData["emergencyStatus202/LampTotalTime"] = this.LampTotalTime.ToString();

            lineData["emergencyParams202/EmergencyLevel"] = this.EmergencyLevel.ToString();
            lineData["emergencyParams202/EmergencyMin"] = this.EmergencyMinimumLevel.ToString();
            lineData["emergencyParams202/EmergencyEmergencyMax"] = this.EmergencyMaximumLevel.ToString();
            lineData["emergencyParams202/Timeout"] = this.TestTimeout.ToString();
            lineData["emergencyParams202/EmergencyProlongTime"] = this.ProlongTime.ToString();

            // Flags are packed back in the same bit order used when loading. Bit 0 is
            // RestModeActive and bit 7 is HardwiredSwitchIsOn.
            _emergencyModeBit[0] = this.RestModeActive;
            _emergencyModeBit[1] = this.NormalModeActive;
            _emergencyModeBit[2] = this.EmergencyModeActive;
            _emergencyModeBit[3] = this.ExtendedEmergencyModeActive;
            _emergencyModeBit[4] = this.FunctionTestInProgress;
            _emergencyModeBit[5] = this.DurationTestInProgress;
            _emergencyModeBit[6] = this.HardwiredInhibitIsActive;
            _emergencyModeBit[7] = this.HardwiredSwitchIsOn;

            // The property is replaced by the packed mask before it is written, so
            // EmergencyModeBitMask matches the stored key.
            this.EmergencyModeBitMask = BitmaskUtilities.ConvertToBitmask8(_emergencyModeBit);
            lineData["emergencyStatus202/EmergencyMode"] = this.EmergencyModeBitMask.ToString();

            _emergencyStatusBit[0] = this.InhibitMode;
            _emergencyStatusBit[1] = this.FunctionTestDoneAndResultValid;
            _emergencyStatusBit[2] = this.DurationTestDoneAndResultValid;
            _emergencyStatusBit[3] = this.BatteryFullyCharged;
            _emergencyStatusBit[4] = this.FunctionTestRequestPending;
            _emergencyStatusBit[5] = this.DurationTestRequestPending;
            _emergencyStatusBit[6] = this.IdentificationActive;
            _emergencyStatusBit[7] = this.PhysicallySelected;

            // Packed and stored the same way as the mode mask.
            this.EmergencyStatusBitMask = BitmaskUtilities.ConvertToBitmask8(_emergencyStatusBit);
            lineData["emergencyStatus202/EmergencyStatus"] = this.EmergencyStatusBitMask.ToString();

            _emergencyFailureStatusBit[0] = this.CircuitFailure;
            _emergencyFailureStatusBit[1] = this.BatteryDurationFailure;
            _emergencyFailureStatusBit[2] = this.BatteryFailure;
            _emergencyFailureStatusBit[3] = this.EmergencyLampFailure;
            _emergencyFailureStatusBit[4] = this.FunctionTestMaxDelayExceeded;
            _emergencyFailureStatusBit[5] = this.DurationTestMaxDelayExceeded;
            _emergencyFailureStatusBit[6] = this.FunctionTestFailed;
            _emergencyFailureStatusBit[7] = this.DurationTestFailed;

            // Packed and stored the same way as the mode mask.
            this.EmergencyFailureStatusBitMask = BitmaskUtilities.ConvertToBitmask8(_emergencyFailureStatusBit);
            lineData["emergencyStatus202/EmergencyFailureStatus"] = this.EmergencyFailureStatusBitMask.ToString();

            _emergencyFeaturesBit[0] = this.IntegralEmergencyControlGear;
            _emergencyFeaturesBit[1] = this.MaintainedControlGear;
            _emergencyFeaturesBit[2] = this.SwitchedMaintainedControlGear;
            _emergencyFeaturesBit[3] = this.AutoTestCapability;
            _emergencyFeaturesBit[4] = this.AdjustableEmergencyLevel;
            _emergencyFeaturesBit[5] = this.HardwiredInhibitSupported;
            _emergencyFeaturesBit[6] = this.PhysicalSelectionSupported;
            _emergencyFeaturesBit[7] = this.RelightInRestModeSupported;

            // Packed and stored the same way as the mode mask.
            this.EmergencyFeaturesBitMask = BitmaskUtilities.ConvertToBitmask8(_emergencyFeaturesBit);
            lineData["emergencyParams202/EmergencyFeatures"] = this.EmergencyFeaturesBitMask.ToString();

            // Written even when null, so a curve type that was absent at load is stored as a null
            // value.
            lineData["ledParams207/dimmingCurveType"] = this.DimmingCurveType;

            _ledStatusBit[0] = this.ShortCircuitDetected;
            _ledStatusBit[1] = this.OpenCircuitDetected;
            _ledStatusBit[2] = this.LoadDecreaseDetected;
            _ledStatusBit[3] = this.LoadIncreaseDetected;
            _ledStatusBit[4] = this.CurrentProtectorActive;
            _ledStatusBit[5] = this.ThermalShutdownDetected;
            _ledStatusBit[6] = this.ThermalOverloadDetected;
            _ledStatusBit[7] = this.ReferenceMeasurementFailed;

            // Packed and stored the same way as the emergency masks.
            this.LedStatusBitMask = BitmaskUtilities.ConvertToBitmask8(_ledStatusBit);
            lineData["ledParams207/ledStatusByte"] = this.LedStatusBitMask.ToString();

            if (this.ObjectId == -1)
            {
                var initialLineData = initialdaliattributes[this.LineNumber];
                // For ObjectId -1 the lamp time array and the remote on, remote off and used
                // device sets are copied from the initial data. Otherwise only this object's slot
                // or id changes.
                lineData["lampRunningTime"] = initialLineData["lampRunningTime"];
            }
            else
            {
                // A null LampTime writes a null slot; a value is cast from uint to int.
                this.LampTimeArray[this.ObjectId] = LampTime.HasValue ? new DaliExtParamProxyLineLampRunningTimeResponse { Time = (int)LampTime.Value } : null;
                lineData["lampRunningTime"] = DaliJsonConvert.SerializeObject(this.LampTimeArray);
            }

            if (this.ObjectId == -1)
            {
                var initialLineData = initialdaliattributes[this.LineNumber];
                lineData["remoteOn"] = initialLineData["remoteOn"];
            }
            else
            {
                if (this.RemoteOn)
                {
                    // remoteOn, remoteOff and usedDevices are shared across the line, so only this
                    // object's id is added or removed.
                    this.RemoteOnArray.Add(this.ObjectId);
                }
                else
                {
                    this.RemoteOnArray.Remove(this.ObjectId);
                }
                // The whole shared set is serialised after this object's change, keeping the other
                // objects' ids.
                lineData["remoteOn"] = DaliJsonConvert.SerializeObject(this.RemoteOnArray);
            }

            if (this.ObjectId == -1)
            {
                var initialLineData = initialdaliattributes[this.LineNumber];
                lineData["remoteOff"] = initialLineData["remoteOff"];
            }
            else
            {
                if (this.RemoteOff)
                {
                    this.RemoteOffArray.Add(this.ObjectId);
                }
                else
                {
                    this.RemoteOffArray.Remove(this.ObjectId);
                }
                lineData["remoteOff"] = DaliJsonConvert.SerializeObject(this.RemoteOffArray);
            }

            if (this.ObjectId == -1)
            {
                var initialLineData = initialdaliattributes[this.LineNumber];
                lineData["usedDevices"] = initialLineData["usedDevices"];
            }
            else
            {
                // DeviceUsed adds or removes only this ObjectId in the shared usedDevices set.
                if (this.DeviceUsed)
                {
                    this.DeviceUsedArray.Add(this.ObjectId);
                }
                else
                {
                    this.DeviceUsedArray.Remove(this.ObjectId);
                }
                lineData["usedDevices"] = DaliJsonConvert.SerializeObject(this.DeviceUsedArray);
            }
        }

        /// <summary>
        /// Order is the channel's own application group, then the sixteen group memberships, then
        /// the sixteen virtual groups. The callers treat all entries alike.
        /// </summary>
        private List<DaliObservableApplicationGroupMember> GetAllDaliAppGroupMembers()
        {
            // channel app group plus member and virtual groups
            List<DaliObservableApplicationGroupMember> daliAppGroupMembers = new List<DaliObservableApplicationGroupMember>() { this.ChannelObjectProperties.ObservableApplicationGroup };
            // GroupMembership goes before VirtualGroups, giving entries 1 to 16 and 17 to 32 after
            // the channel's group at entry 0, thirty-three entries in all.
            daliAppGroupMembers.AddRange(this.GroupMembership);
            daliAppGroupMembers.AddRange(this.VirtualGroups);

            return daliAppGroupMembers;
        }

        /// <summary>
        /// Creates whatever the channel refers to but is missing: applications first, then groups,
        /// then levels. Groups are looked up only after the application step and its waits, so
        /// groups under newly created applications can be found.
        /// </summary>
        private async Task OnCreateMissingExecuteAsync()
        {
            Log.Trace("Entered OnCreateMissingExecuteAsync");

            var missingHardcoded = missingHelper.GetMissingHardcodedApps();
            // The second source of missing applications is worked out from the four current slots.
            var missingApps = missingHelper.GetMissingApps(this.Applications.ToList());
            // Distinct drops an application that appears in both lists, so none is created twice.
            var appsToCreate = missingHardcoded.Concat(missingApps).Distinct().ToList();

            // Fixed pauses on the thread pool scheduler, here and after each create step, leave
            // time for network data to update before the next lookup.
            await TaskUtilities.Delay(250, _schedulerService.ThreadPool);

            // Without missing applications, the pause after creation is skipped. The fixed waits
            // therefore total 750 ms when nothing is missing, and 1750 ms when both applications
            // and groups are created.
            if (appsToCreate.Any())
            {
                await missingHelper.TryCreateApplications(appsToCreate);

                await TaskUtilities.Delay(250, _schedulerService.ThreadPool);
            }

            // Wait for the extended params and then group members to update.
            await TaskUtilities.Delay(500, _schedulerService.ThreadPool);

            List<DaliObservableApplicationGroupMember> daliAppGroupMembers = this.GetAllDaliAppGroupMembers();
            // Empty application-group and group lists are passed, so only the thirty-three DALI
            // members are checked.
            var missingGroups = missingHelper.GetMissingGroups(Enumerable.Empty<CbusObservableApplicationGroup>(), Enumerable.Empty<CbusObservableGroup>(), daliAppGroupMembers);

            if (missingGroups.Any())
            {
                await missingHelper.TryCreateGroups(missingGroups);

                // Wait for the new groups to update.
                await TaskUtilities.Delay(750, _schedulerService.ThreadPool);
            }

            // Levels are checked last, with an empty level list, and TryCreateLevels receives null
            // as its second argument.
            var missingLevels = missingHelper.GetMissingLevels(Enumerable.Empty<BaseLevelVM>());
            if (missingLevels.Any())
            {
                await missingHelper.TryCreateLevels(missingLevels, null);
            }

            Log.Trace("Exited OnCreateMissingExecuteAsync");
        }

        /// <summary>
        /// previous and current are 1-based application indexes. Zero, or a value above
        /// Applications.Count, throws.
        /// </summary>
        private async Task OnApplicationGroupMemberIndexChange(int previous, int current, DaliObservableApplicationGroupMember appGroupMem)
        {
            // The four slot addresses are read at call time. For example, previous 2 and current 3
            // read the addresses of entries 1 and 2.
            List<int> appAddresses = this.Applications.Select(x => x.SelectedApplicationAddress).ToList();
            int previousAppAddress = appAddresses[previous - 1]; // app indexes are 1-based not 0-based.
            int currentAppAddress = appAddresses[current - 1];

            // When the old application was unset (255), the member is left as it is and no group
            // is checked.
            if (previousAppAddress == 255)
            {
                return;
            }

            // Moving to an unset application clears the member's group to 255 without asking.
            if (currentAppAddress == 255)
            {
                appGroupMem.SelectedGroupAddress = 255;
                return;
            }

            // Not clearing the group when editing app, keep it while searching for a potentially correct value for the new app.
            // If none exist we will reset it in C-Bus to 255.
            var missingGroups = missingHelper.GetMissingGroups(Enumerable.Empty<CbusObservableApplicationGroup>(), Enumerable.Empty<CbusObservableGroup>(), new[] { appGroupMem });
            // When the group is missing under the new application, the user chooses between
            // creating it and clearing the member's group.
            if (missingGroups.Any())
            {
                Log.Trace("UserConfirmation Requested OnApplicationGroupMemberIndexChange");
                var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements();
                // confirmed is compared with true, so a null answer takes the clearing branch just
                // like false.
                if (confirmed == true)
                {
                    // After the groups are created, the member keeps its group address under the
                    // new application.
                    await missingHelper.TryCreateGroups(missingGroups);
                }
                else
                {
                    appGroupMem.SelectedGroupAddress = 255; // only clear if user requested no empty create 
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the application's name when set, otherwise the formatted name of its address. An
        /// index past the end formats -1; for example, index 5 with four applications formats -1.
        /// </summary>
        internal static string GetApplicationName(IEnumerable<CbusObservableApplication> apps, int index)
        {
            return apps.ElementAtOrDefault(index)?.SelectedApplicationName ?? CBusConstants.GetFormattedApplicationName(apps.ElementAtOrDefault(index)?.SelectedApplicationAddress ?? -1);
        }

        /// <summary>
        /// async void, so every failure is caught here, logged and shown in an error dialog, and
        /// nothing reaches the caller.
        /// </summary>
        private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
        {
            // The application is looked up before anything is awaited; a null result is accepted
            // only for address 255.
            var application = _networkService.LookupApplication(this.NetworkAddress, applicationAddress);
            try
            {
                // An unknown address other than 255 stops here without touching any group member.
                // Address 255 needs no lookup.
                if (application == null && applicationAddress != 255)
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                    return;
                }
                else if (CbusObservableHelper.CanLoadGroups(this.NetworkAddress, applicationAddress))
                {
                    // ConfigureAwait(true) resumes on the captured context, where the member
                    // properties below are changed.
                    await _networkService.LoadGroupsForApplicationAsync(this.NetworkAddress, applicationAddress).ConfigureAwait(true);
                }

                // A first assignment, or a change away from 255, needs no group handling.
                if (previousapplication == null || previousapplication == 255)
                {
                    return;
                }

                List<DaliObservableApplicationGroupMember> daliAppGroupMembers = this.GetAllDaliAppGroupMembers();

                // Clearing an application resets every member that pointed at that index to group
                // 255 and application 1.
                bool applicationClearAction = applicationAddress == 255;
                if (applicationClearAction)
                {
                    // For example, clearing slot 2 sets group 255 and ApplicationIndex 1 on each
                    // member at index 2. That index change calls
                    // OnApplicationGroupMemberIndexChange(2, 1, member), which finds slot 2 now at
                    // 255 and returns at once. A member already at index 1 raises no index change.
                    foreach (DaliObservableApplicationGroupMember daliAppGroupMem in daliAppGroupMembers)
                    {
                        if (daliAppGroupMem.ApplicationIndex == applicationIndex)
                        {
                            daliAppGroupMem.SelectedGroupAddress = 255;

                            if (applicationClearAction)
                            {
                                daliAppGroupMem.ApplicationIndex = 1;
                            }
                        }
                    }
                    return;
                }

                // Missing groups are looked for across all members, but a refusal clears only the
                // members on applicationIndex.
                var missingGroups = missingHelper.GetMissingGroups(Enumerable.Empty<CbusObservableApplicationGroup>(), Enumerable.Empty<CbusObservableGroup>(), daliAppGroupMembers);

                // Not clearing the group when unassigning a group membership, keep the group in member group so its remembered if app setting is reverted.
                if (missingGroups.Any())
                {
                    Log.Trace("UserConfirmation Requested OnApplicationChange");
                    var confirmed = await missingHelper.RequestUserConfirmationToCreateMissingNetworkElements();
                    // A null answer is treated like a refusal.
                    if (confirmed == true)
                    {
                        await missingHelper.TryCreateGroups(missingGroups);
                    }
                    else
                    {
                        // Only members on the changed slot are cleared, even when the missing
                        // groups belong to members on other slots.
                        foreach (DaliObservableApplicationGroupMember daliAppGroupMem in daliAppGroupMembers)
                        {
                            if (daliAppGroupMem.ApplicationIndex == applicationIndex)
                            {
                                daliAppGroupMem.SelectedGroupAddress = 255; // only clear if user requested no empty create 
                            }
                        }
                        return;
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Error(ex);

                // The exception is logged above, and the dialog shows fixed resource texts without
                // the exception's message.
                await _dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData, null);
            }

        }

    }

}
