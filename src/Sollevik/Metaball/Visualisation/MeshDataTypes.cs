/*
 * Holds plain mesh data records: a vertex with a four-component position and a normal, and a
 * region bounded by minimum and maximum corners with two flags.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using static Sollevik.Metaball.Internal.MetaballExtensions;

namespace Sollevik.Metaball.Visualisation
{
    public struct Vert
    {
        public Vector4 position;
        public Vector3 normal;
    }


    public struct VoxelRegion
    {
        public Vector3 RegionMin;
        public Vector3 RegionMax;
        public bool IgnoreNeighbor;
        public int DimensionModified;
    }
}
