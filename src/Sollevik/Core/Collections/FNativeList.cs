using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Sollevik.Core.Collections
{
    /// <summary>
    /// A growable list that jobs fill. The struct only points at its buffer, so every copy of it (a job's field,
    /// a pooled container) reads and writes the same items; Dispose frees the buffer for all of them.
    /// </summary>
    public struct FNativeList<T> : IEnumerable<T>, IDisposable where T : struct
    {
        sealed class Buffer
        {
            public List<T> items = new List<T>();
        }

        Buffer buffer;

        public FNativeList(Allocator allocator)
        {
            buffer = new Buffer();
        }

        public bool IsCreated { get { return buffer != null && buffer.items != null; } }

        List<T> Items
        {
            get
            {
                if (!IsCreated)
                    throw new ObjectDisposedException("The FNativeList is not allocated or has been deallocated.");
                return buffer.items;
            }
        }

        public int Length { get { return Items.Count; } }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public void Add(T item)
        {
            Items.Add(item);
        }

        public void AddRange(NativeArray<T> array)
        {
            Items.AddRange(array);
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Sets the length; new items are default values whatever the options say.
        /// </summary>
        public void Resize(int length, NativeArrayOptions options)
        {
            List<T> items = Items;
            if (length < items.Count)
                items.RemoveRange(length, items.Count - length);
            while (items.Count < length)
                items.Add(default(T));
        }

        public void Dispose()
        {
            Items.Clear();
            buffer.items = null;
            buffer = null;
        }

        /// <summary>
        /// A copy of the current items as a native array.
        /// </summary>
        public static explicit operator NativeArray<T>(FNativeList<T> list)
        {
            return new NativeArray<T>(list.Items.ToArray(), Allocator.Temp);
        }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
