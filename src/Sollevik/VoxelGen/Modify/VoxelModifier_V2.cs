using UnityEngine;

namespace Sollevik.VoxelGen.Modify
{
    /// <summary>
    /// Writes its shape into a voxel generator: the shape fills a template grid for the generator chosen by the
    /// targeting module, and the grid's cells are written into that generator.
    /// </summary>
    public class VoxelModifier_V2 : MonoBehaviour
    {
        /// <summary>
        /// Depth of the voxels the shape is written at.
        /// </summary>
        public int Depth = 4;
        public float ShapeScale = 1;
        /// <summary>
        /// Samples the shape at the voxels' corners instead of their centres.
        /// </summary>
        public bool MarchingCubesOffset;
        [SerializeReference]
        public VoxelShape_MetaShape Shape;
        public VoxelModifier_TargetingContainer TargetingModule;

        public void ApplyVoxelModifier(Vector3 worldPos)
        {
            VoxelGenerator target = TargetingModule.TargetingModule.GetTarget(worldPos);
            if (target == null || Shape == null)
                return;
            Shape.ApplyTemplate(this, target, worldPos);
        }

        /// <summary>
        /// The preview: a wire cube at each step of an 8 x 8 x 8 grid over the scaled bounds where the shape's
        /// preview has a value.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (Shape == null)
                return;
            Vector3 size = Shape.Bounds * ShapeScale;
            Vector3 step = size / 8;
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 8; y++)
                    for (int z = 0; z < 8; z++)
                    {
                        Vector3 point = transform.position + Vector3.Scale(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), step) - size * 0.5f;
                        if (Shape.EvaluatePreview(this, point) > 0)
                            Gizmos.DrawWireCube(point, step);
                    }
        }

        private void OnDestroy()
        {
            if (Shape != null)
                Shape.Dispose();
        }
    }
}
