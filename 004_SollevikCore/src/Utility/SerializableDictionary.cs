using System.Collections.Generic;

namespace Sollevik.Utility
{
    /// <summary>
    /// Holder of the value wrapper for dictionaries whose values are collections.
    /// </summary>
    public class SerializableDictionary
    {
        /// <summary>
        /// Wraps one value, so that a list of lists can be stored.
        /// </summary>
        [System.Serializable]
        public class Storage<T>
        {
            public T data;
        }
    }

    /// <summary>
    /// A dictionary that a concrete, non-generic subclass makes a serializable field.
    /// </summary>
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    /// <summary>
    /// A dictionary whose values are stored through TValueStorage.
    /// </summary>
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue, TValueStorage> : Dictionary<TKey, TValue> where TValueStorage : SerializableDictionary.Storage<TValue>, new()
    {
    }
}
