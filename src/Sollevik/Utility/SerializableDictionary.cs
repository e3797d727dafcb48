using System.Collections.Generic;

namespace Sollevik.Utility
{
    /// <summary>
    /// Holder of the value wrapper for dictionaries whose values are collections.
    /// </summary>
    public class SerializableDictionary
    {
        /// <summary>
        /// The storage type that a dictionary names for its values of type T.
        /// </summary>
        [System.Serializable]
        public class Storage<T>
        {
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
