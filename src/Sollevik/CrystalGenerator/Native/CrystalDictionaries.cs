/*
 * Declares concrete serializable dictionary types keyed by Vector3Int, holding lists of crystal
 * matrices, integers and booleans. CrystalStorage wraps the list values as the storage type
 * CrystalDictionary needs.
 */
using Sollevik.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.CrystalGenerator.Native
{
    [System.Serializable]
    public class CrystalStorage : SerializableDictionary.Storage<List<Matrix4x4>> { }

    [System.Serializable]
    public class CrystalDictionary : SerializableDictionary<Vector3Int, List<Matrix4x4>, CrystalStorage> { }

    [System.Serializable]
    public class BanksDictionary : SerializableDictionary<Vector3Int, int> { }

    [System.Serializable]
    public class DirtyDictionary : SerializableDictionary<Vector3Int, bool> { }

}
