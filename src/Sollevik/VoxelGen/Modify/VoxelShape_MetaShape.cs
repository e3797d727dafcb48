using System;
using Unity.Collections;
using UnityEngine;

namespace Sollevik.VoxelGen.Modify
{
    /// <summary>
    /// Base of the shapes a VoxelModifier_V2 writes into a generator. A shape fills ModifierTemplateData with a grid
    /// of cells around its centre; the modifier then writes that grid into the target generator.
    /// </summary>
    [Serializable]
    public abstract class VoxelShape_MetaShape
    {
        /// <summary>
        /// Size of the box the grid covers, before ShapeScale and rotation.
        /// </summary>
        public Vector3 Bounds = new Vector3(8, 8, 8);
        public float Radius = 4;
        /// <summary>
        /// Euler angles of the shape, turned further by the modifier's rotation.
        /// </summary>
        public Vector3 Rotation;
        /// <summary>
        /// The value at the shape's core.
        /// </summary>
        public int InitialID = 255;

        protected int innervoxelsize;
        /// <summary>
        /// Half the grid's extent, set by calculateTemplateData.
        /// </summary>
        protected Vector3 offset;
        /// <summary>
        /// How far the shape's centre lies inside the voxel it falls in.
        /// </summary>
        protected Vector3 displacement;
        /// <summary>
        /// Cells added to the grid on each axis beyond the rotated bounds.
        /// </summary>
        protected int boundaryExtension = 2;

        [NonSerialized]
        public NativeList<NativeVoxelModificationData_Inner> ModifierTemplateData;
        // What the template was last calculated from.
        private object templateInputs;

        protected abstract void calculateTemplateData(VoxelModifier_V2 modifier, VoxelGenerator target);

        public abstract float CalculateParametersChecksum();

        /// <summary>
        /// The value at a point of the shape's own frame: centred and not rotated, in world units; each shape applies
        /// shapeScale as its grid does.
        /// </summary>
        protected abstract float EvaluatePreviewSDF(Vector3 pos, float shapeScale);

        protected Quaternion calculateRotation(Vector3 rotation, VoxelModifier_V2 modifier)
        {
            return modifier.transform.rotation * Quaternion.Euler(rotation);
        }

        /// <summary>
        /// Fills the template for the target generator, centred on worldPos, and writes its cells into it. The
        /// template is calculated again only when something it depends on has changed.
        /// </summary>
        public void ApplyTemplate(VoxelModifier_V2 modifier, VoxelGenerator target, Vector3 worldPos)
        {
            float voxelsize = target.GetVoxelSize(modifier.Depth);
            Vector3 local = target.transform.InverseTransformPoint(worldPos) / voxelsize;
            Vector3Int cell = Vector3Int.FloorToInt(local);
            displacement = (local - cell) * voxelsize;

            var inputs = (CalculateParametersChecksum(), Bounds, Radius, Rotation, InitialID, displacement, modifier.transform.rotation,
                modifier.ShapeScale, modifier.Depth, modifier.MarchingCubesOffset, voxelsize, target.GetInnerVoxelSize(modifier.Depth));
            if (!ModifierTemplateData.IsCreated)
                ModifierTemplateData = new NativeList<NativeVoxelModificationData_Inner>(Allocator.Persistent);
            if (!inputs.Equals(templateInputs))
            {
                calculateTemplateData(modifier, target);
                templateInputs = inputs;
            }

            // The grid's first cell lies half the grid below the voxel of the centre.
            Vector3Int corner = (cell - Vector3Int.RoundToInt(offset / voxelsize)) * innervoxelsize;
            target.WriteVoxels(ModifierTemplateData, corner);
        }

        /// <summary>
        /// The preview's value at a world point, taken into the shape's frame: centred on the modifier, turned back
        /// by the rotation.
        /// </summary>
        public float EvaluatePreview(VoxelModifier_V2 modifier, Vector3 worldPos)
        {
            var rotation = calculateRotation(Rotation, modifier);
            return EvaluatePreviewSDF(Quaternion.Inverse(rotation) * (worldPos - modifier.transform.position), modifier.ShapeScale);
        }

        public void Dispose()
        {
            if (ModifierTemplateData.IsCreated)
                ModifierTemplateData.Dispose();
            templateInputs = null;
        }
    }
}
