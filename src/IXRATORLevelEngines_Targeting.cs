/*
 * Points voxel modifiers and metaball objects at the shared engines held by the
 * IXRATORLevelEngines singleton, chosen by the Target value. Apply changes the components on this
 * object only; ApplyToChildren changes voxel modifiers on this object and its children, inactive
 * ones included; the two getters return the engine that Target names. When no engines object can
 * be found every method does nothing or returns null.
 */
using Sollevik.Metaball;
using Sollevik.VoxelGen;
using Sollevik.VoxelGen.Modify;
using UnityEngine;

/// <summary>
/// This component is used to retarget metaballs and voxelmodifiers to use the universal Voxel and Metaball Generators in the IXRATORLevelEngines prefab.
/// </summary>
public class IXRATORLevelEngines_Targeting : MonoBehaviour
{
    /// <summary>
    /// Unity stores enum fields by numeric value, so reordering or inserting members changes the
    /// target selected on existing objects.
    /// </summary>
    public enum IXRATORLevelEngine_Target
    {
        SmallVoxel,
        MediumVoxel,
        LargeVoxel,
        SolidMetaball,
        Background1Metaball,
        Background2Metaball
    }
    public IXRATORLevelEngine_Target Target;
    public void Apply()
    {
        // Instance falls back to a scene search when no engines object has run Awake yet; if none
        // exists the call does nothing.
        if (IXRATORLevelEngines.Instance == null)
        {
            return;
        }

        // Voxel targets take effect only when the modifier's targeting module is a
        // VoxelModifier_TargetMultiblock; metaball targets leave the voxel modifier unchanged.
        var voxelmodifier = GetComponent<VoxelModifier_V2>();
        if (voxelmodifier != null)
        {
            var targetMultiblock = voxelmodifier.TargetingModule.TargetingModule as VoxelModifier_TargetMultiblock;
            if (targetMultiblock != null)
            {
                switch (Target)
                {
                    case IXRATORLevelEngine_Target.SmallVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Small; break;
                    case IXRATORLevelEngine_Target.MediumVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Medium; break;
                    case IXRATORLevelEngine_Target.LargeVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Big; break;

                    default: break;
                }
            }

        }

        // This branch runs independently of the voxel one, so an object with both components has
        // each checked against the same Target; voxel targets leave the metaball's generator
        // unchanged.
        var metaballObject = GetComponent<MetaBall_GameObject>();
        if (metaballObject != null)
        {
            switch (Target)
            {
                case IXRATORLevelEngine_Target.SolidMetaball: metaballObject.generator = IXRATORLevelEngines.Instance.MetaBallEngine_Solid; break;
                case IXRATORLevelEngine_Target.Background1Metaball: metaballObject.generator = IXRATORLevelEngines.Instance.MetaBallEngine_Background1; break;
                case IXRATORLevelEngine_Target.Background2Metaball: metaballObject.generator = IXRATORLevelEngines.Instance.MetaBallEngine_Background2; break;

                default: break;
            }
        }
    }

    public void ApplyToChildren()
    {
        if (IXRATORLevelEngines.Instance == null)
        {
            return;
        }

        // The true argument includes inactive children; metaball objects are not handled here, and
        // every modifier gets this component's Target.
        var voxelmodifierList = GetComponentsInChildren<VoxelModifier_V2>(true);
        for (int j = 0; j < voxelmodifierList.Length; j++)
        {
            var voxelmodifier = voxelmodifierList[j];

            if (voxelmodifier != null)
            {
                var targetMultiblock = voxelmodifier.TargetingModule.TargetingModule as VoxelModifier_TargetMultiblock;
                if (targetMultiblock != null)
                {
                    switch (Target)
                    {
                        case IXRATORLevelEngine_Target.SmallVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Small; break;
                        case IXRATORLevelEngine_Target.MediumVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Medium; break;
                        case IXRATORLevelEngine_Target.LargeVoxel: targetMultiblock.MultiBlock = IXRATORLevelEngines.Instance.VoxelEngine_Big; break;

                        default: break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Returns null for any voxel target, or when no engines object is present. Callers treat null
    /// as "no metaball engine".
    /// </summary>
    public MetaballGenerator GetMetaballGenerator()
    {
        if (IXRATORLevelEngines.Instance == null)
        {
            return null;
        }

        switch (Target)
        {
            case IXRATORLevelEngine_Target.SolidMetaball: return IXRATORLevelEngines.Instance.MetaBallEngine_Solid;
            case IXRATORLevelEngine_Target.Background1Metaball: return IXRATORLevelEngines.Instance.MetaBallEngine_Background1;
            case IXRATORLevelEngine_Target.Background2Metaball: return IXRATORLevelEngines.Instance.MetaBallEngine_Background2;

            default: return null;
        }
    }
    /// <summary>
    /// Returns null for any metaball target, or when no engines object is present.
    /// </summary>
    public VoxelGeneratorMultiblock GetVoxelEngine()
    {
        if (IXRATORLevelEngines.Instance == null)
        {
            return null;
        }

        switch (Target)
        {
            // LargeVoxel maps to VoxelEngine_Big; the other names match their fields.
            case IXRATORLevelEngine_Target.SmallVoxel: return IXRATORLevelEngines.Instance.VoxelEngine_Small;
            case IXRATORLevelEngine_Target.MediumVoxel: return IXRATORLevelEngines.Instance.VoxelEngine_Medium;
            case IXRATORLevelEngine_Target.LargeVoxel: return IXRATORLevelEngines.Instance.VoxelEngine_Big;

            default: return null;
        }
    }
}
