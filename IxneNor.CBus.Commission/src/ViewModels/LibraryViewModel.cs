/*
 * A view model for a device library. It filters the catalog service's device cache through
 * search-text and criteria filters taken from its filter view model, wraps each match in a
 * CatalogDeviceModel, and binds the results to LibraryUnits on the dispatcher. Its commands add
 * the selected catalog device to the network whose address is given to the constructor. Which
 * commands can run depends on the selected device's UnitType and on IsMaxDeviceReached, which is
 * recounted through the device service after loading and after each add path. Subscriptions and
 * most commands go into one CompositeDisposable, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Models;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Windows;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class LibraryViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the catalog binding subscription and the Load, Add, HandleAddEvents and
        /// ShowMultipleWindow commands, so one Dispose call releases them together.
        /// </summary>
        private readonly CompositeDisposable disposables;
        /// <summary>
        /// Set at the end of Dispose so that a second call returns at once instead of disposing
        /// twice.
        /// </summary>
        private bool disposed;

        private IDialogService dialogservice;
        private ISchedulerService schedulerservice;
        private IDeviceService deviceservice;
        private IProjectService projectsservice;
        private ICatalogService catalogservice;

        /// <summary>
        /// Set once in the constructor and passed to every device service call, the add-multiple
        /// window and the new-network view model, so all adds target the same network.
        /// </summary>
        private int networkAddress;

        private LibraryFilterViewModel libraryFilterViewModel;
        /// <summary>
        /// Backs IsCriteriaFilterActive; the value comes from the FilterCriteria stream set up in
        /// the constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> iscriteriafilteractivehelper;
        private readonly ObservableAsPropertyHelper<bool> isfilteractivehelper;

        private CatalogDeviceModel selectedCatalogDevice = null;
        /// <summary>
        /// These flags are written as side effects of IsWiredBridgeDevice and
        /// IsWirelessBridgeDevice, not by the selection setter.
        /// </summary>
        private bool isWiredBridgeDeviceSelected;
        private bool isWirelessBridgeDeviceSelected;

        private bool isBridgeDeviceSelected;
        private bool isMaxDeviceReached = false;

        /// <summary>
        /// Filled only by the DynamicData Bind in the constructor; the 25 is the reset threshold,
        /// so a batch of more than 25 changes replaces the contents instead of applying each
        /// change.
        /// </summary>
        public IObservableCollection<CatalogDeviceModel> LibraryUnits { get; set; } = new ObservableCollectionExtended<CatalogDeviceModel>();

        /// <summary>
        /// Each service parameter left null is resolved from the Splat locator, so callers can
        /// inject some services and let the rest default.
        /// </summary>
        public LibraryViewModel(int networkaddress,
            IProjectService projectsvc = null,
            IDialogService dialogsvc = null,
            IDeviceService devicesvc = null,
            ICatalogService catalogsvc = null,
            ISchedulerService schedulersvc = null)
        {
            Log.Trace("Entered constructor (LibraryViewModel)");

            disposables = new CompositeDisposable();

            this.networkAddress = networkaddress;

            // Cache the services
            this.projectsservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            this.dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            this.deviceservice = devicesvc ?? Locator.Current.GetService<IDeviceService>();
            this.catalogservice = catalogsvc ?? Locator.Current.GetService<ICatalogService>();
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();

            libraryFilterViewModel = new LibraryFilterViewModel(dialogsvc, catalogsvc, schedulersvc);


            Load = ReactiveCommand.CreateFromTask(ExecuteLoadAsync).DisposeWith(disposables);
            // Passing true to WhenValueChanged emits the current search text at once, so a filter
            // exists before any typing; the 0.2 s throttle means typing "abc" quickly builds one
            // filter, 200 ms after the last key.
            var searchfilter = (from searchtext in this.WhenValueChanged(x => x.FilterViewModel.SearchText, true).Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                                select LibraryFilterViewModel.BuildFilter(searchtext));

            // Criteria changes are not throttled, so each change rebuilds the criteria filter
            // straight away.
            var criteriafilter = (from criteria in this.WhenValueChanged(x => x.FilterViewModel.FilterCriteria, true)
                                  select LibraryFilterViewModel.BuildCriteriaFilter(criteria));

            iscriteriafilteractivehelper = this.WhenAnyValue(x => x.FilterViewModel.FilterCriteria, (criteria => criteria.Count != 0))
                                             .ToProperty(this, x => x.IsCriteriaFilterActive);

            // The filter counts as active when at least one criterion is set or the search text is
            // non-empty; for example, no criteria and text "x" gives true.
            isfilteractivehelper = this.WhenAnyValue(x => x.FilterViewModel.FilterCriteria, x => x.FilterViewModel.SearchText,
                (criteria, searhtext) => criteria.Count != 0 || !string.IsNullOrEmpty(searhtext))
                                             .ToProperty(this, x => x.IsFilterActive);

            // The two filters are applied before Transform, so CatalogDeviceModel wrappers are
            // created only for matching units; ObserveOn moves the binding onto the dispatcher
            // before the UI-bound collection changes.
            catalogservice.ObservableDeviceCatalogCache
                       .Connect()
                       .Filter(searchfilter, true)
                       .Filter(criteriafilter, true)
                       .Transform(unit => new CatalogDeviceModel(unit)) // bind to library units
                       .ObserveOn(schedulerservice.Dispatcher)
                       .Bind(LibraryUnits, 25)
                       .Subscribe()
                       .DisposeWith(disposables);

            // Enables Add and ShowMultipleWindow only for a selected device that is neither a
            // BRIDGE nor a GATE type while the limit is not reached. These values are recomputed
            // when the selection or the limit flag changes. The type checks also update the bridge
            // selection flags.
            var isWithACDeviceSelected = this.WhenAnyValue(x => x.SelectedCatalogDevice, x => x.IsMaxDeviceReached,
                (x, maxReached) => x != null
                                  && !IsWiredBridgeDevice(x)
                                  && !IsWirelessBridgeDevice(x)
                                  && !maxReached);


            // True only for a selected device whose UnitType contains BRIDGE but not GATE, and
            // only while the limit is not reached; this enables AddNetworkBridge.
            var isWithBridgeDeviceSelected = this.WhenAnyValue(x => x.SelectedCatalogDevice, x => x.IsMaxDeviceReached,
                (x, maxReached) => x != null
                                  && IsWiredBridgeDevice(x)
                                  && !IsWirelessBridgeDevice(x)
                                  && !maxReached);

            // Leaves out only GATE devices, so HandleAddEvents stays enabled for both wired
            // bridges and ordinary devices.
            var isWithGateDeviceSelected = this.WhenAnyValue(x => x.SelectedCatalogDevice, x => x.IsMaxDeviceReached,
                (x, maxReached) => x != null
                                  && !IsWirelessBridgeDevice(x)
                                  && !maxReached);

            // Sets the initial limit flag from the current device count so the command guards
            // start out correct.
            UpdateMaxNumDeviceReachedStatus(false);
            this.Add = ReactiveCommand.CreateFromTask(ExecuteAddAsync, isWithACDeviceSelected).DisposeWith(disposables);
            this.HandleAddEvents = ReactiveCommand.CreateFromTask(ExecuteAddEventHandler, isWithGateDeviceSelected).DisposeWith(disposables);
            this.AddNetworkBridge = ReactiveCommand.CreateFromTask(ExecuteAddNetworkBridgeAsync, isWithBridgeDeviceSelected);
            this.ShowMultipleWindow = ReactiveCommand.CreateFromTask(ShowAddMultipleWindow, isWithACDeviceSelected).DisposeWith(disposables);
            Log.Trace("Exited constructor (LibraryViewModel)");
        }

        /// <summary>
        /// IsMaxDeviceReached is set to true synchronously before the count is awaited, so every
        /// guarded command stays disabled until the count comes back. After an add-multiple window
        /// the count comes from GetTotalDevicesCountAfterAdd, otherwise from GetTotalDevicesCount.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateMaxNumDeviceReachedStatus(bool isAfterAddMultiple)
        {
            IsMaxDeviceReached = true;
            if (isAfterAddMultiple)
            {
                var devicecount = await deviceservice.GetTotalDevicesCountAfterAdd(this.networkAddress);
                // The limit applies only above 254: a count of 255 sets the flag, while 254 clears
                // it and leaves the add commands enabled.
                if (devicecount > 254)
                    IsMaxDeviceReached = true;
                else
                    IsMaxDeviceReached = false;
            }
            else
            {
                var devicecount = await deviceservice.GetTotalDevicesCount(this.networkAddress);
                if (devicecount > 254)
                    IsMaxDeviceReached = true;
                else
                    IsMaxDeviceReached = false;
            }
        }

        public ReactiveCommand<Unit, Unit> Load { get; }
        public ReactiveCommand<Unit, Unit> Add { get; set; }
        public ReactiveCommand<Unit, Unit> HandleAddEvents { get; set; }
        public ReactiveCommand<Unit, Unit> AddNetworkBridge { get; set; }
        public ReactiveCommand<Unit, Unit> ShowMultipleWindow { get; set; }

        /// <summary>
        /// Each change re-runs the three selection streams in the constructor, which updates
        /// command availability and the bridge flags.
        /// </summary>
        public CatalogDeviceModel SelectedCatalogDevice
        {
            get => this.selectedCatalogDevice;
            set => this.RaiseAndSetIfChanged(ref this.selectedCatalogDevice, value);
        }

        public bool IsWiredBridgeDeviceSelected
        {
            get => this.isWiredBridgeDeviceSelected;
            set => this.RaiseAndSetIfChanged(ref this.isWiredBridgeDeviceSelected, value);
        }

        public bool IsWirelessBridgeDeviceSelected
        {
            get => this.isWirelessBridgeDeviceSelected;
            set => this.RaiseAndSetIfChanged(ref this.isWirelessBridgeDeviceSelected, value);
        }

        /// <summary>
        /// True when the last wired or wireless check matched; both helpers recompute it from the
        /// two other flags.
        /// </summary>
        public bool IsBridgeDeviceSelected
        {
            get => this.isBridgeDeviceSelected;
            set => this.RaiseAndSetIfChanged(ref this.isBridgeDeviceSelected, value);
        }

        public bool IsMaxDeviceReached
        {
            get => this.isMaxDeviceReached;
            set => this.RaiseAndSetIfChanged(ref this.isMaxDeviceReached, value);
        }

        public LibraryFilterViewModel FilterViewModel
        {
            get { return libraryFilterViewModel; }
        }

        public bool IsCriteriaFilterActive => iscriteriafilteractivehelper.Value;
        public bool IsFilterActive => isfilteractivehelper.Value;
        /// <summary>
        /// Loads the catalog only when the cache is missing or empty, so repeated Load calls do not
        /// reload it. The returned value is not used here, and LibraryUnits changes arrive only
        /// through the cache subscription.
        /// </summary>
        private async Task ExecuteLoadAsync()
        {
            try
            {
                if (catalogservice.ObservableDeviceCatalogCache == null || catalogservice.ObservableDeviceCatalogCache.Count == 0)
                {
                    var CBusCatalog = await catalogservice.LoadCBusCatalog();
                }
                // The limit flag is refreshed even when no load was needed, so each Load run
                // rechecks the count.
                UpdateMaxNumDeviceReachedStatus(false); 
            }
            catch (Exception ex)

            {
                Log.Error(ex, "LibraryViewModel: Failed to load CBus Catalog Units");
                // Any load failure is logged and shown as an error dialog; it is not rethrown to
                // the command.
                await dialogservice.ShowErrorDialogAsync(Common.Information ?? "", (ex.Message));
            }
        }


        /// <summary>
        /// Opens the add-multiple window through the DisplaySecondaryWindow interaction. The object
        /// array is positional, so its order decides what the handler receives.
        /// </summary>
        private async Task ShowAddMultipleWindow()
        {
            Log.Trace("Entered ShowAddMultipleWindow");
            try
            {
                if (SelectedCatalogDevice == null)
                {
                    throw new Exception(Language.Library.Error_SelectDeviceEmpty);
                }
               var args = new SecondaryWindowArgs(SecondaryWindow.AddMultipleDevice, new object[] { selectedCatalogDevice, catalogservice.ObservableDeviceCatalogCache,
                                                     dialogservice, deviceservice, schedulerservice,this.networkAddress });

                   await Interactions.DisplaySecondaryWindow.Handle(args);
            }




            catch (Exception ex)

            {
                Log.Error(ex, "LibraryViewModel: Failed to load AddMultipleWindow");
                await dialogservice.ShowErrorDialogAsync(Common.Information ?? "", (ex.Message));
            }

            // Runs after the try/catch, so the count is refreshed with the after-add variant even
            // when the window failed or was never shown.
            this.UpdateMaxNumDeviceReachedStatus(true);
        }
        /// <summary>
        /// Routes by device type: wired bridges open the new-network dialog, GATE devices do
        /// nothing, and every other device goes through ExecuteAddAsync. In that last case the
        /// limit is refreshed twice, once inside ExecuteAddAsync and once here.
        /// </summary>
        private async Task ExecuteAddEventHandler()
        {
            Log.Trace("Entered ExecuteAddEventHandler");
            try
            {
                CatalogDeviceModel catalogdevice = SelectedCatalogDevice;
                if (catalogdevice == null)
                {
                    throw new Exception(Language.Library.Error_SelectDeviceEmpty);
                }

                if (IsWiredBridgeDevice(catalogdevice))
                {
                    await ExecuteAddNetworkBridgeAsync();
                }
                else if (!IsWirelessBridgeDevice(catalogdevice))
                {
                    await ExecuteAddAsync();
                }

            }
            catch (Exception ex)

            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", (ex.Message));
            }
            Log.Trace("Exited ExecuteAddEventHandler");
            //Update the max num of device.
            UpdateMaxNumDeviceReachedStatus(false);
        }

        /// <summary>
        /// Repeats the bridge routing, so Add gives the same result when called directly. Ordinary
        /// devices are added either as a NAC group or as a single cache entry.
        /// </summary>
        private async Task ExecuteAddAsync()
        {
            Log.Trace("Entered ExecuteAddAsync");
            try
            {
                CatalogDeviceModel catalogdevice = SelectedCatalogDevice;
                if (catalogdevice == null)
                {
                    throw new Exception(Language.Library.Error_SelectDeviceEmpty);
                }

                if (IsWiredBridgeDevice(catalogdevice))
                {
                    await ExecuteAddNetworkBridgeAsync();
                }
                else if (!IsWirelessBridgeDevice(catalogdevice))
                {
                    // The NACDevices check ignores case, but the loop below matches cache entries
                    // with plain Equals, which is ordinal and case-sensitive. All cache entries
                    // with exactly that catalog number go to AddNACDevices in one call.
                    if (PropertyEditor.Model.Devices.DeviceConstants.NACDevices.Contains(catalogdevice.CatalogNumber, StringComparer.OrdinalIgnoreCase))
                    {
                        var devices = new List<CatalogDevice>();
                        foreach (var it in catalogservice.ObservableDeviceCatalogCache.Items)
                        {
                            if (it.CatalogNumber.Equals(catalogdevice.CatalogNumber))
                            {
                                devices.Add(it);
                            }
                        }
                        await deviceservice.AddNACDevices(this.networkAddress, devices);
                    }
                    else
                    {
                        // A single device is looked up by Identifier in the cache; when it is
                        // absent, the return skips the closing trace and the limit refresh at the
                        // end of this method.
                        var device = catalogservice.ObservableDeviceCatalogCache.Lookup(catalogdevice.Identifier);
                        if (device.HasValue)
                        {
                            await deviceservice.AddDevice(this.networkAddress, device.Value);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)

            {
                Log.Error(ex);
                // Errors from either add path are logged and shown under the Add caption, then
                // execution goes on to the limit refresh.
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", (ex.Message));
            }
            Log.Trace("Exited ExecuteAddAsync");
            //Update the max num of device.
            UpdateMaxNumDeviceReachedStatus(false);
        }

        /// <summary>
        /// Writes IsWiredBridgeDeviceSelected and IsBridgeDeviceSelected as side effects. The
        /// &amp;&amp; chains in the constructor short-circuit, so some checks are skipped, and the
        /// flags then keep the value from the last test that did run.
        /// </summary>
        private bool IsWiredBridgeDevice(CatalogDeviceModel catalogDevice)
        {
            this.IsWiredBridgeDeviceSelected = catalogDevice.UnitType.Contains("BRIDGE", StringComparison.OrdinalIgnoreCase);
            IsBridgeDeviceSelected = IsWiredBridgeDeviceSelected || IsWirelessBridgeDeviceSelected;
            return IsWiredBridgeDeviceSelected;
        }

        /// <summary>
        /// Same pattern for GATE unit types, writing IsWirelessBridgeDeviceSelected and recomputing
        /// the combined bridge flag.
        /// </summary>
        private bool IsWirelessBridgeDevice(CatalogDeviceModel catalogDevice)
        {
            this.IsWirelessBridgeDeviceSelected = catalogDevice.UnitType.Contains("GATE", StringComparison.OrdinalIgnoreCase);
            IsBridgeDeviceSelected = IsWiredBridgeDeviceSelected || IsWirelessBridgeDeviceSelected;
            return IsWirelessBridgeDeviceSelected;
        }

        /// <summary>
        /// Unlike the other add paths, a missing selection shows the dialog directly and returns
        /// without refreshing the limit.
        /// </summary>
        private async Task ExecuteAddNetworkBridgeAsync()
        {
            CatalogDeviceModel catalogDevice = SelectedCatalogDevice;
            if (catalogDevice == null)
            {
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", (Language.Library.Error_SelectDeviceEmpty));
                return;
            }

            // The dialog is owned by the application's main window so that it stays on top of it
            // while modal.
            NewNetworkWindow networkWindow = new NewNetworkWindow
            {
                ViewModel = new NewNetworkViewModel(catalogDevice, this.networkAddress),
                Owner = Window.GetWindow(System.Windows.Application.Current.MainWindow),
            };

            // ShowDialog blocks until the window closes; its result is not used, and the count is
            // refreshed whatever the user chose.
            bool? result = networkWindow.ShowDialog();
            UpdateMaxNumDeviceReachedStatus(false);
        }

        /// <summary>
        /// Releases the shared disposables only when called from Dispose and not from a finalizer,
        /// and always passes the call on to the base class before marking this instance disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                disposables.Dispose();
            }
            base.Dispose(disposing);
            disposed = true;
        }

    }

}
