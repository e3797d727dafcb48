/*
 * Serializable record linking one reference material to four indexed tags plus a separate base
 * tag.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialEntry
{
    public Material ReferenceMaterial;

    public MaterialTag MaterialTag_0;
    public MaterialTag MaterialTag_1;
    public MaterialTag MaterialTag_2;
    public MaterialTag MaterialTag_3;

    public MaterialTag BaseMaterialTag;
}
