/*
 * Like MaterialEntry but with eight indexed tags and a base tag, followed by four colour
 * gradients, an emission flag and four emission gradients.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialEntry_Enhanced
{
    public Material ReferenceMaterial;

    public MaterialTag MaterialTag_0;
    public MaterialTag MaterialTag_1;
    public MaterialTag MaterialTag_2;
    public MaterialTag MaterialTag_3;
    public MaterialTag MaterialTag_4;
    public MaterialTag MaterialTag_5;
    public MaterialTag MaterialTag_6;
    public MaterialTag MaterialTag_7;

    public MaterialTag BaseMaterialTag;
    
    
    
    
    public Gradient ColorEntry_8;
    public Gradient ColorEntry_9;
    public Gradient ColorEntry_10;
    public Gradient ColorEntry_11;

    /// <summary>
    /// Defaults to false; the Space attribute only adds a gap above this field in the Inspector.
    /// </summary>
    [Space] public bool UseEmission = false;
    public Gradient EmissionEntry_8;
    public Gradient EmissionEntry_9;
    public Gradient EmissionEntry_10;
    public Gradient EmissionEntry_11;
}
