/*
 * Keeps a keyed cache of C-Bus networks for the current project in step with a C-Gate server, and
 * creates, deletes, opens and verifies those networks by sending it commands. Create and delete
 * send their commands, save the project and then call LoadNetworksAsync. LoadNetworksAsync
 * rebuilds the full list from database queries and the live net list, then diffs it into the cache
 * that observers read through ObservableNetworksCache. Opening a bridge network first opens its
 * near-side parent network, which is parsed from the bridge's interface address. Verification
 * syncs the bridge unit on both sides and checks the type each side reports. Results are written
 * straight onto the cached Network objects as InterfaceState and InterfaceOpenError.
 */
namespace IxneNor.CBus.Commission.Services
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using CBus.Commission.Classes;
    using DynamicData;
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;
    using Splat;
    #endregion

    public partial class NetworkService : BaseDataService, INetworkService
    {
        #region Constants

        /// <summary>
        /// Used both as the attribute name asked for in SendGetCommandAsync and as the key read
        /// back from its response in VerifyBridgeNetwork.
        /// </summary>
        private const string type = "type";
        /// <summary>
        /// NetSyncNewUnit searches 408 server messages for this text, ignoring case, and treats a
        /// match as success rather than an error.
        /// </summary>
        private const string UNIT_ALREADY_IN_MODEL = "Unit already in model";
        /// <summary>
        /// VerifyBridgeNetwork searches 408 messages from the far-side sync for this text; a match
        /// means the far device must be readdressed, not that verification failed.
        /// </summary>
        private const string UnitAtGivenAddressNotFound = "Unit at given address not found";

        #endregion

        #region Fields

        private readonly IProjectService projectservice;
        /// <summary>
        /// Not readonly because the LiveNetworkService property fills it on first use.
        /// </summary>
        private ILiveNetworkService livenetworkservice;
        private readonly ISchedulerService schedulerservice;
        #endregion

        #region Properties

        public Subject<Network> NetworkChanged { get; } = new Subject<Network>();

        /// <summary>
        /// Keyed by Network.Address, so there is at most one cached network per address;
        /// LoadNetworksAsync replaces the contents through EditDiff.
        /// </summary>
        private readonly DynamicData.SourceCache<Network, int> networkscache = new DynamicData.SourceCache<Network, int>(n => n.Address);
        /// <summary>
        /// Resolved from the Splat locator on first access rather than in the constructor, then
        /// reused for every later call.
        /// </summary>
        protected ILiveNetworkService LiveNetworkService => livenetworkservice ?? (livenetworkservice = Locator.Current.GetService<ILiveNetworkService>());

        /// <summary>
        /// Read-only view of networkscache, created once in the constructor; the service changes
        /// the cache and observers only read it.
        /// </summary>
        public IObservableCache<Network, int> ObservableNetworksCache { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Each argument is optional and falls back to the Splat locator when null; a null
        /// cgateservice leaves CGate as the base class set it.
        /// </summary>
        public NetworkService(ICGateService cgateservice = null, IProjectService projectsvc = null, ISchedulerService schedulerSvc = null)
        {
            this.Log.Trace("Entered constructor NetworkService");

            if (cgateservice != null)
            {
                CGate = cgateservice;
            }

            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();

            schedulerservice = schedulerSvc ?? Locator.Current.GetService<ISchedulerService>();

            ObservableNetworksCache = this.networkscache.AsObservableCache();

            // Needs an IProjectService, passed in or registered with the locator.
            // HandleProjectClosed then runs each time the current project closes.
            this.projectservice.CurrentProjectClosed.Subscribe(_ => HandleProjectClosed());

            this.Log.Trace("Exited constructor NetworkService");
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The steps must run in this order. The database entry yields the oid that the default
        /// applications are created under. The project is saved before the net load so C-Gate loads
        /// the saved project. The cache reload comes last so it includes the new network.
        /// </summary>
        public async Task CreateNetworkAsync(int networkaddress, string networkname, CBus.Services.CreateNetworkType networktype, string interfaceaddress)
        {
            this.Log.Trace("Entered CreateNetworkAsync");

            // These argument checks run before the connection check, so a null argument is
            // reported even when C-Gate is unreachable.
            if (networkname == null) throw new ArgumentNullException(nameof(networkname));
            if (interfaceaddress == null) throw new ArgumentNullException(nameof(interfaceaddress));

            try
            {
                CheckCGateConnection();

                // create db entry
                var nettype = networktype switch
                {
                    CBus.Services.CreateNetworkType.SERIAL => "serial",
                    CBus.Services.CreateNetworkType.CNI => "cni",
                    CBus.Services.CreateNetworkType.WISER => "Wiser",
                    CBus.Services.CreateNetworkType.LORAX => "Lorax",
                    CBus.Services.CreateNetworkType.BRIDGE => "bridge",
                    _ => throw new ArgumentException($"Invalid networktype {networktype}"),
                };
                // The returned oid identifies the new database entry and is the only link passed
                // to CreateDefaultApplicationsAsync.
                var oid = await CGate.SendDBCreateNetCommandAsync(networkaddress, networkname, nettype, interfaceaddress);

                // create default apps
                await CreateDefaultApplicationsAsync(oid);

                // save project
                await CGate.SendProjectSaveAsync(ProjectName);

                // load
                await CGate.SendNetLoadCommandAsync();

                // finally reload networks
                await LoadNetworksAsync();
            }
            finally
            {
                this.Log.Trace("Exited CreateNetworkAsync");
            }
        }

        /// <summary>
        /// Does nothing when the address is not in the cache; otherwise it overwrites the cached
        /// TagName with the value read from the project database.
        /// </summary>
        public async Task RefreshNetworkNameAsync(int networkaddress)
        {
            var network = LookupNetwork(networkaddress);
            if (network != null)
            {
                // refresh name from tagname
                var tagnameresponse = await CGate.SendDBGetCommandAsync($"//{ProjectName}/Project/Network[Address={networkaddress}]/TagName");
                // When the response is null the tag name becomes null and is still written, which
                // clears the cached name.
                var tagname = tagnameresponse?.FirstOrDefault().Value;
                network.TagName = tagname;
            }
        }

        /// <summary>
        /// Merges three sources. The configured addresses come as pairs of database index and
        /// address. The net list gives live interface state. Two array reads give tag names and
        /// interface settings, keyed by database path. Each configured address produces one
        /// Network, and a missing key leaves that field empty with a warning. The finally block
        /// runs UpdateNotAccessibleNetworks even when the load throws.
        /// </summary>
        public async Task<IEnumerable<Network>> LoadNetworksAsync()
        {
            this.Log.Trace("Entered LoadNetworksAsync");
            try
            {
                CheckCGateConnection();
                var networks = new List<Network>();

                // configured networks
                var networkaddresses = await _LoadNetworkAddresses(ProjectName);
                // open networks
                var netlistresponse = await CGate.SendNetListCommandAsync(ProjectName);
                // Each net list line is parsed with GetValue. A line with no network= field yields
                // an empty string, which Convert.ToInt32 rejects with a FormatException that ends
                // the load.
                var netlistdata = new List<NetListNetworkData>();
                foreach (var ns in netlistresponse)
                {
                    // For the line "network=254 State=ok InterfaceState=running" this gives
                    // address "254", state "ok" and interface state "running".
                    var address = GetValue("network=", ns);
                    var state = GetValue("State=", ns);
                    var interfacestate = GetValue("InterfaceState=", ns);
                    var data = new NetListNetworkData
                    {
                        NetworkAddress = Convert.ToInt32(address),
                        State = state,
                        InterfaceState = interfacestate,
                    };

                    netlistdata.Add(data);
                }

                // Both results are dictionaries keyed by full database path. The loop below
                // indexes them by each network's database position, not by its C-Bus address.
                var tagnames = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network[*]/TagName");
                var interfaces = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network[*]/Interface");

                // Each pair splits into its Key, the database index, and its Value, the network
                // address; the bridge check below also reads Value.
                foreach (var (dbgetindex, address) in networkaddresses)
                {
                    // For database index 1 this builds "Project/Network[1]", so the tag name key
                    // becomes "Project/Network[1]/TagName".
                    var networkpath = "Project" + $"/Network[{dbgetindex}]";
                    // A configured network missing from the net list has no live data, so its
                    // interface state stays NA.
                    var networkdata = netlistdata.FirstOrDefault(item => item.NetworkAddress == address);

                    var tagname = string.Empty;
                    var interfacetype = string.Empty;
                    var interfaceaddress = string.Empty;
                    var interfacestate = NetworkInterfaceState.NA;

                    try
                    {
                        tagname = tagnames[networkpath + "/TagName"];
                    }
                    catch (KeyNotFoundException e)
                    {
                        this.Log.Warn(e, $"Missing TagName for network {address}");
                    }

                    try
                    {
                        interfacetype = interfaces[networkpath + "/Interface/InterfaceType"];
                    }
                    catch (KeyNotFoundException e)
                    {
                        this.Log.Warn(e, $"Missing InterfaceType for network {address}");
                    }

                    try
                    {
                        interfaceaddress = interfaces[networkpath + "/Interface/InterfaceAddress"];
                    }
                    catch (KeyNotFoundException e)
                    {
                        this.Log.Warn(e, $"Missing InterfaceAddress for network {address}");
                    }

                    if (networkdata != null)
                    {
                        interfacestate = CGateUtilities.ParseNetworkInterfaceState(networkdata.InterfaceState);
                    }

                    // An interface address with more than two slash-separated parts is treated as
                    // a bridged path whose first segment is a network address. For "10/20/30" the
                    // path is shown only if 10 is a configured network, otherwise it is left
                    // empty. Shorter addresses are shown as they are. If the first segment will
                    // not parse, the raw address is shown and a warning is logged.
                    var displaynetworkpath = string.Empty;
                    try
                    {
                        if (interfaceaddress.Split("/", StringSplitOptions.None).Length > 2)
                        {
                            if (networkaddresses.Any(x => x.Value.Equals(int.Parse(interfaceaddress.Split("/", StringSplitOptions.None)[0]))))
                                displaynetworkpath = interfaceaddress;
                            else
                                displaynetworkpath = string.Empty;
                        }
                        else
                        {
                            displaynetworkpath = interfaceaddress;
                        }
                    }
                    catch (Exception ex)
                    { displaynetworkpath = interfaceaddress; this.Log.Warn(ex); }
                    networks.Add(new Network
                    {
                        TagName = tagname,
                        Address = address,
                        InterfaceType = interfacetype,
                        InterfaceAddress = interfaceaddress,
                        InterfaceState = interfacestate,
                        NetworkPath = displaynetworkpath
                    });
                }
                // EditDiff adds new addresses and removes addresses that are gone. It updates only
                // the entries the comparer finds changed, so unchanged Network instances stay
                // cached and observers see only the real differences.
                networkscache.EditDiff(networks, new Network.EditDiffComparer());

                // Runs only after the cache update succeeds, and before the new list is returned.
                await LiveNetworkService.AddOrUpdateDaliLinesFromGatewayList();
                return networks;
            }
            finally
            {
                // Runs on success and on failure, so the not-accessible marks are refreshed after
                // every load attempt.
                UpdateNotAccessibleNetworks();
                this.Log.Trace("Exited LoadNetworksAsync");
            }

        }

        /// <summary>
        /// Finds the first occurrence of prefix and returns the text after it up to the next
        /// separator, or to the end of the string. For prefix "State=" and data "network=254
        /// State=ok InterfaceState=running", search starts at "State=ok ...", end is 8, and
        /// search[6..8] gives "ok". Matching is a plain substring search, so the first occurrence
        /// wins even when it sits inside a longer key.
        /// </summary>
        private string GetValue(string prefix, string data, string separator = " ")
        {
            var returnvalue = string.Empty;

            // A blank prefix or blank data, like a prefix that is not found, returns an empty
            // string instead of throwing.
            if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(data)) return returnvalue;

            var index = data.IndexOf(prefix, StringComparison.InvariantCulture);
            if (index >= 0)
            {
                var search = data[index..];
                var end = search.IndexOf(separator, StringComparison.InvariantCulture);
                end = end == -1 ? search.Length : end;
                returnvalue = search[prefix.Length..end];
            }

            return returnvalue;
        }

        /// <summary>
        /// DALI sessions are stopped and live state is cleared before C-Gate closes the network.
        /// Close comes before the net delete, then the project database entry is removed and the
        /// project saved. The final reload lets EditDiff drop the deleted address from the cache.
        /// </summary>
        public async Task DeleteNetworkAsync(int networkaddress)
        {
            this.Log.Trace("Entered DeleteNetworkAsync");
            try
            {
                CheckCGateConnection();

                var projectname = projectservice.CurrentProject.Name;

                // if dali then close and clear daliline
                await TryCloseDaliSessionsAsync(projectname, networkaddress);

                LiveNetworkService.ClearAllDaliLines(networkaddress);
                LiveNetworkService.ClearNetwork(networkaddress);

                // close network
                await CGate.SendNetCloseCommandAsync(networkaddress);
                // delete network
                await CGate.SendNetDeleteCommandAsync(networkaddress);
                // delete network from project
                await CGate.SendDBDeleteCommandAsync($"//{projectname}/{networkaddress}");
                // save project
                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

                // finally reload networks
                await LoadNetworksAsync();
            }
            finally
            {
                this.Log.Trace("Exited DeleteNetworkAsync");
            }

        }

        /// <summary>
        /// The network must already be cached; otherwise it throws before any state changes, and
        /// the finally block still runs. A successful open sets OPEN. Any other status after the
        /// open leaves OPENING in place. A 408 CommandException sets CLOSED with the server's
        /// message, and any other failure sets CLOSED with the generic error and is logged.
        /// </summary>
        public async Task OpenNetworkAsync(int networkaddress)
        {
            this.Log.Trace("Entered OpenNetworkAsync");
            try
            {
                CheckCGateConnection();
                var lookup = networkscache.Lookup(networkaddress);
                var network = lookup.HasValue ? lookup.Value : null;
                if (network == null)
                {
                    throw new Exception($"Network for address {networkaddress} not found. Networks must be loaded.");
                }
                try
                {
                    // Clearing the old error and setting OPENING first means observers see the
                    // attempt in progress.
                    network.InterfaceOpenError = null;
                    network.InterfaceState = NetworkInterfaceState.OPENING;

                    // Bridge detection compares the lowercased InterfaceType with the bridge entry
                    // of CommissionConstants.NetworkTypes; the same test appears in several
                    // methods below.
                    var isbridgenetwork = network.InterfaceType.ToLowerInvariant() == CommissionConstants.NetworkTypes[CBus.Services.CreateNetworkType.BRIDGE];

                    if (isbridgenetwork)
                    {
                        // When opening a bridge network we also have to open the parents network (specific to this bridge network).
                        // Parents' network is identified from interface address.
                        var parentaddress = Convert.ToInt32(RegexBridgedInterfacePath.Matches(network.InterfaceAddress).Single().Groups["nearsidenetwork"].Value);
                        // OpenParentNetworksOfBridge may call OpenNetworkAsync on the parent, so a
                        // chain of bridges opens its parents first, one level at a time.
                        var parentopen = await OpenParentNetworksOfBridge(parentaddress);
                        if (!parentopen)
                        {
                            network.InterfaceState = NetworkInterfaceState.CLOSED;
                            network.InterfaceOpenError = $"{CBus.Language.Networks.Error_ParentNetworkOpen}-{parentaddress}";
                            return;
                        }
                    }

                    await CGate.SendBackgroundNetOpenCommandAsync(projectservice.CurrentProject.Name, networkaddress);
                    var status = await GetNetworkStatusAsync(networkaddress);
                    if (status == NetworkInterfaceState.OPEN)
                    {
                        network.InterfaceState = NetworkInterfaceState.OPEN;
                        return;
                    }
                }
                catch (CommandException ex)
                {
                    if (ex.ServerCode == 408)
                    {
                        if (network != null)
                        {
                            network.InterfaceState = NetworkInterfaceState.CLOSED;
                            network.InterfaceOpenError = ex.ServerMessage;
                        }
                    }
                    else
                    {
                        this.Log.Error(ex, "Exception in OpenNetworkAsync");
                        network.InterfaceState = NetworkInterfaceState.CLOSED;
                        network.InterfaceOpenError = CBus.Language.Networks.Error_GenericOpenNetworkError;
                    }
                }
                catch (Exception ex)
                {
                    this.Log.Error(ex, "Exception in OpenNetworkAsync");
                    network.InterfaceState = NetworkInterfaceState.CLOSED;
                    network.InterfaceOpenError = CBus.Language.Networks.Error_GenericOpenNetworkError;
                }

            }
            finally
            {
                UpdateNotAccessibleNetworks();
                this.Log.Trace("Exited OpenNetworkAsync");
            }
        }

        /// <summary>
        /// Returns (verified, readdressFarDevice). A network that is not a bridge returns (false,
        /// false) without sending commands. When the far-side sync reports no unit at the address,
        /// readdressFarDevice becomes true and the far-side type check is skipped, but the near
        /// side is still checked. Every failure path closes the network with an error message.
        /// </summary>
        public async Task<Tuple<bool, bool>> VerifyBridgeNetwork(int bridgenetworkaddress)
        {
            bool result = false;
            bool readdressFarDevice = false;
            CheckCGateConnection();
            var lookup = networkscache.Lookup(bridgenetworkaddress);
            var network = lookup.HasValue ? lookup.Value : null;
            if (network == null)
            {
                throw new Exception($"Network for address {bridgenetworkaddress} not found. Networks must be loaded.");
            }

            var isbridgenetwork = network.InterfaceType.ToLowerInvariant() == CommissionConstants.NetworkTypes[CBus.Services.CreateNetworkType.BRIDGE];

            if (isbridgenetwork)
            {
                //1. Try to sync new unit using bridge address over near network serial interface, only bridge device should be able to respond. This
                //    will force access to the near-side, and prevent false positives where there is another serial device on the near-side network.
                // and
                //2. Try to sync new unit using bridge address on open bridge network to verify there is a bridge unit connected on the bridge network (far-side)
                var parentaddress = Convert.ToInt32(RegexBridgedInterfacePath.Matches(network.InterfaceAddress).Single().Groups["nearsidenetwork"].Value);
                try
                {
                    try
                    {
                        // On the bridge network, the far-side bridge unit is addressed by the
                        // near-side network number, parentaddress.
                        await NetSyncNewUnit(bridgenetworkaddress, parentaddress);
                    }
                    catch (CommandException ex)
                    {
                        // check if the bridge network is already in the commisioning model or if its not readdressed as default bridge address.
                        if (ex.ServerCode == 408 && ex.ServerMessage.Contains(UnitAtGivenAddressNotFound, StringComparison.OrdinalIgnoreCase))
                            readdressFarDevice = true;
                        else
                        {
                            result = false;
                            this.Log.Error(ex);
                            UpdateAndCloseBridgeNetwork(network, bridgenetworkaddress, CBus.Language.Networks.Error_FailedToVerifyBridgeDevices);
                            return new Tuple<bool, bool>(result, readdressFarDevice);
                        }
                    }
                    IDictionary<string, string> response;
                    if (!readdressFarDevice)
                    {
                        // The unit must report type BRIDGE1F or BRIDGE2F, ignoring case; a null,
                        // empty or different response counts as no far-side bridge.
                        response = await CGate.SendGetCommandAsync($"//{projectservice.CurrentProject.Name}/{bridgenetworkaddress}/p/{parentaddress}", type, CommandPriority.Priority_10);
                        if (!(response != null && response.Count >= 1) || !response.ContainsKey(type) || (!response[type].Equals("BRIDGE1F", StringComparison.OrdinalIgnoreCase) && !response[type].Equals("BRIDGE2F", StringComparison.OrdinalIgnoreCase)))
                        {
                            // not verified
                            result = false;
                            UpdateAndCloseBridgeNetwork(network, bridgenetworkaddress, CBus.Language.Networks.Error_NoFarBridgeDevice);
                            return new Tuple<bool, bool>(result, readdressFarDevice);
                        }
                        else
                        {
                            // network is verified now. 
                            result = true;
                        }
                    }

                    // sync the other side
                    await NetSyncNewUnit(parentaddress, bridgenetworkaddress);
                    // Mirror of the far-side check: on the parent network, the unit at the bridge
                    // network's address must report BRIDGE1N or BRIDGE2N.
                    response = await CGate.SendGetCommandAsync($"//{projectservice.CurrentProject.Name}/{parentaddress}/p/{bridgenetworkaddress}", type, CommandPriority.Priority_10);
                    if (!(response != null && response.Count >= 1) || !response.ContainsKey(type) || (!response[type].Equals("BRIDGE1N", StringComparison.OrdinalIgnoreCase) && !response[type].Equals("BRIDGE2N", StringComparison.OrdinalIgnoreCase)))
                    {
                        // not verified
                        result = false;
                        UpdateAndCloseBridgeNetwork(network, bridgenetworkaddress, CBus.Language.Networks.Error_NoNearBridgeDevice);
                        return new Tuple<bool, bool>(result, readdressFarDevice);
                    }
                    else
                    {
                        // network is verified now. 
                        result = true;
                    }
                }
                catch (CommandException ex)
                {
                    // Catches CommandExceptions from the near-side sync and from either type read;
                    // the inner catch only covers the first sync.
                    result = false;
                    this.Log.Error(ex);
                    UpdateAndCloseBridgeNetwork(network, bridgenetworkaddress, CBus.Language.Networks.Error_FailedToVerifyBridgeDevices);
                    return new Tuple<bool, bool>(result, readdressFarDevice);
                }                

            }
            // Reached only for networks that are not bridges, or after the near-side check passes.
            return new(result, readdressFarDevice);
        }
        /// <summary>
        /// Records the closed state and the error on the cached network, then asks C-Gate to close
        /// the bridge network.
        /// </summary>
        private async Task UpdateAndCloseBridgeNetwork(Network network, int bridgenetworkaddress, string errorMessage)
        {
            network.InterfaceState = NetworkInterfaceState.CLOSED;
            network.InterfaceOpenError = errorMessage;
            CloseNetworkAsync(bridgenetworkaddress);
        }

        /// <summary>
        /// Marks the cached network NotAccessible. Any exception, including a lost connection or an
        /// address that is not cached, is logged and not rethrown.
        /// </summary>
        public void updateNotAccessibleNetworkstatus(int networkaddress)
        {
            this.Log.Trace("Entered OpenNetworkAsync");
            try
            {
                CheckCGateConnection();
                var lookup = networkscache.Lookup(networkaddress);
                var network = lookup.HasValue ? lookup.Value : null;
                network.InterfaceState = NetworkInterfaceState.NotAccessible;
            }
            catch (Exception ex)
            {
                this.Log.Error(ex, "Exception in updateNotAccessibleNetworkstatus");
            }
        }

        /// <summary>
        /// The out list is filled only from GetReachableNetworks for the given address. The method
        /// also builds a tree: each network that is not a bridge becomes a root, and bridge
        /// networks hang under their near-side network.
        /// </summary>
        public void DeleteBridgeNetwork(int networkaddress, out List<int> connectednetworkaddress)
        {
            CheckCGateConnection();
            var networkslist = GetReachableNetworks(networkaddress, out var root);
            connectednetworkaddress = new List<int>();
            TreeNode<Network, int> parentnode = new();
            var bridgenetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CBus.Services.CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());
            var interfacenetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CBus.Services.CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());
            // Bridge networks are keyed by address, and each one's parent is parsed from its
            // interface address; Single() throws if a bridge's interface address does not match
            // the pattern exactly once.
            var tree = bridgenetworks.ToList().ToTree
            (
                item => item.Address,
                findparent => Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress).Single().Groups["nearsidenetwork"].Value),
                ObservableNetworksCache
            );
            List<TreeNode<Network, int>> treenode = new List<TreeNode<Network, int>>();
            foreach (var item in interfacenetworks)
            {
                // Networks that are not bridges become roots at level 0 with empty child lists.
                treenode.Add(new TreeNode<Network, int>
                {
                    Item = item,
                    Level = 0,
                    Children = new(),
                });
            }
            // Attaches a node only when its ParentId equals a root's address, and skips nodes
            // already present so none are added twice.
            foreach (var nodes in tree)
            {
                var parent = treenode.FirstOrDefault(x => x.Item.Address == nodes.ParentId);
                if (parent != null)
                {

                    if (!parent.Children.Contains(nodes))
                    {
                        parent?.Children.Add(nodes);
                    }
                }
            }
            // Picks the root whose descendants include the requested address; this is null when no
            // such root exists.
            parentnode = treenode.FirstOrDefault(x => x.Descendants().Any(c => c.Item.Address == networkaddress));
            var tlist = parentnode != null ? parentnode.Descendants().ToList() : null;
            TreeNode<Network, int> treenodelist = tlist != null ? tlist.FirstOrDefault(x => x.Item.Address == networkaddress) : null;
            foreach (var addresslist in networkslist)
            {
                connectednetworkaddress.Add(addresslist);
            }
            UpdateNotAccessibleNetworks();
        }

        /// <summary>
        /// Returns false rather than throwing when the address is not cached or the connection
        /// check fails, because every exception here is caught.
        /// </summary>
        public  bool IsBridgeNetwork(int networkaddress)
        {
            this.Log.Trace("Entered OpenNetworkAsync");
            try
            {
                CheckCGateConnection();
                var lookup = networkscache.Lookup(networkaddress);
                var network = lookup.HasValue ? lookup.Value : null;
                if (network == null)
                {
                    throw new Exception($"Network for address {networkaddress} not found. Networks must be loaded.");
                }
                return (network.InterfaceType.ToLowerInvariant() == CommissionConstants.NetworkTypes[CBus.Services.CreateNetworkType.BRIDGE]);
            }
            catch (Exception)
            { 
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Retries only on CommandException, by recursion. With retrycount 2 there are up to three
        /// attempts, and the last failure is rethrown. Other exceptions are not retried.
        /// </summary>
        private async Task QuickSyncUnit(int networkaddress, int parentaddress, int retrycount = 0)
        {
            try
            {
                await CGate.SendQSyncCommandAsync(projectservice.CurrentProject.Name, networkaddress, parentaddress, CommandPriority.Priority_4);
            }
            catch (CommandException ex)
            {
                if (retrycount > 0)
                {
                    retrycount--;
                    await QuickSyncUnit(networkaddress, parentaddress, retrycount);
                }
                else
                {
                    throw ex;
                }
            }
            UpdateNotAccessibleNetworks(); 
        }

        /// <summary>
        /// A 408 whose message says the unit is already in the model counts as success, so
        /// re-running verification on a known unit does not fail; other CommandExceptions are
        /// rethrown.
        /// </summary>
        private async Task NetSyncNewUnit(int networkaddress, int unitaddress)
        {
            try
            {                
                await CGate.SendNetSyncNewCommandAsync(projectservice.CurrentProject.Name, networkaddress, unitaddress, CommandPriority.Priority_4);
            }
            catch(CommandException ex) 
            { 
                if (ex.ServerCode == 408 && ex.ServerMessage.Contains(UNIT_ALREADY_IN_MODEL, StringComparison.OrdinalIgnoreCase))
                { 
                }                    
                else
                {
                    throw ex;
                }
            }            
        }

        /// <summary>
        /// Returns true when the parent network is cached and is open already or after an open
        /// attempt. It returns false when the parent is not cached, after refreshing the
        /// not-accessible marks.
        /// </summary>
        private async Task<bool> OpenParentNetworksOfBridge(int parentaddress)
        {
            // Taking parent network info from network node.
            var parentnetwork = LookupNetwork(parentaddress);
            if (parentnetwork != null)
            {
                var status = await GetNetworkStatusAsync(parentaddress);
                if (status == NetworkInterfaceState.OPEN)
                {
                    return true;
                }
                // OpenNetworkAsync records most failures on the parent Network instead of
                // throwing, so the status is queried again to decide the result.
                await OpenNetworkAsync(parentaddress);
                status = await GetNetworkStatusAsync(parentaddress);
                return status == NetworkInterfaceState.OPEN;
            }
            UpdateNotAccessibleNetworks();
            return false;
        }

    }
}
