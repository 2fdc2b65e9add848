using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.CBus;
// This class encapsulates the CBUS Group Button, the selected address is stored in a property
// Group can be loaded (lazy) in RX, at construction
// The Group button Tooltip is managed in RX
// The EditButton can become disabled
public class CbusObservableGroup : BaseGroupVM, IIndexedDisplayNameSupported
{
    #region PrivateFields

    // Initialize Group address a invalid address
    private int _groupAddress = 255;
    private readonly GroupConfig _config;
    private readonly bool _editButtonIsVisible;
    private readonly bool _addButtonIsVisible;
    private readonly IObservable<Network> _networkObservable;
    private readonly IObservable<Application> _applicationObservable;

    #endregion

    #region Derived Properties

    private ObservableAsPropertyHelper<int> _networkAddress;
    private ObservableAsPropertyHelper<int> _applicationAddress;
    private ObservableAsPropertyHelper<string> _toolTip;
    private ObservableAsPropertyHelper<bool> _editButtonIsEnabled;

    #endregion

    #region CollectionProperties

    private readonly ReadOnlyObservableCollection<Models.Group> _groupCollection;

    #endregion

    #region Construction and Destruction

    public CbusObservableGroup(IObservable<Network> networkObservable,
        IObservable<Application> applicationObservable,
        IObservable<IChangeSet<Models.Group, int>>? groupOptionsObservable = null,
        GroupConfig? config = null,
        GroupServices? services = null)
        : base(services)
    {
        Log.Trace("Entered CbusObservableGroup");
        _networkObservable = networkObservable;
        _applicationObservable = applicationObservable;

        _config = config ?? new GroupConfig();
        _editButtonIsVisible = _config.EditButtonIsVisible;
        _addButtonIsVisible = _config.AddButtonIsVisible;

        if (_config.LoadGroupsIfNotLoadedByOwner)
        {
            // Loading runs on the thread pool, off the dispatcher. It fires once per application
            // object, and only while that application's cache is empty. A later network change
            // repeats the load with the last application that passed those checks.
            Log.Trace("Entered LoadGroupsIfNotLoadedByOwner");
            // Load groups when Application object changes or when network address changes

            _applicationObservable
                .ObserveOn(schedulerService.ThreadPool.DisableOptimizations(typeof(ISchedulerLongRunning)))
                // Only respond to changes in the Application object, so a replaced one is loaded too
                .DistinctUntilChanged()
                .Where(x => x is { ObservableGroupsCache.Count: 0 })
                .CombineLatest(_networkObservable)
                .Subscribe(
                    onNext: async x =>
                    {
                        // The async lambda runs as async void, so an exception would never reach
                        // onError. Every failure must be caught here.
                        try
                        {
                            var (application, network) = x;
                            if (CbusObservableHelper.CanLoadGroups(network.Address, application.Address))
                            {
                                await networkService.LoadGroupsForApplicationAsync(network.Address, application.Address);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            await dialogService.ShowErrorDialogAsync(Language.Common.Refresh,
                                Language.Networks.Error_LoadingApplciationData);
                        }
                    },
                    onError: ex =>
                    {
                        Log.Error(ex, ex.Message);
                    })
                .DisposeWith(_modelDisposable);
        }

        // Filter and Sort apply only to the application's cache. A groupOptionsObservable passed
        // in is used as given, with neither applied. Switch drops the previous application's cache
        // whenever the application object changes, and a null application yields an empty cache, so the list
        // empties.
        IObservable<IChangeSet<Models.Group, int>> groupObservable =

            // Take all groups from the application
            groupOptionsObservable ??

            // Take the application (which provides the group collection) from the CbusAddress
            _applicationObservable

                //Only respond to changes in the Application object, so a replaced one's groups are watched
                .DistinctUntilChanged()

                // Take the collection of groups from the application
                // ReSharper disable once ConvertClosureToMethodGroup
                .Select(app => app?.ObservableGroupsCache ?? new SourceCache<Models.Group, int>(g => g.Address).AsObservableCache())
                .Switch()

                // Transform the changeset
                .Transform(x => x, true)
                .InvokeIfNotNull(_config.Filter)
                .InvokeIfNotNull(_config.Sort);

        groupObservable
            .DynamicSortBind(out _groupCollection)
            .Subscribe(_ =>
            {
                // The name is looked up in this collection, so every change set re-raises it. This
                // covers a selected group whose list loads or changes after selection.
                this.RaisePropertyChanged(nameof(SelectedGroupName));
            })
            .DisposeWith(_modelDisposable);

        _networkAddress = _networkObservable
            .Select(x => x.Address)
            .ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher)
            .DisposeWith(_modelDisposable);

        // A null application maps to 255, the same invalid value as an unselected group.
        _applicationAddress = _applicationObservable
            .Select(x => x?.Address ?? 255)
            .ToProperty(this, x => x.ApplicationAddress, scheduler: schedulerService.Dispatcher)
            .DisposeWith(_modelDisposable);
        Log.Trace("Exited CbusObservableGroup");
    }

