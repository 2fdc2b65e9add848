/*
 * Models one application on a network: its address, name and description, the Network holding it,
 * several count properties, and three private caches keyed by Address. The caches hold groups,
 * device channels and the first layer of APP_GP nodes. Each is exposed only as a read-only
 * observable view made in the constructor, so callers can watch changes while all edits go through
 * the Update, Add and SetLoaded methods. An update either replaces a whole cache in one change set
 * or diffs it with a comparer. Only the diff updates of groups and first-layer nodes recompute a
 * count.
 */
using System.ComponentModel;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Core;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class Application : BaseModel
    {
        private int address;
        /// <summary>
        /// These counts are stored values set by callers. In this class, only groupcount and
        /// topcount are recomputed, by the diff overloads of UpdateGroups and UpdateAPP_GPs.
        /// </summary>
        private int groupcount;
        private int levelcount;
        private int devicecount;
        private int channelcount;
        private int subchannelcount;
        private int topcount;
        private int bottomcount;

        /// <summary>
        /// Every cache is keyed by the item's Address, so adding an item whose address is already
        /// present replaces the stored one.
        /// </summary>
        private readonly SourceCache<Group, int> groupscache = new(g => g.Address);
        private readonly SourceCache<DeviceChannel, int> devicescache = new(g => g.Address);
        private readonly SourceCache<APP_GP, int> firstlayercache = new(g => g.Address);

        private string name = string.Empty;
        private string description = string.Empty;
        private Network network;

        public Application()
        {
            ObservableGroupsCache = groupscache.AsObservableCache();
            ObservableDeviceChannelsCache = devicescache.AsObservableCache();
            ObservableFirstLayerCache = firstlayercache.AsObservableCache();
        }

        public int Address
        {
            get => address;
            set => this.RaiseAndSetIfChanged(ref address, value);
        }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }

        /// <summary>
        /// The network holding this application.
        /// </summary>
        public Network Network
        {
            get => network;
            set => this.RaiseAndSetIfChanged(ref network, value);
        }

        public int GroupCount
        {
            get => groupcount;
            set => this.RaiseAndSetIfChanged(ref groupcount, value);
        }

        public int LevelCount
        {
            get => levelcount;
            set => this.RaiseAndSetIfChanged(ref levelcount, value);
        }

        public int DeviceCount
        {
            get => devicecount;
            set => this.RaiseAndSetIfChanged(ref devicecount, value);
        }

        public int ChannelCount
        {
            get => channelcount;
            set => this.RaiseAndSetIfChanged(ref channelcount, value);
        }

        public int SubChannelCount
        {
            get => subchannelcount;
            set => this.RaiseAndSetIfChanged(ref subchannelcount, value);
        }

        public int TopLayerCount
        {
            get => topcount;
            set => this.RaiseAndSetIfChanged(ref topcount, value);
        }

        public int BottomLayerCount
        {
            get => bottomcount;
            set => this.RaiseAndSetIfChanged(ref bottomcount, value);
        }

        public IObservableCache<Group, int> ObservableGroupsCache { get; }

        public IObservableCache<DeviceChannel, int> ObservableDeviceChannelsCache { get; }

        public IObservableCache<APP_GP, int> ObservableFirstLayerCache { get; }

        #region Groups
        public void UpdateGroups(IEnumerable<Group> groups)
        {
            // Clears and refills in a single Edit so subscribers get one change set. GroupCount is
            // left as it was.
            groupscache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(groups);
            });
        }

        public void UpdateGroups(IEnumerable<Group> groups, IEqualityComparer<Group> diffcomparer)
        {
            // Instances the comparer finds equal stay in place, so anything attached to them
            // survives. Items with changed data are replaced, and addresses no longer supplied are
            // removed.
            groupscache.EditDiff(groups, diffcomparer);

            // Counts only groups whose address differs from CBusConstants.UNUSED_GROUP_ADDRESS.
            // For example, with four cached groups of which one uses that address, GroupCount
            // becomes 3.
            GroupCount = groupscache.Items.ToList().Count(x => x.Address != CBusConstants.UNUSED_GROUP_ADDRESS);
        }

        public void AddGroup(Group group)
        {
            // Replaces any group already stored under the same address and leaves GroupCount
            // unchanged.
            groupscache.AddOrUpdate(group);
        }

        /// <summary>
        /// Hands over the groups read from the project: groups equal in address, name and custom
        /// properties keep their instance (and so their levels); GroupCount is recalculated.
        /// </summary>
        public void SetLoadedGroups(IEnumerable<Group> groups)
        {
            UpdateGroups(groups, new GroupCoreEqualityComparer());
        }
        #endregion

        #region DeviceChannel
        public void UpdateDeviceChannels(IEnumerable<DeviceChannel> devices)
        {
            // Replaces all device channels in one change set, as UpdateGroups does. DeviceCount
            // and ChannelCount are not touched.
            devicescache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(devices);
            });
        }

        public void UpdateDeviceChannels(IEnumerable<DeviceChannel> devices, IEqualityComparer<DeviceChannel> diffcomparer)
        {
            devicescache.EditDiff(devices, diffcomparer);
        }

        public void AddDeviceChannel(DeviceChannel device)
        {
            devicescache.AddOrUpdate(device);
        }

        /// <summary>
        /// Hands over the devices read from the project with their channels already filled, so
        /// every device is replaced in one change set.
        /// </summary>
        public void SetLoadedDeviceChannels(IEnumerable<DeviceChannel> devices)
        {
            UpdateDeviceChannels(devices);
        }
        #endregion

        #region FirstLayer

        public void UpdateAPP_GPs(IEnumerable<APP_GP> groups)
        {
            // Replaces the whole first layer in one change set, dropping the previous APP_GP
            // instances together with their child caches. TopLayerCount is not recomputed.
            firstlayercache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(groups);
            });
        }
        public void UpdateAPP_GPs(IEnumerable<APP_GP> groups, IEqualityComparer<APP_GP> diffcomparer)
        {
            firstlayercache.EditDiff(groups, diffcomparer);

            // Same rule as GroupCount: first-layer nodes at the unused group address are not
            // counted toward TopLayerCount.
            TopLayerCount = firstlayercache.Items.ToList().Count(x => x.Address != CBusConstants.UNUSED_GROUP_ADDRESS);
        }

        public void AddAPP_GP(APP_GP group)
        {
            // Replaces any node at the same address, including its child cache, and leaves
            // TopLayerCount unchanged.
            firstlayercache.AddOrUpdate(group);
        }
        #endregion
    }
}
