/*
 * Shows one C-Bus network in a commissioning view: its name, connection, interface state and
 * device count, plus supply, consumption and impedance figures with a verdict message. The
 * constructor watches NetworkAddress on the dispatcher scheduler, finds that network in the
 * network service's cache and passes it to UpdateNetworkInfoDetails. That method fills the text
 * properties and fetches the device list. Only when devices exist does it request the network
 * calculations, format them and get the verdict from GetResultAndRecommendations.
 * ResetNetworkCalculationsDetailsToDefault is the shared fallback for a missing network, no
 * devices or a failed command. OverpoweredNetwork is computed from a private field, so the
 * subscription raises its change notice by hand after each update.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// All display properties have private setters and are written only along the update path
    /// below; Dispose chains to BaseViewModel.
    /// </summary>
    public class NetworkNodeViewModel : BaseViewModel
    {
        /// <summary>
        /// 2,000 mA maximum permissible supply current
        /// </summary>
        private const int maxPermissibleCurrentSupply = 2000;

        /// <summary>
        /// Interface-type values matched by GetNetworkConnectionName; the switch compares exactly,
        /// so any other casing falls to the default branch.
        /// </summary>
        private const string cni = "cni";
        private const string bridge = "bridge";
        private const string cbus = "C-Bus";

        private bool disposed;
        private string networkname;
        private string networkTitle;
        private string networkState;
        private string networkConnection;
        private int deviceCount;
        private int enabledClockCount;
        private int enabledBurdenCount;
        private string currentConsumption;
        private string currentSupply;
        private string impedance;
        private int devicesCalculated;
        private int devicesNotCalculated;
        private string resultRecomendation;
        /// <summary>
        /// Raw supply in mA that OverpoweredNetwork reads; it has no change notice of its own.
        /// </summary>
        private int currentSupplyValue;

        private readonly INetworkService networkService;
        private readonly IDeviceService deviceService;

        public NetworkNodeViewModel(int networkaddr, INetworkService ntwrksvc, IDeviceService dvsvc, ISchedulerService scsvc)
        {
            this.NetworkAddress = networkaddr;
            // Each null argument is replaced by the service registered in Splat's locator.
            this.networkService = ntwrksvc ?? Locator.Current.GetService<INetworkService>();
            this.deviceService = dvsvc ?? Locator.Current.GetService<IDeviceService>();

            var scheduler = scsvc ?? Locator.Current.GetService<ISchedulerService>();

            // NetworkAddress has only a getter, so WhenAnyValue emits the constructor value once
            // and the load below runs for that single address.
            this.WhenAnyValue(x => x.NetworkAddress)
                .ObserveOn(scheduler.Dispatcher)
                .Subscribe(async addr =>
                {
                    // Get network
                    var network = networkService.ObservableNetworksCache.Items.FirstOrDefault(x => x.Address.Equals(addr));
                    // An address missing from the cache gives a null network, which the update
                    // turns into empty text and zeroed figures.
                    await this.UpdateNetworkInfoDetails(network);

                    // Update properties that are computed rather than set
                    this.RaisePropertyChanged(nameof(OverpoweredNetwork));
                });
        }

        public int NetworkAddress { get; }
        public string NetworkName
        {
            get => networkname;
            private set => this.RaiseAndSetIfChanged(ref networkname, value);
        }
        public string NetworkTitle
        {
            get => networkTitle;
            private set => this.RaiseAndSetIfChanged(ref networkTitle, value);
        }
        public string NetworkState
        {
            get => networkState;
            private set => this.RaiseAndSetIfChanged(ref networkState, value);
        }
        public string NetworkConnection
        {
            get => networkConnection;
            private set => this.RaiseAndSetIfChanged(ref networkConnection, value);
        }
        public int DeviceCount
        {
            get => deviceCount;
            private set => this.RaiseAndSetIfChanged(ref deviceCount, value);
        }
        public int EnabledClockCount
        {
            get => enabledClockCount;
            private set => this.RaiseAndSetIfChanged(ref enabledClockCount, value);
        }
        public int EnabledBurdenCount
        {
            get => enabledBurdenCount;
            private set => this.RaiseAndSetIfChanged(ref enabledBurdenCount, value);
        }
        public string CurrentConsumption
        {
            get => currentConsumption;
            private set => this.RaiseAndSetIfChanged(ref currentConsumption, value);
        }
        public string CurrentSupply
        {
            get => currentSupply;
            private set => this.RaiseAndSetIfChanged(ref currentSupply, value);
        }
        public string Impedance
        {
            get => impedance;
            private set => this.RaiseAndSetIfChanged(ref impedance, value);
        }
        public int DevicesCalculated
        {
            get => devicesCalculated;
            private set => this.RaiseAndSetIfChanged(ref devicesCalculated, value);
        }
        public int DevicesNotCalculated
        {
            get => devicesNotCalculated;
            private set => this.RaiseAndSetIfChanged(ref devicesNotCalculated, value);
        }
        public string ResultsAndRecomendation
        {
            get => resultRecomendation;
            private set => this.RaiseAndSetIfChanged(ref resultRecomendation, value);
        }
        /// <summary>
        /// The limit is exclusive: a supply of 2000 mA gives false, 2001 mA gives true.
        /// </summary>
        public bool OverpoweredNetwork => currentSupplyValue > maxPermissibleCurrentSupply;

        private async Task UpdateNetworkInfoDetails(Network network)
        {
            // The title is still formatted with an empty name so the title template is shown.
            if (network == null)
            {
                this.NetworkName = string.Empty;
                this.NetworkTitle = string.Format(Networks.CBusNetworkTitle, string.Empty);
                this.NetworkConnection = string.Empty;
                this.NetworkState = string.Empty;
                this.DeviceCount = 0;
                this.ResetNetworkCalculationsDetailsToDefault();
                return;
            }

            this.NetworkName = network.TagName;
            this.NetworkTitle = string.Format(Networks.CBusNetworkTitle, network.TagName);
            this.NetworkConnection = this.GetNetworkConnectionName(network);
            this.NetworkState = this.ConvertWordInPascalNotation(network.InterfaceState.ToString());

            // Get network devices
            var availableDevicesList = await deviceService.GetAllDevices(network.Address);
            // A null device list counts as zero devices.
            this.DeviceCount = availableDevicesList == null ? 0 : availableDevicesList.Count;

            // Calculations are skipped when there are no devices; the reset then sets the result
            // to None because DeviceCount is 0.
            if (this.DeviceCount == 0)
            {
                this.ResetNetworkCalculationsDetailsToDefault();
                return;
            }

            try
            {
                // Get network calculations
                var networkCalculations = await networkService.GetNetworkCalculations(network.Address);
                this.CurrentConsumption = $"{networkCalculations.CurrentConsumption} {IxneNor.CBus.Language.PropertyEditor.MiliAmpere}";
                this.CurrentSupply = $"{networkCalculations.CurrentSupply} {IxneNor.CBus.Language.PropertyEditor.MiliAmpere}";
                // The raw number is kept beside the formatted text for the OverpoweredNetwork
                // comparison.
                this.currentSupplyValue = networkCalculations.CurrentSupply;
                
                var calculatedImpedance = networkCalculations.Impedance;
                // Values above 1 take the plural unit; 1 or less, including 0, take the singular.
                var impedanceSign = calculatedImpedance > 1 ? IxneNor.CBus.Language.PropertyEditor.Ohms : IxneNor.CBus.Language.PropertyEditor.Ohm;
                this.Impedance = $"{calculatedImpedance} {impedanceSign}";

                this.DevicesCalculated = networkCalculations.DevicesCalculated;
                this.DevicesNotCalculated = networkCalculations.DevicesNotCalculated;
                // DeviceCount is already above zero here, so the method's None branch does not
                // apply.
                this.ResultsAndRecomendation = this.GetResultAndRecommendations(networkCalculations);
            }
            catch (CommandException e)
            {
                // Only CommandException is caught; any other exception leaves this method and
                // reaches the subscription's async lambda.
                Log.Error(e, $"Error executing network calculator command for network address {network.Address}");
                // DeviceCount is above zero here, so the reset zeroes the figures and the result
                // then shows the command error instead of OK.
                this.ResetNetworkCalculationsDetailsToDefault();
                this.ResultsAndRecomendation = e.Message;
            }
        }

        private string GetNetworkConnectionName(Network network)
        {
            // Example: type "bridge" with path P gives "C-Bus Bridge" plus the Interface text, a
            // comma and P.
            switch (network.InterfaceType)
            {
                case bridge:
                    return $"{cbus} {ConvertWordInPascalNotation(network.InterfaceType)} {Networks.Interface}, {network.NetworkPath}";
                case cni:
                    // A cni interface is labelled with the Ethernet resource text instead of its
                    // own type name.
                    return $"{ConvertWordInPascalNotation(Networks.Ethernet)} {Networks.Interface}, {network.NetworkPath}";
                default:
                    return $"{ConvertWordInPascalNotation(network.InterfaceType)} {Networks.Interface}, {network.NetworkPath}";
            }
        }

        /// <summary>
        /// Lower-cases the whole string, then upper-cases the first character: "ETHERNET" and
        /// "ethernet" both become "Ethernet". Null or empty input gives an empty string. Both case
        /// changes use the current culture.
        /// </summary>
        private string ConvertWordInPascalNotation(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            var text = value.ToLower();
            var firstLetter = text.Substring(0, 1);
            return firstLetter.ToUpper() + text.Substring(1, text.Length - 1);
        }

        /// <summary>
        /// The checks run in order: no devices, all limits met, supply over the maximum, then the
        /// specific problems are collected.
        /// </summary>
        private string GetResultAndRecommendations(NetworkClaculations networkCalculations)
        {
            if (this.DeviceCount == 0)
            {
                return Networks.None;
            }

            // Example: consumption 800 mA, supply 1000 mA and impedance 900 pass all three tests
            // and give OK.
            if (networkCalculations.CurrentConsumption <= networkCalculations.CurrentSupply &&
                networkCalculations.Impedance <= 1500 &&
                networkCalculations.CurrentSupply <= maxPermissibleCurrentSupply)
            {
                return Networks.OK;
            }

            // An over-limit supply is reported alone, even if consumption or impedance also fail.
            if (networkCalculations.CurrentSupply > maxPermissibleCurrentSupply)
            {
                return Networks.MaximumSupplyCurrentExceded;
            }

            // Reaching here means consumption exceeds supply or impedance exceeds 1500, so at
            // least one message below is added.
            var result = string.Empty;

            // Use case: Current consumption must not exceed current supply
            if (networkCalculations.CurrentConsumption > networkCalculations.CurrentSupply)
            {
                // Example: consumption 1200 mA against supply 1000 mA formats the shortfall as
                // 200.
                result = string.Format(Networks.CurrentConsumptionGreaterThanCurrentSupply, networkCalculations.CurrentConsumption - networkCalculations.CurrentSupply);
            }

            // Use case: At least one BU or PSU required 
            if (networkCalculations.Impedance > 1500)
            {
                // Both messages can apply together; when only this one applies, its leading space
                // is removed by the Trim below.
                result += " " + Networks.OneBurdenRequired;
            }

            return result.Trim();
        }

        private void ResetNetworkCalculationsDetailsToDefault()
        {
            // Zeroing this makes OverpoweredNetwork false, but its change notice is only raised by
            // the subscription.
            currentSupplyValue = 0;
            this.CurrentConsumption = "0 " + IxneNor.CBus.Language.PropertyEditor.MiliAmpere;
            this.CurrentSupply = "0 " + IxneNor.CBus.Language.PropertyEditor.MiliAmpere;
            this.Impedance = "0 " + IxneNor.CBus.Language.PropertyEditor.Ohm;
            this.DevicesCalculated = 0;
            this.DevicesNotCalculated = 0;
            // The result depends on DeviceCount, so callers set DeviceCount before calling this.
            this.ResultsAndRecomendation = this.DeviceCount == 0 ? Networks.None : Networks.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls return early, so the base Dispose runs only
            // once.
            if (this.disposed)
            {
                return;
            }

            base.Dispose(disposing);
            this.disposed = true;
        }
    }
}
