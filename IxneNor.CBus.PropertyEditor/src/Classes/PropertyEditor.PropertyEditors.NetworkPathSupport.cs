/*
 * Default interface methods that turn the network service's network tree into selectable networks
 * and routing paths. UpdateGetReachableNetworks stores the tree root in NetworkRootNode and fills
 * the bindable list. GetDestinationNetworkPathArray walks that tree from both the current and the
 * destination network up to the root, and joins the two routes into a fixed six-slot hop list
 * padded with 0xFF. GetDestinationNetworkPath renders that list as text, and
 * ParseInitialiseDestinationNetwork picks an initial destination from a stored path.
 */
using DynamicData.Binding;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Classes;

interface INetworkPathSupport
{
    ObservableCollectionExtended<KeyValueSelectionPair> ConnectedNetworksBindable { get; }

    TreeNode<Network, int> NetworkRootNode { get; set; }

    INetworkService NetworkService { get; }

    /// <summary>
    /// Entries of 255 mark unused slots, so the last entry below 255 is taken as the destination.
    /// For example, [3, 8, 255, 255, 255, 255] gives 8, while a null or all-255 path falls back to
    /// the current network.
    /// </summary>
    int ParseInitialiseDestinationNetwork(IEnumerable<int>? networkpaths, int currentNetworkAddress)
    {
        if (networkpaths != null && networkpaths.Any(x => x < byte.MaxValue))
        {
            return networkpaths.LastOrDefault(x => x < byte.MaxValue);
        }
        return currentNetworkAddress;
    }

    void UpdateGetReachableNetworks(int currentNetworkAddress)
    {
        // Clearing first makes repeated calls replace the list instead of appending to it.
        ConnectedNetworksBindable.Clear();
        var networks = NetworkService.GetReachableNetworks(currentNetworkAddress, out var networkRootNode);
        NetworkRootNode = networkRootNode;
        if (networks != null && NetworkRootNode != null)
        {
            var tree = NetworkRootNode.Descendants();
            foreach (var network in networks)
            {
                var node = tree.FirstOrDefault(x => x.Item.Address == network);
                // The current network is shown as "<Local Network>" and the others by tag name. A
                // null tag name is shown as an empty string.
                var description = network == currentNetworkAddress ? "<Local Network>" : node.Item.TagName;
                ConnectedNetworksBindable.Add(new KeyValueSelectionPair
                {
                    SelectedValue = node.Item.Address,
                    DisplayValue = description ?? ""
                });
            }
        }
    }

    int[] GetDestinationNetworkPathArray(int currentNetworkAddress, int destinationNetworkAddress)
    {
        // Six slots are prefilled with 0xFF. The same network, a missing tree, or either address
        // absent from the tree returns this all-0xFF path.
        var emptynetworkpath = new int[6];
        Array.Fill(emptynetworkpath, 0xFF);
        if (destinationNetworkAddress == currentNetworkAddress)
        {
            return emptynetworkpath;
        }
        if (NetworkRootNode == null)
        {
            return emptynetworkpath;
        }
        var tree = NetworkRootNode.Descendants();
        var currenttreenode = tree.FirstOrDefault(x => x.Item.Address == currentNetworkAddress);
        var destinationtreenode = tree.FirstOrDefault(x => x.Item.Address == destinationNetworkAddress);
        if (currenttreenode == null || destinationtreenode == null)
        {
            return emptynetworkpath;
        }
        var hopstodestination = new List<int>();
        var hopstolocal = new List<int>();
        var networkpath = new List<int>();
        var traversenode = currenttreenode;
        // Collects addresses from the current network up to the root by following ParentId. The
        // root itself is added after the loop.
        while (traversenode.Parent != null)
        {
            hopstodestination.Add(traversenode.Item.Address);
            traversenode = tree.FirstOrDefault(x => x.Item.Address == traversenode.ParentId);
        }
        hopstodestination.Add(traversenode.Item.Address);
        traversenode = destinationtreenode;
        while (traversenode.Parent != null)
        {
            hopstolocal.Add(traversenode.Item.Address);
            traversenode = tree.FirstOrDefault(x => x.Item.Address == traversenode.ParentId);
        }
        hopstolocal.Add(traversenode.Item.Address);
        // The first shared address, in current-to-root order, is the nearest common ancestor.
        int? intersect = hopstodestination.Intersect(hopstolocal)?.FirstOrDefault();
        if (intersect != null)
        {
            // Example: current 5 has parent 2 and root 1, and destination 9 has parent 1. The
            // upward routes are [5,2,1] and [9,1], and the ancestor is 1. This gives [5,2,1]
            // followed by reversed [9], then 5 is removed, leaving [2,1,9,255,255,255]. A route
            // longer than six hops makes CopyTo throw.
            networkpath.AddRange(hopstodestination.GetRange(0, hopstodestination.IndexOf((int)intersect) + 1));
            var temp = hopstolocal.GetRange(0, hopstolocal.IndexOf((int)intersect));
            temp.Reverse();
            networkpath.AddRange(temp);
            networkpath.Remove(currentNetworkAddress);
            networkpath.CopyTo(emptynetworkpath);
            return emptynetworkpath;
        }
        return emptynetworkpath;
    }

    /// <summary>
    /// Gets the destination network path from the Tree
    /// always fill 6, append 255 as a default (when not set)
    /// </summary>
    string GetDestinationNetworkPath(int currentNetworkAddress, int destinationNetworkAddress)
    {
        var networkpath = GetDestinationNetworkPathArray(currentNetworkAddress, destinationNetworkAddress);
        // Each of the six entries, padding included, goes through DataHelper.ConvertToHexaDecimal,
        // and the results are joined with single spaces.
        var hex = networkpath.Select(x => DataHelper.ConvertToHexaDecimal(x));
        return string.Join(" ", hex);
    }
}
