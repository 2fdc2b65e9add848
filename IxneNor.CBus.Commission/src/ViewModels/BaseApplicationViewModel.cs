/*
 * Shows the groups of one application on one C-Bus network, and the levels of whichever single
 * group is checked, and runs the commands that add, edit, delete, copy and paste them. Group data
 * comes from the network service caches: the application is watched by network and application
 * address, its groups are filtered, turned into row models, sorted and bound into a live
 * collection. Checking rows triggers a rebuild of a second pipeline that binds the levels of the
 * single checked group. Add mode points Groups or Levels at a copy of the live collection with a
 * new row appended, and cancelling points it back. After each create or delete, the add-multiple
 * form data is refreshed. Long-lived subscriptions belong to disposables, while the level pipeline
 * belongs to leveldisposables and is replaced on every rebuild.
 */
using static Splat.DependencyResolverMixins;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class BaseApplicationViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Default number of items the add-multiple forms propose, and also its upper cap. When
        /// fewer addresses are free, RefreshAddMultipleGroupsData and RefreshAddMultipleLevelsData
        /// lower the count to that number, for example 7 free addresses give a count of 7.
        /// </summary>
        private const int DefaultMultipleCount = 20;
        /// <summary>
        /// Start address only until the first refresh. The refresh replaces it with a free address,
        /// or with -1 when none is free.
        /// </summary>
        private const int DefaultMultipleStartAddress = 0;

        #endregion

        #region Private Properties

        private readonly ISchedulerService schedulerservice;
        private readonly INetworkService networkservice;
        private readonly IProjectService projectservice;
        private readonly IDialogService dialogservice;
        /// <summary>
        /// Unlike the services above, these two are always taken from the Splat locator and can't
        /// be passed to the constructor. Both are read only by ReadCurrentLevelsAsync.
        /// </summary>
        private readonly ICGateService cgateservice = Splat.Locator.Current.GetService<ICGateService>();
        private readonly ISettingsService settingsservice = Splat.Locator.Current.GetService<ISettingsService>();

        /// <summary>
        /// Fixed network and application addresses. Every service call and every row model made
        /// here is keyed by them, and they are protected so derived view models can use them too.
        /// </summary>
        protected readonly int networkaddress;
        protected readonly int applicationaddress;
        /// <summary>
        /// Holds the subscriptions that live as long as the view model, including commands run by
        /// save-and-add-another. Dispose(true) disposes all of them at once.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;
        /// <summary>
        /// Starts as a constant true, so IsAddMultiplePopupClosed reads true until this helper is
        /// replaced. The field is internal and not readonly.
        /// </summary>
        internal ObservableAsPropertyHelper<bool> isaddmultiplepopupclosedhelper = ObservableAsPropertyHelper<bool>.Default(true);
        /// <summary>
        /// Backs CanEnableAddMultipleLevels, which is true only while the popup is closed and
        /// exactly one group is checked.
        /// </summary>
        internal ObservableAsPropertyHelper<bool> canenableaddmultiplelevels;
        private ObservableAsPropertyHelper<string> titlepropertyhelper;
        private ObservableAsPropertyHelper<string> addmultiplegroupspreviewhelper;
        private ObservableAsPropertyHelper<string> addmultiplelevelspreviewhelper;

        private ObservableAsPropertyHelper<int> groupcountpropertyhelper;
        private ObservableAsPropertyHelper<string> grouptitlepropertyhelper;
        private ObservableAsPropertyHelper<bool> isgroupaddressavailablehelper;
        private ObservableAsPropertyHelper<bool> isgroupselectionenabledhelper;

        private ObservableAsPropertyHelper<string> leveltitlepropertyhelper;
        private ObservableAsPropertyHelper<bool> isleveladdressavailablehelper;
        private ObservableAsPropertyHelper<bool> islevelselectionenabledhelper;
        private ObservableAsPropertyHelper<bool> iscontrolineditmodehelper;

        /// <summary>
        /// Last CanExecute values of EnterGroupAddMode and EnterLevelAddMode, stored here so the
        /// save-and-add-another paths can test them synchronously.
        /// </summary>
        private bool canentergroupaddmode;
        private bool canenterleveladdmode;

        private bool isgroupediting;
        private CheckableItemGroup<BaseGroupRowModel> checkablegroups;
        private int levelcount;
        private CheckableItemGroup<BaseLevelRowModel> checkablelevels;
        private bool islevelediting;
        private int addmultiplegroupscount = DefaultMultipleCount;
        private int addmultiplelevelscount = DefaultMultipleCount;
        private int addmultiplegroupsavailablecount = DefaultMultipleCount;
        private int addmultiplelevelsavailablecount = DefaultMultipleCount;
        private int addmultiplegroupsstartaddress = DefaultMultipleStartAddress;
        private int addmultiplelevelsstartaddress = DefaultMultipleStartAddress;
        protected string addmultiplegroupsname = Language.Networks.Application_GroupName;
        protected string addmultiplelevelsname = Language.Networks.Application_LevelName;
        protected string addmultiplegroupscommandtext = Language.Networks.Multiple_AddGroups;
        protected string addmultiplelevelscommandtext = Language.Networks.Multiple_AddLevels;
        protected string errorloadinggroups = Language.Networks.Error_Groups_Load;
        protected string defaultgroupname = Language.Networks.Group_DefaultLightingGroupName;
        protected string defaultlevelname = Language.Networks.Level_DefaultLightingLevelName;

        protected string deletegroupcaption = Language.Networks.Confirmation_DeleteGroupsCaption;
        protected string deletegroupmessage = Language.Networks.Confirmation_DeleteGroupsMessage;
        protected string deletelevelcaption = Language.Networks.Confirmation_DeleteLevelsCaption;
        protected string deletelevelmessage = Language.Networks.Confirmation_DeleteLevelsMessage;
        
        private string currentlevelcolumnheadertext = Language.Networks.Group_CurrentLevel;
        private string leveladdresscolumnheadertext = Language.Networks.Level_Address;
        private string levelsetlevelcolumnheadertext = Language.Networks.Level_SetLevel;

        /// <summary>
        /// Subscriptions of the level pipeline for the group checked at the last rebuild.
        /// OnCheckedGroupsChanged disposes and recreates this field, so an old group's pipeline
        /// stops writing into levelsobservablecollection.
        /// </summary>
        private CompositeDisposable leveldisposables;
        /// <summary>
        /// The groups pipeline always binds into this live collection. Groups points at it, except
        /// in add mode, when Groups points at a copy that holds the extra new row.
        /// </summary>
        private readonly ObservableCollectionExtended<BaseGroupRowModel> groupsobservablecollection = new();
        private IObservableCollection<BaseGroupRowModel> groups;
        private readonly ObservableCollectionExtended<BaseLevelRowModel> levelsobservablecollection = new();
        private IObservableCollection<BaseLevelRowModel> levels;
        /// <summary>
        /// The new level row while level add mode is active, and null otherwise.
        /// </summary>
        private NewLevelRowModel currentnewlevelrowmodel;
        /// <summary>
        /// Free group addresses as reported by the network service. They are reloaded on every
        /// refresh, and the start address index refers to positions in this sequence.
        /// </summary>
        private IEnumerable<int> availablegroupaddress;
        /// <summary>
        /// A value of -1 means no position is selected. The refresh sets it to 0 when at least one
        /// address is free.
        /// </summary>
        private int addmultiplegroupsstartaddressindex = -1;
        private IEnumerable<int> availableleveladdress;

        #endregion

        #region Public Methods

        /// <summary>
        /// Any service argument left null is resolved from the Splat locator, so callers may pass
        /// their own instances. The order of steps matters: LocalizationTexts and the sort options
        /// must exist before the pipelines and the first refresh read them.
        /// </summary>
        public BaseApplicationViewModel(int networkaddr, int applicationaddr, INetworkService networksvc = null, IProjectService projectsvc = null, IDialogService dialogsvc = null, ISchedulerService schedulersvc = null)
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();

            // Picks the localized texts by application address. They supply the default
            // add-multiple names and the titles of the edit error dialogs.
            LocalizationTexts = LightingTypeApplicationLocalizationFactory.GetApplicationTexts(applicationaddress);

            PasteHandler = new PasteHandler(projectservice, networkservice, dialogservice, schedulerservice);

            // WatchValue emits the network each time its cache entry changes. Switch then drops
            // the subscription to the previous network's application cache, so the result always
            // follows the current Application object for applicationaddress.
            IObservable<Application> applicationObservable = networkservice
                .ObservableNetworksCache
                .WatchValue(networkaddress)
                .Select(n => n.ObservableApplicationsCache.Connect())
                .Switch()
                .WatchValue(applicationaddress);

            // An application named X at address 56 gives the title "X - 56".
            titlepropertyhelper = applicationObservable
                .Select(a => $"{a.Name} - {applicationaddress}")
                .ToProperty(this, x => x.Title);
            // A name of "Group" with start address 5 previews as "Group 5", and an empty name
            // previews as "5". The save trims the name, while this preview uses the name as typed.
            addmultiplegroupspreviewhelper = this.WhenAnyValue(x => x.AddMultipleGroupsName, x => x.AddMultipleGroupsStartAddress)
                .Select(o => string.IsNullOrEmpty(o.Item1) ? $"{o.Item2}" : $"{o.Item1} {o.Item2}")
                .ToProperty(this, x => x.AddMultipleGroupsPreviewName);
            // CheckableGroups wraps the live collection rather than whatever Groups points at.
            // Checked state is therefore tracked on the bound rows and not on the add-mode copy.
            Groups = groupsobservablecollection;
            checkablegroups = new CheckableItemGroup<BaseGroupRowModel>(groupsobservablecollection);

            GroupSortParameters = new SortParameterData<BaseGroupRowModel>();
            // This must run before the comparer observable below is built. WhenAnyValue emits the
            // current SelectedItem at once, and a null item would make o.Comparer throw.
            ConfigureGroupSortParameters();

            IObservable<IComparer<BaseGroupRowModel>> groupSortParameterObservable = GroupSortParameters
                .WhenAnyValue(x => x.SelectedItem)
                .Select(o => o.Comparer);

            // The groups pipeline. It drops address 255, wraps each group in a GroupRowModel,
            // re-sorts whenever the chosen comparer changes, and binds into the live collection.
            // Each change set calls RefreshAddMultipleGroupsData with a non-null value, which
            // refreshes the free addresses but keeps the count and name the user typed.
            applicationObservable
                .Select(application => application
                    .ObservableGroupsCache
                    .Connect())
                .Switch()
                .Filter(group => group.Address != 255)
                .Transform(group => new GroupRowModel(networkaddress, applicationaddress, group.Address, schedulerservice, networkservice) as BaseGroupRowModel)
                .Sort(groupSortParameterObservable)
                .Bind(groupsobservablecollection)
                .Subscribe(RefreshAddMultipleGroupsData)
                .DisposeWith(disposables);
            // A separate subscription with the same filter, so GroupCount also leaves out address
            // 255.
            groupcountpropertyhelper = applicationObservable
                .Select(application => application
                    .ObservableGroupsCache
                    .Connect()
                    .Filter(group => group.Address != 255))
                .Switch()
                .Count()
                .ToProperty(this, x => x.GroupCount);
            grouptitlepropertyhelper = this.WhenAnyValue(x => x.GroupCount)
                .Select(g => GetGroupsTitle())
                .ToProperty(this, x => x.GroupTitle);
            // The filter leaves addresses 0 to 254, which is 255 usable addresses, so a new group
            // is possible only while fewer than 255 exist.
            isgroupaddressavailablehelper = this.WhenAnyValue(x => x.GroupCount)
                .Select(count => count < 255)
                .ToProperty(this, x => x.IsGroupAddressAvailable);
            isgroupselectionenabledhelper = this.WhenAnyValue(x => x.IsGroupEditing)
                .Select(v => !v)
                .ToProperty(this, x => x.IsGroupSelectionEnabled);

            // The first refresh passes null, so it also sets the default count and name. It needs
            // LocalizationTexts, which is already assigned at this point.
            RefreshAddMultipleGroupsData(null);

            addmultiplelevelspreviewhelper = this.WhenAnyValue(x => x.AddMultipleLevelsName, x => x.AddMultipleLevelsStartAddress)
                .Select(o => string.IsNullOrEmpty(o.Item1) ? $"{o.Item2}" : $"{o.Item1} {o.Item2}")
                .ToProperty(this, x => x.AddMultipleLevelsPreviewName);
            Levels = levelsobservablecollection;
            checkablelevels = new CheckableItemGroup<BaseLevelRowModel>(levelsobservablecollection);

            LevelSortParameters = new SortParameterData<BaseLevelRowModel>();

            // Waits until the single checked group has been stable for 0.4 s on the dispatcher,
            // then reloads the free level addresses for that group.
            this.WhenAnyValue(x => x.CheckableGroups.SingleItem)
                .Throttle(TimeSpan.FromSeconds(0.4), schedulerservice.Dispatcher)
                .Subscribe(_ => RefreshAddMultipleLevelsData(null))
                .DisposeWith(disposables);

            // Any of the three sources triggers a new title. They are mapped to Unit so they can
            // be merged, and GetLevelsTitle reads the current values itself.
            leveltitlepropertyhelper = Observable
                .Merge(this.WhenAnyValue(x => x.CheckableGroups.SingleItem).Select(_ => Unit.Default),
                       this.WhenAnyValue(x => x.CheckableGroups.CheckedCount).Select(_ => Unit.Default),
                       this.WhenAnyValue(x => x.LevelCount).Select(_ => Unit.Default))
                .Select(_ => GetLevelsTitle())
                .ToProperty(this, vm => vm.LevelTitle);
            // Level addresses run from 0 to 255, so the limit is 256 here, against 255 for groups.
            isleveladdressavailablehelper = this.WhenAnyValue(x => x.LevelCount)
                .Select(count => count < 256)
                .ToProperty(this, x => x.IsLevelAddressAvailable);
            islevelselectionenabledhelper = this.WhenAnyValue(x => x.IsLevelEditing)
                .Select(v => !v)
                .ToProperty(this, x => x.IsLevelSelectionEnabled);
            // True while either list is in add mode. The add, delete and copy commands of both
            // lists test it.
            iscontrolineditmodehelper = this.WhenAnyValue(x => x.IsGroupEditing, x => x.IsLevelEditing)
                .Select(v => v.Item1 || v.Item2)
                .ToProperty(this, x => x.IsControlInEditMode);
            // MergeMany subscribes to IsChecked on every row that is in the live collection. The
            // 0.2 s throttle turns a burst of check changes into a single level rebuild.
            groupsobservablecollection.ToObservableChangeSet(g => g.Address)
                .MergeMany(row => row.WhenAnyValue(r => r.IsChecked))
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                .Subscribe(_ => OnCheckedGroupsChanged())
                .DisposeWith(disposables);
            // Also rebuilds when rows are added or removed, for example after a checked group is
            // deleted, because its IsChecked never changes in that case.
            groupsobservablecollection.ToObservableChangeSet()
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                .Subscribe(_ => OnCheckedGroupsChanged())
                .DisposeWith(disposables);

            // The & evaluates both sides, which gives the same result as && for two bools.
            IObservable<bool> groupadd_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.IsGroupAddressAvailable, (editing, addressavailable) => !editing & addressavailable);
            IObservable<bool> groupedit_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableGroups.CheckedCount, (editing, count) => !editing && count > 0);
            // Saving is allowed only when the name is a valid C-Gate parameter of at most 22
            // characters and AddMultipleGroupsCount is above zero. Because of the count test, no
            // free addresses (count 0) disables it.
            IObservable<bool> savemultiplegroups_canexecute = this.WhenAnyValue(x => x.AddMultipleGroupsName, x => x.AddMultipleGroupsCount, (multiplegroupname, availablegroupscount) => CGateUtilities.IsValidCGateParameter(multiplegroupname) && multiplegroupname.Length <= 22 && availablegroupscount > 0);
            canenableaddmultiplelevels = this.WhenAnyValue(x => x.IsAddMultiplePopupClosed, x => x.CheckableGroups.CheckedCount).Select(x => x.Item1 && x.Item2 == 1).ToProperty(this, x => x.CanEnableAddMultipleLevels);
            IObservable<bool> groupcopy_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableGroups.CheckedCount).Select(o => !o.Item1 && o.Item2 > 0);

            // Refresh and LoadLevels have no canExecute. Like every ReactiveCommand they still
            // report CanExecute as false while they are running.
            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);
            LoadLevels = ReactiveCommand.CreateFromTask(ExecuteLoadLevelsAsync);
            EnterGroupAddMode = ReactiveCommand.Create(ExecuteEnterGroupAddMode, groupadd_canexecute);
            CancelGroupAddMode = ReactiveCommand.Create(ExecuteCancelGroupMode);
            SaveNewGroup = ReactiveCommand.CreateFromTask<bool>(ExecuteSaveNewGroupAsync);
            SaveMultipleGroups = ReactiveCommand.CreateFromTask(ExecuteSaveMultipleGroupsAsync, savemultiplegroups_canexecute);
            EditGroup = ReactiveCommand.CreateFromTask<int>(ExecuteEditGroupAsync);
            DeleteGroups = ReactiveCommand.CreateFromTask(ExecuteDeleteGroupsAsync, canExecute: groupedit_canexecute);
            // Copy results are delivered on the dispatcher scheduler.
            CopyGroupsCommand = ReactiveCommand.CreateFromTask(ExecuteGroupsCopy, canExecute: groupcopy_canexecute, outputScheduler: schedulerservice.Dispatcher);
            PasteGroupsCommand = ReactiveCommand.CreateFromTask(ExtractClipboardExecutePasteGroupsAsync);
            PasteExcelGroupsCommand = ReactiveCommand.CreateFromTask(ExecutePasteExcelGroupsAsync);

            // Adding a level also needs a single checked group, because ExecuteEnterLevelAddMode
            // reads its address.
            IObservable<bool> leveladd_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.IsLevelAddressAvailable, x => x.CheckableGroups.SingleItem, (editing, addressavailable, group) => !editing & addressavailable && group != null);
            IObservable<bool> leveledit_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableLevels.CheckedCount, (editing, count) => !editing && count > 0);
            IObservable<bool> savemultiplelevels_canexecute = this.WhenAnyValue(x => x.AddMultipleLevelsName, x => x.AddMultipleLevelsCount, (multiplelevelname, availablelevelscount) => CGateUtilities.IsValidCGateParameter(multiplelevelname) && multiplelevelname.Length <= 22 && availablelevelscount > 0);
            // The third value is the CheckableGroups object itself, and its SingleItem is read
            // each time the tuple emits.
            IObservable<bool> levelcopy_canexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableLevels.CheckedCount, x => x.CheckableGroups).Select(o => !o.Item1 && o.Item2 > 0 && o.Item3.SingleItem != null);

            EnterLevelAddMode = ReactiveCommand.Create(ExecuteEnterLevelAddMode, leveladd_canexecute);
            CancelLevelAddMode = ReactiveCommand.Create(ExecuteCancelLevelAddMode);
            SaveNewLevel = ReactiveCommand.CreateFromTask<bool>(ExecuteSaveNewLevelAsync);
            SaveMultipleLevels = ReactiveCommand.CreateFromTask(ExecuteSaveMultipleLevelsAsync, savemultiplelevels_canexecute);
            EditLevel = ReactiveCommand.CreateFromTask<int>(ExecuteEditLevelAsync);
            DeleteLevels = ReactiveCommand.CreateFromTask(ExecuteDeleteLevelsAsync, canExecute: leveledit_canexecute);
            CopyLevelsCommand = ReactiveCommand.CreateFromTask(ExecuteLevelsCopy, canExecute: levelcopy_canexecute, outputScheduler: schedulerservice.Dispatcher);
            PasteLevelsCommand = ReactiveCommand.CreateFromTask(ExtractClipboardExecutePasteLevelsAsync);
            PasteExcelLevelsCommand = ReactiveCommand.CreateFromTask(ExecutePasteExcelLevelsAsync);

            // These hold the latest CanExecute values for synchronous checks in
            // ExecuteSaveNewGroupAsync and ExecuteSaveNewLevelAsync.
            this.WhenAnyObservable(x => x.EnterGroupAddMode.CanExecute).Subscribe(x => canentergroupaddmode = x).DisposeWith(disposables);
            this.WhenAnyObservable(x => x.EnterLevelAddMode.CanExecute).Subscribe(x => canenterleveladdmode = x).DisposeWith(disposables);

            // Loads the levels of a group from the network once it has been the single checked
            // item for 0.2 s. WhereNotNull skips the unchecked state, and InvokeCommand runs
            // LoadLevels only while it can execute.
            this.WhenAnyValue(x => x.CheckableGroups.SingleItem)
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                .WhereNotNull()
                .Select(_ => Unit.Default)
                .InvokeCommand(LoadLevels)
                .DisposeWith(disposables);
        }

        #endregion
        public bool IsAddMultiplePopupClosed => isaddmultiplepopupclosedhelper.Value;
        public bool CanEnableAddMultipleLevels => canenableaddmultiplelevels.Value;
        #region Common Properties

        public string Title => titlepropertyhelper.Value;
        /// <summary>
        /// Chosen in the constructor from the application address, and read by the refresh methods
        /// and the edit error dialogs.
        /// </summary>
        protected LightingTypeApplicationLocalizationModel LocalizationTexts { get; private set; }

        #endregion

        #region Groups properties

        /// <summary>
        /// Swapped between the live collection and the add-mode copy. RaiseAndSetIfChanged tells
        /// the view to rebind.
        /// </summary>
        public IObservableCollection<BaseGroupRowModel> Groups
        {
            get => groups;
            private set => this.RaiseAndSetIfChanged(ref groups, value);
        }

        public CheckableItemGroup<BaseGroupRowModel> CheckableGroups
        {
            get => checkablegroups;
            private set => this.RaiseAndSetIfChanged(ref checkablegroups, value);
        }

        public int GroupCount => groupcountpropertyhelper.Value;
        public string GroupTitle => grouptitlepropertyhelper.Value;

        #endregion

        #region Levels properties

        public IObservableCollection<BaseLevelRowModel> Levels
        {
            get => levels;
            private set => this.RaiseAndSetIfChanged(ref levels, value);
        }

        public CheckableItemGroup<BaseLevelRowModel> CheckableLevels
        {
            get => checkablelevels;
            private set => this.RaiseAndSetIfChanged(ref checkablelevels, value);
        }

        /// <summary>
        /// Set by the count subscription in OnCheckedGroupsChanged, and reset to 0 at the start of
        /// every rebuild.
        /// </summary>
        public int LevelCount
        {
            get => levelcount;
            private set => this.RaiseAndSetIfChanged(ref levelcount, value);
        }

        public string LevelTitle => leveltitlepropertyhelper.Value;

        #endregion

        #region Groups Commands

        public bool IsGroupEditing
        {
            get => isgroupediting;
            set => this.RaiseAndSetIfChanged(ref isgroupediting, value);
        }

        public bool IsGroupSelectionEnabled => isgroupselectionenabledhelper.Value;
        public bool IsGroupAddressAvailable => isgroupaddressavailablehelper.Value;
        public string AddMultipleGroupsPreviewName => addmultiplegroupspreviewhelper.Value;

        public int AddMultipleGroupsCount
        {
            get => addmultiplegroupscount;
            set => this.RaiseAndSetIfChanged(ref addmultiplegroupscount, value);
        }

        public int AddMultipleGroupsAvailableCount
        {
            get => addmultiplegroupsavailablecount;
            set => this.RaiseAndSetIfChanged(ref addmultiplegroupsavailablecount, value);
        }

        public IEnumerable<int> AddMultipleGroupsAvailableAddress
        {
            get => availablegroupaddress;
            set => this.RaiseAndSetIfChanged(ref availablegroupaddress, value);
        }

        public int AddMultipleGroupsStartAddress
        {
            get => addmultiplegroupsstartaddress;
            set => this.RaiseAndSetIfChanged(ref addmultiplegroupsstartaddress, value);
        }

        /// <summary>
        /// Selects the start address by position in the free address list. With free addresses {3,
        /// 7, 9}, index 1 sets the start to 7. An index of -1, or 3 and above, leaves the start
        /// unchanged.
        /// </summary>
        public int AddMultipleGroupsStartAddressIndex
        {
            get => addmultiplegroupsstartaddressindex;
            set
            {
                this.RaiseAndSetIfChanged(ref addmultiplegroupsstartaddressindex, value);
                // This test runs even when RaiseAndSetIfChanged found no change. Count()
                // enumerates the whole sequence, and it must already be set.
                if (value >= 0 && AddMultipleGroupsAvailableAddress.Count() > value)
                {
                    AddMultipleGroupsStartAddress = AddMultipleGroupsAvailableAddress.ElementAtOrDefault(value);
                }
            }
        }

        public string AddMultipleGroupsName
        {
            get => addmultiplegroupsname;
            set => this.RaiseAndSetIfChanged(ref addmultiplegroupsname, value);
        }

        public string AddMultipleGroupsCommandText
        {
            get => addmultiplegroupscommandtext;
            set => this.RaiseAndSetIfChanged(ref addmultiplegroupscommandtext, value);
        }

        public SortParameterData<BaseGroupRowModel> GroupSortParameters { get; private set; }

        #endregion

        #region Levels Commands

        public SortParameterData<BaseLevelRowModel> LevelSortParameters { get; private set; }

        public bool IsLevelEditing
        {
            get => islevelediting;
            set => this.RaiseAndSetIfChanged(ref islevelediting, value);
        }

        public bool IsLevelAddressAvailable => isleveladdressavailablehelper.Value;

        public bool IsLevelSelectionEnabled => islevelselectionenabledhelper.Value;

        public string AddMultipleLevelsPreviewName => addmultiplelevelspreviewhelper.Value;

        public int AddMultipleLevelsCount
        {
            get => addmultiplelevelscount;
            set => this.RaiseAndSetIfChanged(ref addmultiplelevelscount, value);
        }

        public int AddMultipleLevelsAvailableCount
        {
            get => addmultiplelevelsavailablecount;
            set => this.RaiseAndSetIfChanged(ref addmultiplelevelsavailablecount, value);
        }

        public IEnumerable<int> AddMultipleLevelsAvailableAddress
        {
            get => availableleveladdress;
            set => this.RaiseAndSetIfChanged(ref availableleveladdress, value);
        }

        public int AddMultipleLevelsStartAddress
        {
            get => addmultiplelevelsstartaddress;
            set => this.RaiseAndSetIfChanged(ref addmultiplelevelsstartaddress, value);
        }

        public string AddMultipleLevelsName
        {
            get => addmultiplelevelsname;
            set => this.RaiseAndSetIfChanged(ref addmultiplelevelsname, value);
        }

        public string AddMultipleLevelsCommandText
        {
            get => addmultiplelevelscommandtext;
            set => this.RaiseAndSetIfChanged(ref addmultiplelevelscommandtext, value);
        }

        public bool IsControlInEditMode => iscontrolineditmodehelper.Value;

        /// <summary>
        /// RaiseAndSetIfChanged lets the view follow the new row.
        /// </summary>
        public NewLevelRowModel CurrentNewLevelRowModel
        {
            get => currentnewlevelrowmodel;
            set => this.RaiseAndSetIfChanged(ref currentnewlevelrowmodel, value);
        }

        /// <summary>
        /// The protected setters let derived view models swap in their own column header texts. The
        /// view sees the change through property notification.
        /// </summary>
        public string CurrentLevelColumnHeaderText
        {
            get => currentlevelcolumnheadertext;
            protected set => this.RaiseAndSetIfChanged(ref currentlevelcolumnheadertext, value);
        }

        public string LevelAddressColumnHeaderText
        {
            get => leveladdresscolumnheadertext;
            protected set => this.RaiseAndSetIfChanged(ref leveladdresscolumnheadertext, value);
        }

        public string LevelSetLevelColumnHeaderText
        {
            get => levelsetlevelcolumnheadertext;
            protected set => this.RaiseAndSetIfChanged(ref levelsetlevelcolumnheadertext, value);
        }

        #endregion
        internal ISchedulerService SchedulerService
        {
            get
            {
                return schedulerservice;
            }
        }

        /// <summary>
        /// Built in the constructor with the same services, and settable within the assembly.
        /// </summary>
        internal PasteHandler PasteHandler { get; set; }

        #region Commands

        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }

        /// <summary>
        /// Connect to C-Gate to retrieve a list of available groups in the selected Application
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            // ReadCurrentLevelsAsync runs only if the group load did not throw. It catches its own
            // errors inside its loop, so the dialog here mainly reports a failed group load.
            Log.Trace("Entered ExecuteRefreshAsync");
            try
            {
                await networkservice.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
                await ReadCurrentLevelsAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                await dialogservice.ShowErrorDialogAsync(Language.Common.Refresh, errorloadinggroups);
            }
            finally
                {
                    Log.Trace("Exited ExecuteRefreshAsync");
                }
        }

        /// <summary>
        /// While the C-Bus setting LiveLevels is on, each group row takes its group's level from the network. A level
        /// that can't be read (the network not open, say) is logged and the rest are left as they were.
        /// </summary>
        private async Task ReadCurrentLevelsAsync()
        {
            // A null settings service or null Settings makes the comparison false, so no levels
            // are read.
            if (settingsservice?.Settings?.CBusSettings.LiveLevels != true)
            {
                return;
            }

            try
            {
                // ToList takes a snapshot, so changes to the live collection during the awaits
                // can't break the loop. Only rows of type GroupRowModel get a level.
                foreach (var row in groupsobservablecollection.OfType<GroupRowModel>().ToList())
                {
                    // Levels are read one group at a time, in row order. A missing current project
                    // passes a null project name.
                    row.CurrentLevel = await cgateservice.GetNetworkGroupLevel(projectservice.CurrentProject?.Name, networkaddress, applicationaddress, row.Address);
                }
            }
            catch (Exception ex)
            {
                // The try wraps the whole loop, so the first failure stops it. Rows before that
                // point keep the newly read level.
                Log.Warn(ex, nameof(ReadCurrentLevelsAsync));
            }
        }

        public ReactiveCommand<Unit, Unit> EnterGroupAddMode { get; private set; }

        /// <summary>
        /// The new row is added to a copy, so the pipeline can go on binding into the live
        /// collection. While in add mode, network changes reach the live collection but not the
        /// displayed copy.
        /// </summary>
        private void ExecuteEnterGroupAddMode()
        {
            ObservableCollectionExtended<BaseGroupRowModel> groupswithnewitem = new(groupsobservablecollection)
            {
                new NewGroupRowModel(networkaddress, applicationaddress, defaultgroupname, schedulerservice, networkservice)
            };
            Groups = groupswithnewitem;
            IsGroupEditing = true;
        }

        public ReactiveCommand<Unit, Unit> CancelGroupAddMode { get; private set; }

        private void ExecuteCancelGroupMode()
        {
            IsGroupEditing = false;
            // Pointing Groups back at the live collection drops the copy and its new row, and
            // shows every change bound in the meantime.
            Groups = groupsobservablecollection;
        }

        public ReactiveCommand<bool, Unit> SaveNewGroup { get; private set; }

        private async Task ExecuteSaveNewGroupAsync(bool addanother)
        {
            try
            {
                // Returns null outside add mode, because only the copy holds a NewGroupRowModel.
                // In that case nothing happens.
                NewGroupRowModel model = Groups.FirstOrDefault(a => a is NewGroupRowModel) as NewGroupRowModel;
                if (model != null)
                {
                    // Both fields are validated before either result is read, so the warning can
                    // list the errors of both at once.
                    model.Validate(nameof(NewGroupRowModel.Address));
                    model.Validate(nameof(NewGroupRowModel.Name));
                    if (model.NameValidation.IsValid && model.AddressValidation.IsValid)
                    {
                        await networkservice.CreateGroupAsync(networkaddress, applicationaddress, model.Address, model.Name);
                        ExecuteCancelGroupMode();
                        // The new row is discarded before add mode is re-entered.
                        // Save-and-add-another therefore always starts from a fresh row with the
                        // default name.
                        if (addanother && canentergroupaddmode)
                        {
                            // This subscription stays in disposables until the view model is
                            // disposed.
                            EnterGroupAddMode.Execute().Subscribe().DisposeWith(disposables);
                        }
                    }
                    else
                    {
                        // Address errors come first, then name errors, each prefixed with a bullet
                        // and separated by CRLF.
                        string message = string.Join("\r\n", model.AddressValidation.Errors.Select(e => "• " + e)) + "\r\n"
                                       + string.Join("\r\n", model.NameValidation.Errors.Select(e => "• " + e));

                        await dialogservice.ShowWarningDialogAsync(Language.Networks.Group_ValidationFailedCaption, message);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, add mode is left and the new row is discarded. The error is only
                // logged, and no dialog is shown.
                ExecuteCancelGroupMode();
                Log.Error(ex, "Failed to Save new Group");
            }
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleGroups;

        /// <summary>
        /// Creates up to AddMultipleGroupsCount groups, skipping taken addresses. With start 3,
        /// count 3 and address 4 taken, the groups get addresses 3, 5 and 6, named "Group 3",
        /// "Group 5" and "Group 6". If "Group 5" already exists, it becomes "Group 5 (1)".
        /// </summary>
        private async Task ExecuteSaveMultipleGroupsAsync()
        {
            try
            {
                Application application = networkservice.LookupApplication(networkaddress, applicationaddress);
                // existingaddresses is never updated inside the loop. It doesn't need to be,
                // because address only grows, so no address is handed out twice.
                HashSet<int> existingaddresses = new(application.ObservableGroupsCache.Keys);
                HashSet<string> existingnames = new(application.ObservableGroupsCache.Items.Select(group => group.Name));

                int address = AddMultipleGroupsStartAddress;
                List<Group> groups = new();
                // Each pass advances both the counter and the address, so a skipped address
                // doesn't use up one of the counted groups.
                for (int i = 0; i < AddMultipleGroupsCount; i++, address++)
                {
                    while (existingaddresses.Contains(address))
                        address++;

                    // 254 is the highest group address allowed. Reaching it ends the loop, so
                    // fewer groups than requested may be created.
                    if (address <= 254)
                    {
                        string basename = $"{AddMultipleGroupsName.Trim()} {address}";
                        // A name that is blank after trimming gives groups named by address alone,
                        // such as "7".
                        if (string.IsNullOrEmpty(AddMultipleGroupsName.Trim())) basename = $"{address}";
                        int uniquenumber = 1;
                        string name = basename;
                        while (existingnames.Contains(name))
                            name = $"{basename}" + $" ({uniquenumber++})";
                        
                        groups.Add(new Group { Address = address, Name = name });
                        // Names made in this batch are added to the set, so two groups in one
                        // batch can't share a name.
                        existingnames.Add(name);
                    }
                    else
                    {
                        break;
                    }
                }

                // All groups are sent in a single call. Refreshing with null afterwards resets the
                // count and name to their defaults.
                await networkservice.CreateMultipleGroupsAsync(networkaddress, applicationaddress, groups);
                RefreshAddMultipleGroupsData(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to save multiple groups");
            }
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleLevels;

        /// <summary>
        /// Same scheme as ExecuteSaveMultipleGroupsAsync, but for levels of the single checked
        /// group, with 255 as the highest address. Without a single checked group it does nothing.
        /// </summary>
        private async Task ExecuteSaveMultipleLevelsAsync()
        {
            try
            {
                BaseGroupRowModel checkedgroup = CheckableGroups.SingleItem;
                if (checkedgroup != null)
                {
                    Group group = networkservice.LookupGroup(networkaddress, applicationaddress, checkedgroup.Address);
                    HashSet<int> existingaddresses = new(group.ObservableLevelsCache.Keys);
                    // Only names already used in the checked group are treated as taken.
                    HashSet<string> existingnames = new(group.ObservableLevelsCache.Items.Select(a => a.Name));

                    int address = AddMultipleLevelsStartAddress;
                    List<Level> levels = new();
                    for (int i = 0; i < AddMultipleLevelsCount; i++, address++)
                    {
                        while (existingaddresses.Contains(address))
                            address++;

                        if (address <= 255)
                        {
                            string basename = $"{AddMultipleLevelsName.Trim()} {address}";
                            if (string.IsNullOrEmpty(AddMultipleLevelsName.Trim())) basename = $"{address}";
                            int uniquenumber = 1;
                            string name = basename;
                            while (existingnames.Contains(name))
                            {
                                name = $"{basename}" + $" ({uniquenumber++})";
                            }
                            levels.Add(new Level { Address = address, Name = name });
                            existingnames.Add(name);
                        }
                        else
                        {
                            break;
                        }
                    }

                    await networkservice.CreateMultipleLevelsAsync(networkaddress, applicationaddress, checkedgroup.Address, levels);
                    // Passing null resets the level count and name defaults for the same group.
                    RefreshAddMultipleLevelsData(null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to save multiple levels");
            }
        }
        public ReactiveCommand<Unit, Unit> LoadLevels { get; private set; }

        /// <summary>
        /// The pipeline in the constructor invokes this only for a non-null single item. If the
        /// item has become null by the time it runs, the dereference throws and ends in the error
        /// dialog.
        /// </summary>
        private async Task ExecuteLoadLevelsAsync()
        {
            try
            {
                await networkservice.LoadLevelsForGroupAsync(networkaddress, applicationaddress, CheckableGroups.SingleItem.Address);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ExecuteLoadLevelsAsync));

                // The caption is built from the add-multiple level name field, which
                // AddMultipleLevelsName edits.
                _ = await dialogservice.ShowErrorDialogAsync(string.Format(Language.Networks.Levels_Load, addmultiplelevelsname), Language.PropertyEditor.OperationFailed);
            }
        }

        public ReactiveCommand<int, Unit> EditGroup { get; private set; }

        /// <summary>
        /// Opens the edit window through the DisplaySecondaryWindow interaction, seeded with the
        /// group's current name, and waits for its handler. A failed lookup or handler ends in the
        /// error dialog.
        /// </summary>
        private async Task ExecuteEditGroupAsync(int groupAddressToEdit)
        {
            try
            {
                Models.Group group = networkservice.LookupGroup(networkaddress, applicationaddress, groupAddressToEdit);
                AddEditGroupViewModel viewmodel = new(null, null, networkaddress, applicationaddress, group.Name);

                SecondaryWindowArgs wnd = new(SecondaryWindow.EditGroup, group, viewmodel);
                await Interactions.DisplaySecondaryWindow.Handle(wnd);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                _ = await dialogservice.ShowErrorDialogAsync(LocalizationTexts.editgroup, Language.PropertyEditor.OperationFailed);
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteGroups { get; private set; }

        /// <summary>
        /// Deletes nothing unless the confirmation returns Yes. A null result counts the same as
        /// No.
        /// </summary>
        private async Task ExecuteDeleteGroupsAsync()
        {
            try
            {
                DialogResult confirm = await dialogservice.ShowConfirmationDialogAsync(deletegroupcaption, deletegroupmessage, DialogButton.Yes | DialogButton.No);
                if (confirm?.Reason == DialogReason.Yes)
                {
                    // A deferred query over whatever collection Groups points at, evaluated when
                    // the service enumerates it.
                    IEnumerable<int> groups = Groups.Where(group => group.IsChecked).Select(group => group.Address);
                    await networkservice.DeleteGroupsAsync(networkaddress, applicationaddress, groups);
                    RefreshAddMultipleGroupsData(null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ExecuteDeleteGroupsAsync));

                _ = await dialogservice.ShowErrorDialogAsync(deletegroupcaption, Language.PropertyEditor.OperationFailed);
            }
        }

        public ReactiveCommand<Unit, Unit> CopyGroupsCommand { get; private set; }

        /// <summary>
        /// Runs synchronously despite its Task signature. The copy command's canExecute guarantees
        /// that at least one group is checked.
        /// </summary>
        private async Task ExecuteGroupsCopy()
        {
            Log.Trace("Entered ExecuteGroupsCopy");
            IEnumerable<int> groups = Groups.Where(group => group.IsChecked).Select(group => group.Address);
            networkservice.CopyGroupsToClipboard(networkaddress, applicationaddress, groups);
            Log.Trace("Exited ExecuteGroupsCopy");
        }

        public ReactiveCommand<Unit, Unit> PasteGroupsCommand { get; private set; }

        /// <summary>
        /// Pastes groups only when the clipboard holds group data from a compatible application.
        /// Any other content returns without a message.
        /// </summary>
        private async Task ExtractClipboardExecutePasteGroupsAsync()
        {
            Log.Trace("Entered ExtractClipboardExecutePasteGroupsAsync");
            string projectname = string.Empty;
            try
            {
                CBusDataObject clipboardobject = networkservice.GetCopyDataFromClipboard();
                if (clipboardobject != null)
                {
                    CommissionPaste data = new(clipboardobject);
                    projectname = data.CBusCopyData.Project.Name;
                    bool compatible = false;

                    if (data.PasteNodeType == CommissionPasteNodeType.Group)
                    {
                        // SingleOrDefault expects exactly one network and one application in the
                        // copied project. More than one throws, and the general handler then shows
                        // the failure dialog.
                        int address1 = data.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Address;
                        int address2 = applicationaddress;

                        // A target in either structure list accepts only the same application
                        // address. Any other target accepts a source unless that source is in the
                        // subchannel structure list.
                        compatible = CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(applicationaddress) ? applicationaddress == address1
                                   : CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress) ? applicationaddress == address1
                                   : !CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(address1)
                                  ;
                    }
                    if (compatible)
                    {
                        // 0..254 is the group address range the pasted groups may use.
                        await PasteHandler.PasteGroups(networkaddress, applicationaddress, 0..254, data);
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (CommandException ex)
            {
                // CGate server-sent error. 
                if (Language.CGate.Error_Project_Load == ex.Message)
                {
                    Log.Error($"Project Load failed. Server response: {ex.ServerCode} {ex.ServerMessage}");
                    await dialogservice.ShowErrorDialogAsync(Language.Networks.Group_PasteGroup, Language.CGate.Error_Project_Load + " \"" + projectname + "\"");
                }
                else
                {
                    Log.Error(ex);
                    await dialogservice.ShowErrorDialogAsync(Language.Networks.Group_PasteGroup, Language.PropertyEditor.OperationFailed);
                }
            }
            catch (NotSupportedException ex)
            {
                // Shows the incompatible-paste message instead of the generic failure.
                Log.Info($"{Language.Networks.Error_InCompatiblePaste}: {ex.Message}");
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Group_PasteGroup, Language.Networks.Error_InCompatiblePaste);
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Group_PasteGroup, Language.PropertyEditor.OperationFailed);
            }
            finally
            {
                Log.Trace("Exited ExtractClipboardExecutePasteGroupsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> PasteExcelGroupsCommand { get; private set; }

        /// <summary>
        /// A null result from the clipboard means there is nothing to paste, and nothing happens.
        /// </summary>
        private async Task ExecutePasteExcelGroupsAsync()
        {
            Log.Trace("Entered ExecutePasteExcelGroupsAsync");
            try
            {
                IEnumerable<Group> excelgroups = networkservice.GetExcelGroupsFromClipboard(networkaddress, applicationaddress);
                if (excelgroups != null)
                {
                    // The same 0..254 group range as the normal paste.
                    await PasteHandler.ExecutePasteExcelGroupsAsync(networkaddress, applicationaddress, 0..254, excelgroups);
                }
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Group_PasteGroup, Language.PropertyEditor.OperationFailed);
            }
            finally
            {
                Log.Trace("Exited ExecutePasteExcelGroupsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> CopyLevelsCommand { get; private set; }

        /// <summary>
        /// The copy command's canExecute requires a single checked group, so SingleItem is not null
        /// when this runs from the command.
        /// </summary>
        private async Task ExecuteLevelsCopy()
        {
            Log.Trace("Entered ExecuteLevelsCopy");
            IEnumerable<int> levels = Levels.Where(level => level.IsChecked).Select(level => level.Address);
            BaseGroupRowModel checkedgroup = CheckableGroups.SingleItem;
            networkservice.CopyLevelsToClipboard(networkaddress, applicationaddress, checkedgroup.Address, levels);
            Log.Trace("Exited ExecuteLevelsCopy");
        }

        public ReactiveCommand<Unit, Unit> PasteLevelsCommand { get; private set; }

        private async Task ExtractClipboardExecutePasteLevelsAsync()
        {
            Log.Trace("Entered ExtractClipboardExecutePasteLevelsAsync");
            string projectname = string.Empty;
            try
            {
                CBusDataObject clipboardobject = networkservice.GetCopyDataFromClipboard();
                if (clipboardobject != null)
                {
                    CommissionPaste data = new(clipboardobject);
                    projectname = data.CBusCopyData.Project.Name;
                    // Only level data is pasted, and only into a single checked group. Any other
                    // node type returns silently.
                    switch (data.PasteNodeType)
                    {
                        case CommissionPasteNodeType.Level:
                            if (CheckableGroups.SingleItem != null)
                            {
                                // Levels may use the full 0..255 address range.
                                await PasteHandler.PasteLevels(networkaddress, applicationaddress, 0..255, CheckableGroups.SingleItem, data);
                            }
                            break;
                        default:
                            return;
                    }
                }
            }
            catch (CommandException ex)
            {
                // CGate server-sent error. 
                if (Language.CGate.Error_Project_Load == ex.Message)
                {
                    Log.Error($"Project Load failed. Server response: {ex.ServerCode} {ex.ServerMessage}");
                    await dialogservice.ShowErrorDialogAsync(Language.Networks.Level_PasteLevel, Language.CGate.Error_Project_Load + " \"" + projectname + "\"");
                }
                else
                {
                    Log.Error(ex);
                    await dialogservice.ShowErrorDialogAsync(Language.Networks.Level_PasteLevel, Language.PropertyEditor.OperationFailed);
                }
            }
            catch
            {
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Level_PasteLevel, Language.PropertyEditor.OperationFailed);
            }
            finally
            {
                Log.Trace("Exited ExtractClipboardExecutePasteLevelsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> PasteExcelLevelsCommand { get; private set; }

        private async Task ExecutePasteExcelLevelsAsync()
        {
            Log.Trace("Entered ExecutePasteExcelLevelsAsync");
            try
            {
                // Without a single checked group, nothing is pasted.
                BaseGroupRowModel checkedgroup = CheckableGroups.SingleItem;
                if (checkedgroup != null)
                {
                    IEnumerable<Level> excellevels = networkservice.GetExcelLevelsFromClipboard(networkaddress, applicationaddress, checkedgroup.Address);
                    if (excellevels != null)
                    {
                        await PasteHandler.ExecutePasteExcelLevelsAsync(networkaddress, applicationaddress, checkedgroup.Address, 0..255, excellevels);
                    }
                }
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Level_PasteLevel, Language.PropertyEditor.OperationFailed);
            }
            finally
            {
                Log.Trace("Exited ExecutePasteExcelLevelsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> EnterLevelAddMode { get; private set; }

        /// <summary>
        /// Reads SingleItem.Address without a null check. The canExecute of EnterLevelAddMode
        /// requires a single checked group.
        /// </summary>
        private void ExecuteEnterLevelAddMode()
        {
            ObservableCollectionExtended<BaseLevelRowModel> levelswithnewitem = new(levelsobservablecollection);
            NewLevelRowModel newrow = new(networkaddress, applicationaddress, CheckableGroups.SingleItem.Address, defaultlevelname, schedulerservice, networkservice);
            levelswithnewitem.Add(newrow);
            CurrentNewLevelRowModel = newrow;
            Levels = levelswithnewitem;
            IsLevelEditing = true;
        }

        public ReactiveCommand<Unit, Unit> CancelLevelAddMode { get; private set; }
        private void ExecuteCancelLevelAddMode()
        {
            // Clearing the new row before swapping collections keeps CurrentNewLevelRowModel null
            // whenever add mode is off.
            CurrentNewLevelRowModel = null;
            Levels = levelsobservablecollection;
            IsLevelEditing = false;
        }

        public ReactiveCommand<bool, Unit> SaveNewLevel { get; private set; }

        private async Task ExecuteSaveNewLevelAsync(bool addanother)
        {
            Log.Trace("Entered ExecuteSaveNewLevelAsync");
            try
            {
                // Looks in whatever collection Levels points at, so outside add mode no row is
                // found and nothing happens.
                NewLevelRowModel row = Levels.FirstOrDefault(x => x is NewLevelRowModel) as NewLevelRowModel;
                if (row != null)
                {
                    row.Validate(nameof(BaseLevelRowModel.Address));
                    row.Validate(nameof(BaseLevelRowModel.Name));

                    bool valid = row.AddressValidation.IsValid && row.NameValidation.IsValid;

                    if (valid)
                    {
                        // The row's own network, application and group addresses are used, so the
                        // level goes to the group that was checked when add mode began.
                        await networkservice.CreateLevelAsync(row.NetworkAddress, row.ApplicationAddress, row.GroupAddress, row.Address, row.Name);
                        ExecuteCancelLevelAddMode();
                        if (addanother && canenterleveladdmode)
                        {
                            EnterLevelAddMode.Execute().Subscribe().DisposeWith(disposables);
                        }
                    }
                    else
                    {
                        string message = string.Join("\r\n", row.AddressValidation.Errors.Select(e => "• " + e)) + "\r\n"
                                       + string.Join("\r\n", row.NameValidation.Errors.Select(e => "• " + e));

                        await dialogservice.ShowWarningDialogAsync(Language.Networks.Group_ValidationFailedCaption, message);
                    }
                }
            }
            catch (Exception ex)
            {
                // As with groups, a failure leaves add mode, discards the row and is only logged.
                ExecuteCancelLevelAddMode();
                Log.Error(ex, "Failed to Save new Level");
            }
            finally
            {
                Log.Trace("Exited ExecuteSaveNewLevelAsync");
            }
        }

        public ReactiveCommand<int, Unit> EditLevel { get; private set; }

        private async Task ExecuteEditLevelAsync(int levelAddress)
        {
            try
            {
                if (CheckableGroups.SingleItem != null)
                {
                    Models.Group group = networkservice.LookupGroup(networkaddress, applicationaddress, CheckableGroups.SingleItem.Address);
                    // If the address isn't in the cache, level is null and reading its name
                    // throws, which ends in the error dialog.
                    Level level = group?.ObservableLevelsCache.Items.FirstOrDefault(x => x.Address == levelAddress);
                    AddEditLevelViewModel viewmodel = new(null, null, networkaddress, applicationaddress, CheckableGroups.SingleItem.Address, level.Name) { Address = level.Address };
                    SecondaryWindowArgs parms = new(SecondaryWindow.EditLevel, level, viewmodel);
                    await Interactions.DisplaySecondaryWindow.Handle(parms);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                _ = await dialogservice.ShowErrorDialogAsync(LocalizationTexts.editlevel, Language.PropertyEditor.OperationFailed);
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteLevels { get; private set; }

        private async Task ExecuteDeleteLevelsAsync()
        {
            try
            {
                DialogResult confirm = await dialogservice.ShowConfirmationDialogAsync(deletelevelcaption, deletelevelmessage, DialogButton.Yes | DialogButton.No);
                if (confirm?.Reason == DialogReason.Yes)
                {
                    // Deferred until the service enumerates it. The delete command's canExecute
                    // ensures at least one level is checked.
                    IEnumerable<int> levels = Levels.Where(level => level.IsChecked).Select(level => level.Address);
                    // Reads SingleItem.Address without a null check, so a missing single group
                    // throws and shows the delete error dialog.
                    await networkservice.DeleteLevelsAsync(networkaddress, applicationaddress, CheckableGroups.SingleItem.Address, levels);
                    RefreshAddMultipleLevelsData(null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ExecuteDeleteLevelsAsync));

                _ = await dialogservice.ShowErrorDialogAsync(deletelevelcaption, Language.PropertyEditor.OperationFailed);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Virtual, so derived view models can word the title differently.
        /// </summary>
        protected virtual string GetGroupsTitle() => string.Format(Language.Networks.Groups_Title, GroupCount);

        /// <summary>
        /// No checked group shows the "none selected" text, and two or more show the
        /// multiple-groups text. Exactly one shows its name and LevelCount.
        /// </summary>
        protected virtual string GetLevelsTitle()
        {
            return CheckableGroups.CheckedCount switch
            {
                0 => Language.Networks.Levels_NoGroupSelected,
                1 => string.Format(Language.Networks.Levels_Title, CheckableGroups.SingleItem?.Name, LevelCount),
                _ => Language.Networks.Levels_MultipleGroupsSelected,
            };
        }

        /// <summary>
        /// The order here is the order of the options. The first option, address ascending, is
        /// selected, which gives the initial sort.
        /// </summary>
        private void ConfigureGroupSortParameters()
        {
            GroupSortParameters.Add(new SortContainer<BaseGroupRowModel>(GroupSortParameters, Language.Networks.Sort_AddressAscending, SortExpressionComparer<BaseGroupRowModel>.Ascending(m => m.Address)));
            GroupSortParameters.Add(new SortContainer<BaseGroupRowModel>(GroupSortParameters, Language.Networks.Sort_AddressDescending, SortExpressionComparer<BaseGroupRowModel>.Descending(m => m.Address)));
            GroupSortParameters.Add(new SortContainer<BaseGroupRowModel>(GroupSortParameters, Language.Networks.Sort_NameAscending, SortExpressionComparer<BaseGroupRowModel>.Ascending(m => m.Name)));
            GroupSortParameters.Add(new SortContainer<BaseGroupRowModel>(GroupSortParameters, Language.Networks.Sort_NameDescending, SortExpressionComparer<BaseGroupRowModel>.Descending(m => m.Name)));
            GroupSortParameters.SelectedItem = GroupSortParameters.SortItems.FirstOrDefault();
        }

        /// <summary>
        /// An empty virtual that derived view models may override to add level sort options.
        /// </summary>
        protected virtual void ConfigureLevelSortParameters()
        { }

        private void OnCheckedGroupsChanged()
        {
            // The old pipeline must be disposed before the clear, or it could write the previous
            // group's levels back in.
            leveldisposables?.Dispose();
            leveldisposables = new CompositeDisposable();

            // Clears whatever collection Levels points at, and LevelCount restarts at 0 until the
            // new pipeline reports.
            Levels.Clear();
            LevelCount = 0;

            int checked_groups_count = CheckableGroups.CheckedCount;
            BaseGroupRowModel checked_group = CheckableGroups.SingleItem;
            if (checked_group != null)
            {
                // Captured in a local, so the lambdas keep the address of the group checked now
                // even if the selection changes later.
                int checkedaddress = checked_group.Address;

                // Each Switch moves to the new inner cache when the network, application or group
                // object is replaced. The level list therefore follows the current Group object.
                IObservable<IChangeSet<Level, int>> levelchanges =
                    networkservice
                    .ObservableNetworksCache.WatchValue(networkaddress)
                    .Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddress)).Switch()
                    .Select(a => a.ObservableGroupsCache.WatchValue(checkedaddress)).Switch()
                    .Select(g => g.ObservableLevelsCache.Connect()).Switch();

                IObservable<IComparer<BaseLevelRowModel>> levelsortparameterobservable = LevelSortParameters
                    .WhenAnyValue(x => x.SelectedItem)
                    .Select(o => o.Comparer);

                // Binds into the live level collection. Each change set refreshes the free level
                // addresses while keeping the user's count and name.
                levelchanges
                    .Transform(level => new LevelRowModel(networkaddress, applicationaddress, checkedaddress, level.Address, schedulerservice, networkservice) as BaseLevelRowModel)
                    .Sort(levelsortparameterobservable)
                    .Bind(levelsobservablecollection)
                    .Subscribe(RefreshAddMultipleLevelsData)
                    .DisposeWith(leveldisposables);

                // A second subscription to the same chain, which stays in sync with it. Count sets
                // LevelCount, and LevelCount drives the title and IsLevelAddressAvailable.
                levelchanges
                    .Count()
                    .Subscribe(levelcount => LevelCount = levelcount)
                    .DisposeWith(leveldisposables);
            }
        }

        /// <summary>
        /// With free addresses {2, 5, 9}, this sets count 3 and start 2, then index 0. Because the
        /// index setter always runs its lookup, the start ends as the first element in the list's
        /// own order.
        /// </summary>
        private void RefreshAddMultipleGroupsData(ISortedChangeSet<BaseGroupRowModel, int> changeset) 
        {
            AddMultipleGroupsAvailableAddress = networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress);
            int count = AddMultipleGroupsAvailableAddress.Count();
            AddMultipleGroupsAvailableCount = count;
            // With no free address, the start is -1 and the index is -1.
            AddMultipleGroupsStartAddress = count == 0 ?
                -1 : AddMultipleGroupsAvailableAddress.OrderBy(x => x).FirstOrDefault();
            AddMultipleGroupsStartAddressIndex = count > 0 ? 0 : -1;
            // A null argument comes from the constructor and from save, delete and refresh paths.
            // It also resets the count to min(free, 20) and the name. Pipeline calls pass a change
            // set and keep the user's edits.
            if (changeset == null)
            {
                AddMultipleGroupsCount = AddMultipleGroupsAvailableCount < DefaultMultipleCount ? AddMultipleGroupsAvailableCount : DefaultMultipleCount;

                AddMultipleGroupsName = LocalizationTexts.addmultiplegroupsname;
            }
        }

        /// <summary>
        /// Without a single checked group it returns early and leaves the previous values.
        /// Otherwise it mirrors the group refresh, with no index step.
        /// </summary>
        private void RefreshAddMultipleLevelsData(ISortedChangeSet<BaseLevelRowModel, int> changeset)
        {
            BaseGroupRowModel checkedgroup = CheckableGroups.SingleItem;
            if (checkedgroup == null)
            {
                return;
            }
            AddMultipleLevelsAvailableAddress = networkservice.GetAvailableLevelAddresses(networkaddress, applicationaddress, checkedgroup.Address);
            int count = AddMultipleLevelsAvailableAddress.Count();
            AddMultipleLevelsAvailableCount = count;
            AddMultipleLevelsStartAddress = count == 0 ?
                -1 : AddMultipleLevelsAvailableAddress.OrderBy(x => x).FirstOrDefault();
            if (changeset == null)
            {
                // For example, 5 free level addresses propose a count of 5, and 100 free addresses
                // propose 20.
                AddMultipleLevelsCount = AddMultipleLevelsAvailableCount < DefaultMultipleCount ? AddMultipleLevelsAvailableCount : DefaultMultipleCount;
                AddMultipleLevelsName = LocalizationTexts.addmultiplelevelsname;
            }
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Disposing disposables ends the group
        /// pipeline, the throttled selection handlers and the cached CanExecute subscriptions.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                disposables.Dispose();
            }

            base.Dispose(disposing);

            disposed = true;
        }

        #endregion

    }
}
