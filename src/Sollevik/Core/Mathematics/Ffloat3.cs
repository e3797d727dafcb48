using System;
using UnityEngine;

namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// Three floats with component-wise operators, as Unity.Mathematics' float3. Converts to and from Vector3
    /// implicitly.
    /// </summary>
    [Serializable]
    public struct Ffloat3 : IEquatable<Ffloat3>
    {
        public float x;
        public float y;
        public float z;

        public Ffloat3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Ffloat2 xy { get { return new Ffloat2(x, y); } set { x = value.x; y = value.y; } }
        public Ffloat2 xz { get { return new Ffloat2(x, z); } set { x = value.x; z = value.y; } }
        public Ffloat3 yzx { get { return new Ffloat3(y, z, x); } }
        public Ffloat3 zxy { get { return new Ffloat3(z, x, y); } }
        public Ffloat3 zxx { get { return new Ffloat3(z, x, x); } }
        public Ffloat3 zxz { get { return new Ffloat3(z, x, z); } }
        public Ffloat3 xxy { get { return new Ffloat3(x, x, y); } }

        public static Ffloat3 operator +(Ffloat3 a, Ffloat3 b) { return new Ffloat3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Ffloat3 operator -(Ffloat3 a, Ffloat3 b) { return new Ffloat3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Ffloat3 operator *(Ffloat3 a, Ffloat3 b) { return new Ffloat3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Ffloat3 operator +(Ffloat3 a, float b) { return new Ffloat3(a.x + b, a.y + b, a.z + b); }
        public static Ffloat3 operator +(float a, Ffloat3 b) { return new Ffloat3(a + b.x, a + b.y, a + b.z); }
        public static Ffloat3 operator -(Ffloat3 a, float b) { return new Ffloat3(a.x - b, a.y - b, a.z - b); }
        public static Ffloat3 operator *(Ffloat3 a, float b) { return new Ffloat3(a.x * b, a.y * b, a.z * b); }
        public static Ffloat3 operator *(float a, Ffloat3 b) { return new Ffloat3(a * b.x, a * b.y, a * b.z); }
        public static Ffloat3 operator /(Ffloat3 a, float b) { return new Ffloat3(a.x / b, a.y / b, a.z / b); }
        public static Ffloat3 operator -(Ffloat3 a) { return new Ffloat3(-a.x, -a.y, -a.z); }

        public static implicit operator Ffloat3(Vector3 v) { return new Ffloat3(v.x, v.y, v.z); }
        public static implicit operator Vector3(Ffloat3 v) { return new Vector3(v.x, v.y, v.z); }

        public bool Equals(Ffloat3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is Ffloat3 other && Equals(other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    }
}
