using DynamicData;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A device of an application, holding its channels in a cache keyed by Address and exposed
    /// only through a read-only view.
    /// </summary>
    public class DeviceChannel : BaseModel
    {
        private int address;
        private string name = string.Empty;
        private int channelcount;
        private CustomProperties customProperties;
        private readonly SourceCache<Channel, int> channelscache = new(c => c.Address);

        public DeviceChannel()
        {
            ObservableChannelsCache = channelscache.AsObservableCache();
            Channels = new SourceCacheCollection<Channel, int>(channelscache);
            customProperties = new CustomProperties();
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

        public int ChannelCount
        {
            get => channelcount;
            set => this.RaiseAndSetIfChanged(ref channelcount, value);
        }

        public CustomProperties CustomProperties
        {
            get => customProperties;
            set => this.RaiseAndSetIfChanged(ref customProperties, value);
        }

        public IObservableCache<Channel, int> ObservableChannelsCache { get; }

        /// <summary>
        /// The same channels as a plain collection; adding or clearing edits the cache.
        /// </summary>
        public ICollection<Channel> Channels { get; }

        /// <summary>
        /// Emits only differences: addresses missing from channels are removed, and items the
        /// comparer finds unequal are replaced.
        /// </summary>
        public void UpdateChannels(IEnumerable<Channel> channels, IEqualityComparer<Channel> diffcomparer)
        {
            channelscache.EditDiff(channels, diffcomparer);
        }
    }
}
