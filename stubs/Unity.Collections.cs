// Stand-in of Unity.Collections (and its LowLevel.Unsafe attributes), for building and running the project outside
// Unity. NativeArray, NativeList and NativeMultiHashMap are structs over shared managed storage: a copied struct sees
// the same data; Dispose frees it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    public partial struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        sealed class Storage { public T[] items; public bool disposed; }
        Storage storage;

        /// <summary>
        /// The allocator and options are ignored, so the items always start cleared. In Unity,
        /// UninitializedMemory leaves their contents undefined.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            storage = new Storage { items = new T[length] };
        }
        public NativeArray(T[] array, Allocator allocator)
        {
            storage = new Storage { items = (T[])array.Clone() };
        }

        T[] Items
        {
            get
            {
                if (storage == null || storage.disposed) throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
                return storage.items;
            }
        }

        public bool IsCreated => storage != null && !storage.disposed;
        public int Length => Items.Length;
        public T this[int index] { get => Items[index]; set => Items[index] = value; }
        public void Dispose()
        {
            if (storage == null || storage.disposed) throw new ObjectDisposedException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            storage.disposed = true;
            storage.items = null;
        }
        public T[] ToArray() => (T[])Items.Clone();
        public void CopyFrom(T[] array) => Array.Copy(array, Items, Items.Length);
        public void CopyFrom(NativeArray<T> array) => Array.Copy(array.Items, Items, Items.Length);
        public void CopyTo(T[] array) => Array.Copy(Items, array, Items.Length);
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => ReferenceEquals(storage, other.storage);
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => storage == null ? 0 : storage.GetHashCode();
    }

    /// <summary>A growable native list; like NativeArray, copies of the struct share one buffer.</summary>
    public partial struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        sealed class Storage { public T[] items; public int length; }
        Storage storage;

        public NativeList(int initialCapacity, Allocator allocator)
        {
            storage = new Storage { items = new T[Math.Max(1, initialCapacity)] };
        }
        public NativeList(Allocator allocator) : this(1, allocator) { }

        T[] Items
        {
            get
            {
                if (storage == null || storage.items == null) throw new ObjectDisposedException("The NativeList has been deallocated, it is not allowed to access it");
                return storage.items;
            }
        }

        public bool IsCreated => storage != null && storage.items != null;
        public int Length => IsCreated ? storage.length : throw new ObjectDisposedException("The NativeList has been deallocated, it is not allowed to access it");
        public T this[int index] { get => ElementAt(index); set => ElementAt(index) = value; }
        public ref T ElementAt(int index)
        {
            if ((uint)index >= (uint)Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{Length}' Length.");
            return ref Items[index];
        }
        public void Add(in T value)
        {
            if (storage.length == Items.Length) Array.Resize(ref storage.items, storage.length * 2);
            storage.items[storage.length++] = value;
        }
        public void AddRange(NativeArray<T> array)
        {
            foreach (T item in array) Add(item);
        }
        /// <summary>Sets the length; new items are default values whatever the options say.</summary>
        public void Resize(int length, NativeArrayOptions options)
        {
            if (length > Items.Length) Array.Resize(ref storage.items, length);
            if (length > storage.length) Array.Clear(storage.items, storage.length, length - storage.length);
            storage.length = length;
        }
        public void Clear() { _ = Items; storage.length = 0; }
        /// <summary>A copy of the current items as a native array.</summary>
        public static explicit operator NativeArray<T>(NativeList<T> list)
        {
            return new NativeArray<T>(list.Items.AsSpan(0, list.Length).ToArray(), Allocator.Temp);
        }
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++) yield return Items[i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("The NativeList can not be Disposed because it was not allocated with a valid allocator.");
            storage.items = null;
            storage.length = 0;
        }
    }
    /// <summary>
    /// A map that holds several values per key, walked with TryGetFirstValue and TryGetNextValue. Keys are compared
    /// exactly.
    /// </summary>
    public struct NativeMultiHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        Dictionary<TKey, List<TValue>> store;

        public NativeMultiHashMap(Allocator allocator)
        {
            store = new Dictionary<TKey, List<TValue>>();
        }

        public void Add(TKey key, TValue item)
        {
            // Values of a key come back in the order they were added. Unity's map makes no promise
            // about that order, so code that relies on it passes here and may fail in Unity.
            if (!store.TryGetValue(key, out List<TValue> values))
                store[key] = values = new List<TValue>();
            values.Add(item);
        }
        public void Clear() => store.Clear();
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
        {
            it = new NativeMultiHashMapIterator<TKey> { key = key, NextEntryIndex = 0 };
            return TryGetNextValue(out item, ref it);
        }
        public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
        {
            if (store.TryGetValue(it.key, out List<TValue> values) && it.NextEntryIndex < values.Count)
            {
                item = values[it.NextEntryIndex++];
                return true;
            }
            item = default;
            return false;
        }
    }

    /// <summary>Where a walk over the values of one key in a NativeMultiHashMap stands.</summary>
    public struct NativeMultiHashMapIterator<TKey>
    {
        internal TKey key;
        internal int NextEntryIndex;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}
