/*
 * Drives an application-and-group picker from two inputs: the network stream and the list of the
 * device's application slots. The slots become a sorted list of index/address entries;
 * ApplicationIndex picks one, and its address together with the network address is looked up
 * through the network service to get the Application. That application's group cache, switched
 * whenever the application changes, feeds a name-sorted group list from which SelectedGroupAddress
 * picks SelectedGroup. Constructor subscriptions are held by the model's disposable, while the
 * tooltip and edit-button helpers are rebuilt on each view activation and end with the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.CBus;

/// <summary>
/// View model for the application-and-group picker: an application slot chosen by its 1-based
/// index among the device's applications, and a group within that application. The groups of the
/// selected application are loaded when none are loaded yet.
/// </summary>
public class CbusObservableApplicationGroup : BaseAppGroupVM, IIndexedDisplayNameSupported
{
    private readonly IObservable<Network> networkObservable;
    private readonly IObservable<Application> applicationObservable;
    private readonly ReadOnlyObservableCollection<Group> groupCollection;
    private readonly ReadOnlyObservableCollection<ApplicationIndexAndAddress> selectedAppIndexCollection;
    private readonly IObservable<ApplicationIndexAndAddress> selectedAppIndexAndAddressObservable;
    private readonly ApplicationGroupConfig _config;

    private bool isMember = false;
    /// <summary>
    /// 1-based, matching ApplicationIndexAndAddress.Index rather than a position in the list.
    /// </summary>
    private int applicationIndex = 1;
    /// <summary>
    /// Starts at 0xFF; the edit button is enabled only for 0 to 254, so it starts disabled.
    /// </summary>
    private int groupAddress = 0xFF;

    private readonly ObservableAsPropertyHelper<int> networkAddressHelper;
    private readonly ObservableAsPropertyHelper<int> applicationAddressHelper;
    private readonly ObservableAsPropertyHelper<Group> selectedGroupHelper;
    private ObservableAsPropertyHelper<string> toolTiptext;
    private ObservableAsPropertyHelper<bool> editButtonIsEnabledHelper;

    public CbusObservableApplicationGroup(
        IObservable<Network> ntwrkObservable,
        IObservable<IChangeSet<CbusObservableApplication>> applications,
        ISchedulerService scrvsc,
        INetworkService ntwrksvc,
        IDialogService dgsvc,
        ApplicationGroupConfig? config = null)
        : base(new GroupServices(scrvsc, ntwrksvc, dgsvc))
    {
        Log.Trace("Entered CbusObservableApplicationGroup");

        // A missing config falls back to the explicit constructor, so groups load and both buttons
        // show.
        _config = config ?? new ApplicationGroupConfig();
        networkObservable = ntwrkObservable;

        // Each application gets Index = position + 1, refreshed when its selected address changes.
        // Slots set to 255 are dropped.
        applications.AutoRefresh(x => x.SelectedApplicationAddress)
            .Transform(ToIndexBasedApplication, true)
            .Filter(x => x.Address != 255)
            .Sort(SortExpressionComparer<ApplicationIndexAndAddress>.Ascending(x => x.Index))
            .Bind(out selectedAppIndexCollection)
            .Subscribe().DisposeWith(_modelDisposable);

        // Falls back to the first entry when ApplicationIndex is not in the list.
        selectedAppIndexAndAddressObservable = SelectedAppIndexItemSource.ToObservableChangeSet().ToCollection()
            .CombineLatest(this.WhenAnyValue(x => x.ApplicationIndex), (x, appIndex) => x.FirstOrDefault(a => a.Index == appIndex) ?? x.FirstOrDefault());

        // An empty slot list gives a null entry; WhereNotNull drops it, so ApplicationAddress
        // keeps its last value, or 0 before any entry arrived.
        applicationAddressHelper = selectedAppIndexAndAddressObservable
            .Select(x => x?.Address)
            .WhereNotNull()
            .Select(x => x.GetValueOrDefault())
            .ToProperty(this, x => x.ApplicationAddress, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        networkAddressHelper = ntwrkObservable.Select(x => x.Address)
            .ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        // Cold: each of the two subscriptions below runs its own lookup per address change, and
        // addresses with no application found are dropped.
        applicationObservable = this.WhenAnyValue(x => x.ApplicationAddress, x => x.NetworkAddress)
            .Select(x =>
            {
                var (applicationAddress, networkAddress) = x;
                return networkService.LookupApplication(networkAddress, applicationAddress);
            })
            .WhereNotNull();

        if (_config.LoadGroupsIfNotLoadedByOwner)
        {
            // Runs on the thread pool with optimisations disabled for ISchedulerLongRunning. A
            // load is requested only when the application address changed, the application has no
            // groups yet and it is not 255. Because CombineLatest also fires on a new network
            // value, a network change requests the load again for the last application that passed
            // the filter.
            applicationObservable.ObserveOn(schedulerService.ThreadPool
                    .DisableOptimizations(typeof(ISchedulerLongRunning)))
                .DistinctUntilChanged(k => k?.Address)
                .Where(x => !x.ObservableGroupsCache.Items.Any() && x.Address != 255)
                .CombineLatest(networkObservable)
                .Subscribe(async x =>
                {
                    // The handler is async, so its errors are caught here, logged and shown as a
                    // dialog; the error callback after it only receives errors of the stream
                    // itself.
                    try
                    {
                        var (application, network) = x;
                        await networkService.LoadGroupsForApplicationAsync(network.Address,
                            application.Address);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
                    }
                }, ex =>
                {
                    Log.Error(ex, ex.Message);
                }).DisposeWith(_modelDisposable);
        }

        // Switch drops the previous application's group cache as soon as another application
        // arrives. Transform with refresh lets item refreshes through, and the sort binds a change
        // set larger than 100 items as a reset rather than as single moves.
        applicationObservable
            .DistinctUntilChanged(k => k?.Address)
            .Select(app => app.ObservableGroupsCache)
            .Switch()
            .Transform(x => x, true)
            .Sort(SortExpressionComparer<Group>.Ascending(x => x.Name), SortOptimisations.None,
                100).Bind(out groupCollection)
            .Subscribe().DisposeWith(_modelDisposable);

        // SelectedGroup becomes null while no listed group has SelectedGroupAddress, and is
        // recomputed on both list reloads and address changes.
        selectedGroupHelper = GroupItemsSource.ToObservableChangeSet().ToCollection()
            .CombineLatest(this.WhenAnyValue(x => x.SelectedGroupAddress), (x, groupAddress) => x.FirstOrDefault(a => a.Address == groupAddress))
            .ToProperty(this, x => x.SelectedGroup, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        // Membership counts as an edit too.
        TrackProperties("IsMember");

        Log.Trace("Exited CbusObservableApplicationGroup");
    }

    /// <summary>
    /// index is the zero-based position in the application list. Slots are numbered before the 255
    /// filter, so slots [56, 255, 202] yield indexes 1 and 3, and an ApplicationIndex of 2 then
    /// falls back to the first entry.
    /// </summary>
    private static ApplicationIndexAndAddress ToIndexBasedApplication(CbusObservableApplication app, int index)
    {
        return new ApplicationIndexAndAddress()
        {
            Index = index + 1,
            Address = app.SelectedApplicationAddress,
            Name = app.SelectedApplicationAddress == 255 ? "<Unused>" : app.SelectedApplicationName
        };
    }

    /// <summary>
    /// The tooltip and edit-button helpers are created here and disposed with the view, so before
    /// the first activation ToolTip is null and EditButtonIsEnabled is false.
    /// </summary>
    protected override void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);

        // Example: the entry with Index 3 gives "Application3: " followed by its name.
        toolTiptext = selectedAppIndexAndAddressObservable.WhereNotNull()
            .Select(x => $"Application{x.Index}: {x.Name}")
            .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher).DisposeWith(viewDisposable);

        // Valid group addresses are 0 to 254; 255 and negative values disable editing.
        editButtonIsEnabledHelper = this.WhenAnyValue(x => x.SelectedGroupAddress)
            .Select(x => 0 <= x && x < 255)
            .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher).DisposeWith(viewDisposable);
        Log.Trace("Exited ViewActivated");
    }

    public override bool IsMember { get => isMember; set => this.RaiseAndSetIfChanged(ref isMember, value); }

    public override int NetworkAddress => networkAddressHelper?.Value ?? 0;

    public override ReadOnlyObservableCollection<ApplicationIndexAndAddress> SelectedAppIndexItemSource =>
        selectedAppIndexCollection;

    public override int ApplicationIndex { get => applicationIndex; set => this.RaiseAndSetIfChanged(ref applicationIndex, value); }

    public override int ApplicationAddress => applicationAddressHelper?.Value ?? 0;

    public override ReadOnlyObservableCollection<Group> GroupItemsSource => groupCollection;

    public override int SelectedGroupAddress { get => groupAddress; set => this.RaiseAndSetIfChanged(ref groupAddress, value); }

    public override Group SelectedGroup => selectedGroupHelper?.Value;

    public override string ToolTip => toolTiptext?.Value;

    public override bool EditButtonIsEnabled => editButtonIsEnabledHelper?.Value ?? false;

    public override bool EditButtonIsVisible => _config.EditButtonIsVisible;

    public override bool AddButtonIsVisible => _config.AddButtonIsVisible;

    public override bool AddButtonIsEnabled => true;

    public override bool IsMemberVisible => _config.IsMemberVisible;

    public override bool IsMemberEnabled => true;

    public bool IsInitialising { get; internal set; }

    /// <summary>
    /// Only the explicit constructor sets the defaults; a default(ApplicationGroupConfig) leaves
    /// every flag false.
    /// </summary>
    public readonly record struct ApplicationGroupConfig
    {
        public ApplicationGroupConfig()
        {
        }

        /// <summary>
        /// When true the constructor subscribes the group-loading pipeline; the flag is read only
        /// once, at construction.
        /// </summary>
        public bool LoadGroupsIfNotLoadedByOwner { get; init; } = true;

        public bool EditButtonIsVisible { get; init; } = true;

        public bool AddButtonIsVisible { get; init; } = true;

        public bool IsMemberVisible { get; init; } = false;
    }
}
