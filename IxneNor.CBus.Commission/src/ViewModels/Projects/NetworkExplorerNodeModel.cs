/*
 * Explorer node for one C-Bus network that combines live network data with a computed
 * supply-health indicator. Name, label, path text and interface state come from the network cached
 * under this address, each through an ObservableAsPropertyHelper that follows whichever network
 * instance the cache currently holds. The node owns four fixed child nodes. UpdateNetworkStatus
 * recomputes the supply status when the address is first observed, when a project device on this
 * network is saved, added or removed, and when an extract job for the network completes. The
 * result sets the status icon and tooltip.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    public class NetworkExplorerNodeModel : BaseExplorerNodeModel
    {
        /// <summary>
        /// Helpers back the read-only overrides below; each Value reads null or default until its
        /// first emission.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> namepropertyhelper;

        private readonly ObservableAsPropertyHelper<string> labelpropertyhelper;

        private readonly ObservableAsPropertyHelper<string> extrapropertyhelper;

        private readonly ObservableAsPropertyHelper<NetworkInterfaceState> networkstatepropertyhelper;

        /// <summary>
        /// Upper limit for the calculated current supply; going above it selects the warning icon
        /// in UpdateNetworkStatus.
        /// </summary>
        private const int maxPermissibleCurrentSupply = 2000;

        /// <summary>
        /// Upper limit for the calculated impedance; going above it selects the alert icon.
        /// </summary>
        private const int maxPermissibleImpedance = 1500;

        /// <summary>
        /// Backing field that raises change notifications through NetworkSupplyStatusIcon; an empty
        /// value means no indicator is shown.
        /// </summary>
        private string networkSupplyStatusIcon;

        private string networkSupplyToolTipMsg;

        private readonly IDeviceService deviceService;
        private readonly INetworkService networkService;
        private readonly IPropertyEditorService propertyEditorService;
        private readonly IDeploymentQueueService deploymentQueueService;

        public NetworkExplorerNodeModel(BaseExplorerNodeModel parent, int networkaddress, ISchedulerService schedulerservice, INetworkService networkservice, ILiveNetworkService liveNetworkService,IPropertyEditorService peService,IDeviceService deviceservice, IDeploymentQueueService deploymentqueueservice) : base(parent, schedulerservice)
        {
            CanDelete = true;
            CanAdd = true;
            IsVisible = true;
            Icon = NetworkIcon;
            NetworkAddress = networkaddress;
            networkService = networkservice;
            propertyEditorService = peService;
            deviceService = deviceservice;
            deploymentQueueService = deploymentqueueservice;

            // Switch follows only the latest network instance this emits, so a replaced instance no
            // longer reaches the helpers below.
            IObservable<Models.Network> onetwork = networkservice.ObservableNetworksCache.WatchValue(networkaddress);

            // deferSubscription: false starts listening at construction, so Name is filled as soon
            // as the cache entry emits rather than on first read.
            namepropertyhelper = onetwork
                .Select(n => n.WhenAnyValue(x => x.TagName)).Switch()
                .ToProperty(this, x => x.Name, deferSubscription: false);

            // Only the interface state is moved onto the dispatcher; the other helpers raise
            // changes on whichever thread the network emits on.
            networkstatepropertyhelper = onetwork
                .Select(n => n.WhenAnyValue(x => x.InterfaceState)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.NetworkState, deferSubscription: false);

            // Rebuilt whenever TagName or Address changes; for example, address 254 with TagName
            // Main gives "(254) Main".
            labelpropertyhelper = onetwork.Select(n => n.WhenAnyValue(x => x.TagName, x => x.Address, (name, address) => $"({address}) {name}")).Switch()
                .ToProperty(this, x => x.Label, deferSubscription: false);

            extrapropertyhelper = onetwork
                .Select(n => n.WhenAnyValue(x => x.NetworkPath)).Switch()
                .ToProperty(this, x => x.Extra, deferSubscription: false);

            // Children keep this insertion order; unlike the DALI lines, they are not sorted.
            ObservableCollectionExtended<BaseExplorerNodeModel> ourlist = new ObservableCollectionExtended<BaseExplorerNodeModel>();

            // add sub objects to network 
            ourlist.Add(new CBusDevicesExplorerNodeModel(this, networkaddress, schedulerservice, networkservice));

            // add sub objects to network 
            ourlist.Add(new DaliDevicesExplorerNodeModel(this, networkaddress, schedulerservice, networkservice, liveNetworkService));

            // add sub objects to network 
            ourlist.Add(new ApplicationsExplorerNodeModel(this, networkaddress, schedulerservice, networkservice));

            // add sub objects to network 
            ourlist.Add(new ApplicationLogExplorerNodeModel(this, networkaddress, schedulerservice, networkservice));
            Items = ourlist;

            // refresh network status on change
            this.WhenAnyValue(x=> x.NetworkAddress)
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(async (int addr) => await UpdateNetworkStatus(addr));

            // Only saves of project-side C-Bus devices on this network trigger a refresh. In the
            // job pipeline below, AutoRefresh re-evaluates the filter whenever a job's State
            // changes, so an extract job for this network triggers a refresh when it reaches
            // Completed.
            propertyEditorService.ChangesSaved.ObserveOn(schedulerservice.Dispatcher)
                .Where(peObject => DataObjectIsProjectWorkspaceCBusDevice(peObject))
                .Subscribe(async (IPropertyEditorObject _) => await UpdateNetworkStatus(NetworkAddress));

            // refresh network status when the job is successfully completed
            deploymentQueueService.Jobs
                .Connect()
                .AutoRefresh(x => x.State)
                .ObserveOn(schedulerservice.Dispatcher)
                .Filter(x => (x is ExtractCBusJob && x.IsInNetwork(NetworkAddress) && x.State.Equals(NetworkJobState.Completed)))
                .Subscribe(async (x) => await UpdateNetworkStatus(NetworkAddress));

            deviceService.ProjectDevicesChanged += OnProjectDeviceChanged;
        }
        /// <summary>
        /// These overrides return helper values instead of the base class's settable storage.
        /// </summary>
        public override string Name => namepropertyhelper.Value;

        public override string Extra => extrapropertyhelper.Value;

        public override string Label => labelpropertyhelper.Value;

        public override NetworkInterfaceState NetworkState => networkstatepropertyhelper.Value;

        public override string NetworkSupplyStatusIcon
        {
            get => networkSupplyStatusIcon;
            protected set => this.RaiseAndSetIfChanged(ref networkSupplyStatusIcon, value);
        }

        public override string NetworkSupplyTooltipMessage
        {
            get => networkSupplyToolTipMsg;
            protected set => this.RaiseAndSetIfChanged(ref networkSupplyToolTipMsg, value);
        }

        public int NetworkAddress { get; }

        /// <summary>
        /// True only for a CBusDevice that is not a network device and whose network address equals
        /// this node's; any other property editor object is ignored.
        /// </summary>
        private bool DataObjectIsProjectWorkspaceCBusDevice(IPropertyEditorObject peObject)
        {
            if (peObject is CBusDevice cbusDevice && !cbusDevice.IsNetworkDevice && cbusDevice.NetworkAddress.Equals(NetworkAddress))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Proejct devices changed subscription handler
        /// </summary>
        private async void OnProjectDeviceChanged(object sender, DevicesChangedEventArgs e)
        {
            // Only additions and removals on this network's address refresh the status; other
            // operations are ignored.
            if(e.Operation == OperationTypes.Added || e.Operation == OperationTypes.Removed)
            {
                if (e.NetworkAddress == NetworkAddress)
                {
                    await UpdateNetworkStatus(NetworkAddress);
                }
            }
        }

        /// <summary>
        /// Status is cleared when the network has no devices or when all figures are within limits.
        /// Otherwise a supply above 2000 takes precedence and shows general_danger_full, even when
        /// consumption also exceeds supply: supply 2500 with consumption 3000 gives the warning.
        /// Supply 1000 with consumption 1200, or an impedance above 1500, gives
        /// general_danger_wired.
        /// </summary>
        private async Task UpdateNetworkStatus(int networkAddress)
        {
            try
            {
                var availableDevicesList = await deviceService.GetAllDevices(networkAddress);
                // A null list counts as zero devices, so the network calculation is skipped.
                int deviceCount = availableDevicesList == null ? 0 : availableDevicesList.Count;

                if(deviceCount == 0)
                {
                    NetworkSupplyStatusIcon = string.Empty;
                    NetworkSupplyTooltipMessage = string.Empty;
                    return;
                }
                var networkCalculations = await networkService.GetNetworkCalculations(networkAddress);

                // Equal values pass: consumption equal to supply, an impedance of exactly 1500 or
                // a supply of exactly 2000 shows no indicator.
                if (networkCalculations.CurrentConsumption <= networkCalculations.CurrentSupply && networkCalculations.Impedance <= maxPermissibleImpedance && networkCalculations.CurrentSupply <= maxPermissibleCurrentSupply)
                {
                    NetworkSupplyStatusIcon = string.Empty;
                    NetworkSupplyTooltipMessage = string.Empty;
                    return;
                }

                if (networkCalculations.CurrentSupply > maxPermissibleCurrentSupply)
                {
                    NetworkSupplyStatusIcon = "general_danger_full";
                    NetworkSupplyTooltipMessage = Networks.StatusWarningToolTipMessage;
                    return;
                }

                if (networkCalculations.CurrentConsumption > networkCalculations.CurrentSupply || networkCalculations.Impedance > maxPermissibleImpedance)
                {
                    NetworkSupplyStatusIcon = "general_danger_wired";
                    NetworkSupplyTooltipMessage = Networks.StatusAlertToolTipMessage;
                    return;
                }

            }
            catch (CommandException ex)
            {
                // Only CommandException is caught here; it is logged with the server message, and
                // the indicator is cleared rather than left showing an earlier result. Other
                // exceptions leave this method.
                Log.Error(ex, $"Error executing network calculator command for network address {networkAddress}. {ex.ServerMessage}");
                NetworkSupplyStatusIcon = string.Empty;
                NetworkSupplyTooltipMessage = string.Empty;
            }

        }
    }
}
