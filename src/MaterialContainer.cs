/*
 * Named, serializable bundle of tag and material arrays, listed by MaterialLibrary.
 */
using UnityEngine;

[System.Serializable]
public class MaterialContainer
{
    public string Name;
    public MaterialTag[] Tags;
    public Material[] Materials;
}
