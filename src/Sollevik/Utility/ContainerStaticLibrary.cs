using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Sollevik.Utility
{
    /// <summary>
    /// A process-wide pool of persistent containers, so calculators reuse their buffers instead of allocating
    /// new ones. A container is made on the first request and the same one is handed out for the same name and
    /// core index afterwards.
    /// </summary>
    public static class ContainerStaticLibrary
    {
        /// <summary>
        /// Set while one generator calculates with the pooled containers; others wait until it is cleared.
        /// </summary>
        public static bool AsyncLock { get; set; }

        static readonly Dictionary<(Type, string, int), object> containers = new Dictionary<(Type, string, int), object>();

        static T Get<T>(string name, int coreIndex, Func<T> create)
        {
            object container;
            if (!containers.TryGetValue((typeof(T), name, coreIndex), out container))
                containers[(typeof(T), name, coreIndex)] = container = create();
            return (T)container;
        }

        /// <summary>
        /// A float array of size items for this core; each size has its own, so a caller that keeps the array it
        /// fetched goes on using it when another asks for a different size.
        /// </summary>
        public static NativeArray<float> GetArray_float(int size, int coreIndex)
        {
            return Get("float" + size, coreIndex, () => new NativeArray<float>(size, Allocator.Persistent));
        }

        public static NativeList<Vector3> GetVector3NativeList(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeList<Vector3>(Allocator.Persistent));
        }

        public static NativeList<Vector2> GetVector2NativeList(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeList<Vector2>(Allocator.Persistent));
        }

        public static NativeList<Vector4> GetVector4NativeList(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeList<Vector4>(Allocator.Persistent));
        }

        public static NativeList<int> GetIntNativeList(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeList<int>(Allocator.Persistent));
        }

        public static NativeList<Color> GetColorNativeList(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeList<Color>(Allocator.Persistent));
        }

        public static NativeMultiHashMap<Vector3, VertexEntry> GetNativeVector3VertexEntryDict(string name, int coreIndex)
        {
            return Get(name, coreIndex, () => new NativeMultiHashMap<Vector3, VertexEntry>(Allocator.Persistent));
        }
    }
}
