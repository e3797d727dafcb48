using UnityEngine;

namespace Sollevik.Core.Math
{
    /// <summary>
    /// Small vector helpers shared by the generators.
    /// </summary>
    public static class MathUtilities
    {
        /// <summary>
        /// A vector whose components are drawn one by one between min and max.
        /// </summary>
        public static Vector3 RandomVector(Vector3 min, Vector3 max)
        {
            return new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
        }

        /// <summary>
        /// The point of the unit sphere at azimuth a (around the y axis) and elevation b, both in degrees.
        /// </summary>
        public static Vector3 spherePosition(float a, float b)
        {
            float azimuth = a * Mathf.Deg2Rad;
            float elevation = b * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(elevation) * Mathf.Cos(azimuth), Mathf.Sin(elevation), Mathf.Cos(elevation) * Mathf.Sin(azimuth));
        }

        /// <summary>
        /// The point of the unit circle at the given angle in degrees.
        /// </summary>
        public static Vector2 kreisPosition(float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        }

        /// <summary>
        /// True when the two points are no farther apart than range.
        /// </summary>
        public static bool IsInRange(Vector2 a, Vector2 b, float range)
        {
            return (a - b).sqrMagnitude <= range * range;
        }

        /// <summary>
        /// Flat index of a cell in a w x h x d grid, x changing fastest; the inverse of Convert1DTo3D.
        /// </summary>
        public static int Convert3DTo1D(int x, int y, int z, int w, int h, int d)
        {
            return x + y * w + z * w * h;
        }

        /// <summary>
        /// Cell of a flat index in a w x h x d grid, x changing fastest; the inverse of Convert3DTo1D.
        /// </summary>
        public static Vector3Int Convert1DTo3D(int index, int w, int h, int d)
        {
            return new Vector3Int(index % w, (index / w) % h, index / (w * h));
        }

        /// <summary>
        /// Size of the axis-aligned box that holds a box of the given size turned by rotation.
        /// </summary>
        public static Vector3 RotateBoundary(Vector3 size, Quaternion rotation)
        {
            Vector3 x = rotation * new Vector3(size.x, 0, 0);
            Vector3 y = rotation * new Vector3(0, size.y, 0);
            Vector3 z = rotation * new Vector3(0, 0, size.z);
            return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        }
    }
}
