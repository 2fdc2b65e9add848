using System.Diagnostics.CodeAnalysis;

using DynamicData;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// The custom properties of one C-Bus object, in a cache keyed by Name and exposed only through
    /// a read-only view.
    /// </summary>
    public class CustomProperties : BaseModel
    {
        private readonly SourceCache<CustomProperty, string> customcache = new(c => c.Name);

        public CustomProperties()
        {
            ObservableCustomPropertiesCache = customcache.AsObservableCache();
        }

        public IObservableCache<CustomProperty, string> ObservableCustomPropertiesCache { get; }

        /// <summary>
        /// Clear and refill run inside one Edit, so subscribers get a single change set.
        /// </summary>
        public void UpdateCustomproperties(IEnumerable<CustomProperty> customs)
        {
            customcache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(customs);
            });
        }

        /// <summary>
        /// Emits only differences: names missing from customs are removed, and items the comparer
        /// finds unequal are replaced.
        /// </summary>
        public void UpdateCustomproperties(IEnumerable<CustomProperty> customs, IEqualityComparer<CustomProperty> diffcomparer)
        {
            customcache.EditDiff(customs, diffcomparer);
        }

        /// <summary>
        /// Replaces any property with the same name.
        /// </summary>
        public void AddOrUpdateCustomproperty(CustomProperty custom)
        {
            customcache.AddOrUpdate(custom);
        }
    }

    /// <summary>
    /// Two sets are equal when they hold the same names with equal values; two nulls are equal.
    /// </summary>
    public class CustomPropertiesCoreEqualityComparer : IEqualityComparer<CustomProperties>
    {
        public bool Equals(CustomProperties x, CustomProperties y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }

            var xs = x.ObservableCustomPropertiesCache;
            var ys = y.ObservableCustomPropertiesCache;
            var comparer = new CustomPropertyCoreEqualityComparer();
            return xs.Count == ys.Count
                && xs.KeyValues.All(kv => ys.Lookup(kv.Key) is { HasValue: true } other && comparer.Equals(kv.Value, other.Value));
        }

        public int GetHashCode([DisallowNull] CustomProperties obj) => obj.ObservableCustomPropertiesCache.Count;
    }
}
