using UnityEngine;

namespace Sollevik.VoxelGen.Modify
{
    /// <summary>
    /// Targets the block of a multiblock that the modification's position falls in.
    /// </summary>
    [System.Serializable]
    public class VoxelModifier_TargetMultiblock : VoxelModifier_TargetingModule
    {
        public VoxelGeneratorMultiblock MultiBlock;

        public override VoxelGenerator GetTarget(Vector3 worldPos)
        {
            return MultiBlock == null ? null : MultiBlock.GetGenerator(worldPos);
        }
    }
}
