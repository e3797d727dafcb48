using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.VoxelGen
{
    /// <summary>
    /// One cubic block of voxels, starting at its transform's position and BlockSize wide. Depth 0 is one voxel for
    /// the whole block; each depth halves the voxel size, down to MaxDepth. Positions inside the block are counted in
    /// voxels of MaxDepth.
    /// </summary>
    public class VoxelGenerator : MonoBehaviour
    {
        public float BlockSize = 32;
        public int MaxDepth = 6;

        /// <summary>
        /// The cells written into this block, by their position in voxels of MaxDepth.
        /// </summary>
        public Dictionary<Vector3Int, NativeVoxelModificationData_Inner> Voxels = new Dictionary<Vector3Int, NativeVoxelModificationData_Inner>();

        /// <summary>
        /// Edge length of a voxel of the given depth in world units.
        /// </summary>
        public float GetVoxelSize(int depth)
        {
            return BlockSize / (1 << depth);
        }

        /// <summary>
        /// Edge length of a voxel of the given depth in voxels of MaxDepth.
        /// </summary>
        public int GetInnerVoxelSize(int depth)
        {
            return 1 << (MaxDepth - depth);
        }

        /// <summary>
        /// Writes the cells of a template whose first cell lies at corner. Where a cell is already set, the higher
        /// value stays, so overlapping shapes join.
        /// </summary>
        public void WriteVoxels(IEnumerable<NativeVoxelModificationData_Inner> cells, Vector3Int corner)
        {
            foreach (var cell in cells)
            {
                var position = corner + new Vector3Int(cell.X, cell.Y, cell.Z);
                if (!Voxels.TryGetValue(position, out var old) || old.ID < cell.ID)
                    Voxels[position] = cell;
            }
        }

        /// <summary>
        /// The value of the voxel of the given depth that holds the world position; 0 where nothing was written.
        /// </summary>
        public int GetVoxelID(Vector3 worldPos, int depth)
        {
            var cell = Vector3Int.FloorToInt(transform.InverseTransformPoint(worldPos) / GetVoxelSize(depth)) * GetInnerVoxelSize(depth);
            return Voxels.TryGetValue(cell, out var voxel) ? voxel.ID : 0;
        }
    }
}
