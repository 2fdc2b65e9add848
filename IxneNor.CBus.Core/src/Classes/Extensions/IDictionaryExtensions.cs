/*
 * Adds a dictionary lookup that returns a caller-chosen fallback instead of throwing when the key
 * is absent.
 */
using System;
using System.Collections.Generic;

namespace IxneNor.CBus.Core.Classes.Extensions
{
    public static class IDictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            TKey key, TValue defaultValue = default(TValue))
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
            // The key is looked up twice, via ContainsKey and then the indexer; a key stored with
            // a default value still returns that stored value, not the fallback.
            return dictionary.ContainsKey(key) ? dictionary[key] : defaultValue;
        }
    }
}
