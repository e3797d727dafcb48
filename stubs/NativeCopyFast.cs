// Stand-in of the NativeCopyFast snippet (a fast List-to-NativeArray copy), for building and running the project
// outside Unity. It copies element by element into the already allocated array.
using System.Collections.Generic;
using Unity.Collections;

namespace NativeCopyFast
{
    public static class NativeUtility
    {
        /// <summary>Copies every element of source into target, which holds at least source.Count elements.</summary>
        public static void CopyFromFast<T>(ref NativeArray<T> target, List<T> source) where T : struct
        {
            for (int i = 0; i < source.Count; i++)
                target[i] = source[i];
        }
    }
}
