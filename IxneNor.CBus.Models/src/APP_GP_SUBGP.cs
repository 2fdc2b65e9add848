/*
 * Middle level of the hierarchy: an APP_GP child with an address, a name and custom properties. It
 * owns a private cache of APP_GP_SUBGP_LV entries keyed by Address, exposed only through the
 * read-only ObservableThirdLayerCache, and its setters raise ReactiveUI change notifications.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class APP_GP_SUBGP : BaseModel
    {
        private int address;
        private CustomProperties customProperties;
        private readonly SourceCache<APP_GP_SUBGP_LV, int> thirdlayercache = new(g => g.Address);
        private string name = string.Empty;

        public APP_GP_SUBGP()
        {
            // The read-only view is created once here and reflects every later edit of the private
            // cache.
            ObservableThirdLayerCache = thirdlayercache.AsObservableCache();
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

        public CustomProperties CustomProperties
        {
            get => customProperties;
            set => this.RaiseAndSetIfChanged(ref customProperties, value);
        }

        public IObservableCache<APP_GP_SUBGP_LV, int> ObservableThirdLayerCache { get; }
    }
}
