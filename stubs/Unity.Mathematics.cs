// Stand-in of Unity.Mathematics for building and running the project outside Unity: float2, float3, float4, float2x2,
// int3 and the functions of math that the project calls, with the package's semantics (mul treats a vector on the left
// as a row vector; max and min return x when y is NaN). float3 converts to and from Vector3 implicitly.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>A 2x2 matrix stored by columns; the constructor takes the values row by row.</summary>
    [Serializable]
    public struct float2x2
    {
        public float2 c0;
        public float2 c1;

        public float2x2(float m00, float m01, float m10, float m11)
        {
            c0 = new float2(m00, m10);
            c1 = new float2(m01, m11);
        }
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float2 xy { get { return new float2(x, y); } set { x = value.x; y = value.y; } }
        public float2 xz { get { return new float2(x, z); } set { x = value.x; z = value.y; } }
        public float3 yzx { get { return new float3(y, z, x); } }
        public float3 zxy { get { return new float3(z, x, y); } }
        public float3 zxx { get { return new float3(z, x, x); } }
        public float3 zxz { get { return new float3(z, x, z); } }
        public float3 xxy { get { return new float3(x, x, y); } }

        public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float3 operator *(float3 a, float3 b) { return new float3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static float3 operator +(float3 a, float b) { return new float3(a.x + b, a.y + b, a.z + b); }
        public static float3 operator +(float a, float3 b) { return new float3(a + b.x, a + b.y, a + b.z); }
        public static float3 operator -(float3 a, float b) { return new float3(a.x - b, a.y - b, a.z - b); }
        public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
        public static float3 operator *(float a, float3 b) { return new float3(a * b.x, a * b.y, a * b.z); }
        public static float3 operator /(float3 a, float b) { return new float3(a.x / b, a.y / b, a.z / b); }
        public static float3 operator -(float3 a) { return new float3(-a.x, -a.y, -a.z); }
        public static implicit operator float3(Vector3 v) { return new float3(v.x, v.y, v.z); }
        public static implicit operator Vector3(float3 v) { return new Vector3(v.x, v.y, v.z); }

        public bool Equals(float3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is float3 other && Equals(other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    }

    [Serializable]
    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        public float3 xyz { get { return new float3(x, y, z); } set { x = value.x; y = value.y; z = value.z; } }

        public static float4 operator +(float4 a, float4 b) { return new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static float4 operator *(float4 a, float4 b) { return new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
        public static float4 operator *(float4 a, float b) { return new float4(a.x * b, a.y * b, a.z * b, a.w * b); }
        public static float4 operator /(float4 a, float b) { return new float4(a.x / b, a.y / b, a.z / b, a.w / b); }
    }

    [Serializable]
    public struct int3
    {
        public int x;
        public int y;
        public int z;

        public static readonly int3 one = new int3(1, 1, 1);

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static int3 operator +(int3 a, int3 b) { return new int3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static int3 operator -(int3 a, int3 b) { return new int3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public static partial class math
    {
        public static float abs(float x) { return System.Math.Abs(x); }
        public static float acos(float x) { return System.MathF.Acos(x); }
        public static float atan2(float y, float x) { return System.MathF.Atan2(y, x); }
        public static float cos(float x) { return System.MathF.Cos(x); }
        public static float sin(float x) { return System.MathF.Sin(x); }
        public static float sqrt(float x) { return System.MathF.Sqrt(x); }
        public static float pow(float x, float y) { return System.MathF.Pow(x, y); }
        public static float log(float x) { return System.MathF.Log(x); }
        public static float max(float x, float y) { return float.IsNaN(y) || x > y ? x : y; }
        public static float min(float x, float y) { return float.IsNaN(y) || x < y ? x : y; }
        public static float clamp(float x, float a, float b) { return max(a, min(b, x)); }
        public static int select(int a, int b, bool c) { return c ? b : a; }
        public static float3 clamp(float3 x, float a, float b) { return new float3(clamp(x.x, a, b), clamp(x.y, a, b), clamp(x.z, a, b)); }
        public static float dot(float3 x, float3 y) { return x.x * y.x + x.y * y.y + x.z * y.z; }
        public static float length(float3 x) { return sqrt(dot(x, x)); }
        public static float3 normalize(float3 x) { return x * (1.0f / sqrt(dot(x, x))); }
        public static float3 frac(float3 x) { return x - new float3(System.MathF.Floor(x.x), System.MathF.Floor(x.y), System.MathF.Floor(x.z)); }
        public static float3 lerp(float3 x, float3 y, float s) { return x + s * (y - x); }
        public static float2 mul(float2 a, float2x2 b)
        {
            return new float2(a.x * b.c0.x + a.y * b.c0.y, a.x * b.c1.x + a.y * b.c1.y);
        }
    }
}
