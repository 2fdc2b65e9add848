/*
 * Builds the view model for one DALI application group membership row. It turns a change set of
 * C-Bus applications into a list of numbered application slots and resolves the chosen slot to an
 * application address. It then looks that application up on the network and binds the
 * application's groups, sorted by name. ApplicationIndex and SelectedGroupAddress are set from
 * outside. ApplicationAddress, NetworkAddress and SelectedGroup are derived from them on the
 * dispatcher. Constructor subscriptions live as long as the model in _modelDisposable, while the
 * tooltip and edit-button state are rebuilt on each view activation.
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
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.PropertyEditor.Model.Dali;

public class DaliObservableApplicationGroupMember : BaseAppGroupMemberVM, IIndexedDisplayNameSupported
{
    private readonly IObservable<Network> networkObservable;
    private readonly IObservable<Application> applicationObservable;

    private readonly ReadOnlyObservableCollection<Group> groupCollection;

    private readonly ApplicationGroupConfig _config;

    private bool isMember = false;
    private string isMemberToolTiptext = string.Empty;
    private bool isMemberIsEnabled = true;
    /// <summary>
    /// Starts at 0xFF, which the 0–254 edit-button rule treats as no group, and which matches no
    /// group for SelectedGroup unless a group has that address.
    /// </summary>
    private int groupAddress = 0xFF;

    private ObservableAsPropertyHelper<int> networkAddressHelper;
    private ObservableAsPropertyHelper<bool> editButtonIsEnabledHelper;

    /// <summary>
    /// One-based, to match the Index values produced by ToIndexBasedApplication.
    /// </summary>
    private int applicationIndex = 1;

    private readonly ReadOnlyObservableCollection<ApplicationIndexAndAddress> selectedAppIndexCollection;
    private readonly IObservable<ApplicationIndexAndAddress> selectedAppIndexAndAddressObservable;

    private ObservableAsPropertyHelper<string> toolTiptext;

    private ObservableAsPropertyHelper<Group> selectedGroupHelper;
    private ObservableAsPropertyHelper<int> applicationAddressHelper;

    public DaliObservableApplicationGroupMember(
        IObservable<Network> ntwrkObservable,
        IObservable<IChangeSet<CbusObservableApplication>> applications,
        ISchedulerService scrvsc,
        INetworkService ntwrksvc,
        IDialogService dgsvc,
        ApplicationGroupConfig? config = null)
        : base(new GroupServices(scrvsc, ntwrksvc, dgsvc))
    {
        Log.Trace("Entered DaliObservableApplicationGroupMember");

        _config = config ?? new ApplicationGroupConfig();
        networkObservable = ntwrkObservable;

        // AutoRefresh re-runs the transform whenever an application's SelectedApplicationAddress
        // changes. The index is assigned before unused slots (255) are filtered out, so numbering
        // keeps gaps: with addresses 56, 255, 48 the list holds Index 1 and Index 3.
        applications.AutoRefresh(x => x.SelectedApplicationAddress)
            .Transform(ToIndexBasedApplication, true)
            .Filter(x => x.Address != 255)
            .Sort(SortExpressionComparer<ApplicationIndexAndAddress>.Ascending(x => x.Index))
            .Bind(out selectedAppIndexCollection)
            .Subscribe().DisposeWith(_modelDisposable);

        // If no slot has the current ApplicationIndex this falls back to the first slot. It yields
        // null when the list is empty.
        selectedAppIndexAndAddressObservable = SelectedAppIndexItemSource.ToObservableChangeSet().ToCollection()
            .CombineLatest(this.WhenAnyValue(x => x.ApplicationIndex), (x, appIndex) => x.FirstOrDefault(a => a.Index == appIndex) ?? x.FirstOrDefault());

        // Null slots are dropped, so ApplicationAddress keeps its last value when the list
        // empties, and stays 0 before any slot appears.
        applicationAddressHelper = selectedAppIndexAndAddressObservable
            .Select(x => x?.Address)
            .WhereNotNull()
            .Select(x => x.GetValueOrDefault())
            .ToProperty(this, x => x.ApplicationAddress, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        networkAddressHelper = ntwrkObservable.Select(x => x.Address)
            .ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        // Re-runs the lookup whenever either address changes. Lookups that return null emit
        // nothing, so the groups below stay bound to the last found application.
        applicationObservable = this.WhenAnyValue(x => x.ApplicationAddress, x => x.NetworkAddress)
            .Select(x =>
            {
                var (applicationAddress, networkAddress) = x;
                return networkService.LookupApplication(networkAddress, applicationAddress);
            })
            .WhereNotNull();

        if (_config.LoadGroupsIfNotLoadedByOwner)
        {
            // Runs on the thread pool with long-running optimisation disabled. It reacts only when
            // the application address changes and the application has no cached groups and is not
            // the unused address 255. CombineLatest also triggers a reload when the network emits
            // again.
            applicationObservable.ObserveOn(schedulerService.ThreadPool
                    .DisableOptimizations(typeof(ISchedulerLongRunning)))
                .DistinctUntilChanged(k => k?.Address)
                .Where(x => !x.ObservableGroupsCache.Items.Any() && x.Address != 255)
                .CombineLatest(networkObservable)
                .Subscribe(async x =>
                {
                    // The handler is async, so load failures are caught here, logged and shown as
                    // a dialog. The onError callback below only sees errors raised by the pipeline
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

        // Switch drops the previous application's group cache and follows only the latest one. The
        // sort uses no optimisations and a reset threshold of 100.
        applicationObservable
            .DistinctUntilChanged(k => k?.Address)
            .Select(app => app.ObservableGroupsCache)
            .Switch()
            .Transform(x => x, true)
            .Sort(SortExpressionComparer<Group>.Ascending(x => x.Name), SortOptimisations.None,
                100).Bind(out groupCollection)
            .Subscribe().DisposeWith(_modelDisposable);

        // SelectedGroup becomes null whenever no loaded group has SelectedGroupAddress, and
        // updates when either the group list or the address changes.
        selectedGroupHelper = GroupItemsSource.ToObservableChangeSet().ToCollection()
            .CombineLatest(this.WhenAnyValue(x => x.SelectedGroupAddress), (x, groupAddress) => x.FirstOrDefault(a => a.Address == groupAddress))
            .ToProperty(this, x => x.SelectedGroup, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        Log.Trace("Exited DaliObservableApplicationGroupMember");
    }

    /// <summary>
    /// Converts a zero-based list position to a one-based slot: position 0 with address 56 gives
    /// Index 1 and the application's name, while address 255 is named "&lt;Unused&gt;".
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

    protected override void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);
        // Produces text such as "Application3: name", using the slot's one-based index; ToolTip is
        // null until the view is first activated.
        toolTiptext = selectedAppIndexAndAddressObservable.WhereNotNull()
            .Select(x =>
                $"Application{x.Index}: {x.Name}")
            .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher).DisposeWith(viewDisposable);

        // Only addresses 0–254 enable editing, so the initial 0xFF leaves the button disabled.
        editButtonIsEnabledHelper = this.WhenAnyValue(x => x.SelectedGroupAddress)
            .Select(x => 0 <= x && x < 255)
            .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher).DisposeWith(viewDisposable);
        Log.Trace("Exited ViewActivated");
    }

    public override bool IsMember { get => isMember; set => this.RaiseAndSetIfChanged(ref isMember, value); }

    public override string IsMemberToolTip
    {
        get => isMemberToolTiptext;
        set => this.RaiseAndSetIfChanged(ref isMemberToolTiptext, value);
    }

    public override bool IsMemberIsEnabled { get => isMemberIsEnabled; set => this.RaiseAndSetIfChanged(ref isMemberIsEnabled, value); }

    /// <summary>
    /// Falls back to 0 while the helper is not yet assigned or has not received a network.
    /// </summary>
    public override int NetworkAddress => networkAddressHelper?.Value ?? 0;

    public override ReadOnlyObservableCollection<ApplicationIndexAndAddress> SelectedAppIndexItemSource =>
        selectedAppIndexCollection;

    public override int ApplicationIndex { get => applicationIndex; set => this.RaiseAndSetIfChanged(ref applicationIndex, value); }

    public override int ApplicationAddress => applicationAddressHelper?.Value ?? 0;

    public override ReadOnlyObservableCollection<Group> GroupItemsSource => groupCollection;

    public override int SelectedGroupAddress { get => groupAddress; set => this.RaiseAndSetIfChanged(ref groupAddress, value); }

    public override Group SelectedGroup => selectedGroupHelper?.Value;

    public override string ToolTip => toolTiptext?.Value;

    public override bool EditButtonIsEnabled =>
        editButtonIsEnabledHelper?.Value ?? false;

    /// <summary>
    /// Visibility follows the same 0–254 rule as enablement.
    /// </summary>
    public override bool EditButtonIsVisible => editButtonIsEnabledHelper?.Value ?? false;

    public override bool AddButtonIsVisible => true;

    public bool IsInitialising { get; internal set; }

    /// <summary>
    /// A value created with new gets LoadGroupsIfNotLoadedByOwner true from the constructor, but
    /// default(ApplicationGroupConfig) leaves it false.
    /// </summary>
    public readonly record struct ApplicationGroupConfig
    {
        public ApplicationGroupConfig()
        {
            LoadGroupsIfNotLoadedByOwner = true;
        }

        public bool LoadGroupsIfNotLoadedByOwner { get; init; }
    }
}
