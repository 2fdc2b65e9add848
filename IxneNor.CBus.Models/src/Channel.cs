using System.Diagnostics.CodeAnalysis;

using DynamicData;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A channel of a device. ParentAddress (the device address) is fixed at construction; the
    /// sub-channels are held in a cache keyed by Address and exposed only through a read-only view.
    /// </summary>
    public class Channel : BaseModel
    {
        private int address;
        private string name = string.Empty;
        private CustomProperties customProperties;
        private DeviceChannel device;
        private readonly SourceCache<SubChannel, int> subchannelscache = new(s => s.Address);

        public Channel(int deviceaddress)
        {
            ParentAddress = deviceaddress;
            ObservableSubChannelsCache = subchannelscache.AsObservableCache();
            customProperties = new CustomProperties();
        }

        public int ParentAddress { get; }

        /// <summary>
        /// The device holding this channel.
        /// </summary>
        public DeviceChannel Device
        {
            get => device;
            set => this.RaiseAndSetIfChanged(ref device, value);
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

        public CustomProperties CustomProperties
        {
            get => customProperties;
            set => this.RaiseAndSetIfChanged(ref customProperties, value);
        }

        public IObservableCache<SubChannel, int> ObservableSubChannelsCache { get; }

        /// <summary>
        /// Emits only differences: addresses missing from subchannels are removed, and items the
        /// comparer finds unequal are replaced.
        /// </summary>
        public void UpdateSubChannels(IEnumerable<SubChannel> subchannels, IEqualityComparer<SubChannel> diffcomparer)
        {
            subchannelscache.EditDiff(subchannels, diffcomparer);
        }
    }

    /// <summary>
    /// ParentAddress takes no part in equality; sub-channels are ignored.
    /// </summary>
    public class ChannelCoreEqualityComparer : IEqualityComparer<Channel>
    {
        public bool Equals(Channel x, Channel y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ =>
                x.Address == y.Address &&
                x.Name == y.Name &&
                new CustomPropertiesCoreEqualityComparer().Equals(x.CustomProperties, y.CustomProperties)
        };

        public int GetHashCode([DisallowNull] Channel obj) => HashCode.Combine(obj.Address, obj.Name);
    }
}
