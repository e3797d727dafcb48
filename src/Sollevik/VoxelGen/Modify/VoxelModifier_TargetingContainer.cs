using UnityEngine;

namespace Sollevik.VoxelGen.Modify
{
    /// <summary>
    /// Holds a modifier's targeting module, so that the module's kind can be swapped.
    /// </summary>
    [System.Serializable]
    public class VoxelModifier_TargetingContainer
    {
        [SerializeReference]
        public VoxelModifier_TargetingModule TargetingModule = new VoxelModifier_TargetMultiblock();
    }
}
