/*
 * Queries and closes C-Gate networks for the current project and works out bridge relationships
 * among the networks held in networkscache. The status and close operations send commands through
 * CGate after CheckCGateConnection. They write the resulting InterfaceState back into the matching
 * cached network and call UpdateNotAccessibleNetworks in their finally blocks. The bridge helpers
 * keep the cached networks whose lowercased InterfaceType equals the bridge constant and build a
 * tree from them, taking each bridge's parent id from the nearsidenetwork group of its
 * InterfaceAddress. GetRemoteNetworkPath and GetListofRemoteNetwork also hang those trees under
 * non-bridge root nodes and walk parent chains to count the bridges between two networks.
 */
using DynamicData;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Asks C-Gate for the interface state of one network of the current project and stores it
        /// on the cached network with that address. It then signals NetworkChanged with null so
        /// listeners re-read. Exceptions from the connection check or the command are not caught
        /// here, but the finally block still refreshes the not-accessible list.
        /// </summary>
        public async Task<CBus.Core.NetworkInterfaceState> GetNetworkStatusAsync(int networkaddress)
        {
            Log.Trace("Entered GetNetworkStatusAsync");
            try
            {
                CheckCGateConnection();
                var status = await CGate.SendGetNetworkStatusCommandAsync(projectservice.CurrentProject.Name, networkaddress);
                // A missing cache entry is not an error: the status is still returned and the
                // change is still signalled.
                if (networkscache.Lookup(networkaddress) is { HasValue: true, Value: { } network })
                {
                    network.InterfaceState = status;
                }
                NetworkChanged.OnNext(null);
                return status;
            }
            finally
            {
                UpdateNotAccessibleNetworks();
                Log.Trace("Exited GetNetworkStatusAsync");
            }
        }

        /// <summary>
        /// Ends every DALI session whose name starts with the partial name built from the project
        /// and network address. Failures are logged and swallowed, so callers get no exception from
        /// this method for connection or command errors.
        /// </summary>
        public async Task TryCloseDaliSessionsAsync(string projectname, int networkaddress)
        {
            Log.Trace("Entered TryCloseDaliSessionsAsync");
            try
            {
                CheckCGateConnection();
                var sessions = await CGate.SendDaliSessionListCommandAsync();
                var sessionid = CGate.GeneratePartialDaliSessionNetworkName(projectname, networkaddress);
                // This is a prefix match: any session name that begins with the generated partial
                // name is closed.
                var sessionstoclose = sessions.Where(x => x.StartsWith(sessionid));
                foreach (var session in sessionstoclose)
                {
                    // A failure on one session is logged, and the loop moves on to the remaining
                    // sessions.
                    try
                    {
                        await CGate.SendDaliSessionEndCommandAsync(session);
                    }
                    catch (CBus.CGate.ConnectionException exception)
                    {
                        Log.Error(exception, "connection missing");
                    }
                    catch (CBus.CGate.CommandApi.CommandException exception)
                    {
                        Log.Error(exception);
                    }
                }
            }
            catch (CBus.CGate.ConnectionException exception)
            {
                Log.Error(exception);
            }
            catch (CBus.CGate.CommandApi.CommandException exception)
            {
                Log.Error(exception);
            }
            finally
            {
                Log.Trace("Exited TryCloseDaliSessionsAsync");
            }
        }

        /// <summary>
        /// Closes a network and then its child bridged networks. DALI sessions are ended before the
        /// network itself is closed, and each close is mirrored in the cache as CLOSED. A failing
        /// close command propagates and stops the loop, so later children stay open, though the
        /// finally block still runs.
        /// </summary>
        public async Task CloseNetworkAsync(int networkaddress)
        {
            Log.Trace("Entered CloseNetworkAsync");
            try
            {
                CheckCGateConnection();
                var projectname = projectservice.CurrentProject.Name;
                await TryCloseDaliSessionsAsync(projectname, networkaddress);
                await CGate.SendNetCloseCommandAsync(networkaddress);
                UpdateCloseNetworkStatus(networkaddress);
                // Includes bridges further down the chain, not only direct children, as collected
                // by GetChildBridgedNetwork.
                var childbridgenetworks = GetChildBridgedNetwork(networkaddress);
                foreach (var childnetwork in childbridgenetworks)
                {
                    await CGate.SendNetCloseCommandAsync(childnetwork);
                    UpdateCloseNetworkStatus(childnetwork);
                }
            }
            finally
            {
                UpdateNotAccessibleNetworks();
                Log.Trace("Exited CloseNetworkAsync");
            }
        }

        /// <summary>
        /// Marks a cached network CLOSED; an address not in the cache is ignored.
        /// </summary>
        private void UpdateCloseNetworkStatus(int networkaddress)
        {
            if (networkscache.Lookup(networkaddress) is { HasValue: true, Value: { } network })
            {
                network.InterfaceState = CBus.Core.NetworkInterfaceState.CLOSED;
            }
        }

        /// <summary>
        /// Returns the highest address in 0–254 that no cached network uses, scanning downward. For
        /// example, with 254 and 253 taken it returns 252. It returns -1 when all 255 addresses are
        /// in use.
        /// </summary>
        public int NextAvailableNetworkAddress()
        {
            Log.Trace("Entered NextAvailableNetworkAddress");
            try
            {
                // Max network address is 254 (0 - 254)
                for (var address = 254; address >= 0; address--)
                {
                    // Each candidate rescans the whole cache, so the cost grows with the cache
                    // size times the number of addresses tried.
                    if (!networkscache.Items.Any(network => network.Address == address))
                    {
                        return address;
                    }
                }

                return -1;
            }
            finally
            {
                Log.Trace("Exited NextAvailableNetworkAddress");
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on TagName.
        /// </summary>
        public bool NetworkNameExists(string name)
        {
            Log.Trace("Entered NetworkNameExists");
            try
            {
                return networkscache.Items.Any(n => n.TagName == name);
            }
            finally
            {
                Log.Trace("Exited NetworkNameExists");
            }
        }

        /// <summary>
        /// Collects the addresses of bridge-tree nodes connected to networkaddress. A node from the
        /// built tree is taken when it, its parent, or any of its descendants has networkaddress as
        /// its address or parent id. Its address, its parent id and all descendant addresses are
        /// then added. Exceptions, such as an InterfaceAddress the regex does not match, reach the
        /// caller.
        /// </summary>
        public IEnumerable<int> GetBridgedNetworks(int networkaddress)
        {
            var filteredBridgeNetwork = networkscache.Items.Where(x =>
                CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());

            // Single() throws unless the pattern matches the interface address exactly once; the
            // matched nearsidenetwork number becomes the node's parent id.
            var networktree = filteredBridgeNetwork.ToList().ToTree(item => item.Address, findparent =>
            Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress).Single().Groups["nearsidenetwork"].Value), ObservableNetworksCache);
            IEnumerable<int> bridgednetworks = Enumerable.Empty<int>();
            foreach (var treenode in networktree)
            {
                IList<TreeNode<Network, int>> nodes = treenode.Descendants().Where(x => x.ParentId == networkaddress || x.Item.Address == networkaddress).ToList();
                if (treenode.ParentId == networkaddress || treenode.Item.Address == networkaddress || nodes.Any())
                {
                    // Append builds a deferred sequence, and Distinct at the end removes repeats
                    // such as a parent id shared by several nodes.
                    bridgednetworks = bridgednetworks.Append(treenode.Item.Address);
                    bridgednetworks = bridgednetworks.Append(treenode.ParentId);
                    foreach (var child in treenode.Descendants())
                    {
                        bridgednetworks = bridgednetworks.Append(child.Item.Address);
                    }
                }
            }

            return bridgednetworks.Distinct();
        }

        /// <summary>
        /// Returns the TagName of the first cached network whose Address equals deviceaddress. It
        /// returns an empty string when there is no such network or the lookup throws.
        /// </summary>
        public string GetLinkedBridgedNetwork(int deviceaddress)
        {
            Log.Trace("Entered GetLinkedBridgedNetwork");
            try
            {
                foreach (var networkDataItem in networkscache.Items)
                {
                    if (networkDataItem.Address.Equals(deviceaddress))
                    {
                        return networkDataItem.TagName.ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                return string.Empty;
            }

            Log.Trace("Exited GetLinkedBridgedNetwork");
            return string.Empty;
        }

        /// <summary>
        /// Gathers bridges below networkaddress at any depth: a descendant is taken when its parent
        /// is networkaddress or a node already taken.
        /// </summary>
        public IEnumerable<int> GetChildBridgedNetwork(int networkaddress)
        {
            Log.Trace("Entered GetChildBridgedNetwork");
            IEnumerable<int> childBridgeNetwork = Enumerable.Empty<int>();
            try
            {
                var filteredBridgeNetwork = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE]
                == x.InterfaceType.ToLowerInvariant());
                var networktree = filteredBridgeNetwork.ToList().ToTree(item => item.Address, findparent
                => Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress).Single().Groups["nearsidenetwork"].Value), ObservableNetworksCache);

                foreach (var treenode in networktree)
                {
                    foreach (var child in treenode.Descendants())
                    {
                        // A grandchild is found only if its parent was appended earlier, so deeper
                        // levels depend on Descendants yielding parents before their children.
                        // Contains re-enumerates the growing deferred Append chain on every check.
                        if (child.ParentId == networkaddress || childBridgeNetwork.Contains(child.ParentId))
                            childBridgeNetwork = childBridgeNetwork.Append(child.Item.Address);
                    }
                }

                return childBridgeNetwork.Distinct();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                return childBridgeNetwork.Distinct();
            }
            finally
            {
                Log.Trace("Exited GetChildBridgedNetwork");
            }
        }

        /// <summary>
        /// When UUID is > 7 brigdes(i.e. 8 ) PCUIs cannot discover that unit so there is no point to retun UUID more than 7 bridges
        /// </summary>
        public string GetRemoteNetworkPath(int networkaddress, int remotenetwork, out string bridgeCount)
        {
            // Builds the bridge hops from networkaddress to remotenetwork as seven space-separated
            // slots, with every unused slot holding 0xff. The hop count is reported through
            // bridgeCount, which stays 0x0 when no common ancestor is found.
            bridgeCount = "0x0";
            string[] uuid = new string[7];
            Array.Fill(uuid, value: "0xff");
            string remoteNetworkPath = string.Join(" ", uuid);
            var filteredBridgeNetwork = networkscache.Items.Where(x =>
               CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());

            var filteredRemainingNetwork = networkscache.Items.Where(x =>
                CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());

            var networktree = filteredBridgeNetwork.ToList().ToTree(item => item.Address, findparent =>
           Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress).Single().Groups["nearsidenetwork"].Value), ObservableNetworksCache);
            // Every non-bridge network becomes a level 0 root, and each bridge tree node whose
            // parent id is a root's address is attached under it.
            var creatingRootNode = new List<TreeNode<Network, int>>();

            foreach (var bridgeNetwork in filteredRemainingNetwork)
            {
                creatingRootNode.Add(new TreeNode<Network, int>
                {
                    Item = bridgeNetwork,
                    Level = 0,
                    Children = new List<TreeNode<Network, int>>()
                });
            }

            foreach (var nodes in networktree)
            {
                var nodedata = creatingRootNode.FirstOrDefault(x => x.Item.Address == nodes.ParentId);
                if (nodedata != null)
                {
                    if (!nodedata.Children.Contains(nodes))
                    {
                        nodedata?.Children.Add(nodes);
                    }
                }
            }

            // This is the root whose subtree contains the source. Source and target are then
            // looked up only among that root's descendants, so a target under another root leaves
            // the default path.
            var getParentNodeFromChild = creatingRootNode.FirstOrDefault(x => x.Descendants().Any(c => c.Item.Address == networkaddress));

            // For the same network there are no hops: all slots stay 0xff and the count stays 0x0.
            if (remotenetwork == networkaddress)
            {
                return remoteNetworkPath;
            }
            var stopnodes = getParentNodeFromChild.Descendants();
            var source = stopnodes.FirstOrDefault(x => x.Item.Address == networkaddress);
            var target = stopnodes.FirstOrDefault(x => x.Item.Address == remotenetwork);

            List<int> sourcenodes = new();
            List<int> destinationnodes = new();
            List<int> commancestorodes = new();
            //Source-Parents
            var traversenode = source;
            // The source's immediate parent id is kept so it can be dropped from the hop list
            // later.
            var sparentid = traversenode.ParentId;

            // Walks upward by ParentId, recording the source first and the topmost node last.
            while (traversenode.Parent != null)
            {
                sourcenodes.Add(traversenode.Item.Address);
                traversenode = stopnodes.FirstOrDefault(x => x.Item.Address == traversenode.ParentId);
            }
            sourcenodes.Add(traversenode.Item.Address);

            //Destination-Parents

            traversenode = target;
            if (traversenode == null)
                return remoteNetworkPath;
            while (traversenode.Parent != null)
            {
                destinationnodes.Add(traversenode.Item.Address);
                traversenode = stopnodes.FirstOrDefault(x => x.Item.Address == traversenode.ParentId);
            }
            destinationnodes.Add(traversenode.Item.Address);

            // Intersect keeps the source order, so the first shared address is the nearest common
            // ancestor.
            var commoninter = sourcenodes.Intersect(destinationnodes);
            int? commonancestor = commoninter?.Cast<int?>().FirstOrDefault();

            if (commonancestor.HasValue)
            {
                // The path is the source up to and including the ancestor, then the target side
                // below the ancestor in top-down order. For example, source chain [5,3,1] and
                // target chain [7,3,1] give ancestor 3, then [5,3] plus [7]. Removing 5 and the
                // source's parent 3 leaves [7], so slot one holds 7 in hex and bridgeCount is 1 in
                // hex.
                commancestorodes.AddRange(sourcenodes.GetRange(0, sourcenodes.IndexOf(commonancestor.Value) + 1));
                var destinationnodereverse = destinationnodes.GetRange(0, destinationnodes.IndexOf(commonancestor.Value));
                destinationnodereverse.Reverse();
                commancestorodes.AddRange(destinationnodereverse);
                // Remove drops only the first occurrence of each value.
                commancestorodes.Remove(networkaddress);
                commancestorodes.Remove(sparentid);
                // More than seven hops leave every slot as 0xff, but bridgeCount below still
                // carries the full count.
                if (commancestorodes.Count <= 7)
                    commancestorodes.Select(x => DataHelper.ConvertToHexaDecimal(x).ToString()).ToList().CopyTo(uuid);
            }
            bridgeCount = DataHelper.ConvertToHexaDecimal(commancestorodes.Count);
            remoteNetworkPath = string.Join(" ", uuid);
            return remoteNetworkPath;
        }

        /// <summary>
        /// Maps each network reachable from a bridge networkaddress to its TagName, keeping only
        /// those whose bridge count from GetRemoteNetworkPath is at most 7. Returns an empty
        /// dictionary when the source is not found under a root or is not a bridge.
        /// </summary>
        public Dictionary<int, string> GetListofRemoteNetwork(int networkaddress)
        {
            Dictionary<int, string> result = new();
            var filteredBridgeNetwork = networkscache.Items.Where(x =>
               CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());

            var filteredRemainingNetwork = networkscache.Items.Where(x =>
                CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());

            var networktree = filteredBridgeNetwork.ToList().ToTree(item => item.Address, findparent =>
           Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress).Single().Groups["nearsidenetwork"].Value), ObservableNetworksCache);

            var creatingRootNode = new List<TreeNode<Network, int>>();

            foreach (var bridgeNetwork in filteredRemainingNetwork)
            {
                creatingRootNode.Add(new TreeNode<Network, int>
                {
                    Item = bridgeNetwork,
                    Level = 0,
                    Children = new List<TreeNode<Network, int>>()
                });
            }
            foreach (var nodes in networktree)
            {
                var nodedata = creatingRootNode.FirstOrDefault(x => x.Item.Address == nodes.ParentId);
                if (nodedata != null)
                {
                    if (!nodedata.Children.Contains(nodes))
                    {
                        nodedata?.Children.Add(nodes);
                    }
                }
            }
            var getParentNodeFromChild = creatingRootNode.FirstOrDefault(x => x.Descendants().Any(c => c.Item.Address == networkaddress));
            var ParentNodeandChildNode = getParentNodeFromChild?.Descendants().ToList();
            var source = ParentNodeandChildNode?.FirstOrDefault(x => x.Item.Address == networkaddress);
            if (source == null)
                return result = new Dictionary<int, string>();

            // Compares the raw InterfaceType with lowercase bridge, so a value with different
            // casing skips the whole listing.
            if (source.Item.InterfaceType == "BRIDGE".ToLower())
            {
                // These are the segments of the source's interface path. Networks whose address or
                // parent id appears among them are skipped and never added.
                string[] sourceinterface = source.Item.InterfaceAddress.Split("/");
                var reachablenetworks = GetReachableNetworksWithoutDepth(networkaddress);
                foreach (var network in reachablenetworks)
                {
                    string remotepath = string.Empty;
                    var targetparentNode = ParentNodeandChildNode?.FirstOrDefault(x => x.Item.Address == network);
                    if (!sourceinterface.Contains(targetparentNode.ParentId.ToString()) && !sourceinterface.Contains(targetparentNode.Item.Address.ToString()))
                        GetRemoteNetworkPath(networkaddress, targetparentNode.Item.Address, out remotepath);
                    if (!string.IsNullOrEmpty(remotepath))
                    {
                        // The count is parsed as base 16, and a count above 7 is left out.
                        if (!(Convert.ToInt32(remotepath, 16) > 7))
                        {
                            result.Add(targetparentNode.Item.Address, targetparentNode.Item.TagName);
                        }
                    }
                }
            }
            return result;
        }
    }
}
