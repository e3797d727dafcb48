using System;
using UnityEngine;

namespace Sollevik.Utility
{
    /// <summary>
    /// The spread of a placed piece: offset, rotation (Euler degrees) and scale each lie between their min and max,
    /// per axis at the given fractions 0..1.
    /// </summary>
    [Serializable]
    public class PlacementManifest
    {
        public Vector3 OffsetMin;
        public Vector3 OffsetMax;
        public Vector3 RotationMin;
        public Vector3 RotationMax;
        public Vector3 ScaleMin = Vector3.one;
        public Vector3 ScaleMax = Vector3.one;

        public Vector3 _GetOffset(float x, float y, float z)
        {
            return lerp(OffsetMin, OffsetMax, x, y, z);
        }

        public Vector3 _GetRotation(float x, float y, float z)
        {
            return lerp(RotationMin, RotationMax, x, y, z);
        }

        public Vector3 _GetScale(float x, float y, float z)
        {
            return lerp(ScaleMin, ScaleMax, x, y, z);
        }

        private static Vector3 lerp(Vector3 min, Vector3 max, float x, float y, float z)
        {
            return new Vector3(Mathf.Lerp(min.x, max.x, x), Mathf.Lerp(min.y, max.y, y), Mathf.Lerp(min.z, max.z, z));
        }
    }
}
