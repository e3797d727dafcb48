using UnityEngine;

/// <summary>
/// A tag asset: materials and material containers are marked with the tags they carry.
/// </summary>
public class MaterialTag : ScriptableObject
{
}
