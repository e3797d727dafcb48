using System;

namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// Four floats with component-wise operators, as Unity.Mathematics' float4.
    /// </summary>
    [Serializable]
    public struct Ffloat4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Ffloat4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Ffloat4(Ffloat3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        public Ffloat3 xyz { get { return new Ffloat3(x, y, z); } set { x = value.x; y = value.y; z = value.z; } }

        public static Ffloat4 operator +(Ffloat4 a, Ffloat4 b) { return new Ffloat4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static Ffloat4 operator *(Ffloat4 a, Ffloat4 b) { return new Ffloat4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
        public static Ffloat4 operator *(Ffloat4 a, float b) { return new Ffloat4(a.x * b, a.y * b, a.z * b, a.w * b); }
        public static Ffloat4 operator /(Ffloat4 a, float b) { return new Ffloat4(a.x / b, a.y / b, a.z / b, a.w / b); }
    }
}
