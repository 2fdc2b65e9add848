/*
 * Presents the DALI device catalog as a filterable list and adds the selected catalog device to a
 * DALI line identified by network, device and line numbers. The catalog service's cache passes
 * through a throttled search-text filter and a criteria filter, is wrapped in
 * DaliCatalogDeviceModel and bound to LibraryUnits on the dispatcher. Load fills the catalog if it
 * is empty and then queries the line's channel count. Add, HandleAddEvents and ShowMultipleWindow
 * add devices directly or through a secondary window, and each of them ends by re-querying that
 * count, which together with the selection gates all three commands.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;

using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.CGate.CommandApi;

namespace IxneNor.CBus.Commission.ViewModels;

public class DaliLibraryViewModel : BaseViewModel
{
    /// <summary>
    /// Owns the Load and add commands and the catalog binding subscription, so Dispose tears them
    /// down together.
    /// </summary>
    private readonly CompositeDisposable disposables;
    private bool disposed;
    private readonly IDialogService dialogservice;
    private readonly ISchedulerService schedulerservice;
    private readonly IDeviceService deviceservice;
    private readonly IProjectService projectsservice;
    private readonly ICatalogService catalogservice;
    /// <summary>
    /// Together with deviceAddress and linenumber, identifies the DALI line; the three values go
    /// unchanged to every device service call and to the add-multiple window.
    /// </summary>
    private readonly int networkAddress;
    private readonly int deviceAddress;
    private readonly int linenumber;
    private LibraryFilterViewModel libraryFilterViewModel;
    private readonly ObservableAsPropertyHelper<bool> iscriteriafilteractivehelper;
    private readonly ObservableAsPropertyHelper<bool> isfilteractivehelper;
    private DaliCatalogDeviceModel? selectedCatalogDevice = null;
    private bool isDeviceSelected;
    private bool isWirelessBridgeDeviceSelected;
    private bool isBridgeDeviceSelected;
    private bool isMaxChannelsReached = false;
    /// <summary>
    /// Pause in milliseconds that ExecuteLoadAsync inserts between loading the catalog and counting
    /// channels.
    /// </summary>
    const int DALI_SESSION_LOAD_DELAY_MS = 250;

    public IObservableCollection<DaliCatalogDeviceModel> LibraryUnits { get; set; } = new ObservableCollectionExtended<DaliCatalogDeviceModel>();

    public DaliLibraryViewModel(int networkaddress, int deviceaddr, int linenbr, IProjectService? projectsvc = null, IDialogService? dialogsvc = null, IDeviceService? devicesvc = null, ICatalogService? catalogsvc = null, ISchedulerService? schedulersvc = null)
    {
        Log.Trace("Entered constructor (DaliLibraryViewModel)");
        this.disposables = new CompositeDisposable();

        this.networkAddress = networkaddress;
        this.deviceAddress = deviceaddr;
        this.linenumber = linenbr;

        // Each service falls back to the Splat locator when the caller passes null.
        this.projectsservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
        this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        this.deviceservice = devicesvc ?? Splat.Locator.Current.GetService<IDeviceService>();
        this.catalogservice = catalogsvc ?? Splat.Locator.Current.GetService<ICatalogService>();
        this.schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();

        this.libraryFilterViewModel = new LibraryFilterViewModel(dialogsvc, catalogsvc, schedulersvc);
        this.Load = ReactiveCommand.CreateFromTask(this.ExecuteLoadAsync).DisposeWith(disposables);

        // Typing several characters quickly rebuilds the search filter once, 0.2 s after the last
        // change, on the dispatcher scheduler.
        var dynamicfilter = this
            .WhenValueChanged(x => x.FilterViewModel.SearchText).Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)
            .Select(DaliLibraryFilterViewModel.BuildFilter);

        var parameterfilter = this.WhenValueChanged(x => x.FilterViewModel.FilterCriteria)
            .Select(DaliLibraryFilterViewModel.BuildCriteriaFilter);

        this.iscriteriafilteractivehelper = this.WhenAnyValue(x => x.FilterViewModel.FilterCriteria, (criteria) => (criteria).Count == 0 ? false : true)
            .ToProperty(this, x => x.IsCriteriaFilterActive, scheduler: this.schedulerservice.Dispatcher);

        // Re-evaluated when either the criteria or the search text changes; the value is true
        // exactly when the search text is non-empty, so "" or null gives false.
        this.isfilteractivehelper = this.WhenAnyValue(x => x.FilterViewModel.FilterCriteria, x => x.FilterViewModel.SearchText, (criteria, searhtext) => !String.IsNullOrEmpty(searhtext) ? true : false)
            .ToProperty(this, x => x.IsFilterActive, scheduler: this.schedulerservice.Dispatcher);

        // Each cache change passes both filters, is wrapped in a new DaliCatalogDeviceModel and is
        // applied to LibraryUnits on the dispatcher; with a reset threshold of 25, a change set
        // larger than 25 items resets the collection instead of raising one notification per item.
        this.catalogservice.ObservableDALIDeviceCatalogCache.Connect()
            .Filter(dynamicfilter)
            .Filter(parameterfilter)
            .Transform(unit => new DaliCatalogDeviceModel(unit))
            .ObserveOn(schedulerservice.Dispatcher)
            .Bind(LibraryUnits,25)
            .Subscribe()
            .DisposeWith(disposables);

        this.WhenValueChanged(x => x.SelectedCatalogDevice).Subscribe(x => IsDeviceSelected = x is DaliCatalogDeviceModel);

        // The add commands are re-evaluated whenever the selection or the max-channels flag changes.
        var canAdd = this.WhenAnyValue(x => x.SelectedCatalogDevice, x => x.IsMaxChannelsReached, (device, maxReached) => device is DaliCatalogDeviceModel && !maxReached);
        // Set after canAdd is built, so every add command starts disabled until
        // UpdateMaxNumChannelsReachedStatus has counted the line's channels.
        IsMaxChannelsReached = true;
        this.Add = ReactiveCommand.CreateFromTask(this.ExecuteAddAsync, canAdd).DisposeWith(disposables);
        this.HandleAddEvents = ReactiveCommand.CreateFromTask(this.ExecuteAddEventHandler, canAdd).DisposeWith(disposables);
        this.ShowMultipleWindow = ReactiveCommand.CreateFromTask(this.ShowAddMultipleWindow, canAdd).DisposeWith(disposables);
        Log.Trace("Exited constructor (DaliLibraryViewModel)");
    }

    async Task UpdateMaxNumChannelsReachedStatus(bool IsAfterAddMultiple)
    {
        Log.Trace("Entered (UpdateMaxNumChannelsReachedStatus)");
        // Raised before the await so the add commands stay disabled while the count is in flight;
        // if the query throws, the flag stays true and adding remains blocked.
        IsMaxChannelsReached = true;
        var channelscount = await deviceservice.GetTotalDaliChannelsCount(networkAddress, deviceAddress, linenumber);
        // A count of 63 leaves adding enabled; 64 or more sets the flag and, through canAdd,
        // disables all three add commands.
        IsMaxChannelsReached = channelscount > 63;
        Log.Trace("Exited (UpdateMaxNumChannelsReachedStatus)");
    }

    public ReactiveCommand<Unit, Unit> Load { get; }
    public ReactiveCommand<Unit, Unit> Add { get; set; }
    public ReactiveCommand<Unit, Unit> HandleAddEvents { get; set; }
    public ReactiveCommand<Unit, Unit> ShowMultipleWindow { get; set; }
    public DaliCatalogDeviceModel? SelectedCatalogDevice { get => selectedCatalogDevice; set => this.RaiseAndSetIfChanged(ref selectedCatalogDevice, value); }
    public bool IsDeviceSelected { get => isDeviceSelected; set => this.RaiseAndSetIfChanged(ref isDeviceSelected, value); }
    public bool IsMaxChannelsReached { get => isMaxChannelsReached; set => this.RaiseAndSetIfChanged(ref isMaxChannelsReached, value); }
    public LibraryFilterViewModel FilterViewModel => libraryFilterViewModel;
    public bool IsCriteriaFilterActive => this.iscriteriafilteractivehelper.Value;
    public bool IsFilterActive => this.isfilteractivehelper.Value;

    /// <summary>
    /// Loads the catalog only when the cache is absent or empty, so repeated Load calls reuse a
    /// filled catalog. A load failure is shown in a dialog but does not stop the channel count
    /// step.
    /// </summary>
    private async Task ExecuteLoadAsync()
    {
        try
        {
            if (this.catalogservice.ObservableDALIDeviceCatalogCache == null || this.catalogservice.ObservableDALIDeviceCatalogCache.Count == 0)
            {
                await this.catalogservice.LoadDALICatalog();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "LibraryViewModel: Failed to load DALI Catalog Units");
            await this.dialogservice.ShowErrorDialogAsync(Language.Common.Information ?? "", ex.Message);
        }

        try
        {
             // A CommandException from the count is only logged and leaves IsMaxChannelsReached
             // true; other exception types propagate out of the Load command.
             await Core.Classes.TaskUtilities.Delay(DALI_SESSION_LOAD_DELAY_MS, schedulerservice.Immediate);
            await UpdateMaxNumChannelsReachedStatus(false);
        }
        catch(CommandException exc)
        {
            this.Log.Info(exc, "LibraryViewModel: failed to update channel count UpdateMaxNumChannelsReachedStatus" );
        }
    }

    /// <summary>
    /// Opens the add-multiple window through the DisplaySecondaryWindow interaction, passing the
    /// selected device, the whole catalog cache, the services and the line's three addresses.
    /// Errors, including a missing selection, are shown in a dialog, and the channel count is
    /// refreshed afterwards in either case.
    /// </summary>
    async Task ShowAddMultipleWindow()
    {
        Log.Trace("Entered ShowAddMultipleWindow");
        try
        {
            if(this.SelectedCatalogDevice == null)
                throw new Exception(Language.Library.Error_SelectDeviceEmpty);
            var args = new SecondaryWindowArgs(SecondaryWindow.AddMultipleDaliDevices,
                this.selectedCatalogDevice,
                this.catalogservice.ObservableDALIDeviceCatalogCache,
                this.dialogservice,
                this.deviceservice,
                this.schedulerservice,
                this.networkAddress,
                this.deviceAddress,
                this.linenumber);

            await Interactions.DisplaySecondaryWindow.Handle(args);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "DaliLibraryViewModel: Failed to load AddMultipleWindow");
            await this.dialogservice.ShowErrorDialogAsync(Language.Common.Information ?? "", ex.Message);
        }
        await UpdateMaxNumChannelsReachedStatus(true);
    }

    /// <summary>
    /// ExecuteAddAsync catches its own add errors and refreshes the count itself, so this catch
    /// reports the missing-selection case or exceptions escaping that method's own count refresh or
    /// dialog; the count is then queried a second time.
    /// </summary>
    private async Task ExecuteAddEventHandler()
    {
        Log.Trace("Entered ExecuteAddEventHandler");
        try
        {
            if (this.SelectedCatalogDevice == null)
            {
                throw new Exception(Language.Library.Error_SelectDeviceEmpty);
            }
            await this.ExecuteAddAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            await this.dialogservice.ShowErrorDialogAsync(Language.Common.Add ?? "", ex.Message);
        }
        Log.Trace("Exited ExecuteAddEventHandler");
        await UpdateMaxNumChannelsReachedStatus(false);
    }

    /// <summary>
    /// Adds the selected catalog device to the line by its NameKey and ChannelsFeatureTypes; any
    /// failure is logged and shown in a dialog titled with the Add text.
    /// </summary>
    private async Task ExecuteAddAsync()
    {
        Log.Trace("Entered ExecuteAddAsync");
        try
        {
            // The pattern copies the selection into a non-null local, so the add uses the device
            // selected now even if SelectedCatalogDevice changes during the await.
            if (this.SelectedCatalogDevice is not { } catalogdevice)
            {
                throw new Exception(Language.Library.Error_SelectDeviceEmpty);
            }
            await deviceservice.AddDaliDevice(networkAddress, deviceAddress, linenumber, catalogdevice.NameKey, catalogdevice.ChannelsFeatureTypes);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            await this.dialogservice.ShowErrorDialogAsync(Language.Common.Add ?? "", ex.Message);
        }
        Log.Trace("Exited ExecuteAddAsync");
        // Runs whether or not the add succeeded, and can disable the add commands when this device
        // brings the line to 64 channels or more.
        await UpdateMaxNumChannelsReachedStatus(false);
    }

    /// <summary>
    /// The disposed flag makes later calls return at once, and only a disposing call releases the
    /// commands and the catalog subscription.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.disposables.Dispose();
        }

        // Call base class implementation.
        base.Dispose(disposing);
        this.disposed = true;
    }
}
