/*
 * Samples a NativeVoxelTree on a regular cube of points and writes the results as byte voxel IDs
 * into one shared persistent buffer. Initialize allocates that buffer with width³ entries.
 * ConvertChunk locates a cell from its index, fills in a MetaToVoxelConverter_Calculator job and
 * runs it to completion on the calling thread, so the buffer holds that cell's samples when the
 * call returns. CleanUp disposes the buffer.
 */
using Sollevik.Metaball.Internal;
using Sollevik.VoxelGen;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

namespace Sollevik.Metaball
{
    public static class MetaToUniformGridConverter
    {
        /// <summary>
        /// Shared by every conversion; each ConvertChunk overwrites it, so its contents belong to
        /// the most recent call.
        /// </summary>
        public static NativeArray<NativeVoxelModificationData> ModificationData;


        public static void Initialize(int width)
        {
            // Rounded to a power of two, the same rounding ConvertChunk applies; for example, 30
            // gives 32 and 32768 entries. The memory stays uninitialised until a job writes it.
            width = Mathf.ClosestPowerOfTwo(width);

            ModificationData = new NativeArray<NativeVoxelModificationData>(width * width * width, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        }

        /// <summary>
        /// Expects Initialize to have been called with a width that rounds to the same value or
        /// larger, since the job writes width³ entries.
        /// </summary>
        public static void ConvertChunk(Vector3 offset, int cellindex, float cellSize, float voxelSize, int width, int Cell_Subdivision, int depth, NativeVoxelTree data)
        {
            width = Mathf.ClosestPowerOfTwo(width);
            Cell_Subdivision = Mathf.ClosestPowerOfTwo(Cell_Subdivision);

            MetaToVoxelConverter_Calculator calc = new MetaToVoxelConverter_Calculator();
            calc.Init(width);

            // Decodes cellindex with X varying fastest: with a subdivision of 4, index 27 gives X
            // 3, Y 2 and Z 1, since 3 + 2 times 4 + 1 times 16 is 27.
            int X = cellindex % Cell_Subdivision;
            int Y = ((cellindex - X) / Cell_Subdivision) % Cell_Subdivision;
            int Z = ((((cellindex - X) / Cell_Subdivision) - Y) / Cell_Subdivision);

            float x = X * cellSize;
            float y = Y * cellSize;
            float z = Z * cellSize;

            calc.data = data;
            calc.depth = (byte)depth;
            // Samples are cellSize/width apart, so width points per axis cover the cell; a cell of
            // 16 with a width of 32 gives a spacing of 0.5.
            calc.voxelSize = cellSize / width;
            calc.cellSize = cellSize;
            calc.positionoffset = new Vector3(x, y, z) + offset;
            calc.engineoffset = offset;
            calc.ModificationData = ModificationData;
            JobHandle handle = new JobHandle();
            // Scheduled and completed at once, so the call blocks until the buffer is filled.
            handle = calc.Schedule(handle);
            handle.Complete();
        }

        public static void CleanUp()
        {
            if (ModificationData.IsCreated)
                ModificationData.Dispose();
        }

    }

    
    [BurstCompile]
    public struct MetaToVoxelConverter_Calculator : IJob
    {
        [NativeDisableParallelForRestriction]
        public NativeVoxelTree data;

        public int3 positionoffset_Inner;
        public float3 positionoffset;
        public float3 engineoffset;
        public float voxelSize;
        public float cellSize;
        public int MaxBlocks;
        public int Shrink;
        public byte depth;
        private int Width;
        private int BorderWidth;
        public int voxelSizeBitPosition;

        [WriteOnly]
        public NativeArray<NativeVoxelModificationData> ModificationData;

        internal bool CalculateNormals;

        /// <summary>
        /// Sets the side length of the sampled cube; MaxBlocks is the number of points Execute
        /// writes.
        /// </summary>
        [BurstDiscard]
        public void Init(int width)
        {
            Width = width;
            BorderWidth = width;

            int MaxSizeFloats = Width * Width * Width;

            MaxBlocks = MaxSizeFloats;
        }

        /// <summary>
        /// Walks the cube with Z innermost, so the sample for (iX, iY, iZ) lands at index iX times
        /// W times W plus iY times W plus iZ.
        /// </summary>
        public void Execute()
        {
            int target = 0;

            int W = BorderWidth;
            for (int iX = 0; iX < W; iX++)
            {
                for (int iY = 0; iY < W; iY++)
                {
                    for (int iZ = 0; iZ < W; iZ++)
                    {
                        float X = positionoffset.x + iX * voxelSize;
                        float Y = positionoffset.y + iY * voxelSize;
                        float Z = positionoffset.z + iZ * voxelSize;

                        float density = data._PeekVoxelId(X, Y, Z, 0, 0);

                        // Stored positions are relative to the engine offset, while the tree is
                        // sampled at the absolute position.
                        Vector3 pos = new Vector3(X - engineoffset.x, Y - engineoffset.y, Z - engineoffset.z);



                        // Density is clamped to 0..255 and the byte cast drops the fraction: 3.7
                        // becomes 3, -2 becomes 0 and 300 becomes 255.
                        float id = Mathf.Clamp(density, 0, 255);

                        ModificationData[target] = new NativeVoxelModificationData { Depth = depth, X = pos.x, Y = pos.y, Z = pos.z, ID = (byte)(id) };

                        target++;
                    }
                }
            }
        }
    }

}
