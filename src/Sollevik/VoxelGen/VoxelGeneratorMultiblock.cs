using UnityEngine;

namespace Sollevik.VoxelGen
{
    /// <summary>
    /// A larger volume made of the VoxelGenerator blocks below it.
    /// </summary>
    public class VoxelGeneratorMultiblock : MonoBehaviour
    {
        public VoxelGenerator[] Generators;

        private void Awake()
        {
            if (Generators.Length == 0)
                Generators = GetComponentsInChildren<VoxelGenerator>();
        }

        /// <summary>
        /// The block the world position falls in, or null outside all of them.
        /// </summary>
        public VoxelGenerator GetGenerator(Vector3 worldPos)
        {
            foreach (var generator in Generators)
            {
                var local = generator.transform.InverseTransformPoint(worldPos);
                float size = generator.BlockSize;
                if (local.x >= 0 && local.y >= 0 && local.z >= 0 && local.x < size && local.y < size && local.z < size)
                    return generator;
            }
            return null;
        }
    }
}
