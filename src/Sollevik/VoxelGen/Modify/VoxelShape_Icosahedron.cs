/*
 * Fills a voxel template with a rounded polyhedron bounded by four plane normals.
 * calculateTemplateData lays out a centred, even-sized grid and passes ShapeParameter, the three
 * ShapeScale values and Roundness to the Burst job as SpecialValue_A to SpecialValue_E. It then
 * resizes ModifierTemplateData and waits for the job. Each cell is rotated into shape space and
 * scored by the largest plane distance of its folded position. EvaluatePreviewSDF repeats the
 * job's formula on the class fields for single-point sampling.
 */
using Sollevik.Core.Math;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using static Unity.Mathematics.math;
namespace Sollevik.VoxelGen.Modify
{
    [System.Serializable]
    public class VoxelShape_Icosahedron : VoxelShape_MetaShape
    {
        /// <summary>
        /// ShapeParameter goes through a square root, so it starts at 0 (phi 0.5).
        /// </summary>
        [Range(0, 50)]
        public float ShapeParameter;
        /// <summary>
        /// The three ShapeScale values form the normal of the fourth plane. Only their direction
        /// matters, since the vector is normalized.
        /// </summary>
        public float ShapeScale_X = 5;
        public float ShapeScale_Y = 5;
        public float ShapeScale_Z = 5;
        /// <summary>
        /// Added under the square root in sabs. A value of 0 gives an exact abs and max, and so
        /// sharp edges and corners.
        /// </summary>
        [Range(0, 1)]
        public float Roundness;

        protected override void calculateTemplateData(VoxelModifier_V2 modifier, VoxelGenerator target)
        {
            var scaledBounds = Bounds * modifier.ShapeScale;
            var ShapeRadius = Radius * modifier.ShapeScale;

            innervoxelsize = target.GetInnerVoxelSize(modifier.Depth);
            var voxelsize = target.GetVoxelSize(modifier.Depth);

            // Calculate Rotation of the Entire Thing
            var rotation = calculateRotation(Rotation, modifier);

            //Handle Size & Offset
            var rotatedBoundaries = MathUtilities.RotateBoundary(scaledBounds, rotation);
            // Each count is truncated, padded by boundaryExtension and raised to even for
            // non-negative values, so 7 becomes 8 and 8 stays 8.
            int col = (int)(rotatedBoundaries.x / voxelsize) + boundaryExtension;
            col += (col % 2);
            int layers = (int)(rotatedBoundaries.y / voxelsize) + boundaryExtension;
            layers += (layers % 2);
            int row = (int)(rotatedBoundaries.z / voxelsize) + boundaryExtension;
            row += (row % 2);

            offset = new Vector3(col, layers, row) * voxelsize * 0.5f;

            //Handle Position Translation
            float decentral = 0;
            if (modifier.MarchingCubesOffset)
            {
                decentral = voxelsize * 0.5f;
            }
            // With 8 cells of size 1 and zero displacement, this is 3.5 per axis, or 4 with the
            // marching-cubes offset.
            var MinPosition = ((offset - Vector3.one * voxelsize * 0.5f) + Vector3.one * decentral) + displacement;
            //Calculate the Shape

            IcosahedronCalculationJob job = new IcosahedronCalculationJob()
            {
                Rotation = Quaternion.Inverse(rotation),
                Offset = MinPosition,
                rows = new Vector3Int(col, layers, row),
                innervoxelsize = innervoxelsize,
                voxelsize = voxelsize,
                initialID = InitialID,
                depth = (byte)modifier.Depth,
                template = ModifierTemplateData,
                Radius = ShapeRadius,
                SpecialValue_A = ShapeParameter,
                SpecialValue_B = ShapeScale_X,
                SpecialValue_C = ShapeScale_Y,
                SpecialValue_D = ShapeScale_Z,
                SpecialValue_E = Roundness
                
            };
            int TotalWorkLoad = col * layers * row;
            // A resize leaves new elements uninitialized. Execute reads each element and writes
            // back its coordinates, depth and ID.
            if (ModifierTemplateData.Length != TotalWorkLoad)
                ModifierTemplateData.Resize(TotalWorkLoad, NativeArrayOptions.UninitializedMemory);
                
            // A default JobHandle means no dependency, and one batch holds all indices. Complete
            // blocks until every cell is written.
            JobHandle jobHandle = job.Schedule(TotalWorkLoad, TotalWorkLoad, new JobHandle());
            jobHandle.Complete();
        }

        public override float CalculateParametersChecksum()
        {
            // A plain sum, so changing any single parameter on its own changes the result.
            return ShapeParameter + ShapeScale_X + ShapeScale_Y + ShapeScale_Z + Roundness;
        }

