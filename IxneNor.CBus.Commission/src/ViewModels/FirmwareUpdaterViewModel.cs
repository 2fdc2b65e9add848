using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;

using System.Threading;

using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;
namespace IxneNor.CBus.Commission.ViewModels
{
    public class FirmwareUpdaterViewModel : BaseViewModel
    {

        private bool canrunupgrade;
        private int devicecount;
        private readonly IDialogService dialogservice;
        private bool disconnectdevices;
        private bool havenonnormaloperatingmodesconnected;
        private bool infochannelbank;
        private readonly IFirmwareService firmwareservice;
        private readonly ISchedulerService schedulerservice;
        private bool isrefreshing;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdaterViewModel"/> class.
        /// </summary>
        /// <param name="firmware">The firmware.</param>
        /// <param name="dialog">The dialog.</param>
        /// <param name="scheduler">The scheduler.</param>
        public FirmwareUpdaterViewModel(IFirmwareService firmware = null, IDialogService dialog = null, ISchedulerService scheduler = null)
        {
            // An explicit argument takes precedence, and a null argument falls back to the Splat
            // locator.
            dialogservice = dialog ?? Locator.Current.GetService<IDialogService>();
            firmwareservice = firmware ?? Locator.Current.GetService<IFirmwareService>();
            schedulerservice = scheduler ?? Locator.Current.GetService<ISchedulerService>();

            #region Device Caches
            // The bound collection is only changed on the dispatcher, so UI bindings see changes
            // on the UI thread. The subscription is discarded and lives as long as the service
            // cache.
            _ = firmwareservice.Devices
                               .Connect()
                               .ObserveOn(schedulerservice.Dispatcher)
                               .Bind(Devices)
                               .Subscribe();

            // This count comes from the service cache, not from the bound Devices collection.
            _ = firmwareservice.Devices
                               .CountChanged
                               .ObserveOn(schedulerservice.Dispatcher)
                               .Subscribe(count => DeviceCount = count);
            #endregion

            #region Observables
            // IsBusy is derived in UpdateCanUpgrade, so refresh stays disabled while any device is
            // executing.
            IObservable<bool> canrefreshdevices = this.WhenAnyValue(x => x.IsRefreshing, x => x.IsBusy, (refreshing, busy) => !refreshing && !busy);

            // Passing true also fires the initial value, so the check reruns once for each device
            // added, as well as on every selection change.
            _ = firmwareservice.Devices
                               .Connect()
                               .WhenValueChanged(device => device.IsSelected, true)
                               .ObserveOn(schedulerservice.Dispatcher)
                               .Subscribe(_ => UpdateCanUpgrade());

            // This keeps IsBusy and CanRunUpgrade current while a device executes, which also
            // gates RefreshDevices.
            _ = firmwareservice.Devices
                               .Connect()
                               .WhenValueChanged(device => device.IsExecuting, true)
                               .ObserveOn(schedulerservice.Dispatcher)
                               .Subscribe(_ => UpdateCanUpgrade());

            // A running refresh disables the upgrade, and the check reruns when the refresh ends.
            _ = this.WhenAnyValue(x => x.IsRefreshing)
                    .Subscribe(refreshing => UpdateCanUpgrade());

            // All upgrade conditions are folded into CanRunUpgrade, and the command reads only
            // that value.
            IObservable<bool> canupgradedevices = this.WhenAnyValue(x => x.CanRunUpgrade);
            #endregion

            #region Commands
            RefreshDevices = ReactiveCommand.CreateFromTask(RefreshDevicesAsync, canrefreshdevices);
            UpgradeDevices = ReactiveCommand.CreateFromTask(UpgradeDevicesAsync, canupgradedevices);
            #endregion
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a value indicating whether this instance can run upgrade.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can run upgrade; otherwise, <c>false</c>.
        /// </value>
        private bool CanRunUpgrade
        {
            // The property is private but still raises change notifications, because WhenAnyValue
            // observes it.
            get => canrunupgrade;
            set => this.RaiseAndSetIfChanged(ref canrunupgrade, value);
        }

        /// <summary>
        /// Gets or sets the device count.
        /// </summary>
        /// <value>
        /// The device count.
        /// </value>
        public int DeviceCount
        {
            get => devicecount;
            set => this.RaiseAndSetIfChanged(ref devicecount, value);
        }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        public IObservableCollection<IUpgradableFirmwareDevice> Devices { get; } = new ObservableCollectionExtended<IUpgradableFirmwareDevice>();

        /// <summary>
        /// Gets or sets a value indicating whether [disconnect devices].
        /// </summary>
        /// <value>
        /// <c>true</c> if [disconnect devices]; otherwise, <c>false</c>.
        /// </value>
        public bool DisconnectDevices
        {
            get => disconnectdevices;
            set => this.RaiseAndSetIfChanged(ref disconnectdevices, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [have non normal operating modes connected].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [have non normal operating modes connected]; otherwise, <c>false</c>.
        /// </value>
        public bool HaveNonNormalOperatingModesConnected
        {
            get => havenonnormaloperatingmodesconnected;
            set => this.RaiseAndSetIfChanged(ref havenonnormaloperatingmodesconnected, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [information channel bank].
        /// </summary>
        /// <value>
        /// <c>true</c> if [information channel bank]; otherwise, <c>false</c>.
        /// </value>
        public bool InfoChannelBank
        {
            get => infochannelbank;
            set => this.RaiseAndSetIfChanged(ref infochannelbank, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is refreshing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is refreshing; otherwise, <c>false</c>.
        /// </value>
        public bool IsRefreshing
        {
            get => isrefreshing;
            set => this.RaiseAndSetIfChanged(ref isrefreshing, value);
        }

        /// <summary>
        /// Updates the can upgrade.
        /// </summary>
        private void UpdateCanUpgrade()
        {
            // IsBusy is recomputed from scratch on each call and never accumulates.
            IsBusy = Devices.Any(device => device.IsExecuting);
            // A bootloader device counts as non-normal whatever operating mode it reports.
            HaveNonNormalOperatingModesConnected = Devices.Any(device => (device is BootLoaderFirmwareDeviceViewModel || device.OperatingMode != FirmwareOperatingMode.Normal));

            // These counts cover every listed device, not only selected ones, so an unselected
            // duplicate still blocks the upgrade.
            var edltcount = Devices.Where(device => device is EdltFirmwareDeviceViewModel).Count();
            var dali2gatewaycount = Devices.Where(device => device is Dali2GatewayFirmwareDeviceViewModel).Count();
            var digitaldimmercount = Devices.Where(device => device is DigitalDimmerFirmwareDeviceViewModel).Count();
            var keyinputcount = Devices.Where(device => device is KeyInputFirmwareDeviceViewModel).Count();
            var relaycount = Devices.Where(device => device is RelayFirmwareDeviceViewModel).Count();

            Log.Debug($"{nameof(IsBusy)} = {IsBusy}");
            Log.Debug($"{nameof(HaveNonNormalOperatingModesConnected)} = {HaveNonNormalOperatingModesConnected}");
            Log.Debug($"{nameof(edltcount)} = {edltcount}");
            Log.Debug($"{nameof(dali2gatewaycount)} = {dali2gatewaycount}");
            Log.Debug($"{nameof(digitaldimmercount)} = {digitaldimmercount}");
            Log.Debug($"{nameof(keyinputcount)} = {keyinputcount}");
            Log.Debug($"{nameof(relaycount)} = {relaycount}");

            // Upgrade needs at least one selected device, at most one listed device of each kind,
            // nothing executing, no refresh running and every device in normal mode. For example,
            // two relays listed with one selected gives false.
            CanRunUpgrade = Devices.Any(x => x.IsSelected) && edltcount <= 1 && dali2gatewaycount <= 1 && digitaldimmercount <= 1 && keyinputcount <= 1 && relaycount <= 1 && !IsBusy && !IsRefreshing && !HaveNonNormalOperatingModesConnected;
            Log.Debug($"{nameof(CanRunUpgrade)} = {CanRunUpgrade}");

            /*
                Info Channel Bank is currently only supported on Digital Dimmer Configuration
            */
            InfoChannelBank = digitaldimmercount > 0;
            Log.Debug($"{nameof(InfoChannelBank)} = {InfoChannelBank}");
        }
        #endregion

        #region Commands
        /// <summary>
        /// Gets the refresh devices.
        /// </summary>
        /// <value>
        /// The refresh devices.
        /// </value>
        public ReactiveCommand<Unit, Unit> RefreshDevices { get; private set; }

        /// <summary>
        /// Refreshes the devices.
        /// </summary>
        /// <returns></returns>
        private async Task RefreshDevicesAsync()
        {
            // This is set before the null checks so the finally block also clears it on the early
            // returns.
            IsRefreshing = true;

            try
            {
                // On these early returns nothing is shown to the user; only a debug log is
                // written.
                if (firmwareservice == null)
                {
                    Log.Debug($"Service reference {nameof(firmwareservice)} is null");
                    return;
                }

                if (schedulerservice == null)
                {
                    Log.Debug($"Service reference {nameof(schedulerservice)} is null");
                    return;
                }

                // The refresh runs on the thread pool, off the dispatcher. The auto-select applies
                // only when the list holds exactly one device; with zero or several, selection is
                // left untouched.
                await Observable.Start(() => { firmwareservice.RefreshAttachedDevices(); if (firmwareservice.Devices.Count == 1) { Log.Info("Only 1 device connected to the system, selecting it by default"); firmwareservice.Devices.Items.First().IsSelected = true; } }, schedulerservice.ThreadPool);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The exception is logged and shown here, so the command completes normally and
                // does not fault.
                await dialogservice.ShowErrorDialogAsync(Common.Error, "Failed to refresh list of connected devices.");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Gets the upgrade devices.
        /// </summary>
        /// <value>
        /// The upgrade devices.
        /// </value>
        public ReactiveCommand<Unit, Unit> UpgradeDevices { get; private set; }

        /// <summary>
        /// Upgrades the devices asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task UpgradeDevicesAsync()
        {
            try
            {
                if (firmwareservice == null)
                {
                    Log.Debug($"{nameof(firmwareservice)} is null");
                    return;
                }

                if (schedulerservice == null)
                {
                    Log.Debug($"{nameof(schedulerservice)} is null");
                    return;
                }

                await firmwareservice.UpgradeSelectedDevicesAsync();

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // One message covers every failure, and it does not name which device failed.
                await dialogservice.ShowErrorDialogAsync(Common.Error, "Failed to upgrade one or more selected devices.");
            }
        }
        #endregion
    }
}
