using System.Collections;

using DynamicData;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A plain collection view over a model's source cache: Add, Remove and Clear edit the cache,
    /// so the change reaches the owner's observable cache; enumeration reads the cached items.
    /// </summary>
    internal sealed class SourceCacheCollection<TObject, TKey> : ICollection<TObject>
        where TKey : notnull
    {
        private readonly ISourceCache<TObject, TKey> cache;

        public SourceCacheCollection(ISourceCache<TObject, TKey> cache)
        {
            this.cache = cache;
        }

        public int Count => cache.Count;

        public bool IsReadOnly => false;

        public void Add(TObject item) => cache.AddOrUpdate(item);

        public void Clear() => cache.Clear();

        public bool Contains(TObject item) => cache.Items.Contains(item);

        public void CopyTo(TObject[] array, int arrayIndex) => cache.Items.ToList().CopyTo(array, arrayIndex);

        public bool Remove(TObject item)
        {
            if (!Contains(item))
            {
                return false;
            }

            cache.Remove(item);
            return true;
        }

        public IEnumerator<TObject> GetEnumerator() => cache.Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
