using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Models.Dali;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {

       public List<int> UpdateNotAccessibleNetworks()
        {
            // Only the interface type is lower-cased, so the BRIDGED entry in NetworkTypes must
            // itself be lower-case for this split to match.
            var bridgednetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());
            var othernetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());

            // The parent of each bridged network is the "nearsidenetwork" group of its interface
            // address. Single throws if the address does not match RegexBridgedInterfacePath
            // exactly once.
            var nodes = bridgednetworks.ToList()
                .ToTree(item => item.Address,
                findparent => Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress)
                .Single().Groups["nearsidenetwork"].Value),
                ObservableNetworksCache);

            var notaccessiblenetworks = new List<int>();
            var accessiblenetwors = new List<int>();

            // With no directly connected network nothing can be reached, so every bridged network
            // is marked not accessible.
            if (othernetworks.ToList().Count == 0)
            {
                foreach (var item in bridgednetworks.ToList())
                {
                    notaccessiblenetworks.Add(item.Address);
                }
            }

            // Reachability is collected only from networks that are not bridged. A bridged network
            // counts as accessible only when it turns up under one of them.
            foreach (var item in othernetworks.ToList())
            {
                var possibleaccessibles = GetReachableNetworksWithoutDepth(item.Address).ToList();
                foreach (var possiblenetwork in possibleaccessibles)
                {
                    accessiblenetwors.Add(possiblenetwork);
                }  
            }

            // Any cached network, bridged or not, that is missing from the reachable set is marked
            // and then gets its status updated below.
            foreach(var item in networkscache.Items)
            {
                if (!accessiblenetwors.Contains(item.Address))
                    notaccessiblenetworks.Add(item.Address);
            }

            foreach (var item in notaccessiblenetworks)
            {
                updateNotAccessibleNetworkstatus(item);
            }

            return notaccessiblenetworks;
        }

        /// <summary>
        /// Retrieve all reachable networks according to the current bridged network structure.
        /// </summary>
        /// <returns>List of reachable networks (network-numbers)</returns>
        public IEnumerable<int> GetReachableNetworks(int networkaddress, out TreeNode<Network, int> rootnode)
        {
            var bridgednetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());
            var othernetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());
           
            var nodes = bridgednetworks.ToList()
                .ToTree(item => item.Address, 
                findparent => Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress)
                .Single().Groups["nearsidenetwork"].Value), 
                ObservableNetworksCache);

            var bridgednodelist = new List<TreeNode<Network, int>>();

            // Each directly connected network becomes a level-0 root of its own tree.
            foreach (var item in othernetworks)
            {
                bridgednodelist.Add(new TreeNode<Network, int>
                {
                    Item = item,
                    Level = 0,
                    Children = new List<TreeNode<Network, int>>()
                });
            }

            // Only bridged nodes whose near-side network is one of these roots are attached here.
            // The Contains check keeps a node from being added to the same root twice.
            foreach (var nodeitem in nodes)
            {
                var parentnode = bridgednodelist.FirstOrDefault(x => x.Item.Address == nodeitem.ParentId);
                if (parentnode != null)
                {
                    if(!parentnode.Children.Contains(nodeitem))
                    {
                        parentnode?.Children.Add(nodeitem);
                    }
                }
            }
            // The first root whose subtree holds the address wins. If none does, rootnode stays
            // null and an empty list is returned.
            rootnode = bridgednodelist
                .FirstOrDefault(x => x.Descendants().Any(c => c.Item.Address == networkaddress));

            var nodelist = rootnode
                ?.Descendants()
                .ToList();

            // Despite the name, this is the node for networkaddress itself, and everything below
            // it is reachable.
            var parent = nodelist?.FirstOrDefault(x => x.Item.Address == networkaddress);

            var possiblenetworkaddresses = new List<int>();

            if (parent != null)
            {
                foreach (var item in parent.Descendants())
                {
                    if(!possiblenetworkaddresses.Contains(item.Item.Address))
                    {
                        
                        possiblenetworkaddresses.Add(item.Item.Address);
                    }                   
                }

                // Caps the upward walk at five ancestors, with each ancestor's subtree searched
                // one level less per step up. Example: the first parent is added with 5 left and
                // its children are searched 4 levels deep; the grandparent is added with 4 left
                // and its children are searched 3 deep.
                var maxdepth = 5;
                AddPossibleParents(nodelist, parent, possiblenetworkaddresses, maxdepth);
            }
            
            return possiblenetworkaddresses;
        }

        public IEnumerable<int> GetReachableNetworksWithoutDepth(int networkaddress)
        {
            var bridgednetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] == x.InterfaceType.ToLowerInvariant());
            var othernetworks = networkscache.Items.Where(x => CommissionConstants.NetworkTypes[CreateNetworkType.BRIDGE] != x.InterfaceType.ToLowerInvariant());

            var nodes = bridgednetworks.ToList()
                .ToTree(item => item.Address,
                findparent => Convert.ToInt32(RegexBridgedInterfacePath.Matches(findparent.InterfaceAddress)
                .Single().Groups["nearsidenetwork"].Value),
                ObservableNetworksCache);

            var bridgednodelist = new List<TreeNode<Network, int>>();

            foreach (var item in othernetworks)
            {
                bridgednodelist.Add(new TreeNode<Network, int>
                {
                    Item = item,
                    Level = 0,
                    Children = new List<TreeNode<Network, int>>()
                });
            }

            foreach (var nodeitem in nodes)
            {
                var parentnode = bridgednodelist.FirstOrDefault(x => x.Item.Address == nodeitem.ParentId);
                if (parentnode != null)
                {
                    if (!parentnode.Children.Contains(nodeitem))
                    {
                        parentnode?.Children.Add(nodeitem);
                    }
                }
            }

            var rootnode = bridgednodelist
                .FirstOrDefault(x => x.Descendants().Any(c => c.Item.Address == networkaddress));
                

            var nodelist = rootnode
                ?.Descendants()
                .ToList();

            var parent = nodelist?.FirstOrDefault(x => x.Item.Address == networkaddress);

            var possiblenetworkaddresses = new List<int>();

            if (parent != null)
            {
                foreach (var item in parent.Descendants())
                {
                    if (!possiblenetworkaddresses.Contains(item.Item.Address))
                    {

                        possiblenetworkaddresses.Add(item.Item.Address);
                    }
                }

                // There is no depth limit here, unlike GetReachableNetworks. Every ancestor's
                // whole subtree is added, so a network counts as reachable anywhere under the same
                // root, unless the upward walk stops at a network with address 0.
                AddPossibleParentsWithDepth(nodelist, parent, possiblenetworkaddresses);
            }

            return possiblenetworkaddresses;
        }

        private void AddPossibleParentsWithDepth(List<TreeNode<Network, int>> allnodes, TreeNode<Network, int> currentnode, List<int> possiblenetworkaddresses)
        {
            // A parent with network address 0 is never taken, so the upward walk ends there. The
            // depth-limited walk in AddPossibleParents has no such rule.
            var parent = allnodes.FirstOrDefault(x => x.Item.Address != 0 && x.Item.Address == currentnode.ParentId);

            if (parent != null)
            {
                possiblenetworkaddresses.Add(parent.Item.Address);

                AddPossibleChildsWithDepth(parent, possiblenetworkaddresses);
                AddPossibleParentsWithDepth(allnodes, parent, possiblenetworkaddresses);
            }
        }

        /// <summary>
        /// Despite the name, this recursion has no depth limit and walks the whole subtree.
        /// Children already in the list are still recursed into, so their own children are not
        /// missed.
        /// </summary>
        private void AddPossibleChildsWithDepth(TreeNode<Network, int> currentnode, List<int> possiblenetworkaddresses)
        {

            if (currentnode.Children.Any())
            {
                foreach (var entry in currentnode.Children)
                {
                    if (!possiblenetworkaddresses.Contains(entry.Item.Address))
                    {
                        possiblenetworkaddresses.Add(entry.Item.Address);
                    }
                    
                    AddPossibleChildsWithDepth(entry, possiblenetworkaddresses);
                }
            }
        }

        private void AddPossibleParents(List<TreeNode<Network, int>> allnodes, TreeNode<Network, int> currentnode, List<int> possiblenetworkaddresses, int remaingdepth)
        {
            if (remaingdepth > 0)
            {
                var parent = allnodes.FirstOrDefault(x => x.Item.Address == currentnode.ParentId);

                if (parent != null)
                {
                    possiblenetworkaddresses.Add(parent.Item.Address);

                    AddPossibleChilds(parent, possiblenetworkaddresses, remaingdepth - 1);
                    AddPossibleParents(allnodes, parent, possiblenetworkaddresses, remaingdepth - 1);
                }
            }
        }

        /// <summary>
        /// One level of children is added per unit of depth. With 1 left, direct children are added
        /// and the recursion below them adds nothing.
        /// </summary>
        private void AddPossibleChilds(TreeNode<Network, int> currentnode, List<int> possiblenetworkaddresses, int remaingdepth)
        {
            if (remaingdepth > 0)
            {
                if (currentnode.Children.Any())
                {
                    foreach (var entry in currentnode.Children)
                    {
                        if (!possiblenetworkaddresses.Contains(entry.Item.Address))
                        {
                            possiblenetworkaddresses.Add(entry.Item.Address);
                        }
                        AddPossibleChilds(entry, possiblenetworkaddresses, remaingdepth-1);
                    }
                }
            }
        }
       
        public async Task<IEnumerable<string>> GetPortListAsync()
        {
            Log.Trace("Entered GetPortListAsync");

            try
            {
                CheckCGateConnection();
                var ports = await CGate.SendPortListCommandAsync();

                // Select is lazy: the parsing runs when the caller enumerates, after the exit
                // trace has been written, so a malformed entry throws there and not inside this
                // method. The port is the text after "port=" up to the first space, or to the end
                // of the entry; "port=9 x" gives "9".
                return ports.Select(entry =>
                {
                    var start = entry.IndexOf("port=", StringComparison.InvariantCulture);
                    var end = entry.IndexOf(" ", StringComparison.InvariantCulture);
                    end = (end == -1) ? entry.Length : end;
                    return entry.Substring(start + "port=".Length, end - (start + "port=".Length));
                });
            }
            finally
            {
                Log.Trace("Exited GetPortListAsync");
            }
        }

        public async Task LoadApplicationsAsync()
        {
            Log.Trace("Entered LoadApplicationsAsync");

            try
            {
                CheckCGateConnection();
                var applications = await CGate.SendApplicationListCommandAsync("//" + ProjectName);
                await _LoadApplicationsAsync();
            }
            finally
            {
                Log.Trace("Exited LoadApplicationsAsync");
            }
        }

        public async Task LoadNacSummariesForNetworkAsync(int networkAddress)
        { 
            Log.Trace("Entered LoadNacSummariesForNetworkAsync");

            try
            {
                CheckCGateConnection();
                // The network must already be in networkscache. A missing one throws instead of
                // being loaded here.
                var network = networkscache.Lookup(networkAddress).HasValue ? networkscache.Lookup(networkAddress).Value : null;

                if (network == null)
                {
                    throw new Exception($"Network for address {networkAddress} not found. Networks must be loaded.");
                }

                var nacSummaries = await CGate.SendDaliGatewayNacSummaryListCommandAsync(networkAddress,"//" + ProjectName,CommandPriority.ListDownlad);
                
                network.UpdateNacSummaries(nacSummaries);
            }
            finally
            {
                Log.Trace("Exited LoadNacSummariesForNetworkAsync");
            }
        }

        public async Task PreLoadCacheForNetworkAsync(int networkAddress)
        {
            Log.Trace("Entered PreLoadCacheForNetworkAsync");

            try
            {
                CheckCGateConnection();

                var network = networkscache.Lookup(networkAddress).HasValue ? networkscache.Lookup(networkAddress).Value : null;
                
                if (network == null)
                {
                    throw new Exception($"Network for address {networkAddress} not found. Networks must be loaded.");
                }

                if (network.ObservableApplicationsCache.Count == 0)
                {
                    // LoadApplicationsForNetworkAsync logs and swallows its errors. If it fails,
                    // the cache can stay empty and the loop below does nothing, with no exception
                    // reaching the caller.
                    await LoadApplicationsForNetworkAsync(network);
                }

                foreach (var app in network.ObservableApplicationsCache.Items)
                {
                    if (app.ObservableGroupsCache.Count == 0)
                    {
                        await LoadGroupsForApplicationAsync(networkAddress, app.Address);
                    }

                    // Device channels are loaded only for applications listed in
                    // APPLICATIONS_DEVICE_CHANNEL_STRUCTURES, and only when none are cached yet.
                    if (CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(app.Address))
                    {
                        // LoadGroupsForApplicationAsync already loads device channels for these
                        // applications when their cache is empty. This check therefore only loads
                        // again when the groups were already cached or that load returned no
                        // channels.
                        if (app.ObservableDeviceChannelsCache.Count == 0)
                        {
                            await LoadDeviceChannelsForApplicationAsync(networkAddress, app.Address);
                        }
                    }
                }
            }
            finally
            {
                Log.Trace("Exited PreLoadCacheForNetworkAsync");
            }
        }

        public async Task PreLoadCacheForApplicationAsync(int networkAddress, int applicationAddress)
        {
            Log.Trace("Entered PreLoadCacheForApplicationAsync");

            try
            {
                CheckCGateConnection();

                var application = LookupApplication(networkAddress, applicationAddress);

                if (application == null)
                {
                    throw new Exception($"Application for address {applicationAddress} not found. Applications must be loaded.");
                }


                // Groups are fetched only when the cache is empty; groups already cached are not
                // refreshed here.
                if (application.ObservableGroupsCache.Count == 0)
                {
                    await LoadGroupsForApplicationAsync(networkAddress, application.Address);
                }

                if (CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(application.Address))
                {
                    if (application.ObservableDeviceChannelsCache.Count == 0)
                    {
                        await LoadDeviceChannelsForApplicationAsync(networkAddress, application.Address);
                    }
                }
            }
            finally
            {
                Log.Trace("Exited PreLoadCacheForApplicationAsync");
            }
        }

        // Another version of LoadApplicationsForNetworkAsync; the one built is in NetworkService.ApplicationAndChannelLoads.cs.
