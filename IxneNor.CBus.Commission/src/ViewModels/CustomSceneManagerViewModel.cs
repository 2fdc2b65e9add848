/*
 * Lets the user edit the scene labels of a key input device and the scene items (application,
 * group, level and ramp rate) inside each scene, on working copies of the rows passed in. The
 * caller's rows change only when the save command runs. The constructor wires all behaviour as
 * reactive pipelines. A trigger group and an action selector level are bound to application 202,
 * and the group grid shows the selected application's groups that the current scene does not yet
 * use. Commands add, remove, copy, paste and clear items, and read levels from the live network;
 * while SendLevels is on, slider edits are sent to the network. Each edit replaces SceneItems with
 * a new sorted collection and pushes a copy into SelectedSceneLabel, and that replacement drives
 * the group filter, the storage counts and the select-all state.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using DynamicData;
    using DynamicData.Binding;

    using FluentValidation;
    using FluentValidation.Results;

    using ReactiveUI;

    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Commission.Classes;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Classes;
    using IxneNor.CBus.PropertyEditor.Model;
    using IxneNor.CBus.PropertyEditor.Model.CBus;
    using IxneNor.CBus.PropertyEditor.Model.Devices;
    using IxneNor.CBus.Services;

    using Splat;

    using Resources = IxneNor.CBus.Language;

    public class CustomSceneManagerViewModel : ValidatableViewModel
    {
        private readonly IDialogService dialogService;

        private readonly ISchedulerService schedulerService;

        protected readonly INetworkService networkService;

        private readonly ILiveNetworkService liveNetworkService;

        private readonly ICGateService cgateService;

        private readonly IProjectService projectService;

        /// <summary>
        /// Holds only the subscriptions made by EnableValidation; Dispose(true) releases them once.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private bool disposed;

        /// <summary>
        /// Set to true by SaveSceneManagementToDevice after the working rows have been written
        /// back.
        /// </summary>
        private bool? dialogResult;

        private readonly ObservableAsPropertyHelper<int> networkAddressHelper;

        /// <summary>
        /// Single-entry lock shared by UpdateActionSelectorNameAsync and UpdateSceneLabelNameAsync,
        /// so a level rename and a scene rename that echo each other do not run at the same time;
        /// each waits at most 500 ms and otherwise gives up.
        /// </summary>
        private readonly SemaphoreSlim updateLevelSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set in the constructor to the first application in availableApplicationList.
        /// </summary>
        private Application selectedApplication = null;

        private SceneLabelRowModel selectedSceneLabel;

        /// <summary>
        /// Stays null until Copy runs, and paste cannot execute while it is null.
        /// </summary>
        private ObservableCollection<SceneItemRowModel> copiedSceneItems = null;

        /// <summary>
        /// The caller's rows; UpdateChangeToOriginalScenes writes to them by position, using each
        /// working row's Index minus one.
        /// </summary>
        private readonly ReadOnlyObservableCollection<SceneLabelRowModel> sceneLabelsOriginal;

        /// <summary>
        /// Working copies built by InitialiseSceneLabelsUpdated; every edit in this view model goes
        /// to these rows.
        /// </summary>
        private ReadOnlyObservableCollection<SceneLabelRowModel> sceneLabelsUpdated;
        /// <summary>
        /// The item collection shown for the selected scene. It is replaced rather than only
        /// mutated, and after each edit UpdateSceneItems copies it into
        /// SelectedSceneLabel.SceneItems.
        /// </summary>
        private ObservableCollection<SceneItemRowModel> sceneItems;
        private SceneItemRowModel selectedSceneItem = null;
        /// <summary>
        /// Changed only by UpdateSceneItemSelectAllState; the SelectAllItems setter never stores
        /// its value here.
        /// </summary>
        private bool selectAllItems = false;

        /// <summary>
        /// Number of working scenes that contain at least one item.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> sceneUsed;

        /// <summary>
        /// Total items across all working scenes. Add and paste are allowed only while this stays
        /// within 64.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> sceneStorageUsed;

        /// <summary>
        /// Full application list as passed in. A scene item's AppIndex is its position in this list
        /// plus one.
        /// </summary>
        private readonly ObservableCollectionExtended<Application> applicationList;

        /// <summary>
        /// Same applications without null entries and without address 255; these are the choices
        /// offered for adding groups.
        /// </summary>
        private readonly ObservableCollectionExtended<Application> availableApplicationList;

        /// <summary>
        /// Bound grid of the selected application's groups; the constructor pipeline keeps it
        /// filtered and sorted.
        /// </summary>
        private readonly ObservableCollectionExtended<GridItemModel> groupsobservablecollection;

        private GridItemModel selectedGroup = null;
        /// <summary>
        /// Changed only by UpdateGroupsSelectAllState; the SelectAllGroups setter does not store
        /// its value here.
        /// </summary>
        private bool selectAllGroups = false;

        private bool groupEditButtonEnabled = false;

        private readonly ObservableAsPropertyHelper<bool> addButtonIsEnabledHelper;
        private readonly ObservableAsPropertyHelper<bool> editButtonIsEnabledHelper;

        private readonly ObservableAsPropertyHelper<bool> actionSelectorIsEnabledHelper;

        private bool syncAllSliders = false;
        private bool syncAllSlidersEnabled = false;

        private bool sendLevels = false;
        /// <summary>
        /// True only while the network is open and its live scan has completed; see the pipeline in
        /// the constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> canSendLevelsHelper;

        /// <summary>
        /// Group picker fixed to application 202. Its selected group decides which group's levels
        /// the action selector lists.
        /// </summary>
        private readonly CbusObservableGroup triggerGroup;
        /// <summary>
        /// Level picker for the trigger group. Its list is limited to addresses 0 to 255 plus 256,
        /// minus the levels other scenes already use on the same group.
        /// </summary>
        private readonly CbusObservableLevel actionSelector;

        private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> triggerGroupModelProvider;
        private readonly IPropertyModelProvider<BaseLevelVM, ValidatableDevice> actionSelectorModelProvider;

        private readonly BaseNccKeyInputDevice parentDevice;

        /// <summary>
        /// Validation state objects keyed by property key, created on first request by
        /// GetValidationState.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationStates = new Dictionary<string, PropertyValidationState>();
        private readonly SceneManagerViewModelValidator validator = new SceneManagerViewModelValidator();
        private const string sceneLabelValidationKey = "SelectedSceneLabel.Name";
        /// <summary>
        /// Decides whether a copied item already exists in the current scene, so paste skips it.
        /// </summary>
        private readonly SceneItemRowModelPasteComparer sceneItemComparer = new();
        private readonly ObservableAsPropertyHelper<string> errorMessageHelper;
        /// <summary>
        /// scenesDataSource must contain selectedSceneIndex, because ElementAt throws when it is
        /// out of range. observableApps must contain at least one non-null application whose
        /// address is not 255, because First throws on an empty list.
        /// </summary>
        public CustomSceneManagerViewModel(BaseNccKeyInputDevice parentObject, IObservable<Network> networkObservable, ReadOnlyObservableCollection<SceneLabelRowModel> scenesDataSource, int selectedSceneIndex, ObservableCollectionExtended<Application> observableApps, ISchedulerService schedulersvc = null, INetworkService networksvc = null, IDialogService dgsvc = null)
        {
            Log.Trace($"Entered constructor {nameof(CustomSceneManagerViewModel)}");
            // Scheduler, dialog and network services can be injected; the other services always
            // come from the Splat locator.
            schedulerService = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            dialogService = dgsvc ?? Locator.Current.GetService<IDialogService>();
            networkService = networksvc ?? Locator.Current.GetService<INetworkService>();
            liveNetworkService = Locator.Current.GetService<ILiveNetworkService>();
            cgateService = Locator.Current.GetService<ICGateService>();
            projectService = Locator.Current.GetService<IProjectService>();
            parentDevice = parentObject;

            // The application address is a constant stream, so the trigger group and the action
            // selector always resolve application 202 on whatever network is current.
            IObservable<int> triggerApplicationObservable = Observable.Return(202);

            IObservable<Application> applicationObservable = networkObservable.TryLatestApplicationObservable(triggerApplicationObservable, networkService);

            triggerGroup = new CbusObservableGroup(
                networkObservable,
                applicationObservable,
                services: new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService),
                config: new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc });

            // The group stream follows the trigger group's selection, so the action selector
            // reloads levels whenever a different trigger group is picked.
            IObservable<int> triggerGroupObservable = this.WhenAnyValue(x => x.triggerGroup.SelectedGroupAddress);
            IObservable<Group> groupObservable = networkObservable.TryLatestGroupObservable(applicationObservable, triggerGroupObservable, networkService);

            // For the selected scene, collects the action selector addresses that other scenes use
            // on the same group; the result is empty when that group is 255. Switch drops the
            // query for the previously selected scene, and AutoRefresh reruns it when any scene's
            // properties change. Example: scenes 1 and 2 both use group 5 and scene 2 uses level
            // 3; with scene 1 selected the result is {3}, so level 3 is hidden from scene 1's
            // selector.
            IObservable<IEnumerable<int>> excludedLevelsObservable =
                this.WhenAnyValue(x => x.SelectedSceneLabel).WhereNotNull()
                    .Select(selected => SceneLabelsUpdated.ToObservableChangeSet().AutoRefresh().QueryWhenChanged(x =>
                        x
                        .Where(_ => selected.GroupAddress != 255)
                        .Where(c => c.GroupAddress == selected.GroupAddress)
                        .Where(d => d.ActionSelected != 256)
                        .Where(d => d.ActionSelected != selected.ActionSelected)
                        .Select(e => e.ActionSelected).Distinct()))
                    .Switch()
                    .DistinctUntilChanged();

            // Recomputes the duplicate-pair message over all working scenes. The selected scene
            // only restarts the query; it is not used inside it.
            IObservable<string> errorObservable =
                this.WhenAnyValue(x => x.SelectedSceneLabel).WhereNotNull()
                    .Select(selected => SceneLabelsUpdated.ToObservableChangeSet().AutoRefresh().QueryWhenChanged(x =>
                        GetDuplicateActionSelectorPairErrorMessage(x)))
                    .Switch()
                    .DistinctUntilChanged();

            // LoadLevelsIfNotLoadedByOwner makes the selector fetch the group's levels itself. The
            // second filter is rebuilt each time the excluded set changes, so a level freed by
            // another scene reappears.
            actionSelector = new CbusObservableLevel(
                networkObservable,
                applicationObservable,
                groupObservable,
                config: new CbusObservableLevel.LevelConfig
                {
                    LoadLevelsIfNotLoadedByOwner = true,
                    Sort = CbusObservableLevel.LevelConfig.SortNameAsc,
                    Filter = o => o
                        .Filter(l => l.Address == 256 || (l.Address >= 0 && l.Address <= 255))
                        .Filter(excludedLevelsObservable.Select(excludedLevels => (Func<Level, bool>)(l => !excludedLevels.Any(x => x == l.Address))))
                },
                services: new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService)
            );

            // Both providers hand a fixed picker, together with the parent device, to the property
            // editor controls.
            this.triggerGroupModelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(triggerGroup, parentDevice);
            this.actionSelectorModelProvider = new StaticPropertyModelProvider<BaseLevelVM, ValidatableDevice>(actionSelector, parentDevice);

            // Throttle merges rapid group and application changes into one pair, and Skip(1)
            // ignores the first pair, so the state present at construction does not trigger level
            // generation. The tuple order (group, application) matches the parameter of
            // AutoGenerateMissingActionSelector.
            this.actionSelector.WhenAnyValue(x => x.GroupAddress, x => x.ApplicationAddress)
                .ObserveOn(schedulerService.ThreadPool)
                .Throttle(TimeSpan.FromMilliseconds(50))
                .Skip(1)
                .Subscribe(async x =>
                {
                    await AutoGenerateMissingActionSelector(x);
                });

            // Both lists are snapshots; later changes to observableApps do not reach them.
            applicationList = new ObservableCollectionExtended<Application>(observableApps.ToList());
            availableApplicationList = new ObservableCollectionExtended<Application>(observableApps.Where(x => x != null && x.Address != 255).ToList());
            selectedApplication = availableApplicationList?.First();
            // NetworkAddress follows the current network's address and is raised on the
            // dispatcher.
            networkAddressHelper = networkObservable.Select(x => x.Address).ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher);

            // True only while the network interface is OPEN and its live scan is Completed.
            // Each Switch re-subscribes when the network, its state or address, its live entry or
            // its scan status changes. Replay(1) and RefCount share one subscription between
            // CanSendLevels and the capture command, and hand the last value to the later one.
            IObservable<bool> canSendLevelObservable = networkObservable
                .WhereNotNull()
                .Select(x => x.WhenAnyValue(a => a.InterfaceState, a => a.Address).Select(_ => x))
                .Switch()
                .Select(net => liveNetworkService
                    .LiveNetworks
                    .WatchValue(net.Address)
                    .WhereNotNull()
                    .Select(liveNet => (net, liveNet)))
                .Switch()
                .Select(x => x.liveNet.WhenAnyValue(a => a.ScanStatus).Select(_ => x))
                .Switch()
                .Select(x => x.net.InterfaceState == NetworkInterfaceState.OPEN && x.liveNet.ScanStatus == NetworkScanStatus.Completed)
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(50))
                .Replay(1)
                .RefCount();

            // CanSendLevels reads false until the shared stream produces its first value.
            canSendLevelsHelper = canSendLevelObservable.ToProperty(this, x => x.CanSendLevels, initialValue: false, scheduler: schedulerService.Dispatcher);

            groupsobservablecollection = new ObservableCollectionExtended<GridItemModel>();

            // WhenValueChanged fires when SceneItems is assigned a new collection, not when its
            // contents change. Because UpdateSceneItems replaces the collection after every edit,
            // the grid filter is rebuilt after each edit.
            IObservable<Func<Group, bool>> mainFilter = this.WhenValueChanged(x => x.SceneItems)
                                                     .Select(FilterAssignedGroups);

            // Switch follows the latest selected application's group cache. Group 255 is excluded,
            // as are groups already used by the current scene for this application. Each group
            // becomes a GridItemModel, and the list is sorted by address on the dispatcher before
            // it is bound.
            this.WhenAnyValue(x => x.SelectedApplication)
                .WhereNotNull()
                .Select(a => a.ObservableGroupsCache)
                .Switch()
                .Filter(g => g.Address != 255, true)
                .Filter(mainFilter, true)
                .Transform(g => new GridItemModel(g.Address, g.Name))
                .ObserveOn(schedulerService.Dispatcher)
                .SortBy(g => g.Address)
                .Bind(groupsobservablecollection)
                .Subscribe();

            // Recomputes the select-all state when groups enter or leave the grid, or when the
            // application changes.
            this.WhenAnyValue(x => x.GroupList.Count, x => x.SelectedApplication)
                .Where(x => x.Item2 != null)
                .Subscribe(x =>
                    {
                        UpdateGroupsSelectAllState();
                    });

            // Add is offered only while the selected application has at most 255 groups.
            addButtonIsEnabledHelper = this.WhenAnyValue(
                x => x.SelectedApplication)
                .Select(x => x is not null && x.GroupCount <= 255)
                .ToProperty(this, x => x.AddButtonIsEnabled, scheduler: schedulerService.Dispatcher);

            // Edit needs a selected application and a selected group whose address is between 0
            // and 254.
            editButtonIsEnabledHelper = this.WhenAnyValue(
                x => x.SelectedApplication,
                x => x.SelectedGroup)
                .Select(x => x.Item1 is not null && x.Item2 is not null && x.Item2.Address >= 0 && x.Item2.Address <= 254)
                .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher);

            // The order matters. The working copy is stored in the field without raising a change,
            // and it must exist before SelectedSceneLabel is set, because the label comes from it.
            this.sceneLabelsOriginal = scenesDataSource;
            InitialiseSceneLabelsUpdated(scenesDataSource);
            this.SelectedSceneLabel = this.sceneLabelsUpdated.ElementAt(selectedSceneIndex);
            // WhenAnyValue emits the current value at once, so this also runs for the initial
            // label. Each newly selected scene takes over its items, which are sorted and synced
            // to the label, unchecked, and checked against the two-item rule for synced sliders.
            this.WhenAnyValue(x => x.SelectedSceneLabel).Subscribe(x =>
            {
                SceneItems = this.selectedSceneLabel.SceneItems;
                UpdateSceneItems();
                ResetSceneItemSelection();
                UpdateSyncAllSlidersEnabled();
            });

            // Keeps SelectAllItems and SceneItemsCheckedCount current whenever the item collection
            // is replaced or a different scene is selected.
            this.WhenAnyValue(x => x.SceneItems, x => x.SelectedSceneLabel).Where(x => x.Item2 != null).Subscribe(x =>
            {
                UpdateSceneItemSelectAllState();
            });

            // Fires when the selected item changes or its level changes. With SyncAllSliders on,
            // that level is copied to every item.
            this.WhenAnyValue(x => x.SelectedSceneItem.Level).Subscribe(x =>
            {
                UpdateSceneItemLevel();
            });

            // Re-queries when any scene's SceneItems property is assigned, throttled to 50 ms;
            // UpdateSceneItems performs that assignment after each edit. Example: scenes holding
            // 2, 0 and 5 items give SceneUsed 2 and SceneStorageUsed 7.
            var sceneLabelSceneItems = this.SceneLabelsUpdated.ToObservableChangeSet().AutoRefresh(x => x.SceneItems, propertyChangeThrottle: TimeSpan.FromMilliseconds(50));
            sceneUsed = sceneLabelSceneItems.QueryWhenChanged(x => x.Where(a => a.SceneItems.Any()).Count()).DistinctUntilChanged().ObserveOn(schedulerService.Dispatcher).ToProperty(this, x => x.SceneUsed, scheduler: schedulerService.Dispatcher);
            sceneStorageUsed = sceneLabelSceneItems.QueryWhenChanged(x => x.SelectMany(a => a.SceneItems).Count()).DistinctUntilChanged().ObserveOn(schedulerService.Dispatcher).ToProperty(this, x => x.SceneStorageUsed, scheduler: schedulerService.Dispatcher);

            // The action selector is disabled while the selected scene's group is 255.
            actionSelectorIsEnabledHelper = this.WhenAnyValue(x => x.SelectedSceneLabel.GroupAddress).Select(x => x != 255).ToProperty(this, x => x.ActionSelectorIsEnabled, scheduler: schedulerService.Dispatcher);

            CopyScene = ReactiveCommand.Create(ExecuteCopyScene, this.WhenAnyValue(x => x.SceneItems).Select(sceneItems => sceneItems.Any()));

            // Paste needs at least one copied item that is not yet in the scene, and the whole
            // copied count must fit within 64, even when only part of it is new. Example: with 60
            // items used and 5 copied, 60 + 5 = 65, so paste is disabled even if only one copied
            // item is new.
            var canPasteSceneComputed = this.WhenAnyValue(x => x.SceneItems, x => x.CopiedSceneItems, x => x.SceneStorageUsed,
                                        (sceneItems, copiedSceneItems, itemUsed) => sceneItems != null &&
                                                   copiedSceneItems != null &&
                                                   copiedSceneItems.Any(x => !sceneItems.Contains(x, sceneItemComparer) &&
                                                                             itemUsed + copiedSceneItems.Count <= 64));

            // Syncs level names to the scene label, only for application 202 and a group other
            // than 255. For the selected level, Buffer(2, 1) turns the throttled name stream into
            // overlapping pairs of previous and current name, so bfr[0] is the old name and bfr[1]
            // the new one. When the group cannot be looked up, a null stream is used instead and
            // WhereNotNull drops it.
            this.actionSelector.WhenAnyValue(x => x.NetworkAddress, x => x.ApplicationAddress, x => x.GroupAddress, x => x.SelectedLevelAddress)
                                             .Where(x => x.Item2 == 202 && x.Item3 != 255)
                                             .ObserveOn(schedulerService.ThreadPool)
                                             .Select(x => networkService.LookupGroup(x.Item1, x.Item2, x.Item3)?.ObservableLevelsCache
                                                              .WatchValue(x.Item4)
                                                              .Select(l => l.Name)
                                                              .Throttle(TimeSpan.FromMilliseconds(100))
                                                              .Buffer(2, 1)
                                                          ?? Observable.Return<IList<string>>(null))
                                             .Switch()
                                             .WhereNotNull()
                                             .Subscribe(async bfr =>
                                             {
                                                 if (triggerGroup.SelectedGroupAddress != 255)
                                                 {
                                                     await UpdateSceneLabelNameAsync(bfr[0], bfr[1]);
                                                 }
                                             });

            PasteScene = ReactiveCommand.Create(ExecutePasteScene, canPasteSceneComputed);

            var clearSceneCanComputed = this.WhenAnyValue(x => x.SceneItems).Select(sceneItems => sceneItems.Any());
            ClearScene = ReactiveCommand.Create(ExecuteClearScene, clearSceneCanComputed);

            // Example: with 62 items used and 3 groups checked, 62 + 3 = 65 exceeds 64, so Add is
            // disabled until a group is unchecked.
            var addSceneItemCanComputed = this.WhenAnyValue(x => x.GroupsCheckedCount,
                                                            x => x.SceneStorageUsed,
                                                            (count, itemused) => count > 0 && !(itemused + count > 64));
            AddSceneItem = ReactiveCommand.Create(ExecuteAddSceneItem, addSceneItemCanComputed);

            var removeSceneItemCanComputed = this.WhenAnyValue(x => x.SceneItemsCheckedCount)
                                             .Select(x => x > 0);
            RemoveSceneItem = ReactiveCommand.Create(ExecuteRemoveSceneItem, removeSceneItemCanComputed);

            // Capture needs a sendable network and a non-empty scene. Its can-execute stream is
            // moved to the dispatcher for the command.
            var captureLevelsCanComputed = canSendLevelObservable.CombineLatest(clearSceneCanComputed)
                                            .Select(x => x.Item1 && x.Item2).ObserveOn(schedulerService.Dispatcher);
            CaptureLevelsCommand = ReactiveCommand.CreateFromTask(ExecuteCaptureLevelsAsync, captureLevelsCanComputed);

            // The selected label is itself among the working labels, so a name counts as taken
            // only when at least two labels carry it. The comparison is exact; only the candidate
            // name is trimmed.
            this.validator.IsUniqueSceneLabelFunc = s =>
            {
                string name = s?.Trim();
                return !this.SceneLabelExists(name);
            };

            // Reruns name validation whenever the selected label or its name changes.
            this.EnableValidation(v => v.SelectedSceneLabel.Name, propertykey: sceneLabelValidationKey);
            // GetValidationState caches by key, so this is the same state object that Validate
            // updates.
            this.SelectedSceneLabelValidation = this.GetValidationState(sceneLabelValidationKey);

            // ErrorString and Name are observed only so the stream emits again when they change;
            // the value passed on is IsValid alone.
            IObservable<bool> validityObservable =
                this.WhenAnyValue(
                        x => x.SelectedSceneLabelValidation.IsValid,
                        x => x.SelectedSceneLabelValidation.ErrorString,
                        x => x.SelectedSceneLabel.Name,
                        (a, b, c) => a
                    );

            // Saving needs a valid scene name and no duplicate group and action selector pair.
            IObservable<bool> saveCommandCanObservable =
                Observable.CombineLatest(validityObservable, errorObservable, (x, y) => x && string.IsNullOrEmpty(y));

            // Example: an invalid name with error "Name exists" and a duplicate message M combine
            // to "Name exists. M". A valid name with no duplicates gives an empty string.
            errorMessageHelper = Observable.CombineLatest(validityObservable, errorObservable, (x, y) =>
                {
                    string combinedError = string.Empty;

                    if (!x)
                    {
                        combinedError += this.SelectedSceneLabelValidation.ErrorString; // invalid scene name
                        combinedError += ". ";
                    }
                    if (!string.IsNullOrEmpty(y))
                    {
                        combinedError += y; // duplicate action selector
                    }
                    return combinedError;
                }).ToProperty(this, nameof(ErrorMessage), scheduler: schedulerService.Dispatcher);

            SaveSceneManagement = ReactiveCommand.Create(SaveSceneManagementToDevice, saveCommandCanObservable);

            // These two streams open and close the window below: edits pass only while SendLevels
            // is true.
            IObservable<bool> startSendLevelsObservable =
                this.WhenAnyValue(x => x.SendLevels).Where(x => x);

            IObservable<bool> closeSendLevelsObservable =
                this.WhenAnyValue(x => x.SendLevels).Where(x => !x);

            // Follows the latest selected item and waits for its level or ramp rate to settle: 750
            // ms when all sliders are synced, 250 ms otherwise. The Window passes values only
            // while SendLevels is on. DistinctUntilChanged skips a send when application, group,
            // level and ramp rate equal the last one sent.
            this.WhenAnyValue(x => x.SelectedSceneItem, x => x.SyncAllSliders)
                .Select(x =>
                    x.Item1.WhenAnyValue(y => y.Level, y => y.RampRate)
                        .Select(_ => x.Item1)
                        .Throttle(TimeSpan.FromMilliseconds(x.Item2 ? 750 : 250)))
                .Switch()
                .Window(startSendLevelsObservable, _ => closeSendLevelsObservable)
                .Switch()
                .DistinctUntilChanged(x => (x.AppIndex, x.GroupAddress, x.Level, x.RampRate))
                .Subscribe(async x => await ExecuteSendLevelsAsync());

            Log.Trace($"Exited constructor {nameof(CustomSceneManagerViewModel)}");
        }

        public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> TriggerGroupModelProvider => triggerGroupModelProvider;

        public IPropertyModelProvider<BaseLevelVM, ValidatableDevice> ActionSelectorModelProvider => actionSelectorModelProvider;

        public string ErrorMessage => this.errorMessageHelper?.Value;

        /// <summary>
        /// Counted on every read; UpdateGroupsSelectAllState raises its change notification.
        /// </summary>
        public int GroupsCheckedCount => this.GroupList?.Count(x => x.IsChecked) ?? 0;

        /// <summary>
        /// Counted on every read; UpdateSceneItemSelectAllState raises its change notification.
        /// </summary>
        public int SceneItemsCheckedCount => this.SceneItems?.Count(x => x.IsChecked) ?? 0;

        public int NetworkAddress => this.networkAddressHelper?.Value ?? default;

        public bool AddButtonIsEnabled => this.addButtonIsEnabledHelper?.Value ?? default;

        public bool EditButtonIsEnabled => this.editButtonIsEnabledHelper?.Value ?? default;

        public bool ActionSelectorIsEnabled => this.actionSelectorIsEnabledHelper?.Value ?? default;

        public bool? DialogResult
        {
            get => this.dialogResult;
            set => this.RaiseAndSetIfChanged(ref this.dialogResult, value);
        }

        /// <summary>
        /// Bundles the three services for callers that build group editing handlers.
        /// </summary>
        public (INetworkService, IDialogService, ISchedulerService) GroupControlHandlerServices => (this.networkService, this.dialogService, this.schedulerService);
        public SceneLabelRowModel SelectedSceneLabel
        {
            get => selectedSceneLabel;
            set => this.RaiseAndSetIfChanged(ref selectedSceneLabel, value);
        }

        public ReadOnlyObservableCollection<SceneLabelRowModel> SceneLabelsUpdated
        {
            get => this.sceneLabelsUpdated;
            set => this.RaiseAndSetIfChanged(ref sceneLabelsUpdated, value);
        }

        public ObservableCollection<SceneItemRowModel> SceneItems
        {
            get => this.sceneItems;
            set => this.RaiseAndSetIfChanged(ref sceneItems, value);
        }

        public SceneItemRowModel SelectedSceneItem
        {
            get => this.selectedSceneItem;
            set => this.RaiseAndSetIfChanged(ref selectedSceneItem, value);
        }

        public ObservableCollection<SceneItemRowModel> CopiedSceneItems
        {
            get => this.copiedSceneItems;
            set
            {
                this.RaiseAndSetIfChanged(ref copiedSceneItems, value);

            }
        }

        public bool GroupEditButtonEnabled
        {
            get => groupEditButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref groupEditButtonEnabled, value);
        }

        /// <summary>
        /// The setter checks or unchecks every grid group. The value read back is then recomputed
        /// from the actual checks, so it is true only when the grid is non-empty and all its groups
        /// are checked.
        /// </summary>
        public bool SelectAllGroups
        {
            get
            {
                return selectAllGroups;
            }
            set
            {
                UpdateSelectionStateOfGroups(value);
            }
        }

        /// <summary>
        /// Same pattern for scene items: the setter applies the state to each item and the getter
        /// reflects the recomputed result.
        /// </summary>
        public bool SelectAllItems
        {
            get
            {
                return selectAllItems;
            }
            set
            {
                UpdateSelectionStateOfSceneItems(value);
            }
        }
        public bool SyncAllSliders
        {
            get => syncAllSliders;
            set => this.RaiseAndSetIfChanged(ref syncAllSliders, value);
        }

        public bool SyncAllSlidersEnabled
        {
            get => syncAllSlidersEnabled;
            set => this.RaiseAndSetIfChanged(ref syncAllSlidersEnabled, value);
        }
        public bool SendLevels
        {
            get => sendLevels;
            set => this.RaiseAndSetIfChanged(ref sendLevels, value);
        }

        public bool CanSendLevels => this.canSendLevelsHelper?.Value ?? default;

        public Application SelectedApplication
        {
            get => selectedApplication;
            set => this.RaiseAndSetIfChanged(ref selectedApplication, value);
        }

        public IObservableCollection<Application> ApplicationList => this.applicationList;

        public IObservableCollection<Application> AvailableApplicationList => this.availableApplicationList;

        public ObservableCollectionExtended<GridItemModel> GroupList => groupsobservablecollection;

        /// <summary>
        /// HandleExtendedSelectionForGroups must run before the field changes, because its Shift
        /// range starts from the previous SelectedGroup.
        /// </summary>
        public GridItemModel SelectedGroup
        {
            get => selectedGroup;
            set
            {
                HandleExtendedSelectionForGroups(value);
                this.RaiseAndSetIfChanged(ref selectedGroup, value);
                UpdateGroupsSelectAllState();
            }
        }

        /// <summary>
        /// Neither dialog command is created in this class; they stay null unless assigned from
        /// outside.
        /// </summary>
        public ReactiveCommand<Unit,
            Unit> AddNewGroupDialog { get; set; } = null;

        public ReactiveCommand<int,
            Unit> EditGroupFromAddressDialog { get; set; } = null;


        public int SceneUsed => this.sceneUsed?.Value ?? default;

        public int SceneStorageUsed => this.sceneStorageUsed?.Value ?? default;

        public ReactiveCommand<Unit, Unit> SaveSceneManagement { get; private set; }

        /// <summary>
        /// Copies the working scenes onto the caller's rows, then reports acceptance through
        /// DialogResult.
        /// </summary>
        void SaveSceneManagementToDevice()
        {
            UpdateChangeToOriginalScenes();
            DialogResult = true;
        }

        public PropertyValidationState SelectedSceneLabelValidation { get; }

        public bool IsDefaultSceneLableUpdated { get; set; } = false;

        public ReactiveCommand<Unit, Unit> AddSceneItem { get; private set; }

        /// <summary>
        /// Each checked grid group becomes a new item with level 255 and ramp rate 0. Its AppIndex
        /// is the selected application's position in ApplicationList plus one; for example, an
        /// application at position 2 gives AppIndex 3. UpdateSceneItems then sorts the items,
        /// writes them into the label and replaces SceneItems, which also hides the added groups
        /// from the grid.
        /// </summary>
        void ExecuteAddSceneItem()
        {
            Log.Trace($"Entered {nameof(ExecuteAddSceneItem)}");
            if(GroupList.Any(x => x.IsChecked))
            {
                SceneItems.AddRange(GroupList.Where(x => x.IsChecked).
                    Select(x => new SceneItemRowModel(
                        SelectedApplication.Name,
                        x.Name,
                        ApplicationList.IndexOf(SelectedApplication)+1,
                        x.Address,
                        255,
                        0,
                        true,
                        true)));

                IsModified = true;
                UpdateSceneItems();
                UpdateSyncAllSlidersEnabled();
            }
            Log.Trace($"Exited {nameof(ExecuteAddSceneItem)}");
        }

        public ReactiveCommand<Unit, Unit> RemoveSceneItem { get; private set; }

        /// <summary>
        /// The checked items are copied to a list before removal, so the collection is not changed
        /// while it is being enumerated.
        /// </summary>
        void ExecuteRemoveSceneItem()
        {
            Log.Trace($"Entered {nameof(ExecuteRemoveSceneItem)}");
            var checkedItems = SceneItems.Where(x => x.IsChecked).ToList();
            if(checkedItems.Any())
            {
                SceneItems.Remove(checkedItems);
                UpdateSceneItems();
                UpdateSyncAllSlidersEnabled();
            }
            Log.Trace($"Exited {nameof(ExecuteRemoveSceneItem)}");
        }

        public ReactiveCommand<Unit, Unit> CopyScene { get; private set; }

        void ExecuteCopyScene()
        {
            Log.Trace($"Entered {nameof(ExecuteCopyScene)}");
            // The list is new but holds the same item objects as the source scene; paste adds
            // copies of them, so the two scenes do not share items.
            CopiedSceneItems = new ObservableCollection<SceneItemRowModel>(SelectedSceneLabel.SceneItems.ToList());
            Log.Trace($"Exited {nameof(ExecuteCopyScene)}");
        }

        public ReactiveCommand<Unit, Unit> PasteScene { get; private set; }

        /// <summary>
        /// Only copied items that the comparer does not find in the scene are added, and each is
        /// added as a new object, so editing the pasted item leaves the copied scene's item
        /// unchanged.
        /// </summary>
        void ExecutePasteScene()
        {
            Log.Trace($"Entered {nameof(ExecutePasteScene)}");
            if (CopiedSceneItems != null && CopiedSceneItems.Any())
            {
                IEnumerable<SceneItemRowModel> diffItems = CopiedSceneItems.Where(x => !SceneItems.Contains(x, sceneItemComparer));
                foreach (var item in diffItems)
                {
                    this.SceneItems.Add(new SceneItemRowModel(item.AppName, item.GroupName, item.AppIndex, item.GroupAddress, item.Level, item.RampRate, item.SceneEditable));
                }

                UpdateSceneItems();
                UpdateAppAndGroupUsed();
                UpdateSyncAllSlidersEnabled();
            }
            Log.Trace($"Exited {nameof(ExecutePasteScene)}");
        }

        public ReactiveCommand<Unit, Unit> ClearScene { get; private set; }

        void ExecuteClearScene()
        {
            Log.Trace($"Entered {nameof(ExecuteClearScene)}");
            SceneItems.Clear();
            UpdateSceneItems();
            UpdateSyncAllSlidersEnabled();
            Log.Trace($"Exited {nameof(ExecuteClearScene)}");
        }

        public ReactiveCommand<Unit, Unit> CaptureLevelsCommand { get; set; }

        /// <summary>
        /// SendLevels is turned off during capture, so levels written into the items are not echoed
        /// back to the network by the send pipeline; it is restored afterwards. Observable.Start
        /// with an async body yields the inner task, and the double await waits for that task to
        /// finish. The first item with an unknown application or group stops the capture and shows
        /// its 1-based position; items that fail with server code 401 are skipped; any other
        /// failure ends the loop and shows the error message.
        /// </summary>
        async Task ExecuteCaptureLevelsAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteCaptureLevelsAsync)}");
            var currentSendLevels = this.SendLevels;
            this.SendLevels = false;

            await await Observable.Start(async () =>
            {
                try
                {
                    int sceneItemIndex = 0;
                    foreach (var sceneItem in SceneItems.ToList())
                    {
                        sceneItemIndex++;

                        var appIndex0 = sceneItem.AppIndex - 1;
                        var app = this.ApplicationList.ElementAtOrDefault(appIndex0);
                        if (app is null)
                        {
                            var errMessage = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_InvalidSceneItem, $"{sceneItemIndex} [invalid application]");
                            RunDispatching(errMessage);
                            return;
                        }

                        var groupOpt = app.ObservableGroupsCache.Lookup(sceneItem.GroupAddress);
                        if (!groupOpt.HasValue)
                        {
                            var errMessage = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_InvalidSceneItem, $"{sceneItemIndex} [invalid group]");
                            RunDispatching(errMessage);
                            return;
                        }

                        var group = groupOpt.Value;
                        var projectName = this.projectService.CurrentProject?.Name;

                        try
                        {
                            var level = await this.cgateService.GetNetworkGroupLevel(projectName, this.NetworkAddress, app.Address, group.Address, CommandPriority.Medium);
                            // The level is assigned on the thread pool thread that runs this loop.
                            sceneItem.Level = level;
                        }
                        catch (CommandException ce)
                        {
                            if (ce.ServerCode == 401)
                            {
                                continue;
                            }

                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    RunDispatching(e.Message);
                }
            }, this.schedulerService.ThreadPool);

            this.SendLevels = currentSendLevels;
            Log.Trace($"Exited {nameof(ExecuteCaptureLevelsAsync)}");
        }

        /// <summary>
        /// Without SyncAllSliders, only the selected item is ramped; with it, every item in the
        /// scene is ramped. Error handling matches capture: unknown application or group stops the
        /// run, code 401 skips the item, and other failures end the run with a message.
        /// </summary>
        async Task ExecuteSendLevelsAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteSendLevelsAsync)}");

            if (!this.CanSendLevels)
            {
                var errorMessage = $"Early Exited {nameof(ExecuteSendLevelsAsync)}: Can not send Levels";
                this.Log.Info(errorMessage);
                return;
            }

            await await Observable.Start(async () =>
            {
                try
                {
                    int sceneItemIndex = 0;

                    var sendItems = this.SyncAllSliders ? this.SceneItems.ToList() : new List<SceneItemRowModel>() { this.SelectedSceneItem };
                    foreach (var sceneItem in sendItems)
                    {
                        sceneItemIndex++;
                        var appIndex0 = sceneItem.AppIndex - 1;
                        var app = this.ApplicationList.ElementAtOrDefault(appIndex0);
                        if (app is null)
                        {
                            var errMessage = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_InvalidSceneItem, $"{sceneItemIndex} [invalid application]");
                            RunSendDispatching(errMessage);
                            return;
                        }

                        var groupOpt = app.ObservableGroupsCache.Lookup(sceneItem.GroupAddress);
                        if (!groupOpt.HasValue)
                        {
                            var errMessage = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_InvalidSceneItem, $"{sceneItemIndex} [invalid group]");
                            RunSendDispatching(errMessage);
                            return;
                        }

                        var group = groupOpt.Value;
                        var projectName = this.projectService.CurrentProject?.Name;

                        try
                        {
                            await this.cgateService.RampNetworkGroupLevel(projectName, this.NetworkAddress, app.Address, group.Address, sceneItem.Level, sceneItem.RampRateInSeconds, true, CommandPriority.Medium);
                        }
                        catch (CommandException ce)
                        {
                            if (ce.ServerCode == 401)
                            {
                                continue;
                            }

                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    RunSendDispatching(e.Message);
                }
            }, this.schedulerService.ThreadPool);

            Log.Trace($"Exited {nameof(ExecuteSendLevelsAsync)}");
        }

        /// <summary>
        /// Fire-and-forget: the dialog is shown on the dispatcher, and the caller does not wait for
        /// it to close.
        /// </summary>
        void RunDispatching(string errMessage)
        {
            Observable.Start(async () =>
            {
                Log.Error(errMessage);

                await this.dialogService.ShowErrorDialogAsync(
                        Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_FailedCapture, // Capture Failed
                        errMessage);
            }, schedulerService.Dispatcher);
        }

        /// <summary>
        /// Same as RunDispatching but with the send-failure title.
        /// </summary>
        void RunSendDispatching(string errMessage)
        {
            Observable.Start(async () =>
            {
                Log.Error(errMessage);

                await this.dialogService.ShowErrorDialogAsync(
                        Resources.PropertyEditor.KeyInputUnit_SceneManager_Error_FailedSend, // Send Failed
                        errMessage);
            }, schedulerService.Dispatcher);
        }

        /// <summary>
        /// Acts only for application 202 and a group other than 255. If the group has no levels, or
        /// the selector lists none, level 0 is created with its formatted default name when it is
        /// missing (on the dispatcher) and then selected. If the current selection is not among the
        /// listed levels, level 0 is selected. A group that cannot be looked up is left alone.
        /// </summary>
        async Task AutoGenerateMissingActionSelector((int groupAddress, int appAddress) addressPair)
        {
            var (groupAddress, appAddress) = addressPair;
            if (groupAddress != 255 && this.actionSelector.ApplicationAddress == 202)
            {
                var levelCacheOptional = networkService.LookupGroup(this.actionSelector.NetworkAddress, this.actionSelector.ApplicationAddress, groupAddress)?.ObservableLevelsCache;
                if (levelCacheOptional is null)
                {
                    return;
                }
                // LevelItemsSource is the selector's filtered list, so levels used by other scenes
                // on this group are not counted here.
                var levelAddressList = this.actionSelector.LevelItemsSource.Select(x => x.Address).ToList();
                var isLevelUpToDate = false;
                if (levelCacheOptional.Count == 0 || !levelAddressList.Any())
                {
                    var defaultLevel = networkService.LookupLevel(this.actionSelector.NetworkAddress, this.actionSelector.ApplicationAddress, groupAddress, 0);
                    if (defaultLevel is null)
                    {
                        string defaultLevelName = CBusConstants.GetFormattedLevelName(this.actionSelector.ApplicationAddress, 0);
                        await await Observable.Start(async () =>
                        {
                            await this.networkService.CreateLevelAsync(this.actionSelector.NetworkAddress, this.actionSelector.ApplicationAddress, groupAddress, 0, defaultLevelName);
                        }, this.schedulerService.Dispatcher);
                    }
                    isLevelUpToDate = true;
                }
                else if (!levelAddressList.Contains(this.actionSelector.SelectedLevelAddress))
                {
                    isLevelUpToDate = true;
                }

                if (isLevelUpToDate)
                {
                    await Observable.Start(() =>
                    {
                        this.actionSelector.SelectedLevelAddress = 0;
                    }, this.schedulerService.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Renames the selected action selector level to the new scene name only when all of these
        /// hold: the trigger group is not 255; the lock is obtained within 500 ms; the level
        /// exists; the old scene name is the default for this scene's index; neither level name is
        /// empty; the scene name is valid; and the level still has its default formatted name. A
        /// renamed level thus follows the scene name only while both still hold their defaults.
        /// </summary>
        public async Task UpdateActionSelectorNameAsync(string originalSceneName, string changedSceneName)
        {
            Log.Trace($"Entered {nameof(UpdateActionSelectorNameAsync)}");
            // This return happens before the lock is taken. Returns inside the try below still
            // release the lock in finally.
            if (this.triggerGroup.SelectedGroupAddress == 255)
            {
                return;
            }

            if (!await this.updateLevelSemaphore.WaitAsync(TimeSpan.FromMilliseconds(500)))
            {
                Log.Trace($"Exited {nameof(UpdateActionSelectorNameAsync)}");
                return;
            }

            try
            {
                var level = networkService.LookupLevel(
                    this.actionSelector.NetworkAddress,
                    this.actionSelector.ApplicationAddress,
                    this.actionSelector.GroupAddress,
                    this.actionSelector.SelectedLevelAddress);

                if (level is null)
                {
                    Log.Warn($"Can not update null level {this.actionSelector.GroupAddress}/{this.actionSelector.SelectedLevelAddress}");
                    return;
                }

                string defaultSceneName = CBusConstants.GetSceneDefaultName(this.SelectedSceneLabel.Index);
                if (!defaultSceneName.Equals(originalSceneName))
                {
                    Log.Info($"Can not update action selector name for scene {originalSceneName} as it is not default scene name");
                    return;
                }

                string defaultLevelName = CBusConstants.GetFormattedLevelName(this.actionSelector.ApplicationAddress, this.actionSelector.SelectedLevelAddress);
                string currentLevelName = level.Name ?? String.Empty;

                if (string.IsNullOrEmpty(defaultLevelName) ||
                    string.IsNullOrEmpty(currentLevelName))
                {
                    Log.Warn($"Can not update empty name level {this.actionSelector.GroupAddress}/{this.actionSelector.SelectedLevelAddress}");
                    return;
                }

                if (!this.SelectedSceneLabelValidation.IsValid)
                {
                    Log.Warn($"Can not update invalid name {this.actionSelector.GroupAddress}/{this.actionSelector.SelectedLevelAddress} {changedSceneName}");
                    return;
                }

                if (currentLevelName.Equals(defaultLevelName, StringComparison.Ordinal))
                {
                    await networkService.EditLevelAsync(this.actionSelector.NetworkAddress, this.actionSelector.ApplicationAddress, this.actionSelector.GroupAddress, this.actionSelector.SelectedLevelAddress, changedSceneName);
                }
            }
            finally
            {
                this.updateLevelSemaphore.Release();
            }

            Log.Trace($"Exited {nameof(UpdateActionSelectorNameAsync)}");
        }

        /// <summary>
        /// The reverse sync: a level renamed from its default formatted name renames the selected
        /// scene, but only while the scene still has its default name and the new level name
        /// differs from it. The new name is set on the dispatcher, which also reruns name
        /// validation.
        /// </summary>
        async Task UpdateSceneLabelNameAsync(string originalLevelName, string changedLevelName)
        {
            Log.Trace($"Entered {nameof(UpdateSceneLabelNameAsync)}");
            if (this.triggerGroup.SelectedGroupAddress == 255)
            {
                return;
            }

            if (!await this.updateLevelSemaphore.WaitAsync(TimeSpan.FromMilliseconds(500)))
            {
                Log.Trace($"Exited {nameof(UpdateSceneLabelNameAsync)}");
                return;
            }

            try
            {
                var defaultLevelName = CBusConstants.GetFormattedLevelName(
                    this.actionSelector.ApplicationAddress,
                    this.actionSelector.SelectedLevelAddress);

                if (!originalLevelName.Equals(defaultLevelName))
                {
                    this.Log.Info(
                        $"Can not update the scene label to changed action selector name as the default level name [{defaultLevelName}] is not edited.");
                    return;
                }

                var currentSceneLabel = this.SelectedSceneLabel.Name;
                var defaultSceneLabel = CBusConstants.GetSceneDefaultName(this.SelectedSceneLabel.Index);
                if (!currentSceneLabel.Equals(defaultSceneLabel))
                {
                    this.Log.Info("Can not update the scene name to changed action selector name as the current scene name is not default");
                    return;
                }

                if (currentSceneLabel.Equals(changedLevelName, StringComparison.Ordinal))
                {
                    return;
                }

                await Observable.Start(() =>
                {
                    SelectedSceneLabel.Name = changedLevelName;
                }, schedulerService.Dispatcher);
            }
            finally
            {
                this.updateLevelSemaphore.Release();
            }

            Log.Trace($"Exited {nameof(UpdateSceneLabelNameAsync)}");
        }

        /// <summary>
        /// Groups scenes by their (group, action selector) pair, skipping group 255 and selector
        /// 256, and lists the indexes of every pair used more than once. Example: scenes 2 and 5
        /// both use group 10 with selector 3, so the message is formatted with "2, 5". When no pair
        /// repeats, the result is empty.
        /// </summary>
        private static string GetDuplicateActionSelectorPairErrorMessage(IEnumerable<SceneLabelRowModel> scenes)
        {
            var actionSelectors = new Dictionary<(int, int), List<int>>();
            foreach (var scene in scenes)
            {
                if (scene.GroupAddress is 255 || scene.ActionSelected is 256) continue;

                var key = (scene.GroupAddress, scene.ActionSelected);

                if (!actionSelectors.ContainsKey(key))
                {
                    actionSelectors[key] = new List<int>();
                }

                actionSelectors[key].Add(scene.Index);
            }

            IEnumerable<int> duplicateScenes =
                actionSelectors
                .Where(x => x.Value.Count > 1)
                .SelectMany(x => x.Value);

            var duplicateSceneList = string.Join(", ", duplicateScenes);
            var errMsg = String.IsNullOrEmpty(duplicateSceneList) ? string.Empty :
                string.Format(Resources.PropertyEditor.KeyInputUnit_DuplicateActionSelector_ErrorMessage, duplicateSceneList);

            return errMsg;
        }

        private bool SceneLabelExists(string newSceneLabel)
        {
            return SceneLabelsUpdated?.Where(x => x.Name == newSceneLabel).Count() >= 2;
        }

        /// <summary>
        /// Validates the given key whenever the watched expression changes; the subscription is
        /// kept in disposables.
        /// </summary>
        private void EnableValidation<TRet>(Expression<Func<CustomSceneManagerViewModel, TRet>> property1, string propertykey)
        {
            this.WhenAnyValue(property1)
                .Subscribe(value => this.Validate(propertykey))
                .DisposeWith(this.disposables);
        }

        /// <summary>
        /// The pattern match only rejects a null name. IncludeProperties limits the validator to
        /// rules for that property path, and the results replace the cached state's validity and
        /// error list.
        /// </summary>
        public override void Validate(string propertyname)
        {
            if (propertyname is string propertykey)
            {
                ValidationResult results = this.validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));

                PropertyValidationState state = this.GetValidationState(propertyname);
                state.IsValid = results.IsValid;
                state.Errors = results.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!this.validationStates.ContainsKey(propertyname))
            {
                this.validationStates[propertyname] = new PropertyValidationState(propertyname, this.schedulerService.Dispatcher);
            }
            return this.validationStates[propertyname];
        }

        /// <summary>
        /// Ctrl, or Ctrl with Shift, leaves the checks as they are. Shift checks every group
        /// between the previous and the new selection, inclusive, and unchecks the rest; with no
        /// previous selection its index is -1, so checking starts at position 0. A plain click
        /// while some groups are checked leaves only the new group checked. Otherwise the old
        /// selection is unchecked and the new group's check is toggled. Example: with positions 2
        /// and 5 and Shift held, positions 2 to 5 become checked.
        /// </summary>
        private void HandleExtendedSelectionForGroups(GridItemModel value)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                int prev = GroupList.IndexOf(SelectedGroup);
                int curr = GroupList.IndexOf(value);
                int lower = Math.Min(prev, curr);
                int upper = Math.Max(prev, curr);
                if (lower < GroupList.Count && upper < GroupList.Count)
                {
                    for (int i = 0; i < GroupList.Count; i++)
                    {
                        if (i >= lower && i <= upper)
                        {
                            GroupList[i].IsChecked = true;
                        }
                        else
                        {
                            GroupList[i].IsChecked = false;
                        }
                    }
                }
            }
            else if (GroupList.Any(x => x.IsChecked))
            {
                foreach (var item in this.GroupList)
                {
                    item.IsChecked = false;
                }
                if (value != null)
                {
                    value.IsChecked = true;
                }
            }
            else
            {
                if (SelectedGroup != null)
                {
                    SelectedGroup.IsChecked = false;
                }
                if (value != null)
                {
                    value.IsChecked = !value.IsChecked;
                }
            }
        }

        private void UpdateSelectionStateOfGroups(bool value)
        {
            foreach (var group in this.GroupList)
            {
                group.IsChecked = value;
            }

            UpdateGroupsSelectAllState();
        }

        /// <summary>
        /// With no items, every group passes. Otherwise the predicate hides groups whose address
        /// matches an item of the selected application; SelectedApplication is read when the
        /// predicate runs, not when it is built.
        /// </summary>
        private Func<Group, bool> FilterAssignedGroups(ObservableCollection<SceneItemRowModel> sceneItems)
        {
            if (sceneItems == null || sceneItems.Count == 0)
            {
                return _ => true;
            }

            return p => !sceneItems
                    .Where(x => x.AppIndex == (ApplicationList.IndexOf(SelectedApplication)+1))
                    .Select(x => x.GroupAddress)
                    .Any(x => x == p.Address);
            }

        /// <summary>
        /// Builds new rows and new item objects from the caller's rows. Index is renumbered 1, 2, 3
        /// and so on by position, and UpdateChangeToOriginalScenes relies on that numbering when it
        /// writes back.
        /// </summary>
        private void InitialiseSceneLabelsUpdated(ReadOnlyObservableCollection<SceneLabelRowModel> sceneLabels)
        {
            int i = 0;
            var sceneLabelsUpdated = new List<SceneLabelRowModel>();
            foreach (var item in sceneLabels)
            {
                i++;
                ObservableCollectionExtended<SceneItemRowModel> sceneItems = item.SceneItems;
                List<SceneItemRowModel> sceneItemsUpdated = new List<SceneItemRowModel>();
                foreach (var itm in sceneItems)
                {
                    sceneItemsUpdated.Add(new SceneItemRowModel(itm.AppName, itm.GroupName, itm.AppIndex, itm.GroupAddress, itm.Level, itm.RampRate, itm.SceneEditable, false));
                }
                sceneLabelsUpdated.Add(new SceneLabelRowModel(i, item.Name, item.IsEditable, item.GroupAddress, item.ActionSelected, new ObservableCollectionExtended<SceneItemRowModel>(sceneItemsUpdated)));
            }

            this.sceneLabelsUpdated = new ReadOnlyObservableCollection<SceneLabelRowModel>(new ObservableCollection<SceneLabelRowModel>(sceneLabelsUpdated));
        }

        /// <summary>
        /// The caller's rows receive the working item collections themselves, so they end up
        /// holding the same items edited here.
        /// </summary>
        private void UpdateChangeToOriginalScenes()
        {
            foreach (var item in this.SceneLabelsUpdated)
            {
                var originalSceneItem = sceneLabelsOriginal[item.Index-1];
                originalSceneItem.Name = item.Name;
                originalSceneItem.IsEditable = item.IsEditable;
                originalSceneItem.AppUsed = item.AppUsed;
                originalSceneItem.GroupUsed = item.GroupUsed;
                originalSceneItem.GroupAddress = item.GroupAddress;
                originalSceneItem.ActionSelected = item.ActionSelected;
                originalSceneItem.SceneItems = item.SceneItems;
            }
        }

        /// <summary>
        /// Enumerable.OrderBy is stable, so the second OrderBy makes AppName the main key and keeps
        /// GroupAddress order within each name. Example: (B, 3), (A, 7), (A, 2) become (A, 2), (A,
        /// 7), (B, 3). Each call also turns off SyncAllSliders and SendLevels, so any edit stops
        /// live sending.
        /// </summary>
        private void UpdateSceneItems()
        {
            if (this.SelectedSceneLabel != null)
            {
                List<SceneItemRowModel> updatedsceneitems = this.SceneItems.OrderBy(x => x.GroupAddress).OrderBy(x => x.AppName).ToList();
                this.SceneItems = new ObservableCollection<SceneItemRowModel>(updatedsceneitems);
                this.SelectedSceneLabel.SceneItems = new ObservableCollectionExtended<SceneItemRowModel>(updatedsceneitems);
            }
            else
            {
                this.SceneItems = new ObservableCollection<SceneItemRowModel>();
            }

            this.SyncAllSliders = false;
            this.SendLevels = false;
            UpdateSceneItemSelectAllState();
            UpdateAppAndGroupUsed();
        }

        private void ResetSceneItemSelection()
        {
            foreach (var item in this.SceneItems)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// Copies the selected item's level to every item only while synced sliders are on.
        /// </summary>
        private void UpdateSceneItemLevel()
        {
            if(this.SyncAllSliders && this.selectedSceneItem != null)
            {
                foreach (var item in this.SceneItems)
                {
                    item.Level = this.selectedSceneItem.Level;
                }
            }
        }

        private void UpdateSelectionStateOfSceneItems(bool state)
        {
            foreach (var item in this.SceneItems)
            {
                item.IsChecked = state;
            }

            UpdateSceneItemSelectAllState();
        }

        /// <summary>
        /// Refreshes the selected label's summary texts. Applications are counted by distinct
        /// AppIndex, and groups by the number of items.
        /// </summary>
        private void UpdateAppAndGroupUsed()
        {
            if (this.selectedSceneLabel == null)
                return;
            if (this.SceneItems == null || this.SceneItems.Count == 0)
            {
                this.SelectedSceneLabel.AppUsed = "Empty";
                this.SelectedSceneLabel.GroupUsed = "Empty";
            }
            else
            {
                var appsCount = this.SceneItems.Select(x => x.AppIndex).Distinct().Count();
                var groupsCount = this.SceneItems.Count();
                this.SelectedSceneLabel.AppUsed = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneUsedApp, appsCount);
                this.SelectedSceneLabel.GroupUsed = string.Format(Resources.PropertyEditor.KeyInputUnit_SceneUsedGroup, groupsCount);
            }
        }

        /// <summary>
        /// Synced sliders need at least two items; with fewer, the option is disabled and switched
        /// off.
        /// </summary>
        private void UpdateSyncAllSlidersEnabled()
        {
            SyncAllSlidersEnabled = SceneItems.Count >= 2;
            if (this.SceneItems.Count < 2)
            {
                this.SyncAllSliders = false;
            }
        }

        /// <summary>
        /// Writes the backing field directly, then raises both names so bindings and the Add
        /// command's can-execute see the new checked count.
        /// </summary>
        public void UpdateGroupsSelectAllState()
        {
            this.selectAllGroups = this.GroupList.Count > 0 && this.GroupList.All(x => x.IsChecked);
            this.RaisePropertyChanged("SelectAllGroups");
            this.RaisePropertyChanged("GroupsCheckedCount");
        }

        public void UpdateSceneItemSelectAllState()
        {
            this.selectAllItems = this.SceneItems.Any() && this.SceneItems.All(x => x.IsChecked);
            this.RaisePropertyChanged("SelectAllItems");
            this.RaisePropertyChanged("SceneItemsCheckedCount");
        }

        /// <summary>
        /// Guarded by the disposed flag, so a second call does nothing. Managed subscriptions are
        /// released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
            }
            else
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                base.Dispose(disposing);
                this.disposed = true;
            }
        }
    }
}
