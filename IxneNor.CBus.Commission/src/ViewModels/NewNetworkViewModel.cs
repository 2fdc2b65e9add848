/*
 * Backs a dialog that creates a network record over a serial port, an Ethernet interface, or a
 * CBus bridge from an existing transit network, and can also build a bridge network from a live
 * bridge device. Each input property is validated through one static FluentValidation validator
 * whenever it changes. The results go into per-property PropertyValidationState objects whose
 * IsValid flags together gate the Create command. Choosing a transit network loads its free unit
 * addresses into a list of candidate bridge addresses, whose selected index the bridge-creation
 * methods read. The live path creates, opens, verifies and scans the bridge network, then adds
 * both bridge devices to the device cache once the scan completes. Every subscription goes into
 * one CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NewNetworkViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Used only as the initial text of NetworkPort, so the Ethernet port field starts filled
        /// in as "10001".
        /// </summary>
        public const Int32 DEFAULT_NETWORK_PORT = 10001;

        /// <summary>
        /// Holds every subscription made in the constructors, in EnableValidation and in
        /// MakeLiveBridgeNetwork, so that one Dispose call ends them all.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Serial is the starting interface, so IsSerialChecked reads true until the user picks
        /// another one.
        /// </summary>
        private InterfaceType interfacetype = InterfaceType.Serial;

        private INetworkService networkservice;
        private ISchedulerService schedulerservice;
        private IDialogService dialogservice;
        private IDeviceService deviceservice;
        private ILiveNetworkService livenetworkservice;

        private Boolean disposed;

        private Boolean? dialogresult;

        private string networkname;
        private string networkaddress = string.Empty;
        private String networkport = DEFAULT_NETWORK_PORT.ToString();

        /// <summary>
        /// Static and shared by all instances; each entry pairs a display string with the
        /// CreateNetworkType passed to CreateNetworkAsync, and both serial entries map to SERIAL.
        /// </summary>
        private static readonly DeviceTypeItem[] serialdevicetypeitems = new DeviceTypeItem[]
        {
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500PC, CreateNetworkType.SERIAL),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500PCU, CreateNetworkType.SERIAL)
        };

        /// <summary>
        /// Several display entries map to the same CreateNetworkType, so ExecuteCreate cares only
        /// about the selected item's CreateType, not which entry was picked.
        /// </summary>
        private static readonly DeviceTypeItem[] ethernetdevicetypeitems = new DeviceTypeItem[]
        {
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500CN2, CreateNetworkType.CNI),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5200WHC2, CreateNetworkType.WISER),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_WHC2_5918, CreateNetworkType.WISER),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500NAC, CreateNetworkType.LORAX),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_LSS5500NAC,  CreateNetworkType.LORAX),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500NAC2,  CreateNetworkType.LORAX),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500SHAC,  CreateNetworkType.LORAX),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_LSS5500SHAC,  CreateNetworkType.LORAX),
            new DeviceTypeItem(IxneNor.CBus.Language.Explorer.Explorer_DeviceType_5500AC2, CreateNetworkType.LORAX)
        };

        private static readonly NetworkBridgeDevice[] cbusdevicetypeitems = new NetworkBridgeDevice[]
        {
            new NetworkBridgeDevice(BridgeDevice._5500NB),
            new NetworkBridgeDevice(BridgeDevice._5100B),
            new NetworkBridgeDevice(BridgeDevice._SLC5500NB)
        };

        /// <summary>
        /// Static, so every instance uses the same validator object, including the IsUniqueNameFunc
        /// assigned in each constructor run.
        /// </summary>
        private static readonly NewNetworkViewModelValidator validator = new NewNetworkViewModelValidator();
        /// <summary>
        /// Keyed by property name; GetValidationState fills it lazily, so the public validation
        /// properties and Validate share one state object per property.
        /// </summary>
        private readonly Dictionary<String, PropertyValidationState> validationstates = new Dictionary<String, PropertyValidationState>();

        private DeviceTypeItem ethernetdevicetype;
        private DeviceTypeItem serialdevicetype;
        private IEnumerable<String> serialportitems = Array.Empty<String>();
        private String serialport;
        private NetworkBridgeDevice cbusdevicetype;
        private String cbuscerialnumbera;
        private String cbuscerialnumberb;
        private Network selectedtransitnetworks;
        private IEnumerable<Int32> availablnetworkaddresses;
        /// <summary>
        /// -1 means no bridge address is selected; UpdateUnitAddress resets it to 0 or -1 after
        /// reloading the address list.
        /// </summary>
        private Int32 selectednetworkaddressesindex = -1;
        private CatalogDeviceModel selectedCatalogDevice;
        private Boolean cbusbridgeselectedexclusively;
        private Int32 livebridgenetworkaddress;
        /// <summary>
        /// Unit addresses still free on the selected transit network, filled by UpdateUnitAddress
        /// and read by GetAvailableBridgeNetworkAddresses.
        /// </summary>
        private List<Int32> availableunitaddresses = new List<Int32>();
        /// <summary>
        /// Callback set through SubscribeNetworkSelectionChange and invoked with the new bridge
        /// network address after a live bridge network is created; it may be null.
        /// </summary>
        private Action<Int32> ExecuteNetworkSelectionChange;



        /// <summary>
        /// Any service not passed in is resolved from the Splat locator, so tests can inject
        /// substitutes while the app uses registered services. schedulerservice must be set before
        /// the first GetValidationState call, because new states take its Dispatcher.
        /// </summary>
        public NewNetworkViewModel(ISchedulerService schedulersvc = null, IDialogService dialogsvc = null, INetworkService networksvc = null, IDeviceService devicesvc = null, ILiveNetworkService livenetworksvc = null)
        {
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            deviceservice = devicesvc ?? Locator.Current.GetService<IDeviceService>();
            livenetworkservice = livenetworksvc ?? Locator.Current.GetService<ILiveNetworkService>();

            // The uniqueness check asks the network service whether the name already exists, and
            // reports valid only when it does not.
            validator.IsUniqueNameFunc = s =>
            {
                Boolean exists = networkservice.NetworkNameExists(s);
                return !exists;
            };

            // Each call validates the property immediately, because WhenAnyValue emits the current
            // value on subscribe, and then validates it again on every change.
            EnableValidation(v => v.NetworkName);
            EnableValidation(v => v.SerialDeviceType);
            EnableValidation(v => v.SerialPort);
            EnableValidation(v => v.EthernetDeviceType);
            EnableValidation(v => v.NetworkAddress);
            EnableValidation(v => v.NetworkPort);
            EnableValidation(v => v.CbusDeviceType);
            EnableValidation(v => v.CbusSerialNumberA);
            EnableValidation(v => v.CbusSerialNumberB);
            EnableValidation(v => v.SelectedTransitNetworks);
            EnableValidation(v => v.SelectedNetworkAddressesIndex);

            NetworkNameValidation = GetValidationState(nameof(NetworkName));
            SerialDeviceTypeValidation = GetValidationState(nameof(SerialDeviceType));
            SerialPortValidation = GetValidationState(nameof(SerialPort));
            EthernetDeviceTypeValidation = GetValidationState(nameof(EthernetDeviceType));
            NetworkAddressValidation = GetValidationState(nameof(NetworkAddress));
            NetworkPortValidation = GetValidationState(nameof(NetworkPort));
            CBusDeviceTypeValidation = GetValidationState(nameof(CbusDeviceType));
            CBusSerialNoAValidation = GetValidationState(nameof(CbusSerialNumberA));
            CBusSerialNoBValidation = GetValidationState(nameof(CbusSerialNumberB));
            CBusTransitNetworkValidation = GetValidationState(nameof(SelectedTransitNetworks));
            CBusNewBridgeNetworkAValidation = GetValidationState(nameof(SelectedNetworkAddressesIndex));

            // Create needs all eleven states valid, so a change of interface re-runs validation on
            // every interface-specific field to bring their states up to date with the new choice.
            this.WhenAnyValue(x => x.InterfaceType)
            .Subscribe(x =>
            {
                Validate(nameof(SerialDeviceType));
                Validate(nameof(SerialDeviceType));
                Validate(nameof(SerialPort));
                Validate(nameof(EthernetDeviceType));
                Validate(nameof(NetworkAddress));
                Validate(nameof(NetworkPort));
                Validate(nameof(CbusDeviceType));
                Validate(nameof(CbusSerialNumberA));
                Validate(nameof(CbusSerialNumberB));
                Validate(nameof(SelectedTransitNetworks));
                Validate(nameof(SelectedNetworkAddressesIndex));
            }).DisposeWith(disposables);

            // Serial numbers A and B are checked against each other (ValidateSerialNumber rejects
            // identical values), so editing one must re-validate the other.
            this.WhenAnyValue(x => x.CbusSerialNumberA).Subscribe(x =>
            {
                Validate(nameof(CbusSerialNumberB));
            }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.CbusSerialNumberB).Subscribe(x =>
            {
                Validate(nameof(CbusSerialNumberA));
            }).DisposeWith(disposables);

            // The address rule can depend on the chosen Ethernet device, so a device change
            // re-checks the address.
            this.WhenAnyValue(x => x.EthernetDeviceType).Subscribe(x =>
            {
                Validate(nameof(NetworkAddress));
            }).DisposeWith(disposables);

            // A new transit network changes the list of candidate bridge addresses, so the
            // selected index is re-checked.
            this.WhenAnyValue(x => x.SelectedTransitNetworks).Subscribe(x =>
            {
                Validate(nameof(SelectedNetworkAddressesIndex));
            }).DisposeWith(disposables);

            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefresh);

            // Combines the IsValid flag of all eleven validation states; Create can run only while
            // every one of them is true.
            IObservable<Boolean> canexecutecreate = this.WhenAnyValue(
                                                    x => x.NetworkNameValidation.IsValid,
                                                    x => x.SerialDeviceTypeValidation.IsValid,
                                                    x => x.SerialPortValidation.IsValid,
                                                    x => x.EthernetDeviceTypeValidation.IsValid,
                                                    x => x.NetworkAddressValidation.IsValid,
                                                    x => x.NetworkPortValidation.IsValid,
                                                    x => x.CBusDeviceTypeValidation.IsValid,
                                                    x => x.CBusSerialNoAValidation.IsValid,
                                                    x => x.CBusSerialNoBValidation.IsValid,
                                                    x => x.CBusTransitNetworkValidation.IsValid,
                                                    x => x.CBusNewBridgeNetworkAValidation.IsValid,
                                                    (p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11) => p1 && p2 && p3 && p4 && p5 && p6 && p7 && p8 && p9 && p10 && p11);
            Create = ReactiveCommand.CreateFromTask(ExecuteCreate, canexecutecreate);

        }

        /// <summary>
        /// Pre-selects the CBus interface, the bridge type matching the catalog device and the
        /// transit network with the given address. Either lookup yields null when nothing matches,
        /// and AvailableTransitNetworks reads the network cache, so the cache must already be
        /// loaded. MakeNetwork is not created here and stays null.
        /// </summary>
        public NewNetworkViewModel(
        CatalogDeviceModel selectedCatalogDevice,
        int networkAddress) : this()
        {
            this.selectedCatalogDevice = selectedCatalogDevice;
            this.IsCbusChecked = true;
            this.CbusDeviceType = CBusDeviceTypeItems.Where(x => x.CatalogNumber == selectedCatalogDevice.CatalogNumber).FirstOrDefault();
            this.SelectedTransitNetworks = AvailableTransitNetworks.Where(x => x.Address == networkAddress).FirstOrDefault();
            this.CbusBridgeSelectedExclusively = true;
        }

        /// <summary>
        /// Sets up the live-bridge case: like the catalog constructor, but also records the live
        /// bridge's address and creates MakeNetwork, which is gated only on a valid network name.
        /// </summary>
        public NewNetworkViewModel(
        CBusNetworkDeviceRowModel selectedNetworkBridgeDevice,
        int networkAddress,
        ISchedulerService schedulersvc = null,
        IDialogService dialogsvc = null,
        INetworkService networksvc = null,
        IDeviceService devicesvc = null) : this(schedulersvc, dialogsvc, networksvc, devicesvc)
        {
            this.IsCbusChecked = true;
            // CbusDeviceType is null when no bridge type has the row's catalogue number.
            this.CbusDeviceType = CBusDeviceTypeItems.Where(x => x.CatalogNumber == selectedNetworkBridgeDevice.Catalogue).FirstOrDefault();
            // A null result leaves the transit network unset, so the SelectedTransitNetworks
            // setter skips UpdateUnitAddress.
            this.SelectedTransitNetworks = AvailableTransitNetworks.Where(x => x.Address == networkAddress).FirstOrDefault();
            this.LiveBridgeNetworkAddress = selectedNetworkBridgeDevice.Address;
            this.CbusBridgeSelectedExclusively = true;


            IObservable<Boolean> canexecutemakenetwork = this.WhenAnyValue(x => x.NetworkNameValidation.IsValid);
            MakeNetwork = ReactiveCommand.CreateFromTask(ExecuteMakeNetwork, canexecutemakenetwork);
        }

        public Boolean? DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        public String NetworkName
        {
            get => networkname;
            set => this.RaiseAndSetIfChanged(ref networkname, value);
        }

        public PropertyValidationState NetworkNameValidation
        {
            get;
        }

        public PropertyValidationState SerialDeviceTypeValidation
        {
            get;
        }

        public PropertyValidationState SerialPortValidation
        {
            get;
        }

        public PropertyValidationState EthernetDeviceTypeValidation
        {
            get;
        }

        public PropertyValidationState NetworkAddressValidation
        {
            get;
        }

        public PropertyValidationState NetworkPortValidation
        {
            get;
        }

        public PropertyValidationState CBusDeviceTypeValidation
        {
            get;
        }

        public PropertyValidationState CBusSerialNoAValidation
        {
            get;
        }
        public PropertyValidationState CBusSerialNoBValidation
        {
            get;
        }

        public PropertyValidationState CBusTransitNetworkValidation
        {
            get;
        }

        public PropertyValidationState CBusNewBridgeNetworkAValidation
        {
            get;
        }

        public InterfaceType InterfaceType
        {
            get => interfacetype;
            set
            {
                // The three Is*Checked properties are derived from interfacetype, so each is
                // raised here to keep bound radio buttons in step with the new value.
                this.RaiseAndSetIfChanged(ref interfacetype, value);
                this.RaisePropertyChanged(nameof(IsSerialChecked));
                this.RaisePropertyChanged(nameof(IsEthernetChecked));
                this.RaisePropertyChanged(nameof(IsCbusChecked));
            }
        }

        public Boolean IsSerialChecked
        {
            get => interfacetype == InterfaceType.Serial;
            // A false value is ignored, so unchecking one radio button never changes
            // InterfaceType; only checking another one does.
            set { if (value) InterfaceType = InterfaceType.Serial; }
        }

        public Boolean IsEthernetChecked
        {
            get => interfacetype == InterfaceType.Ethernet;
            set { if (value) InterfaceType = InterfaceType.Ethernet; }
        }

        public Boolean IsCbusChecked
        {
            get => interfacetype == InterfaceType.CBus;
            set { if (value) InterfaceType = InterfaceType.CBus; }
        }

        public Boolean IsCbusEnabled
        {
            // True when the network cache holds at least one network to bridge from.
            get => AvailableTransitNetworks.Count() > 0;
        }

        public IEnumerable<DeviceTypeItem> EthernetDeviceTypeItems
        {
            get => ethernetdevicetypeitems;
        }

        public DeviceTypeItem EthernetDeviceType
        {
            get => ethernetdevicetype;
            set => this.RaiseAndSetIfChanged(ref ethernetdevicetype, value);
        }

        public String NetworkAddress
        {
            get => networkaddress;
            set => this.RaiseAndSetIfChanged(ref networkaddress, value);
        }

        public String NetworkPort
        {
            get => networkport;
            set => this.RaiseAndSetIfChanged(ref networkport, value);
        }


        public IEnumerable<DeviceTypeItem> SerialDeviceTypeItems
        {
            get => serialdevicetypeitems;
        }

        public DeviceTypeItem SerialDeviceType
        {
            get => serialdevicetype;
            set => this.RaiseAndSetIfChanged(ref serialdevicetype, value);
        }

        public IEnumerable<String> SerialPortItems
        {
            get => serialportitems;
            set => this.RaiseAndSetIfChanged(ref serialportitems, value);
        }

        public String SerialPort
        {
            get => serialport;
            set => this.RaiseAndSetIfChanged(ref serialport, value);
        }


        public IEnumerable<NetworkBridgeDevice> CBusDeviceTypeItems
        {
            get => cbusdevicetypeitems;
        }

        public NetworkBridgeDevice CbusDeviceType
        {
            get => cbusdevicetype;
            set => this.RaiseAndSetIfChanged(ref cbusdevicetype, value);
        }

        public String CbusSerialNumberA
        {
            get => cbuscerialnumbera;
            set => this.RaiseAndSetIfChanged(ref cbuscerialnumbera, value);
        }

        public String CbusSerialNumberB
        {
            get => cbuscerialnumberb;
            set => this.RaiseAndSetIfChanged(ref cbuscerialnumberb, value);
        }

        public IEnumerable<Network> AvailableTransitNetworks
        {
            // Read live from the network service's cache on each access, so it reflects the most
            // recent LoadNetworksAsync.
            get => networkservice.ObservableNetworksCache.Items;
        }

        public Network SelectedTransitNetworks
        {
            get => selectedtransitnetworks;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedtransitnetworks, value);
                // A non-null selection starts UpdateUnitAddress, which reloads the candidate
                // bridge addresses for that transit network; clearing the selection leaves the
                // previous list in place.
                if (value != null)
                    UpdateUnitAddress(value.Address);
            }
        }

        public IEnumerable<Int32> AvailableNetworkAddresses
        {
            get
            {
                return availablnetworkaddresses;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref availablnetworkaddresses, value);
            }
        }

        public Int32 SelectedNetworkAddressesIndex
        {
            get => selectednetworkaddressesindex;
            set => this.RaiseAndSetIfChanged(ref selectednetworkaddressesindex, value);
        }

        public Boolean CbusBridgeSelectedExclusively
        {
            get => cbusbridgeselectedexclusively;
            set => this.RaiseAndSetIfChanged(ref cbusbridgeselectedexclusively, value);
        }

        public Int32 LiveBridgeNetworkAddress
        {
            get => livebridgenetworkaddress;
            set => this.RaiseAndSetIfChanged(ref livebridgenetworkaddress, value);
        }


        public ReactiveCommand<Unit, Unit> Refresh
        {
            get;
        }

        /// <summary>
        /// Networks load before serial ports; if LoadNetworks throws, the ports are not reloaded.
        /// </summary>
        private async Task ExecuteRefresh()
        {
            Log.Trace("Entered ExecuteRefresh");

            await LoadNetworks();
            await LoadPorts();

            Log.Trace("Exited ExecuteRefresh");
        }


        public ReactiveCommand<Unit, Unit> Create
        {
            get;
        }

        public ReactiveCommand<Unit, Unit> MakeNetwork
        {
            get;
        }

        private async Task ExecuteCreate()
        {
            Log.Trace("Entered ExecuteCreate");

            try
            {
                // Reloads the networks first, so NextAvailableNetworkAddress picks from the
                // current cache rather than a stale one.
                await networkservice.LoadNetworksAsync();

                Int32 networkaddress = networkservice.NextAvailableNetworkAddress();
                // -1 means no free network address; the exception carries a localized message and
                // leaves DialogResult unset.
                if (networkaddress == -1)
                {
                    throw new Exception(Explorer.Error_NoNetworkAddressAvailable);
                }

                if (InterfaceType == InterfaceType.Serial)
                {
                    await networkservice.CreateNetworkAsync(networkaddress, NetworkName, CreateNetworkType.SERIAL, SerialPort);
                }
                else if (InterfaceType == InterfaceType.Ethernet)
                {
                    CreateNetworkType createtype = EthernetDeviceType.CreateType;
                    // Joins host and port with a colon, for example NetworkAddress "cni" and the
                    // default port give "cni:10001".
                    String interfaceaddress = NetworkAddress + ":" + NetworkPort;

                    await networkservice.CreateNetworkAsync(networkaddress, NetworkName, createtype, interfaceaddress);
                }
                else if (InterfaceType == InterfaceType.CBus)
                {
                    await AddNetworkBridge();
                }

                // Reached for every interface once its branch returns, including the CBus branch
                // when AddNetworkBridge showed the depth error instead of creating the network.
                DialogResult = true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Log.Trace("Exited ExecuteCreate");
            }
        }

        public void SubscribeNetworkSelectionChange(Action<Int32> action)
        {
            this.ExecuteNetworkSelectionChange = action;
        }
        /// <summary>
        /// Creates a bridge network at the selected candidate address, then adds the near bridge
        /// device to the transit network and the far bridge device to the new network. Both are
        /// looked up in the CBus catalog by the bridge's catalog number and unit types.
        /// </summary>
        private async Task AddNetworkBridge()
        {
            Log.Trace("Entered AddNetworkBridge");

            // Bridging is refused once the transit network already sits six or more levels deep,
            // counted by GetParentNetworkCount.
            if (ValidateNetworkDepth())
            {
                // The index must lie within AvailableNetworkAddresses, which UpdateUnitAddress and
                // the SelectedNetworkAddressesIndex validation maintain.
                int networkaddress = AvailableNetworkAddresses.ElementAt(selectednetworkaddressesindex);
                int trasitnetworkaddress = SelectedTransitNetworks.Address;
                // The interface address names the transit network, then "/p/", then the new
                // address: transit 1 and new network 253 give "1/p/253". GetParentNetworkCount
                // later parses the part before the slash.
                string interfaceaddress = $"{trasitnetworkaddress}/p/{networkaddress}";
                await networkservice.CreateNetworkAsync(networkaddress, NetworkName, CreateNetworkType.BRIDGE, interfaceaddress);

                ICatalogService catalogservice = Locator.Current.GetService<ICatalogService>();
                await catalogservice.LoadCBusCatalog();

                var device = catalogservice.ObservableDeviceCatalogCache.Items.Where(x => x.CatalogNumber == CbusDeviceType.CatalogNumber && x.UnitType == CbusDeviceType.NearDevice).FirstOrDefault();
                if (device != null)
                {
                    // Serial A is left-padded to 12 digits and split after the eighth, so "1234"
                    // becomes "000000001234" and then "00000000.1234". A null serial is passed as
                    // null.
                    await deviceservice.AddDevice(trasitnetworkaddress, device, CbusSerialNumberA?.PadLeft(12, '0').Insert(8, "."), networkaddress);
                }

                device = catalogservice.ObservableDeviceCatalogCache.Items.Where(x => x.CatalogNumber == CbusDeviceType.CatalogNumber && x.UnitType == CbusDeviceType.FarDevice).FirstOrDefault();
                if (device != null)
                {
                    // The far device goes into the new network with serial B and the transit
                    // address as the last argument, the mirror image of the near device.
                    await deviceservice.AddDevice(networkaddress, device, CbusSerialNumberB?.PadLeft(12, '0').Insert(8, "."), trasitnetworkaddress);
                }

            }
            else
            {
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, IxneNor.CBus.Language.Networks.Network_Add_NetworkMaxDeepError, null);
            }

            Log.Trace("Exited AddNetworkBridge");
        }
        /// <summary>
        /// Same depth check and network creation as AddNetworkBridge, without adding any devices.
        /// It returns whether the network was created, so MakeLiveBridgeNetwork can stop after the
        /// error dialog.
        /// </summary>
        private async Task<Boolean> AddNetworkBridgeLive()
        {
            Log.Trace("Entered AddNetworkBridgeLive");

            if (ValidateNetworkDepth())
            {
                int bridgenetworkaddress = AvailableNetworkAddresses.ElementAt(selectednetworkaddressesindex);
                int trasitnetworkaddress = SelectedTransitNetworks.Address;
                string interfaceaddress = $"{trasitnetworkaddress}/p/{bridgenetworkaddress}";
                await networkservice.CreateNetworkAsync(bridgenetworkaddress, NetworkName, CreateNetworkType.BRIDGE, interfaceaddress);

                Log.Trace("Exited AddNetworkBridgeLive");
                return true;
            }

            await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, IxneNor.CBus.Language.Networks.Network_Add_NetworkMaxDeepError, null);
            Log.Trace("Exited AddNetworkBridgeLive");
            return false;
        }

        private Boolean ValidateNetworkDepth()
        {
            int depth = GetParentNetworkCount(this.SelectedTransitNetworks);
            return depth < 6;
        }

        /// <summary>
        /// Counts the given network as one level, plus one for each bridge hop back to a non-bridge
        /// network. For example, a bridge network with InterfaceAddress "3/p/7" whose network 3 is
        /// serial gives 1 + 1 = 2. If the text before the slash does not parse as a number, the
        /// count stops there.
        /// </summary>
        private Int32 GetParentNetworkCount(Network selectedTransitNetworks)
        {
            Int32 networkdepth = 1;
            if (selectedTransitNetworks.InterfaceType.Equals("bridge", StringComparison.OrdinalIgnoreCase))
            {
                String addr = selectedTransitNetworks.InterfaceAddress.Substring(0, selectedTransitNetworks.InterfaceAddress.IndexOf('/'));
                Int32 networkAddr;
                if (Int32.TryParse(addr, out networkAddr))
                {
                    var transitnetwork = networkservice.ObservableNetworksCache.Items.Where(x => x.Address == networkAddr).FirstOrDefault();
                    networkdepth += GetParentNetworkCount(transitnetwork);
                }
            }
            return networkdepth;
        }
        /// <summary>
        /// Rules in order: empty or null passes; more than 12 characters fails; a value parsing to
        /// 0 passes. A positive value passes unless A and B both parse to the same number. Anything
        /// else, such as "abc" (TryParse fails and leaves 0) or "-5", fails with the
        /// invalid-character message.
        /// </summary>
        public Boolean ValidateSerialNumber(String propertyvalue, out String errormessage)
        {
            errormessage = string.Empty;
            if (string.IsNullOrEmpty(propertyvalue))
            {
                return true;
            }

            if (propertyvalue.Length > 12)
            {
                errormessage = Networks.Network_Add_SerialNoMaxError;
                return false;
            }

            Int64 value;
            if (Int64.TryParse(propertyvalue, out value) && value == 0)
            {
                return true;
            }

            if (value > 0)
            {
                if (Int64.TryParse(CbusSerialNumberA, out Int64 caserialnoa) && Int64.TryParse(CbusSerialNumberB, out Int64 caserialnob))
                {
                    if (caserialnoa == caserialnob)
                    {
                        errormessage = Networks.Network_Add_SerialNoIdenticalError;
                        return false;
                    }
                }
                return true;
            }

            errormessage = Networks.Network_Add_SerialNoInvalidChrError;
            return false;
        }

        /// <summary>
        /// Runs on the thread pool and returns false on an empty name, an address that is not a
        /// free candidate on the transit network, failed creation or failed verification. True
        /// means the verified bridge network's scan was started; the device-cache updates then run
        /// later, when the scan completes.
        /// </summary>
        public Task<bool> MakeLiveBridgeNetwork(int transitnetworkaddress, int bridgenetworkaddress, string networkname)
        {
            Log.Trace("Entered MakeLiveBridgeNetwork");

            return Task.Run(async () =>
            {
                if(string.IsNullOrEmpty(networkname))
                {
                    this.Log.Error("Network Name must not be empty");
                    return false;
                }

                // Refreshes the candidate addresses for the transit network so the requested
                // bridge address can be found among them.
                await UpdateUnitAddress(transitnetworkaddress);

                if (this.AvailableNetworkAddresses != null && this.AvailableNetworkAddresses.Count() > 0 && this.AvailableNetworkAddresses.Contains(bridgenetworkaddress))
                {
                    // Writes the field directly, without a change notification, because
                    // AddNetworkBridgeLive reads selectednetworkaddressesindex itself.
                    this.selectednetworkaddressesindex = this.AvailableNetworkAddresses.IndexOf(bridgenetworkaddress);
                }
                else
                {
                    this.Log.Error("Can not create bridge network with selected address");
                    return false;
                }

                Boolean created = await AddNetworkBridgeLive();
                if (created)
                {
                    this.ExecuteNetworkSelectionChange?.Invoke(bridgenetworkaddress);
                    await this.networkservice.OpenNetworkAsync(bridgenetworkaddress);

                    // Short pause after opening the network before its live state is watched and
                    // modified.
                    await Task.Delay(100);

                    // Re-Address the Far Network Bridge
                    Boolean isFarDeviceReAddressRequired = false;

                    // Subscribed before the scan is started, so the Completed status from
                    // StartNetworkScan is seen; Take(1) handles only the first completion. The
                    // handler reads isFarDeviceReAddressRequired when it runs, so it sees the
                    // value assigned from verification further down.
                    this.livenetworkservice.LiveNetworks.WatchValue(bridgenetworkaddress).WhereNotNull().Select(n => n.WhenAnyValue(s => s.ScanStatus)).Switch()
                                .Where(n => n == NetworkScanStatus.Completed).Take(1)
                                .Subscribe(async x =>
                                 {
                                     try
                                     {
                                         LiveNetwork brgnetwork = this.livenetworkservice.LookupLiveNetwork(bridgenetworkaddress);
                                         if (isFarDeviceReAddressRequired)
                                         {
                                             // Assume that Far Bridge is present in the newly created network, and get the unit Id of Far Bridge
                                             var farNetworkBridge = this.livenetworkservice.LookupLiveNetwork(bridgenetworkaddress)?.LiveDevices.Items.FirstOrDefault(device => device.UnitType.Equals("BRIDGE2F", StringComparison.OrdinalIgnoreCase) || device.UnitType.Equals("BRIDGE1F", StringComparison.OrdinalIgnoreCase));
                                             if (farNetworkBridge != null)
                                             {
                                                 // Moves the far bridge from its current unit address
                                                 // to the transit network's number, which is the
                                                 // address the next lookup in the bridge network
                                                 // searches for.
                                                 await this.livenetworkservice.ReaddressNetworkDevice(bridgenetworkaddress, farNetworkBridge.Address, transitnetworkaddress, false);
                                             }
                                         }
                                         // Add the Far Bridge to the Network Cache
                                         var bridgedevice = brgnetwork?.LiveDevices?.Items?.Where(x => x.Address == transitnetworkaddress).FirstOrDefault();
                                         if (bridgedevice != null)
                                         {
                                             // brgnetwork was looked up before the re-addressing,
                                             // but its device items are read only here,
                                             // afterwards.
                                             await deviceservice.AddDevice(bridgenetworkaddress, bridgedevice, bridgedevice.Address, false);
                                         }

                                         // Add the Near Bridge to the Network Cache
                                         var nearbridgedevice = this.livenetworkservice.LookupLiveNetwork(transitnetworkaddress)?.LiveDevices?.Items?.Where(x => x.Address == bridgenetworkaddress).FirstOrDefault();
                                         if (nearbridgedevice != null)
                                         {
                                             await deviceservice.AddDevice(transitnetworkaddress, nearbridgedevice, nearbridgedevice.Address, false);
                                         }
                                     }
                                     catch (Exception ex)
                                     {
                                         // Errors are only logged, because this async handler runs
                                         // outside the task returned to the caller.
                                         this.Log.Error(ex, "Could not add the bridge devices");
                                     }
                                 }).DisposeWith(disposables);

                    // Marks the bridge network as scanning before verification starts.
                    var networkinfo = this.livenetworkservice.LookupLiveNetwork(bridgenetworkaddress);
                    if (networkinfo != null)
                        networkinfo.ScanStatus = NetworkScanStatus.InProgress;

                    // Item1 says whether the bridge verified; Item2 says whether the far bridge
                    // must be re-addressed once the scan completes.
                    Tuple<bool, bool> bridgeverificationinfo = await this.networkservice.VerifyBridgeNetwork(bridgenetworkaddress);
                    if (bridgeverificationinfo.Item1)
                    {
                        isFarDeviceReAddressRequired = bridgeverificationinfo.Item2;

                        await Task.Delay(100);

                        await this.livenetworkservice.StartNetworkScan(bridgenetworkaddress);
                    }
                    else
                        return false;
                }
                else
                    return false;
                Log.Trace("Exited MakeLiveBridgeNetwork");
                return true;
            });
        }


        private async Task LoadPorts()
        {
            Log.Trace("Entered LoadPorts");

            try
            {
                SerialPortItems = await networkservice.GetPortListAsync();
            }
            finally
            {
                Log.Trace("Exited LoadPorts");
            }
        }

        private async Task LoadNetworks()
        {
            Log.Trace("Entered LoadNetworks");
            try
            {
                await this.networkservice.LoadNetworksAsync();
            }
            finally
            {

                Log.Trace("Exited LoadNetworks");
            }
        }

        /// <summary>
        /// Runs only the validator rules for the named property, then copies the validity and error
        /// messages into that property's shared state object; a null name does nothing.
        /// </summary>
        public override void Validate(String propertyname)
        {
            if (propertyname != null)
            {
                ValidationResult result = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));

                PropertyValidationState validationState = GetValidationState(propertyname);
                validationState.IsValid = result.IsValid;
                validationState.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        private void EnableValidation<TRet>(Expression<Func<NewNetworkViewModel, TRet>> property1)
        {
            // Takes the property name from the lambda, so v => v.NetworkName validates
            // "NetworkName".
            String propertyname = property1.Body.GetMemberInfo().Name;

            IObservable<TRet> onchanged = this.WhenAnyValue(property1);
            onchanged.Subscribe(value => Validate(propertyname)).DisposeWith(disposables);
        }

        private PropertyValidationState GetValidationState(String propertyname)
        {
            if (!validationstates.ContainsKey(propertyname))
            {
                // New states are created on first use with the scheduler's Dispatcher; later calls
                // return the same object, so bindings keep one instance per property.
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
            }
            return validationstates[propertyname];
        }

        /// <summary>
        /// Order matters: networks load first, so GetAvailableBridgeNetworkAddresses excludes
        /// addresses already used by networks. Devices load next, then the free unit addresses of
        /// the given network are fetched.
        /// </summary>
        private async Task UpdateUnitAddress(Int32 networkaddr)
        {
            await this.networkservice.LoadNetworksAsync();
            await this.deviceservice.GetDevicesAsync(networkaddr);
            this.availableunitaddresses = await this.deviceservice.GetListofAvailableUnitAddress(networkaddr);
            AvailableNetworkAddresses = GetAvailableBridgeNetworkAddresses();
            this.SelectedNetworkAddressesIndex = AvailableNetworkAddresses.Count() > 0 ? 0 : -1;

            // Raised again so bindings are notified even when the index keeps its previous value,
            // which RaiseAndSetIfChanged alone would skip.
            this.RaisePropertyChanged(nameof(this.SelectedNetworkAddressesIndex));
        }

        /// <summary>
        /// Scans addresses from 254 down to 0 and keeps those used by no network that are also free
        /// unit addresses on the transit network. With networks at 254 and 1 and free unit
        /// addresses 254, 253 and 10, the result is 253, 10, so index 0 is the highest candidate.
        /// </summary>
        private IEnumerable<Int32> GetAvailableBridgeNetworkAddresses()
        {
            List<Int32> availableaddresses = new List<Int32>();
            for (Int32 address = 254; address >= 0; address--)
            {
                if (!networkservice.ObservableNetworksCache.Items.Any(x => x.Address == address) && availableunitaddresses.Any(y => y == address))
                {
                    availableaddresses.Add(address);
                }
            }
            return availableaddresses;
        }

        private async Task ExecuteMakeNetwork()
        {
            // Sets the dialog result before the build starts and ignores the boolean the build
            // returns; SelectedTransitNetworks must be non-null here.
            DialogResult = true;
            await MakeLiveBridgeNetwork(this.SelectedTransitNetworks.Address, this.LiveBridgeNetworkAddress, this.NetworkName);
        }

        protected override void Dispose(Boolean disposing)
        {
            // Guards against a second call; subscriptions are released only on the disposing path,
            // before the base class disposes.
            if (this.disposed) return;

            if (disposing)
            {
                this.disposables.Dispose();
            }

            base.Dispose(disposing);

            this.disposed = true;
        }
    }
}
