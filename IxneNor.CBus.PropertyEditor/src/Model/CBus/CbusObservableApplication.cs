/*
 * Exposes the applications of whichever network the observable currently emits as a bound,
 * read-only collection, and tracks one selected application address. The constructor can start a
 * background load when a network arrives with an empty application cache. It then builds the
 * collection either from a caller-supplied change-set stream or from that network's cache, passed
 * through the configured Filter and Sort. ViewActivated ties the network address, tooltip and
 * edit-button state to the view's lifetime, and these properties fall back to defaults until it
 * runs. The selected name is looked up again from the collection whenever the address or the
 * collection changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;

#pragma warning disable S1075 // URIs should not be hardcoded
namespace IxneNor.CBus.PropertyEditor.Model.CBus;
#pragma warning restore S1075 // URIs should not be hardcoded

public class CbusObservableApplication : BaseApplicationVM, IIndexedDisplayNameSupported
{
    private readonly ApplicationConfig _config;
    private readonly bool _editButtonIsVisible;
    private readonly bool _addButtonIsVisible;
    private readonly bool _onlyLightingRangeApplication;
    private readonly IObservable<Network?> _networkObservable;
    private ObservableAsPropertyHelper<int>? _networkAddress;
    private ObservableAsPropertyHelper<string?>? _toolTip;
    private ObservableAsPropertyHelper<bool>? _editButtonIsEnabled;
    private ObservableAsPropertyHelper<string?>? selectedApplicationNameHelper;
    /// <summary>
    /// Starts at 0xFF, which the edit check (0 to 0xFE only) rejects, so editing stays disabled
    /// until a real address is selected.
    /// </summary>
    private int _applicationAddress = 0xFF;
    private readonly ReadOnlyObservableCollection<Application> _applicationCollection;

    public CbusObservableApplication(
        IObservable<Network?> networkObservable,
        IObservable<IChangeSet<Application, int>>? applicationOptionsObservable = null,
        ApplicationConfig? config = null,
        ApplicationServices? services = null)
        : base(services)
    {
        Log.Trace("Entered CbusObservableApplication");
        _networkObservable = networkObservable!;

        // The parameterless config turns on loading and both buttons and turns off the
        // lighting-only flag; Filter and Sort are left unset.
        _config = config ?? new ApplicationConfig();

        _editButtonIsVisible = _config.EditButtonIsVisible;
        _addButtonIsVisible = _config.AddButtonIsVisible;
        _onlyLightingRangeApplication = _config.OnlyLightingRangeApplication;


        if (_config.LoadApplicationsIfNotLoadedByOwner)
        {
            Log.Trace("Entered LoadApplicationsIfNotLoadedByOwner");
            // Loading is keyed on the network address, so a network that emits again with the same
            // address does not trigger a second load; it also only runs for networks whose
            // application cache is still empty.
            _networkObservable
                .ObserveOn(_schedulerService.ThreadPool.DisableOptimizations(typeof(ISchedulerLongRunning)))
                .DistinctUntilChanged(k => k?.Address)
                .Where(x => x.ObservableApplicationsCache.Count == 0)
                .Subscribe(async x =>
                {
                    // Nothing awaits this async handler, so errors are caught and logged here
                    // rather than escaping the subscription callback.
                    try
                    {
                        await _networkService.LoadApplicationsForNetworkAsync(x);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                })
                .DisposeWith(_modelDisposable);
        }

        //Allow custom filtering and sorting.
        //But apply manners default if no argument is provided
        var appUpdate = applicationOptionsObservable ??
                   _networkObservable
                       .DistinctUntilChanged(k => k?.Address)
                       .Select(network => network.ObservableApplicationsCache)
                       .Switch()
                       .InvokeIfNotNull(_config.Filter)
                       .InvokeIfNotNull(_config.Sort);

        // The name is read from this collection, so it is re-raised on every change; a selected
        // address may only find its item after the applications finish loading.
        appUpdate.DynamicSortBind(out _applicationCollection)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(SelectedApplicationName));
            })
            .DisposeWith(_modelDisposable);


        Log.Trace("Exited CbusObservableApplication");
    }

    protected override void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);

        // Like the other helpers here, it is created only on activation and disposed with the
        // view, and it publishes on the dispatcher.
        _networkAddress = _networkObservable
            .Select(x => x.Address)
            .ToProperty(this, x => x.NetworkAddress,
                scheduler: _schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);


        // For example, an address of 5 gives the tooltip " 5 ".
        _toolTip = this.WhenAnyValue(x => x.SelectedApplicationAddress)
            .Select<int, string?>(x => $" {x} ")
            .ToProperty(this, x => x.ToolTip,
                scheduler: _schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);


        // Editing needs four things: an address from 0 to 0xFE, an address that is not a reserved
        // or restricted key, a non-empty name, and an application that the network service can
        // find. For example, an unnamed address or 0xFF leaves the button disabled.
        _editButtonIsEnabled = this
            .WhenAnyValue(
                x => x.SelectedApplicationAddress,
                x => x.SelectedApplicationName,
                x => x.NetworkAddress,
                (selectedappaddress, selectedappname, networkaddress) =>
                    selectedappaddress is >= 0 and < 0xff
                    && !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES
                        .ContainsKey(selectedappaddress)
                    && !string.IsNullOrEmpty(selectedappname)
                    && IsApplicationAvailableAtSelectedAddress(networkaddress, selectedappaddress)
            )
            .ToProperty(this, x => x.EditButtonIsEnabled,
                scheduler: _schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);

        Log.Trace("Exited ViewActivated");
    }

    /// <summary>
    /// Reads 0 before the view activates, when the helper does not exist yet.
    /// </summary>
    public override int NetworkAddress => _networkAddress?.Value ?? 0;

    public override int SelectedApplicationAddress
    {
        get => _applicationAddress;
        set
        {
            // SelectedApplicationName is computed from this address, so its change is raised as
            // well even though it has no backing field.
            this.RaiseAndSetIfChanged(ref _applicationAddress, value);
            //We use this reflow of change hoping
            //That takes care of fetching the correct name for the field
            this.RaisePropertyChanged(nameof(SelectedApplicationName));
        }
    }

    public override string? ToolTip => _toolTip?.Value;

    /// <summary>
    /// Defaults to false before activation.
    /// </summary>
    public override bool EditButtonIsEnabled => _editButtonIsEnabled?.Value ?? false;

    public override bool EditButtonIsVisible => _editButtonIsVisible;

    public override bool AddButtonIsVisible => _addButtonIsVisible;

    public override ReadOnlyObservableCollection<Application>? ApplicationItemsSource =>
        _applicationCollection;

    /// <summary>
    /// Null when the collection is absent or when no item has the selected address.
    /// </summary>
    public string? SelectedApplicationName =>
        ApplicationItemsSource?
            .FirstOrDefault(x => x.Address == SelectedApplicationAddress)?.Name;

    public override bool OnlyLightingRangeApplicationSupported => _onlyLightingRangeApplication;

    /// <summary>
    /// The lookup uses the network service rather than the bound collection, so a filtered-out
    /// application can still count as available.
    /// </summary>
    private bool IsApplicationAvailableAtSelectedAddress(int networkaddress, int applicationaddress)
    {
        var app = _networkService.LookupApplication(networkaddress, applicationaddress);

        return app is not null;
    }

    /// <summary>
    /// The explicit parameterless constructor makes the property initializers run on new
    /// ApplicationConfig(); a default(ApplicationConfig) would instead have every flag false.
    /// </summary>
    public record struct ApplicationConfig
    {
        public ApplicationConfig()
        {
        }

        public Func<IObservable<IChangeSet<Application, int>>,
                IObservable<IChangeSet<Application, int>>>
            Filter
        {
            get;
            set;
        }

        public Func<IObservable<IChangeSet<Application, int>>,
                IObservable<ISortedChangeSet<Application, int>>>
            Sort
        {
            get;
            set;
        }

        public bool LoadApplicationsIfNotLoadedByOwner { get; set; } = true;

        public bool EditButtonIsVisible { get; set; } = true;

        public bool AddButtonIsVisible { get; set; } = true;

        public bool OnlyLightingRangeApplication { get; set; } = false;

        /// <summary>
        /// A ready-made Sort value that orders applications by Name, ascending.
        /// </summary>
        public static IObservable<ISortedChangeSet<Application, int>> SortNameAsc(
            IObservable<IChangeSet<Application, int>> o) =>
            o.Sort
            (
                SortExpressionComparer<Application>.Ascending(x => x.Name)
            );
    }
}
