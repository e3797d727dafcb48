using UnityEngine;

namespace Sollevik.VoxelGen.Modify
{
    /// <summary>
    /// Decides which generator a modifier writes into.
    /// </summary>
    [System.Serializable]
    public abstract class VoxelModifier_TargetingModule
    {
        /// <summary>
        /// The generator for a modification at the world position, or null when there is none.
        /// </summary>
        public abstract VoxelGenerator GetTarget(Vector3 worldPos);
    }
}