        protected override float EvaluatePreviewSDF(Vector3 pos, float shapeScale)
        {
            // For example, ShapeParameter 5 gives phi of about 1.618, and 0 gives 0.5.
            var phi = Mathf.Sqrt(ShapeParameter) * 0.5f + .5f;
            // For phi 1.618 this is (1.618, 0.618, 0) normalized. The n.yzx and n.zxy below are
            // its cyclic permutations.
            var n = (float3)(new Vector3(phi, 1f / phi, 0)).normalized;
            var d = 0.0f;
            // Smooth absolute values fold the point into the positive octant, so each normal also
            // covers its mirror images.
            var p1 = new float3(sabs(pos.x), sabs(pos.y), sabs(pos.z));
            // d starts at 0 and never shrinks, because sabs is at least |a - b| and so smax is at
            // least max(a, b).
            d = smax(d, Vector3.Dot(p1, n));
            d = smax(d, Vector3.Dot(p1, n.yzx));
            d = smax(d, Vector3.Dot(p1, n.zxy));
            // Unity returns a zero vector when normalizing a zero vector, so all ShapeScale values
            // at 0 make this term 0.
            d = smax(d, Vector3.Dot(p1, new Vector3(ShapeScale_X, ShapeScale_Y, ShapeScale_Z).normalized));

            // Here the radius is subtracted rather than used to divide the position. With
            // InitialID 100, a d of radius + 0.25 gives 75.
            var SDF = d - Radius * shapeScale;
            var modifiedID = InitialID - (InitialID * SDF);

            return Mathf.Max(0, modifiedID);
        }

        /// <summary>
        /// The Max keeps the square root argument non-negative for a negative Roundness.
        /// </summary>
        private float sabs(float p) { return Mathf.Sqrt(p * p + Mathf.Max(0, Roundness)); }
        private float smax(float a, float b) { return (a + b + sabs(a - b)) * 0.5f; }

        /// <summary>
        /// Each index handles exactly one grid cell and writes only its own template element.
        /// </summary>
        [BurstCompile]
        public struct IcosahedronCalculationJob : IJobParallelFor
        {
            public Quaternion Rotation;
            public Vector3 Offset;
            public float Radius;
            public Vector3Int rows;
            public int innervoxelsize;
            public float voxelsize;
            public int initialID;
            public byte depth;
            public float SpecialValue_A;
            public float SpecialValue_B;
            public float SpecialValue_C;
            public float SpecialValue_D;
            public float SpecialValue_E;
            /// <summary>
            /// With safety checks off, the list can be written in parallel. This relies on each
            /// index writing only template[index].
            /// </summary>
            [NativeDisableContainerSafetyRestriction]
            public NativeList<NativeVoxelModificationData_Inner> template;

            public void Execute(int index)
            {
                NativeVoxelModificationData_Inner voxel = this.template[index];
                Vector3Int featureindex = MathUtilities.Convert1DTo3D(index, rows.x, rows.y, rows.z);

                voxel.X = featureindex.x * innervoxelsize;
                voxel.Y = featureindex.y * innervoxelsize;
                voxel.Z = featureindex.z * innervoxelsize;
                voxel.Depth = depth;
                var Position = new Vector3(featureindex.x * voxelsize, featureindex.y * voxelsize, featureindex.z * voxelsize) - Offset;
                // Rotation holds the inverse of the shape rotation, so this turns the grid
                // position into the shape's frame.
                Position = Rotation * Position;

                int calculatedValue = (int)(EvaluateCellValue(Position.x, Position.y, Position.z));
                // The cast truncates, and Clamp saturates the ID to 0..255.
                voxel.ID = Mathf.Clamp(calculatedValue, 0, 255);
                this.template[index] = voxel;
            }

            /// <summary>
            /// Mirrors EvaluatePreviewSDF: A is ShapeParameter, B to D are the ShapeScale values,
            /// and E is Roundness. Radius already includes ShapeScale.
            /// </summary>
            public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
            {
                var phi = Mathf.Sqrt(SpecialValue_A) * 0.5f + .5f;
                var n = (float3)(new Vector3(phi, 1f / phi, 0)).normalized;
                var d = 0.0f;
                var p1 = new float3(sabs(Pos_X), sabs(Pos_Y), sabs(Pos_Z));
                d = smax(d, Vector3.Dot(p1, n));
                d = smax(d, Vector3.Dot(p1, n.yzx));
                d = smax(d, Vector3.Dot(p1, n.zxy));
                d = smax(d, Vector3.Dot(p1, new Vector3(SpecialValue_B, SpecialValue_C, SpecialValue_D).normalized));

                var SDF = d - Radius;

                var modifiedID = initialID - (initialID * SDF);

                return Mathf.Max(0, modifiedID);
            }

            private float sabs(float p) { return Mathf.Sqrt(p * p + Mathf.Max(0, (SpecialValue_E))); }
            private float smax(float a, float b) { return (a + b + sabs(a - b)) * 0.5f; }
        }
    }
}
