/*
 * Top level of a three-level hierarchy under an application. Each node has an address, a name and
 * custom properties, and owns a private cache of APP_GP_SUBGP children keyed by Address. Setters
 * raise ReactiveUI change notifications. The children are exposed only through the read-only
 * ObservableSecondLayerCache, so every change to them goes through the update and add methods
 * here.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class APP_GP : BaseModel
    {
        private int address;
        private CustomProperties customProperties;
        /// <summary>
        /// The cache is keyed by Address, so two children with the same address cannot coexist:
        /// adding a later one replaces the earlier.
        /// </summary>
        private readonly SourceCache<APP_GP_SUBGP, int> secondlayercache = new(g => g.Address);
        private string name = string.Empty;

        public APP_GP()
        {
            ObservableSecondLayerCache = secondlayercache.AsObservableCache();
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

        public IObservableCache<APP_GP_SUBGP, int> ObservableSecondLayerCache { get; }

        public void UpdateAPP_GP_SUBGP(IEnumerable<APP_GP_SUBGP> subs)
        {
            // Clearing and refilling inside one Edit gives subscribers a single change set instead
            // of an empty cache followed by the new items.
            secondlayercache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(subs);
            });
        }

        public void UpdateAPP_GP_SUBGP(IEnumerable<APP_GP_SUBGP> subs, IEqualityComparer<APP_GP_SUBGP> diffcomparer)
        {
            // EditDiff keeps children the comparer judges equal and replaces the ones whose data
            // differs. It removes any address that subs no longer supplies.
            secondlayercache.EditDiff(subs, diffcomparer);
        }

        public void AddAPP_GP_SUBGP(APP_GP_SUBGP sub)
        {
            secondlayercache.AddOrUpdate(sub);
        }
    }
}
