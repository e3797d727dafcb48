/*
 * Builds a voxel template for a folded fractal shape. calculateTemplateData sizes an even-count
 * grid around the rotated, scaled bounds and fills a Burst job with the grid layout and the five
 * parameters. It then resizes ModifierTemplateData to one element per cell and runs the job to
 * completion. The job turns each index into a grid cell, rotates it into shape space and gives it
 * an ID from a distance value found by repeated rotate-and-fold steps. EvaluatePreviewSDF repeats
 * the same math on the class fields, so the two copies must change together for the preview to
 * match the voxels.
 */
using System;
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
    public class VoxelShape_Fractal : VoxelShape_MetaShape
    {
        /// <summary>
        /// Angle in radians for the xz-plane rotation at the start of every fold pass.
        /// </summary>
        public float SpecialValue_A = 5;
        /// <summary>
        /// Angle in radians for the xy-plane rotation that follows the xz rotation in each pass.
        /// </summary>
        public float SpecialValue_B = 5;
        /// <summary>
        /// Fold pass count. The float counter runs while below it, so 4 gives four passes and 4.5
        /// gives five.
        /// </summary>
        public float SpecialValue_C = 4;
        /// <summary>
        /// Added to the final length. The ID stays above zero only where the folded length is below
        /// 1 minus this value, for example 0.33 for 0.67.
        /// </summary>
        public float SpecialValue_D = .67f;
        /// <summary>
        /// Softening term under the square root in sabs. A value of 0 makes sabs an exact absolute
        /// value and each fold a sharp mirror.
        /// </summary>
        [Range(0, 0.01f)]
        public float SpecialValue_E = 0f;
        
        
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
            // Cell count per axis: the rotated bounds over the voxel size, truncated, padded by
            // boundaryExtension, then raised to an even number for non-negative counts. For
            // example, 7 becomes 8 and 8 stays 8. The same applies to layers and row.
            int col = (int)(rotatedBoundaries.x / voxelsize) + boundaryExtension;
            col += (col % 2);
            int layers = (int)(rotatedBoundaries.y / voxelsize) + boundaryExtension;
            layers += (layers % 2);
            int row = (int)(rotatedBoundaries.z / voxelsize) + boundaryExtension;
            row += (row % 2);

            // Half the grid extent per axis. For example, 8 cells of size 0.5 give 2.
            offset = new Vector3(col, layers, row) * voxelsize * 0.5f;

            //Handle Position Translation
            float decentral = 0;
            if (modifier.MarchingCubesOffset)
            {
                decentral = voxelsize * 0.5f;
            }
            // With 8 cells of size 1 and zero displacement, this is 3.5 per axis, or 4 when the
            // marching-cubes offset cancels the half-voxel subtraction.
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
                SpecialValue_C = SpecialValue_C,
                SpecialValue_D = SpecialValue_D,
                SpecialValue_E = SpecialValue_E
            };

            // One job index per grid cell.
            int TotalWorkLoad = col * layers * row;

            // The list is only resized when the count differs, and new elements are uninitialized.
            // Execute reads each element and overwrites only its coordinates, depth and ID.
            if (ModifierTemplateData.Length != TotalWorkLoad)
                ModifierTemplateData.Resize(TotalWorkLoad, NativeArrayOptions.UninitializedMemory);
            // A batch size equal to the total count puts every index in one batch. Complete
            // blocks, so the template is fully written when this method returns.
            JobHandle jobHandle = job.Schedule(TotalWorkLoad, TotalWorkLoad);
            jobHandle.Complete();
        }

        public override float CalculateParametersChecksum()
        {
            // A plain sum of the parameters, so changing any single one on its own changes the
            // result.
            return SpecialValue_A + SpecialValue_B + SpecialValue_C + SpecialValue_D + SpecialValue_E;
        }

        protected override float EvaluatePreviewSDF(Vector3 pos, float shapeScale)
        {
            // Divides the point by the radius times shapeScale, then follows the job's
            // EvaluateCellValue step for step.
            var local_pos = new float3(pos.x, pos.y, pos.z) * 1.0f / (Radius * shapeScale);
            var amp = new float2(SpecialValue_A, SpecialValue_B);
            var n_ = new float3(0.707f, .707f, 0);
            var rot_s = rotate(amp.x);
            var rot_f = rotate(amp.y);
            for (var i = 0.0f; i < SpecialValue_C; i++)
            {
                local_pos.xz = mul(local_pos.xz, rot_s);
                local_pos.xy = mul(local_pos.xy, rot_f);
                // With E = 0, smin(0, x) equals min(0, x), so only points on the negative side of
                // the plane move, reflected across it. The swizzles cycle n_ through (0,.707,.707)
                // and (.707,0,.707) back to (.707,.707,0), so every pass uses the same three
                // planes.
                local_pos -= smin(0, dot(local_pos, n_)) * n_ * 2.0f; n_ = n_.zxx;
                local_pos -= smin(0, dot(local_pos, n_)) * n_ * 2.0f; n_ = n_.zxz;
                local_pos -= smin(0, dot(local_pos, n_)) * n_ * 2.0f; n_ = n_.xxy;
                // Scales by 1.5 and shifts every component by -0.25 before the next pass.
                local_pos = local_pos * 1.5f - 0.25f;
            }

            var SDF = length(local_pos) + SpecialValue_D;
            // The ID falls linearly with the distance value. With InitialID 100, SDF 0.2 gives 80,
            // and SDF at or above 1 gives 0 after the Max.
            var modifiedID = InitialID - InitialID * SDF;

            return Mathf.Max(0, modifiedID);
        }

        /// <summary>
        /// With an exact sabs, (a + b - |a - b|) / 2 is min(a, b). A positive SpecialValue_E pulls
        /// the result below the true minimum near a = b.
        /// </summary>
        private float smin(float a, float b) { return (a + b - sabs(a - b)) * 0.5f; }

        /// <summary>
        /// The Max keeps the value under the root non-negative even when SpecialValue_E is
        /// negative.
        /// </summary>
        private float sabs(float p) { return Mathf.Sqrt(p * p + Mathf.Max(0, (SpecialValue_E))); }

        private float smax(float a, float b) { return (a + b + sabs(a - b)) * 0.5f; }

        /// <summary>
        /// Matrix of the cosine and sine of a radians. Used with mul on a component pair, it
        /// rotates that pair by the angle.
        /// </summary>
        private float2x2 rotate(float a) { var s = sin(a); var c = cos(a); return new float2x2(c, -s, s, c); }

        /// <summary>
        /// Each index handles exactly one grid cell and writes only its own template element.
        /// </summary>
        [BurstCompile]
        public struct FractalCalculationJob : IJobParallelFor
        {
            /// <summary>
            /// Holds the inverse of the shape rotation, so grid positions are turned back into the
            /// shape's unrotated frame before evaluation.
            /// </summary>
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
            /// With safety checks off, the parallel job can write into the list. Correctness
            /// depends on each index touching only template[index].
            /// </summary>
            [NativeDisableContainerSafetyRestriction]
            public NativeList<NativeVoxelModificationData_Inner> template;

            public void Execute(int index)
            {
                NativeVoxelModificationData_Inner voxel = this.template[index];
                // The flat index is split into grid coordinates over the col, layers and row
                // extents.
                Vector3Int featureindex = MathUtilities.Convert1DTo3D(index, rows.x, rows.y, rows.z);

                // The stored coordinates step by the integer innervoxelsize, while the sample
                // position below steps by the float voxelsize.
                voxel.X = featureindex.x * innervoxelsize;
                voxel.Y = featureindex.y * innervoxelsize;
                voxel.Z = featureindex.z * innervoxelsize;
                voxel.Depth = depth;
                // Subtracting Offset puts the grid's first cell at -Offset, centring the grid on
                // the shape origin.
                var Position = new Vector3(featureindex.x * voxelsize, featureindex.y * voxelsize, featureindex.z * voxelsize) - Offset;
                Position = Rotation * Position;

                // The cast truncates toward zero, and Clamp then keeps the ID within 0..255, so
                // interior values above 255 saturate.
                int calculatedValue = (int)(EvaluateCellValue(Position.x, Position.y, Position.z));
                voxel.ID = Mathf.Clamp(calculatedValue, 0, 255);
                this.template[index] = voxel;
            }

            /// <summary>
            /// The same formula as EvaluatePreviewSDF, except that Radius already includes the
            /// modifier's ShapeScale.
            /// </summary>
            public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
            {
				var local_pos = new float3(Pos_X,Pos_Y,Pos_Z)*1.0f/Radius;
				var amp = new float2(SpecialValue_A, SpecialValue_B);
				var n_ = new float3(0.707f,.707f,0);
				var rot_s = rotate(amp.x);
				var rot_f = rotate(amp.y);
				for(var i=0.0f;i < SpecialValue_C; i++)
				{
					local_pos.xz = mul(local_pos.xz,rot_s);
					local_pos.xy = mul(local_pos.xy,rot_f);
					local_pos-=smin(0,dot(local_pos,n_))*n_*2.0f;n_=n_.zxx;
					local_pos-=smin(0,dot(local_pos,n_))*n_*2.0f;n_=n_.zxz;
					local_pos-=smin(0,dot(local_pos,n_))*n_*2.0f;n_=n_.xxy;
					local_pos = local_pos*1.5f-0.25f;
                }
				
				var SDF = length(local_pos) + SpecialValue_D;

				var modifiedID = initialID - initialID * SDF;

                return Mathf.Max(0, modifiedID);
            }

            private float sabs(float p) { return Mathf.Sqrt(p * p + Mathf.Max(0, (SpecialValue_E))); }

            private float smax(float a, float b) { return (a + b + sabs(a - b)) * 0.5f; }

            private float smin(float a, float b) { return (a + b - sabs(a - b)) * 0.5f; }

            private float2x2 rotate(float a) { var s = sin(a); var c = cos(a); return new float2x2(c, -s, s, c); }
        }
    }
}
