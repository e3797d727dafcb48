using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Sollevik.Core.Collections
{
    /// <summary>
    /// A map that holds several values per key, walked with TryGetFirstValue and TryGetNextValue. Keys are
    /// compared exactly. Copies of the struct share one store.
    /// </summary>
    public struct FNativeMultiHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        Dictionary<TKey, List<TValue>> store;

        public FNativeMultiHashMap(Allocator allocator)
        {
            store = new Dictionary<TKey, List<TValue>>();
        }

        public void Add(TKey key, TValue item)
        {
            List<TValue> values;
            if (!store.TryGetValue(key, out values))
                store[key] = values = new List<TValue>();
            values.Add(item);
        }

        public void Clear()
        {
            store.Clear();
        }

        public bool TryGetFirstValue(TKey key, out TValue item, out FNativeMultiHashMapIterator<TKey> it)
        {
            it = new FNativeMultiHashMapIterator<TKey> { key = key, NextEntryIndex = 0 };
            return TryGetNextValue(out item, ref it);
        }

        public bool TryGetNextValue(out TValue item, ref FNativeMultiHashMapIterator<TKey> it)
        {
            List<TValue> values;
            if (store.TryGetValue(it.key, out values) && it.NextEntryIndex < values.Count)
            {
                item = values[it.NextEntryIndex++];
                return true;
            }
            item = default(TValue);
            return false;
        }
    }
}
