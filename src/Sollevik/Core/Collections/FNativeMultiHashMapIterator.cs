namespace Sollevik.Core.Collections
{
    /// <summary>
    /// Where a walk over the values of one key in an FNativeMultiHashMap stands.
    /// </summary>
    public struct FNativeMultiHashMapIterator<TKey>
    {
        internal TKey key;
        internal int NextEntryIndex;
    }
}
