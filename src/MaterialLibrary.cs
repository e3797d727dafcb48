/*
 * Asset holding a serializable list of MaterialContainer groups that Unity saves with the asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialLibrary : ScriptableObject
{
    public List<MaterialContainer> MaterialContainers;
}