#if OTHER_VERSION
        /// <summary>
        /// Retrieves all applications of a network via GetAll and adds them to the current networks application cache.
        /// If applications already exists in cache, no new reading attempt is taken.
        /// </summary>
        public async Task LoadApplicationsForNetworkAsync(Network network)
        {
            Log.Trace("Entered LoadApplicationsForNetworkAsync");
            try
            {
                CheckCGateConnection();

                // Use GetProject which includes Applications, system breakpoint and connection interface address, instead of plain application list.
                var project = await CGate.SendProjectListCommandAsync("//" + ProjectName);
                if (project.IndexMaps != null && project.IndexMaps.Any())
                {
                    // Get network index map. The source cache can't figure out which network only by key, therefor
                    // the predicate must be specified.
                    var indexMap = project.IndexMaps.SingleOrDefault(m => m.NetworkAddress == network.Address);
                    // Without an index map for this network, neither the addresses nor the
                    // application cache change.
                    if (indexMap != null)
                    {
                        // Set always the initial values for systemBreakpointAddress and interface address
                        network.SetInterfaceAddress(indexMap.InterfaceAddress);
                        network.SetSystemBreakpointAddress(indexMap.SystemBreakpointAddress);

                        foreach (var app in indexMap.Applications)
                        {
                            var lookup = network.ObservableApplicationsCache.Lookup(app.Address);
                            if (lookup.HasValue == false)
                            {
                                app.Network = network;
                                network.AddApplication(app);
                            }
                            else
                            {
                                // Existing applications are updated in place, not replaced, so
                                // objects already held elsewhere keep their identity. Cached
                                // applications absent from the index map are never removed here.
                                var application = lookup.Value;
                                if (application != null)
                                {
                                    application.UpdateName(app.Name);
                                    application.UpdateDescription(app.Description);
                                    application.UpdateNetwork(network);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Every failure ends here and is not rethrown, including SingleOrDefault finding
                // two index maps for one network. Callers get no signal that nothing was loaded.
                Log.Error(ex);
            }
            finally
            {
                Log.Trace("Exited LoadApplicationsForNetworkAsync");
            }
        }
#endif

        // Another version of LoadGroupsForApplicationAsync; the one built is in NetworkService.DeviceChannelAndGroupLoads.cs.
#if OTHER_VERSION
        public async Task LoadGroupsForApplicationAsync(int networkaddress, int applicationaddress)
        {
            Log.Trace("Entered LoadGroupsForApplicationAsync");
            try
            {
                var network = LookupNetwork(networkaddress);
                var application = LookupApplication(networkaddress, applicationaddress);

                if (network == null)
                {
                    throw new Exception($"Could not load groups for application, network for address {networkaddress} was not found.");
                }

                if (application == null)
                {
                    throw new Exception($"Could not load groups for application, application for address {applicationaddress} was not found.");
                }

                var groups = await CGate.SendGroupListByApplicationCommandAsync("//" + ProjectName, networkaddress, applicationaddress);


                foreach (var group in groups)
                {
                    var groupCache = application.ObservableGroupsCache.Lookup(group.Address);
                    if (groupCache.HasValue == false)
                    {
                        // The group must be in the application's cache before
                        // LoadLevelsForGroupAsync runs, because that method looks the group up by
                        // address and throws if it is missing.
                        group.Application = application;
                        group.Network = network;
                        application.AddGroup(group);
                    }
                    else
                    {
                        // An existing group is refreshed in place from the new data instead of
                        // being replaced.
                        groupCache.Value.Populate(group);
                    }

                    // Levels are fetched only for the lighting application, one awaited request
                    // per group.
                    if (applicationaddress == (int)CBusApplicationType.Lighting)
                    {
                        await LoadLevelsForGroupAsync(networkaddress, applicationaddress,
                            group.Address);
                    }
                }

                if (CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(application.Address))
                {
                    if (application.ObservableDeviceChannelsCache.Count == 0)
                    {
                        await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                Log.Trace("Exited LoadGroupsForApplicationAsync");
            }
        }
#endif

        // Another version of LoadLevelsForGroupAsync; the one built is in NetworkService.Data.cs.
#if OTHER_VERSION
        public async Task LoadLevelsForGroupAsync(int networkaddress, int applicationaddress, int groupaddress)
        {
            Log.Trace("Entered LoadLevelsForGroupAsync");
            try

            {
                var group = LookupGroup(networkaddress, applicationaddress, groupaddress);
                if (group == null)
                {
                    throw new Exception($"Could not load levels for group, group {groupaddress} was not found.");
                }

                var getAllResult = await CGate.SendGroupLevelsGetAllCommandAsync("//" + ProjectName, networkaddress, applicationaddress, groupaddress);
                // Materialised once so the checks and Populate below work on the same items
                // without enumerating the command result again.
                var getAllLevels = getAllResult.ToList();
                // Falls back to the plain get command when GetAll returned nothing or no level
                // carries a State. Otherwise the GetAll result is used as is.
                if(getAllLevels.Count == 0 || getAllLevels.All(l => l.State == null))
                {
                    var levels = await CGate.SendGroupLevelsGetCommandAsync("//" + ProjectName, networkaddress, applicationaddress, groupaddress);
                    group.Populate(levels);
                }
                else
                {
                    group.Populate(getAllLevels);
                }
            }
            finally
            {
                Log.Trace("Exited LoadLevelsForGroupAsync");
            }
        }
#endif

        // Another version of LoadDeviceChannelsForApplicationAsync; the one built is in NetworkService.DeviceChannelAndGroupLoads.cs.
#if OTHER_VERSION
        public async Task LoadDeviceChannelsForApplicationAsync(int networkaddress, int applicationaddress)
        {
            Log.Trace("Entered LoadDeviceChannelsForApplicationAsync");
            try
            {

                var network = LookupNetwork(networkaddress);
                var application = LookupApplication(networkaddress, applicationaddress);

                if (network == null)
                {
                    throw new Exception($"Could not load device channels for application, network for address {networkaddress} was not found.");
                }

                if (application == null)
                {
                    throw new Exception($"Could not load device channels for application, application for address {applicationaddress} was not found.");
                }

                var devicechannels = await CGate.SendDeviceListAsync("//" + ProjectName, networkaddress, applicationaddress);

                foreach (var channel in devicechannels.Data)
                {
                    var channelcache = application.ObservableDeviceChannelsCache.Lookup(channel.Address);
                    if (channelcache.HasValue == false)
                    {
                        channel.Application = application;
                        channel.Network = network;
                        application.AddDeviceChannel(channel);
                    }
                    else
                    {
                        channelcache.Value.Populate(channel);
                    }

                    // The channel was added to the cache above because LoadChannelsForDevicesAsync
                    // looks it up and throws if it is absent. One scan request is awaited per
                    // device, one after another.
                    await LoadChannelsForDevicesAsync(networkaddress, applicationaddress, channel.Address);
                }
        }
            finally
            {
                Log.Trace("Exited LoadDeviceChannelsForApplicationAsync");
            }
        }
#endif

        // Another version of LoadChannelsForDevicesAsync; the one built is in NetworkService.ApplicationAndChannelLoads.cs.
#if OTHER_VERSION
        public async Task LoadChannelsForDevicesAsync(int networkaddress, int applicationaddress, int deviceAddress)
        {
            Log.Trace("Entered LoadChannelsForDevicesAsync");
            try

            {
                var deviceChannel = LookupDeviceChannel(networkaddress, applicationaddress, deviceAddress);
                if (deviceChannel == null)
                {
                    throw new Exception($"Could not load channels for device channel, device channel {deviceAddress} was not found.");
                }

                var lastData = await CGate.SendChannelScanLastDataCommandAsync("//" + ProjectName, networkaddress, applicationaddress, deviceAddress);

                deviceChannel.PopulateChannels(lastData);
            }
            finally
            {
                Log.Trace("Exited LoadChannelsForDevicesAsync");
            }
        }
#endif

        public async Task CreateApplicationAsync(int networkaddress, int applicationaddress, string name, string description)
        {
            Log.Trace("Entered CreateApplicationAsync");

            // A null name or description throws before any connection check or server call.
            if (name == null) throw new ArgumentNullException("name");
            if (description == null) throw new ArgumentNullException("description");

            CheckCGateConnection();
            await _CreateApplicationAsync(networkaddress.ToString(), applicationaddress, name, description);
            // The project is saved on the server before the local cache is touched, so a failed
            // save leaves the cache without the new application.
            await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

            var network = networkscache.Lookup(networkaddress).HasValue ? networkscache.Lookup(networkaddress).Value : null;
            // If the network is not cached, the application exists on the server only and nothing
            // is preloaded.
            if (network != null)
            {
                network.AddApplication(new Application
                {
                    Address = applicationaddress,
                    Name = name,
                    Description = description
                });

                // Loads groups and, for device-channel applications, device channels for the new
                // application wherever its caches are still empty.
                await PreLoadCacheForApplicationAsync(network.Address, applicationaddress);
            }

            Log.Trace("Exited CreateApplicationAsync");
        }
    }
}
