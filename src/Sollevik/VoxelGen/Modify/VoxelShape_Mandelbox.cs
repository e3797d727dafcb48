/*
 * Fills a voxel template with a Mandelbox-style fractal built from repeated box and sphere folds
 * followed by a scale-and-add step. calculateTemplateData builds the centred, even-sized grid and
 * passes SpecialValue_A, SpecialValue_B, Iterations and SpecialValue_D to the nested Burst job. It
 * then resizes ModifierTemplateData and waits for the job. The job and EvaluatePreviewSDF each
 * call their own copy of MandelBox, one on the struct and one on the class, so any formula change
 * must go to both.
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
    public class VoxelShape_Mandelbox : VoxelShape_MetaShape
    {
        /// <summary>
        /// Fold scale. It sets the per-pass scale to four times its value and the final offset
        /// |size - 1|.
        /// </summary>
        public float SpecialValue_A = 5;
        /// <summary>
        /// Multiplier on the radius-normalized position before iterating.
        /// </summary>
        public float SpecialValue_B = 5;
        /// <summary>
        /// The int counter runs while below this float, so 4 gives four passes and 4.5 gives five.
        /// </summary>
        [Range(1, 8)]
        public float Iterations = 4;
        /// <summary>
        /// Added to the distance estimate. Larger values raise SDF and so lower the IDs, thinning
        /// the shape.
        /// </summary>
        [Range(0.1f, 1f)]
        public float SpecialValue_D = .67f;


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
            // non-negative values, so 7 becomes 8.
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

            FractalCalculationJob job = new FractalCalculationJob()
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
                SpecialValue_A = SpecialValue_A,
                SpecialValue_B = SpecialValue_B,
                SpecialValue_C = Iterations,
                SpecialValue_D = SpecialValue_D,
            };

            int TotalWorkLoad = col * layers * row;

            // A resize leaves new elements uninitialized. Execute reads each element and then
            // overwrites its coordinates, depth and ID.
            if (ModifierTemplateData.Length != TotalWorkLoad)
                ModifierTemplateData.Resize(TotalWorkLoad, NativeArrayOptions.UninitializedMemory);
            
            // One batch holds every index, and Complete blocks until the template is filled.
            JobHandle jobHandle = job.Schedule(TotalWorkLoad, TotalWorkLoad);
            jobHandle.Complete();
        }

        public override float CalculateParametersChecksum()
        {
            // A plain sum of the four parameters.
            return SpecialValue_A + SpecialValue_B + Iterations + SpecialValue_D;
        }

        protected override float EvaluatePreviewSDF(Vector3 pos, float shapeScale)
        {
            // Divides by radius times shapeScale, as the job does with its prescaled Radius.
            var local_pos = new float3(pos.x, pos.y, pos.z) * 1.0f / (Radius * shapeScale);

            float SDF = MandelBox(local_pos);

            // With InitialID 100, SDF 0.3 gives 70, and SDF at or above 1 gives 0.
            var modifiedID = InitialID - (InitialID * SDF);

            return Mathf.Max(0, modifiedID);
        }

        public float MandelBox(float3 pos)
        {
            var size = SpecialValue_A;
            // Clamping the constant 0.25 into [1e-9, 1] leaves 0.25, so the sphere-fold radius
            // squared is fixed.
            var rad2 = clamp(0.25f, 1e-9f, 1.0f);
            // For size 5 this is (20, 20, 20, 20). The w component uses |size|, so it stays
            // non-negative.
            float4 scale = new float4(size, size, size, abs(size)) / rad2;
            var Off = abs(size - 1);
            // For example, 5 to the power -9 is about 5.1e-7, which is subtracted from the final
            // estimate.
            var power = pow(abs(size), -9);
            // w starts at 1 and is scaled with xyz in every pass. The final length is divided by
            // it. offset keeps the starting point, which is added back each pass.
            var z = new float4(pos * SpecialValue_B, 1);
            var offset = z;
            for (int n = 0; n < Iterations; n++)
            {
                // Box fold: a component beyond ±1 is reflected, so 1.5 becomes 0.5, while 0.3
                // stays 0.3.
                z.xyz = clamp(z.xyz, -1, 1) * 2 - z.xyz;
                var r2 = dot(z.xyz, z.xyz);
                // If r2 is below 0.25 the factor is 1, and r2 = 0.5 gives 0.5. If r2 is 1 or more
                // the max gives 0.25. At r2 = 0 the division is infinite, and the clamp turns it
                // into 1.
                z *= clamp(max(rad2 / r2, rad2), 0, 1);
                z = z * scale + offset;
            }

            // For size 5, Off is 4, so the length beyond 4 is scaled down by the accumulated w.
            float dist = (length(z.xyz) - Off) / z.w - power + SpecialValue_D;

            return dist;
        }

        /// <summary>
        /// Nested in this class, so it is a separate type from the job of the same name in
        /// VoxelShape_Fractal.
        /// </summary>
        [BurstCompile]
        public struct FractalCalculationJob : IJobParallelFor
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
            /// <summary>
            /// With safety checks off, the list can be written in parallel. This relies on each
            /// index touching only template[index].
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
                Position = Rotation * Position;

                // The cast truncates, and Clamp saturates the ID to 0..255.
                int calculatedValue = (int)(EvaluateCellValue(Position.x, Position.y, Position.z));
                voxel.ID = Mathf.Clamp(calculatedValue, 0, 255);
                this.template[index] = voxel;
            }

            public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
            {
                // Radius already includes the modifier's ShapeScale, matching the preview's
                // division by radius times shapeScale.
                var local_pos = new float3(Pos_X, Pos_Y, Pos_Z) * 1.0f / Radius;
                
                float SDF=MandelBox(local_pos);

                var modifiedID = initialID - (initialID * SDF);

                return Mathf.Max(0, modifiedID);
            }

            /// <summary>
            /// The same formula as the class's MandelBox, but with the iteration count read from
            /// SpecialValue_C.
            /// </summary>
            public float MandelBox(float3 pos)
            {
                var size = SpecialValue_A;
                var rad2 = clamp(0.25f, 1e-9f, 1.0f);
                float4 scale = new float4(size, size, size, abs(size)) / rad2;
                var Off = abs(size - 1);
                var power = pow(abs(size), -9);
                var z = new float4(pos * SpecialValue_B, 1);
                var offset = z;
                for (int n = 0; n < SpecialValue_C; n++)
                {
                    z.xyz = clamp(z.xyz, -1, 1) * 2 - z.xyz;
                    var r2 = dot(z.xyz, z.xyz);
                    z *= clamp(max(rad2 / r2, rad2), 0, 1);
                    z = z * scale + offset;
                }

				float dist=(length(z.xyz)-Off)/z.w-power + SpecialValue_D;

                return dist;
            }
        }
    }
}