    #endregion

    #region Construction and Destruction

    protected override void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);

        // Derive Tooltip from Group address
        _toolTip = (this).WhenAnyValue(x => x.SelectedGroupAddress)
            .Select(x => $" {x} ")

            .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);

        // Valid group addresses are 0 to 254, and 255 is the unselected value. A non-empty name
        // means the address exists in the list. ApplicationAddress is watched only so that an
        // application change re-evaluates the result.
        _editButtonIsEnabled = this
                .WhenAnyValue(x => x.SelectedGroupAddress, x => x.SelectedGroupName, x => x.ApplicationAddress,
                    (groupAddr, groupName, applicationAddr) => groupAddr is >= 0 and < 255 &&
                                                               !string.IsNullOrEmpty(groupName))
                .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher)
                .DisposeWith(viewDisposable);
        Log.Trace("Exited ViewActivated");
    }

    #endregion

    #region Properties

    public override int NetworkAddress => _networkAddress?.Value ?? 0;
    /// <summary>
    /// Reads 0 until the helper exists and has a value.
    /// </summary>
    public override int ApplicationAddress => _applicationAddress?.Value ?? 0;



    public override int SelectedGroupAddress
    {
        get => _groupAddress;
        set
        {
            this.RaiseAndSetIfChanged(ref _groupAddress, value);
            // SelectedGroupName is derived from the address, so it must be raised with it.
            this.RaisePropertyChanged(nameof(SelectedGroupName));
        }
    }

    public string? SelectedGroupName => GroupItemsSource?.FirstOrDefault(x => x.Address == SelectedGroupAddress)?.Name;

    /// <summary>
    /// The tooltip and edit state exist only while a view is active. Before that they read null and
    /// false.
    /// </summary>
    public override string? ToolTip => _toolTip?.Value;

    public override bool EditButtonIsEnabled => _editButtonIsEnabled?.Value ?? false;

    public override bool EditButtonIsVisible => _editButtonIsVisible;

    public override bool AddButtonIsVisible => _addButtonIsVisible;

    public override ReadOnlyObservableCollection<Models.Group>? GroupItemsSource => _groupCollection;

    #endregion

    #region Records

    /// <summary>
    /// The constructor turns loading and both buttons on. default(GroupConfig) skips it and leaves
    /// all three false.
    /// </summary>
    public readonly record struct GroupConfig
    {
        public GroupConfig()
        {
            LoadGroupsIfNotLoadedByOwner = true;
            EditButtonIsVisible = true;
            AddButtonIsVisible = true;
        }

        public Func<IObservable<IChangeSet<Models.Group, int>>, IObservable<IChangeSet<Models.Group, int>>>? Filter { get; init; }
        public Func<IObservable<IChangeSet<Models.Group, int>>, IObservable<ISortedChangeSet<Models.Group, int>>>? Sort { get; init; }


        public bool LoadGroupsIfNotLoadedByOwner { get; init; }
        public bool EditButtonIsVisible { get; init; }
        public bool AddButtonIsVisible { get; init; }

        /// <summary>
        /// Matches the Sort signature, so it can be passed as Sort directly.
        /// </summary>
        public static IObservable<ISortedChangeSet<Models.Group, int>> SortNameAsc(IObservable<IChangeSet<Models.Group, int>> o) =>
            o.Sort(SortExpressionComparer<Models.Group>.Ascending(x => x.Name));
    }
    #endregion
}
