/*
 * Drives the dialog that moves a C-Bus unit to a new unit address on one network, starting either
 * from a live network device or from a project device. Available addresses come from the live
 * network, from the project, or from both (their intersection) when MatchDevice is on. They are
 * reloaded whenever MatchDevice is set and when the view activates. Running Readdress first moves
 * any device already at the target to a free address, then moves the selected unit and, when
 * matching, its counterpart on the other side. Each run ends by passing its success flag to the
 * callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ReaddressUnitViewModel : ValidatableViewModel
    {
        private int? selectedaddress;
        private bool? dialogresult;
        private IDeviceService deviceservice;
        private IDialogService dialogservice;
        private IEnumerable<int> availableaddresses;
        /// <summary>
        /// Only one of this field and selectedProjectDevice is set, depending on which public
        /// constructor ran; ExecuteReaddress reads the one that matches isnetworkdevice.
        /// </summary>
        private CBusNetworkDeviceRowModel selectedNetworkDevice;
        private Action<bool> readdresscompletedcallback;
        private bool isnetworkdevice;
        private ILiveNetworkService livenetworkservice;
        private CBusDeviceRowModel selectedProjectDevice;
        private bool matchdevice;
        private bool ismatchdevicepossible;
        private IEnumerable<object> matcheddevices;
        private object selectedmatcheddevice;

        /// <summary>
        /// Logged when a Readdress run finds no SelectedAddress.
        /// </summary>
        private const string cannotreaddress = "Cannot readdress the unit due to incorrect address provided";

        /// <summary>
        /// CurrentAddress is the unit's address before the move and NetworkAddress is the network
        /// it sits on; both are plain properties set once by a constructor, with no change
        /// notification.
        /// </summary>
        public int CurrentAddress { get; set; }

        public int NetworkAddress { get; set; }

        /// <summary>
        /// Candidate target addresses; UpdateAvailableAddress replaces the whole list and also
        /// preselects its first entry.
        /// </summary>
        public IEnumerable<int> AvailableAddress
        {
            get { return availableaddresses; }
            set { this.RaiseAndSetIfChanged(ref availableaddresses, value); }
        }

        /// <summary>
        /// Null disables Readdress; ExecuteReaddressToMatchedDevice overwrites it with the matched
        /// device's address before running.
        /// </summary>
        public int? SelectedAddress
        {
            get { return selectedaddress; }
            set { this.RaiseAndSetIfChanged(ref selectedaddress, value); }
        }

        /// <summary>
        /// Set to true as soon as a Readdress run starts, before the conflict prompt.
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogresult; }
            set { this.RaiseAndSetIfChanged(ref dialogresult, value); }
        }

        /// <summary>
        /// Readdress command
        /// </summary>
        public ReactiveCommand<Unit, Unit> Readdress { get; }

        /// <summary>
        /// Enabled only while SelectedMatchedDevice is non-null; it takes that device's address as
        /// the target and then runs the same steps as Readdress.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ReaddressToMatchedDevice { get; }

        public bool MatchDevice
        {
            get { return matchdevice; }
            // The address list is reloaded on every assignment, including one that leaves the
            // value unchanged, because the reload call sits outside RaiseAndSetIfChanged.
            set
            {
                this.RaiseAndSetIfChanged(ref matchdevice, value);

                UpdateAvailableAddress();
            }
        }

        /// <summary>
        /// False when the selected device has no counterpart on the other side, and after a
        /// matched-device list has been supplied.
        /// </summary>
        public bool IsMatchDevicePossible
        {
            get { return ismatchdevicepossible; }
            set { this.RaiseAndSetIfChanged(ref ismatchdevicepossible, value); }
        }

        public bool IsNetworkDevice
        {
            get { return isnetworkdevice; }
            set { this.RaiseAndSetIfChanged(ref isnetworkdevice, value); }
        }

        /// <summary>
        /// Holds CBusDeviceRowModel or CBusNetworkDeviceRowModel items; items of any other type are
        /// ignored when readdressing to a match.
        /// </summary>
        public IEnumerable<object> MatchedDevices
        {
            get { return matcheddevices; }
            set { this.RaiseAndSetIfChanged(ref matcheddevices, value); }
        }

        public object SelectedMatchedDevice
        {
            get { return selectedmatcheddevice; }
            set { this.RaiseAndSetIfChanged(ref selectedmatcheddevice, value); }
        }

        /// <summary>
        /// Shared setup for both public constructors. It builds the two commands with their enable
        /// conditions and resolves the services from Splat's Locator. This runs before the public
        /// constructor body sets MatchDevice, which triggers an address load, so the services are
        /// already in place.
        /// </summary>
        private ReaddressUnitViewModel()
        {
            // Valid device address must be entered to enable execute
            var addressValid = this.WhenAnyValue(x => x.SelectedAddress)
                .Select(s => s.HasValue);

            var deviceValid = this.WhenAnyValue(x => x.SelectedMatchedDevice)
                .Select(s => s != null);

            this.Readdress = ReactiveCommand.CreateFromTask(ExecuteReaddress, addressValid);
            this.ReaddressToMatchedDevice = ReactiveCommand.CreateFromTask(ExecuteReaddressToMatchedDevice, deviceValid);

            livenetworkservice = Locator.Current.GetService<ILiveNetworkService>();
            deviceservice = Locator.Current.GetService<IDeviceService>();
            dialogservice = Locator.Current.GetService<IDialogService>();

            // Each activation of the view reloads the address list.
            this.WhenActivated(d => ViewModelActivated(d));
        }

        /// <summary>
        /// Starts from a live network device. Matching is allowed, and switched on, only when
        /// ExistsInProject equals Networks.DeviceExists_Yes ignoring case; assigning MatchDevice
        /// also starts an address load.
        /// </summary>
        public ReaddressUnitViewModel(int networkaddress, CBusNetworkDeviceRowModel selectedNetworkDevice, Action<bool> readdresscompletedcallback) : this()
        {
            NetworkAddress = networkaddress;
            CurrentAddress = selectedNetworkDevice.Address;
            this.selectedNetworkDevice = selectedNetworkDevice;
            this.readdresscompletedcallback = readdresscompletedcallback;
            IsNetworkDevice = true;

            this.MatchDevice = this.IsMatchDevicePossible = (selectedNetworkDevice.ExistsInProject.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Starts from a project device, whose nullable Address must have a value here. Matching
        /// depends on ExistsOnNetwork.
        /// </summary>
        public ReaddressUnitViewModel(int networkaddress, CBusDeviceRowModel selectedProjectDevice, Action<bool> readdresscompletedcallback) : this()
        {
            NetworkAddress = networkaddress;
            CurrentAddress = selectedProjectDevice.Address.Value;
            this.readdresscompletedcallback = readdresscompletedcallback;
            this.isnetworkdevice = false;
            this.selectedProjectDevice = selectedProjectDevice;

            this.MatchDevice = this.IsMatchDevicePossible = (selectedProjectDevice.ExistsOnNetwork.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase));
        }

        private void ViewModelActivated(Action<IDisposable> disposables)
        {
            UpdateAvailableAddress();
        }

        /// <summary>
        /// Copies the address of the chosen matched device into SelectedAddress and runs
        /// ExecuteReaddress. That address may already be in use, in which case the conflict branch
        /// there prompts the user.
        /// </summary>
        private async Task ExecuteReaddressToMatchedDevice()
        {
            if (SelectedMatchedDevice != null)
            {
                switch (SelectedMatchedDevice)
                {
                    // A project device's Address is nullable; a null here reaches ExecuteReaddress
                    // as no selection, which logs an error and reports false.
                    case CBusDeviceRowModel projectdevice:
                        SelectedAddress = projectdevice.Address;
                        break;

                    case CBusNetworkDeviceRowModel networkdevice:
                        SelectedAddress = networkdevice.Address;
                        break;
                }

                await ExecuteReaddress();
            }
        }

        /// <summary>
        /// Performs one readdress and reports success through the callback. Example: moving network
        /// unit 12 to 20 while live unit 20 exists, and the user confirms. Unit 20 goes to the
        /// lowest free live address, then 12 moves to 20, then the project's unit 12 moves to 20 if
        /// MatchDevice is on.
        /// </summary>
        private async Task ExecuteReaddress()
        {
            var result = false;

            try
            {
                DialogResult = true;

                if (SelectedAddress.HasValue)
                {
                    var newaddress = SelectedAddress.Value;

                    if (isnetworkdevice)
                    {
                        // Check for the device address confliction and resolve issue
                        var livedevices = GetLiveDevices();

                        var duplicatedevice = livedevices.FirstOrDefault(x => x.Address == newaddress);

                        if (duplicatedevice != null)
                        {
                            // Asks for confirmation before the occupying device is moved out of
                            // the way.
                            var dlgresult = await dialogservice.ShowConfirmationDialogAsync(Networks.Readdress_MatchConflictCaption, string.Format(Networks.Readdress_MatchConflictMessageNetwork, newaddress, duplicatedevice.UnitType, duplicatedevice.UnitType), DialogButton.OKCancel);

                            // Answering No stops before anything is moved; the finally block still
                            // reports false.
                            if (dlgresult.Reason != DialogReason.Yes)
                            {
                                result = false; ;
                                return;
                            }

                            // Lowest free live address, because the scan runs upward from 0. When
                            // none is free, 255 is used, a value the 0–254 scan never returns.
                            var availableliveaddresses = GetAvailableLiveDeviceUnitAddresses();

                            var nextaddress = availableliveaddresses.Any() ? availableliveaddresses.First() : 255;

                            // The occupant is moved first so the target address is free before the
                            // selected unit moves there; the occupant's own UnitType decides the
                            // last flag.
                            await livenetworkservice.ReaddressNetworkDevice(NetworkAddress, duplicatedevice.Address, nextaddress, "SYS_DAL2".Equals(duplicatedevice.UnitType));
                        }

                        // The flag is true only for a unit type exactly equal to "SYS_DAL2",
                        // compared case-sensitively.
                        var isDali = "SYS_DAL2".Equals(selectedNetworkDevice.UnitType);

                        await livenetworkservice.ReaddressNetworkDevice(NetworkAddress, CurrentAddress, newaddress, isDali);

                        // With matching on, the project device at the same old address follows the
                        // live one to the new address.
                        if (MatchDevice)
                        {
                            await deviceservice.ReaddressProjectDevice(NetworkAddress, CurrentAddress, newaddress, isDali);
                        }
                    }
                    else
                    {
                        // Project devices on this network, fetched fresh for the conflict check.
                        var projectdevices = await deviceservice.GetDevicesAsync(NetworkAddress);

                        // Check for the device address confliction and resolve issue
                        var duplicatedevice = projectdevices.FirstOrDefault(x => x.Address == newaddress);

                        if (duplicatedevice != null)
                        {
                            var dlgresult = await dialogservice.ShowConfirmationDialogAsync(Networks.Readdress_MatchConflictCaption, string.Format(Networks.Readdress_MatchConflictMessageProject, newaddress, duplicatedevice.DeviceName, duplicatedevice.DeviceName), DialogButton.OKCancel);

                            if (dlgresult.Reason != DialogReason.Yes)
                            {
                                result = false; ;
                                return;
                            }

                            // First entry of the project's own free-address list, or 255 when that
                            // list is empty.
                            var availabledbaddresses = await deviceservice.GetListofAvailableUnitAddress(NetworkAddress);

                            var nextaddress = availabledbaddresses.Any() ? availabledbaddresses.First() : 255;

                            await deviceservice.ReaddressProjectDevice(NetworkAddress, duplicatedevice.Address, nextaddress, "SYS_DAL2".Equals(duplicatedevice.UnitType));                            
                        }

                        var isDali = "SYS_DAL2".Equals(selectedProjectDevice.UnitType);

                        // Move the selected item
                        await deviceservice.ReaddressProjectDevice(NetworkAddress, CurrentAddress, newaddress, isDali);

                        // The live device follows only after the project change succeeds; an
                        // exception in either call skips the remaining steps and reports false.
                        if (MatchDevice)
                        {
                            await livenetworkservice.ReaddressNetworkDevice(NetworkAddress, CurrentAddress, newaddress, isDali);
                        }
                    }

                    // Reached only when every awaited step completed without throwing.
                    result = true;
                }
                else
                {
                    Log.Error(cannotreaddress);

                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the services or the dialog ends up here. The message records
                // source and target as network/p/unit, and result stays false for the callback.
                Log.Error($"Readdress failed for unit from {NetworkAddress}/p/{CurrentAddress} to {NetworkAddress}/p/{SelectedAddress.Value} \r\n Error: {ex.Message}");

                result = false;
            }
            finally
            {
                // Runs on every path out of the try, including the cancelled-conflict returns, so
                // the callback fires once per run.
                CompleteRedressOperation(result);
            }
        }

        /// <summary>
        /// With a null callback this does nothing.
        /// </summary>
        public void CompleteRedressOperation(bool result)
        {
            readdresscompletedcallback?.Invoke(result);
        }

        /// <summary>
        /// This method is async void: callers do not wait for it, so AvailableAddress and
        /// SelectedAddress change after the calling setter or activation returns, and every failure
        /// must be caught here. Example with MatchDevice on: live free {3,5,7} and project free
        /// {5,7,9} give {5,7} and preselect 5. With it off, a network device gets {3,5,7}.
        /// </summary>
        private async void UpdateAvailableAddress()
        {
            try
            {
                // Empty when the live network service or the network lookup is null, which leaves
                // the intersection empty as well.
                var liveaddresses = GetAvailableLiveDeviceUnitAddresses();

                // Get Project devices
                var deviceaddresses = await deviceservice.GetListofAvailableUnitAddress(NetworkAddress);

                var availableaddresses = !MatchDevice
                    ? isnetworkdevice ? liveaddresses : deviceaddresses
                    : liveaddresses.Intersect(deviceaddresses);

                AvailableAddress = availableaddresses;
                // Selects the first candidate, or null when the list is empty, which disables
                // Readdress.
                SelectedAddress = AvailableAddress?.Cast<int?>().FirstOrDefault();

                if (!AvailableAddress.Any())
                {
                    Log.Error($"No available addresses found for the network {NetworkAddress}, Match: {MatchDevice}, IsNetwork: {isnetworkdevice}");
                }
            }
            catch (Exception ex)
            {
                // A failure in either fetch leaves the previous list and selection in place and
                // shows an error dialog.
                Log.Error($"Failed to retrieve list of available unit address {NetworkAddress} from CGate \r\n Error: {ex.Message}");

                await dialogservice.ShowErrorDialogAsync(Networks.Error_Load, string.Format(Networks.Error_Load_UnitAddresses, NetworkAddress));
            }
        }

        /// <summary>
        /// Scans unit addresses 0 to 254 and keeps, in ascending order, those that no live device
        /// on this network uses. It returns an empty list when the service or the network lookup is
        /// null. Each address rescans the whole device list.
        /// </summary>
        private List<int> GetAvailableLiveDeviceUnitAddresses()
        {
            var availableaddresses = new List<int>();

            if (livenetworkservice!=null)
            {
                var currentLiveNetwork = this.livenetworkservice.LookupLiveNetwork(NetworkAddress);

                for (int address = 0; address <= 254; address++)
                {
                    if (currentLiveNetwork != null && !currentLiveNetwork.LiveDevices.Items.Any(x => x.Address == address))
                    {
                        availableaddresses.Add(address);
                    }
                }

                if (!availableaddresses.Any())
                {
                    Log.Error($"No available network address found for the network {NetworkAddress}");
                }
            }

            return availableaddresses;
        }

        /// <summary>
        /// All live devices on this network, or an empty sequence when the network is not found.
        /// </summary>
        private IEnumerable<LiveDevice> GetLiveDevices()
        {
            var livenetwork = this.livenetworkservice.LookupLiveNetwork(NetworkAddress);

            if (livenetwork != null)
            {
                return livenetwork.LiveDevices.Items;
            }

            return Enumerable.Empty<LiveDevice>();
        }

        /// <summary>
        /// Supplies the candidates for ReaddressToMatchedDevice, turning null into an empty list.
        /// It also switches matching off and disables it; setting MatchDevice reloads the addresses
        /// from one side only.
        /// </summary>
        public void UpdateMatchedProjectDevices(IEnumerable<CBusDeviceRowModel> matchedProjectDevices)
        {
            MatchedDevices = matchedProjectDevices ?? new List<CBusDeviceRowModel>() ;
            MatchDevice = IsMatchDevicePossible = false;
        }

        /// <summary>
        /// Same as UpdateMatchedProjectDevices, but for live network device candidates.
        /// </summary>
        public void UpdateMatchedNetworkDevices(IEnumerable<CBusNetworkDeviceRowModel> matchedNetworkDevices)
        {
            MatchedDevices = matchedNetworkDevices ?? new List<CBusNetworkDeviceRowModel>();
            MatchDevice = IsMatchDevicePossible = false;
        }
    }
}
