// Stand-in of the Unity engine's maths (vectors, quaternions, matrices, Mathf, colours, bounds, rays, planes, Random, AnimationCurve, Gradient) for building and running the project outside Unity.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Supplies value types for 2D, 3D and 4D vectors, integer vectors, quaternions, column-major
    /// 4x4 matrices, colours, bounds, rays and planes, plus static helpers for scalar maths, Perlin
    /// noise and a shared xorshift random generator, and a keyed curve evaluated by cubic Hermite
    /// segments. The types build on one another. Quaternion makes rotations from Euler angles, look
    /// directions and rotation matrices, and Matrix4x4 turns a quaternion into a matrix and
    /// recovers a rotation and a scale from one. The ToString methods of the float-based types all
    /// go through MathFormat, which uses the invariant culture when no provider is given and drops
    /// the minus sign from a value that prints as zero. The random generator keeps its four state
    /// words in static fields guarded by one lock, so every caller advances a single sequence, and
    /// writing back a state that was read earlier continues the sequence from that point.
    /// </summary>
    static class MathFormat
    {
        internal static IFormatProvider Provider(IFormatProvider p) => p ?? CultureInfo.InvariantCulture.NumberFormat;
        /// <summary>Formats like Unity's runtime does: a value that rounds to zero is printed without a minus sign.</summary>
        internal static string F(float v, string format, IFormatProvider p)
        {
            string s = v.ToString(format, Provider(p));
            if (s.Length > 1 && s[0] == '-')
            {
                bool zero = true;
                for (int i = 1; i < s.Length && zero; i++) zero = s[i] == '0' || s[i] == '.' || s[i] == ',';
                if (zero) s = s.Substring(1);
            }
            return s;
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Vector2
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Vector2 : IEquatable<Vector2>, IFormattable
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "(" + MathFormat.F(x, format, formatProvider) + ", " + MathFormat.F(y, format, formatProvider) + ")";
        }

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        public bool Equals(Vector2 other) => x == other.x && y == other.y;

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public float sqrMagnitude => x * x + y * y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

        public static Vector2 zero => new Vector2(0F, 0F);
        public static Vector2 one => new Vector2(1F, 1F);
    }

    // ------------------------------------------------------------------------------------------------------------
    // Vector3
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Vector3 : IEquatable<Vector3>, IFormattable
    {
        public const float kEpsilon = 0.00001F;
        public const float kEpsilonNormalSqrt = 1e-15F;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0F; }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public void Scale(Vector3 scale) { x *= scale.x; y *= scale.y; z *= scale.z; }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
            => new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;

        public static Vector3 Normalize(Vector3 value)
        {
            float mag = Magnitude(value);
            if (mag > kEpsilon) return value / mag;
            return zero;
        }

        public void Normalize()
        {
            float mag = Magnitude(this);
            if (mag > kEpsilon) this = this / mag; else this = zero;
        }

        public Vector3 normalized => Normalize(this);

        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

        /// <summary>Unsigned angle in degrees between the two vectors (0..180).</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < kEpsilonNormalSqrt) return 0F;
            float dot = Mathf.Clamp(Dot(from, to) / denominator, -1F, 1F);
            return (float)Math.Acos(dot) * Mathf.Rad2Deg;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float diffX = a.x - b.x, diffY = a.y - b.y, diffZ = a.z - b.z;
            return (float)Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
        }

        public static float Magnitude(Vector3 vector) => (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 Min(Vector3 lhs, Vector3 rhs) => new Vector3(Mathf.Min(lhs.x, rhs.x), Mathf.Min(lhs.y, rhs.y), Mathf.Min(lhs.z, rhs.z));
        public static Vector3 Max(Vector3 lhs, Vector3 rhs) => new Vector3(Mathf.Max(lhs.x, rhs.x), Mathf.Max(lhs.y, rhs.y), Mathf.Max(lhs.z, rhs.z));

        /// <summary>Makes normal unit length and tangent unit length and perpendicular to it.</summary>
        public static void OrthoNormalize(ref Vector3 normal, ref Vector3 tangent)
        {
            normal = OrthoFirst(normal);
            tangent = OrthoNext(tangent, normal, normal);
        }

        static Vector3 OrthoFirst(Vector3 v)
        {
            float mag = v.magnitude;
            return mag > kEpsilon ? v / mag : right;
        }

        static Vector3 OrthoNext(Vector3 v, Vector3 normal, Vector3 reference)
        {
            Vector3 t = v - normal * Dot(normal, v);
            float mag = t.magnitude;
            if (mag > kEpsilon) return t / mag;
            // Tangent parallel to (or zero like) the normal: take any vector perpendicular to it.
            t = Cross(reference, Mathf.Abs(reference.x) < 0.9F ? right : up);
            return t.normalized;
        }

        public static Vector3 zero => new Vector3(0F, 0F, 0F);
        public static Vector3 one => new Vector3(1F, 1F, 1F);
        public static Vector3 forward => new Vector3(0F, 0F, 1F);
        public static Vector3 back => new Vector3(0F, 0F, -1F);
        public static Vector3 up => new Vector3(0F, 1F, 0F);
        public static Vector3 down => new Vector3(0F, -1F, 0F);
        public static Vector3 left => new Vector3(-1F, 0F, 0F);
        public static Vector3 right => new Vector3(1F, 0F, 0F);
        public static Vector3 positiveInfinity => new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        public static Vector3 negativeInfinity => new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>Unity's approximate equality: the difference is shorter than 1e-5.</summary>
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            float diffX = lhs.x - rhs.x, diffY = lhs.y - rhs.y, diffZ = lhs.z - rhs.z;
            float sqrmag = diffX * diffX + diffY * diffY + diffZ * diffZ;
            return sqrmag < kEpsilon * kEpsilon;
        }
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "(" + MathFormat.F(x, format, formatProvider) + ", " + MathFormat.F(y, format, formatProvider) + ", " + MathFormat.F(z, format, formatProvider) + ")";
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Vector4
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Vector4 : IEquatable<Vector4>, IFormattable
    {
        public const float kEpsilon = 0.00001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override bool Equals(object other) => other is Vector4 v && Equals(v);
        public bool Equals(Vector4 other) => x == other.x && y == other.y && z == other.z && w == other.w;

        public static Vector4 zero => new Vector4(0F, 0F, 0F, 0F);

        public static bool operator ==(Vector4 lhs, Vector4 rhs)
        {
            float diffx = lhs.x - rhs.x, diffy = lhs.y - rhs.y, diffz = lhs.z - rhs.z, diffw = lhs.w - rhs.w;
            float sqrmag = diffx * diffx + diffy * diffy + diffz * diffz + diffw * diffw;
            return sqrmag < kEpsilon * kEpsilon;
        }
        public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);

        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0.0F);
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0.0F, 0.0F);
        public static implicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "(" + MathFormat.F(x, format, formatProvider) + ", " + MathFormat.F(y, format, formatProvider) + ", "
                + MathFormat.F(z, format, formatProvider) + ", " + MathFormat.F(w, format, formatProvider) + ")";
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Vector2Int / Vector3Int
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Vector2Int : IEquatable<Vector2Int>, IFormattable
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

        public override bool Equals(object other) => other is Vector2Int v && Equals(v);
        public bool Equals(Vector2Int other) => x == other.x && y == other.y;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var p = MathFormat.Provider(formatProvider);
            return "(" + x.ToString(format, p) + ", " + y.ToString(format, p) + ")";
        }
    }

    [Serializable]
    public partial struct Vector3Int : IEquatable<Vector3Int>, IFormattable
    {
        public int x;
        public int y;
        public int z;

        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3Int Min(Vector3Int lhs, Vector3Int rhs) => new Vector3Int(Mathf.Min(lhs.x, rhs.x), Mathf.Min(lhs.y, rhs.y), Mathf.Min(lhs.z, rhs.z));
        public static Vector3Int Max(Vector3Int lhs, Vector3Int rhs) => new Vector3Int(Mathf.Max(lhs.x, rhs.x), Mathf.Max(lhs.y, rhs.y), Mathf.Max(lhs.z, rhs.z));

        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);

        public static Vector3Int FloorToInt(Vector3 v) => new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
        public static Vector3Int CeilToInt(Vector3 v) => new Vector3Int(Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.y), Mathf.CeilToInt(v.z));
        public static Vector3Int RoundToInt(Vector3 v) => new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3Int operator *(Vector3Int a, int b) => new Vector3Int(a.x * b, a.y * b, a.z * b);
        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Vector3Int v && Equals(v);
        public bool Equals(Vector3Int other) => this == other;
        public override int GetHashCode()
        {
            var yHash = y.GetHashCode();
            var zHash = z.GetHashCode();
            return x.GetHashCode() ^ (yHash << 4) ^ (yHash >> 28) ^ (zHash >> 4) ^ (zHash << 28);
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var p = MathFormat.Provider(formatProvider);
            return "(" + x.ToString(format, p) + ", " + y.ToString(format, p) + ", " + z.ToString(format, p) + ")";
        }

        public static Vector3Int zero => new Vector3Int(0, 0, 0);
    }

    // ------------------------------------------------------------------------------------------------------------
    // Quaternion
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public const float kEpsilon = 0.000001F;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0F, 0F, 0F, 1F);

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2F;
            float y = rotation.y * 2F;
            float z = rotation.z * 2F;
            float xx = rotation.x * x;
            float yy = rotation.y * y;
            float zz = rotation.z * z;
            float xy = rotation.x * y;
            float xz = rotation.x * z;
            float yz = rotation.y * z;
            float wx = rotation.w * x;
            float wy = rotation.w * y;
            float wz = rotation.w * z;

            Vector3 res;
            res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
            return res;
        }

        static bool IsEqualUsingDot(float dot) => dot > 1.0f - kEpsilon;

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        /// <summary>Angle in degrees between the two rotations.</summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1.0F);
            return IsEqualUsingDot(dot) ? 0.0f : (float)Math.Acos(dot) * 2.0F * Mathf.Rad2Deg;
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        /// <summary>The conjugate, which is the inverse of a unit quaternion (as in Unity).</summary>
        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        /// <summary>Euler rotation in degrees, applied as Unity does: z first, then x, then y (q = qy * qx * qz).</summary>
        public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));

        public static Quaternion Euler(Vector3 euler)
        {
            float hx = euler.x * Mathf.Deg2Rad * 0.5F, hy = euler.y * Mathf.Deg2Rad * 0.5F, hz = euler.z * Mathf.Deg2Rad * 0.5F;
            float sx = (float)Math.Sin(hx), cx = (float)Math.Cos(hx);
            float sy = (float)Math.Sin(hy), cy = (float)Math.Cos(hy);
            float sz = (float)Math.Sin(hz), cz = (float)Math.Cos(hz);
            var qx = new Quaternion(sx, 0F, 0F, cx);
            var qy = new Quaternion(0F, sy, 0F, cy);
            var qz = new Quaternion(0F, 0F, sz, cz);
            return qy * qx * qz;
        }

        /// <summary>Euler angles in degrees (each 0..360) of the ZXY decomposition that Euler builds.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = Normalize(this);
                float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
                float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
                float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
                float m00 = 1F - 2F * (yy + zz);
                float m02 = 2F * (xz + wy);
                float m10 = 2F * (xy + wz);
                float m11 = 1F - 2F * (xx + zz);
                float m12 = 2F * (yz - wx);
                float m20 = 2F * (xz - wy);
                float m22 = 1F - 2F * (xx + yy);

                float ex, ey, ez;
                // m12 = -sin(x); m10 and m11 are cos(x) times sin(z) and cos(z).
                float cosX = (float)Math.Sqrt(m10 * m10 + m11 * m11);
                ex = (float)Math.Atan2(-m12, cosX);
                if (cosX > 1e-4F)
                {
                    ey = (float)Math.Atan2(m02, m22);
                    ez = (float)Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: z is folded into y.
                    ey = (float)Math.Atan2(-m20, m00);
                    ez = 0F;
                }
                return MakePositive(new Vector3(ex * Mathf.Rad2Deg, ey * Mathf.Rad2Deg, ez * Mathf.Rad2Deg));
            }
            set { this = Euler(value); }
        }

        static Vector3 MakePositive(Vector3 euler)
        {
            float negativeFlip = -0.0001f * Mathf.Rad2Deg;
            float positiveFlip = 360.0f + negativeFlip;
            for (int i = 0; i < 3; i++)
            {
                if (euler[i] < negativeFlip) euler[i] += 360.0f;
                else if (euler[i] > positiveFlip) euler[i] -= 360.0f;
            }
            return euler;
        }

        /// <summary>Rotation whose z axis points along forward and whose y axis is as close to upwards as it can be.</summary>
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float fmag = forward.magnitude;
            // A zero-length forward gives identity here without any message, while Unity also
            // returns identity but logs that the look rotation viewing vector is zero.
            if (fmag < Vector3.kEpsilon) return identity;
            Vector3 z = forward / fmag;
            Vector3 xAxis = Vector3.Cross(upwards, z);
            float xmag = xAxis.magnitude;
            if (xmag < Vector3.kEpsilon)
                // Up parallel to forward: the shortest turn from the z axis.
                return FromToRotation(Vector3.forward, z);
            xAxis /= xmag;
            Vector3 yAxis = Vector3.Cross(z, xAxis);
            return FromAxes(xAxis, yAxis, z);
        }

        /// <summary>The shortest rotation that turns fromDirection onto toDirection.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fm = fromDirection.magnitude, tm = toDirection.magnitude;
            if (fm < Vector3.kEpsilon || tm < Vector3.kEpsilon) return identity;
            Vector3 f = fromDirection / fm, t = toDirection / tm;
            float dot = Vector3.Dot(f, t);
            if (dot >= 1F - 1e-6F) return identity;
            if (dot <= -1F + 1e-6F)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, f);
                if (axis.sqrMagnitude < 1e-6F) axis = Vector3.Cross(Vector3.up, f);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0F);
            }
            Vector3 c = Vector3.Cross(f, t);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1F + dot));
        }

        /// <summary>Quaternion of an orthonormal, right-handed basis given by its three axes (matrix columns).</summary>
        internal static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
            => FromRotationMatrix(xAxis.x, yAxis.x, zAxis.x, xAxis.y, yAxis.y, zAxis.y, xAxis.z, yAxis.z, zAxis.z);

        internal static Quaternion FromRotationMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0F)
            {
                float s = (float)Math.Sqrt(trace + 1F) * 2F;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25F * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1F + m00 - m11 - m22) * 2F;
                q = new Quaternion(0.25F * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1F + m11 - m00 - m22) * 2F;
                q = new Quaternion((m01 + m10) / s, 0.25F * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1F + m22 - m00 - m11) * 2F;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25F * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            return "(" + MathFormat.F(x, format, formatProvider) + ", " + MathFormat.F(y, format, formatProvider) + ", "
                + MathFormat.F(z, format, formatProvider) + ", " + MathFormat.F(w, format, formatProvider) + ")";
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Matrix4x4 (column major: field mRC is row R, column C; index = R + C * 4)
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;

        public float m01;
        public float m11;
        public float m21;
        public float m31;

        public float m02;
        public float m12;
        public float m22;
        public float m32;

        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
            m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
            m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
            m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public override int GetHashCode()
            => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
        public bool Equals(Matrix4x4 other)
            => GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1))
            && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res;
            res.m00 = lhs.m00 * rhs.m00 + lhs.m01 * rhs.m10 + lhs.m02 * rhs.m20 + lhs.m03 * rhs.m30;
            res.m01 = lhs.m00 * rhs.m01 + lhs.m01 * rhs.m11 + lhs.m02 * rhs.m21 + lhs.m03 * rhs.m31;
            res.m02 = lhs.m00 * rhs.m02 + lhs.m01 * rhs.m12 + lhs.m02 * rhs.m22 + lhs.m03 * rhs.m32;
            res.m03 = lhs.m00 * rhs.m03 + lhs.m01 * rhs.m13 + lhs.m02 * rhs.m23 + lhs.m03 * rhs.m33;

            res.m10 = lhs.m10 * rhs.m00 + lhs.m11 * rhs.m10 + lhs.m12 * rhs.m20 + lhs.m13 * rhs.m30;
            res.m11 = lhs.m10 * rhs.m01 + lhs.m11 * rhs.m11 + lhs.m12 * rhs.m21 + lhs.m13 * rhs.m31;
            res.m12 = lhs.m10 * rhs.m02 + lhs.m11 * rhs.m12 + lhs.m12 * rhs.m22 + lhs.m13 * rhs.m32;
            res.m13 = lhs.m10 * rhs.m03 + lhs.m11 * rhs.m13 + lhs.m12 * rhs.m23 + lhs.m13 * rhs.m33;

            res.m20 = lhs.m20 * rhs.m00 + lhs.m21 * rhs.m10 + lhs.m22 * rhs.m20 + lhs.m23 * rhs.m30;
            res.m21 = lhs.m20 * rhs.m01 + lhs.m21 * rhs.m11 + lhs.m22 * rhs.m21 + lhs.m23 * rhs.m31;
            res.m22 = lhs.m20 * rhs.m02 + lhs.m21 * rhs.m12 + lhs.m22 * rhs.m22 + lhs.m23 * rhs.m32;
            res.m23 = lhs.m20 * rhs.m03 + lhs.m21 * rhs.m13 + lhs.m22 * rhs.m23 + lhs.m23 * rhs.m33;

            res.m30 = lhs.m30 * rhs.m00 + lhs.m31 * rhs.m10 + lhs.m32 * rhs.m20 + lhs.m33 * rhs.m30;
            res.m31 = lhs.m30 * rhs.m01 + lhs.m31 * rhs.m11 + lhs.m32 * rhs.m21 + lhs.m33 * rhs.m31;
            res.m32 = lhs.m30 * rhs.m02 + lhs.m31 * rhs.m12 + lhs.m32 * rhs.m22 + lhs.m33 * rhs.m32;
            res.m33 = lhs.m30 * rhs.m03 + lhs.m31 * rhs.m13 + lhs.m32 * rhs.m23 + lhs.m33 * rhs.m33;
            return res;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            Vector4 res;
            res.x = lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w;
            res.y = lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w;
            res.z = lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w;
            res.w = lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w;
            return res;
        }

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
            => lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1)
            && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        /// <summary>Transforms a point by the affine part only (fast, no projection).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            Vector3 res;
            res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            return res;
        }

        /// <summary>Transforms a direction (no translation).</summary>
        public Vector3 MultiplyVector(Vector3 vector)
        {
            Vector3 res;
            res.x = m00 * vector.x + m01 * vector.y + m02 * vector.z;
            res.y = m10 * vector.x + m11 * vector.y + m12 * vector.z;
            res.z = m20 * vector.x + m21 * vector.y + m22 * vector.z;
            return res;
        }

        public static Matrix4x4 Scale(Vector3 vector)
        {
            Matrix4x4 m = zero;
            m.m00 = vector.x; m.m11 = vector.y; m.m22 = vector.z; m.m33 = 1F;
            return m;
        }

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x * 2.0F, y = q.y * 2.0F, z = q.z * 2.0F;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;

            Matrix4x4 m;
            m.m00 = 1.0f - (yy + zz); m.m10 = xy + wz; m.m20 = xz - wy; m.m30 = 0.0F;
            m.m01 = xy - wz; m.m11 = 1.0f - (xx + zz); m.m21 = yz + wx; m.m31 = 0.0F;
            m.m02 = xz + wy; m.m12 = yz - wx; m.m22 = 1.0f - (xx + yy); m.m32 = 0.0F;
            m.m03 = 0.0F; m.m13 = 0.0F; m.m23 = 0.0F; m.m33 = 1.0F;
            return m;
        }

        /// <summary>Translation * rotation * scale.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            return m;
        }

        /// <summary>General 4x4 inverse by cofactors; a singular matrix gives the zero matrix.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                float a00 = m00, a01 = m01, a02 = m02, a03 = m03;
                float a10 = m10, a11 = m11, a12 = m12, a13 = m13;
                float a20 = m20, a21 = m21, a22 = m22, a23 = m23;
                float a30 = m30, a31 = m31, a32 = m32, a33 = m33;

                double b00 = (double)a00 * a11 - (double)a01 * a10;
                double b01 = (double)a00 * a12 - (double)a02 * a10;
                double b02 = (double)a00 * a13 - (double)a03 * a10;
                double b03 = (double)a01 * a12 - (double)a02 * a11;
                double b04 = (double)a01 * a13 - (double)a03 * a11;
                double b05 = (double)a02 * a13 - (double)a03 * a12;
                double b06 = (double)a20 * a31 - (double)a21 * a30;
                double b07 = (double)a20 * a32 - (double)a22 * a30;
                double b08 = (double)a20 * a33 - (double)a23 * a30;
                double b09 = (double)a21 * a32 - (double)a22 * a31;
                double b10 = (double)a21 * a33 - (double)a23 * a31;
                double b11 = (double)a22 * a33 - (double)a23 * a32;

                double det = b00 * b11 - b01 * b10 + b02 * b09 + b03 * b08 - b04 * b07 + b05 * b06;
                if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det)) return zero;
                double inv = 1.0 / det;

                Matrix4x4 r;
                r.m00 = (float)((a11 * b11 - a12 * b10 + a13 * b09) * inv);
                r.m01 = (float)((-a01 * b11 + a02 * b10 - a03 * b09) * inv);
                r.m02 = (float)((a31 * b05 - a32 * b04 + a33 * b03) * inv);
                r.m03 = (float)((-a21 * b05 + a22 * b04 - a23 * b03) * inv);
                r.m10 = (float)((-a10 * b11 + a12 * b08 - a13 * b07) * inv);
                r.m11 = (float)((a00 * b11 - a02 * b08 + a03 * b07) * inv);
                r.m12 = (float)((-a30 * b05 + a32 * b02 - a33 * b01) * inv);
                r.m13 = (float)((a20 * b05 - a22 * b02 + a23 * b01) * inv);
                r.m20 = (float)((a10 * b10 - a11 * b08 + a13 * b06) * inv);
                r.m21 = (float)((-a00 * b10 + a01 * b08 - a03 * b06) * inv);
                r.m22 = (float)((a30 * b04 - a31 * b02 + a33 * b00) * inv);
                r.m23 = (float)((-a20 * b04 + a21 * b02 - a23 * b00) * inv);
                r.m30 = (float)((-a10 * b09 + a11 * b07 - a12 * b06) * inv);
                r.m31 = (float)((a00 * b09 - a01 * b07 + a02 * b06) * inv);
                r.m32 = (float)((-a30 * b03 + a31 * b01 - a32 * b00) * inv);
                r.m33 = (float)((a20 * b03 - a21 * b01 + a22 * b00) * inv);
                return r;
            }
        }

        public Matrix4x4 transpose
        {
            get
            {
                Matrix4x4 r;
                r.m00 = m00; r.m01 = m10; r.m02 = m20; r.m03 = m30;
                r.m10 = m01; r.m11 = m11; r.m12 = m21; r.m13 = m31;
                r.m20 = m02; r.m21 = m12; r.m22 = m22; r.m23 = m32;
                r.m30 = m03; r.m31 = m13; r.m32 = m23; r.m33 = m33;
                return r;
            }
        }

        /// <summary>Rotation part of the matrix (the 3x3 part orthonormalised, scale removed).</summary>
        public Quaternion rotation
        {
            get
            {
                Vector3 x, y, z;
                OrthonormalBasis(out x, out y, out z);
                return Quaternion.FromAxes(x, y, z);
            }
        }

        /// <summary>Scale along the rotated axes; a mirrored matrix gets a negative z.</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 x, y, z;
                OrthonormalBasis(out x, out y, out z);
                Vector3 c0 = GetColumn(0), c1 = GetColumn(1), c2 = GetColumn(2);
                return new Vector3(Vector3.Dot(c0, x), Vector3.Dot(c1, y), Vector3.Dot(c2, z));
            }
        }

        void OrthonormalBasis(out Vector3 x, out Vector3 y, out Vector3 z)
        {
            Vector3 c0 = GetColumn(0), c1 = GetColumn(1), c2 = GetColumn(2);
            x = c0.normalized;
            if (x == Vector3.zero) x = Vector3.right;
            y = c1 - x * Vector3.Dot(x, c1);
            y = y.normalized;
            if (y == Vector3.zero)
            {
                y = Vector3.Cross(c2, x).normalized;
                if (y == Vector3.zero) y = Vector3.Cross(x, Math.Abs(x.x) < 0.9F ? Vector3.right : Vector3.up).normalized;
            }
            z = Vector3.Cross(x, y);
        }

        /// <summary>OpenGL style perspective projection (fov in degrees, looking down -z).</summary>
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float cotangent = 1.0F / (float)Math.Tan(fov * Mathf.Deg2Rad / 2.0F);
            float deltaZ = zNear - zFar;
            Matrix4x4 m = zero;
            m.m00 = cotangent / aspect;
            m.m11 = cotangent;
            m.m22 = (zFar + zNear) / deltaZ;
            m.m23 = 2.0F * zNear * zFar / deltaZ;
            m.m32 = -1.0F;
            return m;
        }

        public static Matrix4x4 zero => new Matrix4x4(new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0));
        public static Matrix4x4 identity => new Matrix4x4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            var sb = new System.Text.StringBuilder();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    sb.Append(MathFormat.F(this[r, c], format, formatProvider));
                    sb.Append(c < 3 ? "\t" : "\n");
                }
            }
            return sb.ToString();
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Mathf
    // ------------------------------------------------------------------------------------------------------------
    public static partial class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI * 2F / 360F;
        public const float Rad2Deg = 1F / Deg2Rad;
        /// <summary>
        /// This stub always uses the smallest denormal float, while Unity switches to the smallest
        /// normal float on platforms where denormals are flushed to zero.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;

        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        /// <summary>Rounds half to even, like Unity (Math.Round).</summary>
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Sign(float f) => f >= 0F ? 1F : -1F;

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0F) return 0F;
            if (value > 1F) return 1F;
            return value;
        }

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;

        public static bool Approximately(float a, float b)
            => Math.Abs(b - a) < Math.Max(0.000001f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8);

        public static int NextPowerOfTwo(int value)
        {
            value -= 1;
            value |= value >> 16;
            value |= value >> 8;
            value |= value >> 4;
            value |= value >> 2;
            value |= value >> 1;
            return value + 1;
        }

        /// <summary>The power of two nearest to value (the lower one on a tie); for example 20 gives 16.</summary>
        public static int ClosestPowerOfTwo(int value)
        {
            int nextPower = NextPowerOfTwo(value);
            int prevPower = nextPower >> 1;
            if (value - prevPower < nextPower - value) return prevPower;
            return nextPower;
        }

        static readonly int[] perm = BuildPermutation();

        static int[] BuildPermutation()
        {
            int[] p =
            {
                151,160,137,91,90,15,131,13,201,95,96,53,194,233,7,225,140,36,103,30,69,142,8,99,37,240,21,10,23,
                190,6,148,247,120,234,75,0,26,197,62,94,252,219,203,117,35,11,32,57,177,33,88,237,149,56,87,174,20,125,136,171,168,
                68,175,74,165,71,134,139,48,27,166,77,146,158,231,83,111,229,122,60,211,133,230,220,105,92,41,55,46,245,40,244,
                102,143,54,65,25,63,161,1,216,80,73,209,76,132,187,208,89,18,169,200,196,135,130,116,188,159,86,164,100,109,198,173,186,
                3,64,52,217,226,250,124,123,5,202,38,147,118,126,255,82,85,212,207,206,59,227,47,16,58,17,182,189,28,42,
                223,183,170,213,119,248,152,2,44,154,163,70,221,153,101,155,167,43,172,9,129,22,39,253,19,98,108,110,79,113,224,232,178,185,
                112,104,218,246,97,228,251,34,242,193,238,210,144,12,191,179,162,241,81,51,145,235,249,14,239,107,
                49,192,214,31,181,199,106,157,184,84,204,176,115,121,50,45,127,4,150,254,138,236,205,93,222,114,67,29,24,72,243,141,128,195,78,66,215,61,156,180
            };
            var r = new int[512];
            for (int i = 0; i < 512; i++) r[i] = p[i & 255];
            return r;
        }

        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

        static float Grad(int hash, float x, float y)
        {
            // The 3D gradient set of improved Perlin noise, at z = 0.
            switch (hash & 15)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return x;
                case 7: return -x;
                case 8: return y;
                case 9: return -y;
                case 10: return y;
                case 11: return -y;
                case 12: return y + x;
                case 13: return -y;
                case 14: return y - x;
                default: return -y;
            }
        }

        /// <summary>2D Perlin noise, mostly in 0..1 (it can reach a little outside); the same input gives the same output.</summary>
        public static float PerlinNoise(float x, float y)
        {
            float fx = (float)Math.Floor(x), fy = (float)Math.Floor(y);
            int X = (int)fx & 255, Y = (int)fy & 255;
            x -= fx; y -= fy;
            float u = Fade(x), v = Fade(y);
            int A = perm[X] + Y, B = perm[X + 1] + Y;
            float n = LerpUnclamped(
                LerpUnclamped(Grad(perm[A], x, y), Grad(perm[B], x - 1, y), u),
                LerpUnclamped(Grad(perm[A + 1], x, y - 1), Grad(perm[B + 1], x - 1, y - 1), u), v);
            return (n + 0.69F) / (0.793F + 0.69F);
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Color / Color32
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Color : IEquatable<Color>, IFormattable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1.0F; }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F3";
            return "RGBA(" + MathFormat.F(r, format, formatProvider) + ", " + MathFormat.F(g, format, formatProvider) + ", "
                + MathFormat.F(b, format, formatProvider) + ", " + MathFormat.F(a, format, formatProvider) + ")";
        }

        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override bool Equals(object other) => other is Color c && Equals(c);
        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);

        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color red => new Color(1F, 0F, 0F, 1F);
        public static Color green => new Color(0F, 1F, 0F, 1F);
        public static Color blue => new Color(0F, 0F, 1F, 1F);
        public static Color white => new Color(1F, 1F, 1F, 1F);
        public static Color yellow => new Color(1F, 235F / 255F, 4F / 255F, 1F);
        public static Color cyan => new Color(0F, 1F, 1F, 1F);
        public static Color gray => new Color(.5F, .5F, .5F, 1F);

        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
    }

    [Serializable]
    public partial struct Color32 : IEquatable<Color32>, IFormattable
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
            => new Color32((byte)Math.Round(Mathf.Clamp01(c.r) * 255f), (byte)Math.Round(Mathf.Clamp01(c.g) * 255f),
                (byte)Math.Round(Mathf.Clamp01(c.b) * 255f), (byte)Math.Round(Mathf.Clamp01(c.a) * 255f));

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var p = MathFormat.Provider(formatProvider);
            return "RGBA(" + r.ToString(format, p) + ", " + g.ToString(format, p) + ", " + b.ToString(format, p) + ", " + a.ToString(format, p) + ")";
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Bounds, Ray, Plane
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Bounds : IEquatable<Bounds>, IFormattable
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5F;
        }

        public override int GetHashCode() => center.GetHashCode() ^ (extents.GetHashCode() << 2);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Extents * 2.0F; } set { m_Extents = value * 0.5F; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5F;
            center = min + extents;
        }

        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Max(min, Vector3.Min(max, point));

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
        }
    }

    [Serializable]
    public partial struct Ray : IFormattable
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        /// <summary>The direction is normalised.</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "Origin: " + m_Origin.ToString(format, formatProvider) + ", Dir: " + m_Direction.ToString(format, formatProvider);
        }
    }

    [Serializable]
    public partial struct Plane : IFormattable
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0.0f))
            {
                enter = 0.0F;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0.0F;
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return "(normal:" + m_Normal.ToString(format, formatProvider) + ", distance:" + MathFormat.F(m_Distance, format, formatProvider) + ")";
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Random: one global xorshift128 generator, seeded by InitState; its state can be read and written back.
    // ------------------------------------------------------------------------------------------------------------
    public static partial class Random
    {
        [Serializable]
        public partial struct State
        {
            [SerializeField] int s0;
            [SerializeField] int s1;
            [SerializeField] int s2;
            [SerializeField] int s3;

            internal State(uint a, uint b, uint c, uint d) { s0 = (int)a; s1 = (int)b; s2 = (int)c; s3 = (int)d; }
            internal uint X => (uint)s0;
            internal uint Y => (uint)s1;
            internal uint Z => (uint)s2;
            internal uint W => (uint)s3;
        }

        static readonly object gate = new object();
        static uint sx, sy, sz, sw;

        /// <summary>Fixed default seed, so that runs that never call InitState are repeatable too.</summary>
        const int DefaultSeed = 0x2F6B4C1D;

        /// <summary>
        /// Unity picks a different seed at startup, so its unseeded runs differ from one another,
        /// while this stub starts every run from the same fixed seed and gives the same numbers
        /// each time.
        /// </summary>
        static Random() { Seed(DefaultSeed); }

        static void Seed(int seed)
        {
            sx = (uint)seed;
            sy = sx * 1812433253U + 1U;
            sz = sy * 1812433253U + 1U;
            sw = sz * 1812433253U + 1U;
        }

        public static void InitState(int seed)
        {
            lock (gate) Seed(seed);
        }

        public static State state
        {
            get { lock (gate) return new State(sx, sy, sz, sw); }
            set
            {
                lock (gate)
                {
                    sx = value.X; sy = value.Y; sz = value.Z; sw = value.W;
                    if ((sx | sy | sz | sw) == 0) Seed(DefaultSeed);
                }
            }
        }

        static uint NextUInt()
        {
            lock (gate)
            {
                uint t = sx ^ (sx << 11);
                sx = sy; sy = sz; sz = sw;
                sw = sw ^ (sw >> 19) ^ t ^ (t >> 8);
                return sw;
            }
        }

        static float NextFloat01() => (NextUInt() & 0x007FFFFFU) * (1.0F / 8388607.0F);

        /// <summary>Random float in [min, max] (both inclusive).</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat01();
            return minInclusive * t + (1.0F - t) * maxInclusive;
        }

        /// <summary>Random int in [min, max) (max exclusive); min when both are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint dif = (uint)(maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % dif);
            }
            if (minInclusive > maxExclusive)
            {
                uint dif = (uint)(minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % dif);
            }
            return minInclusive;
        }

        /// <summary>Random float in [0, 1] (both inclusive).</summary>
        public static float value => NextFloat01();

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1.0F, 1.0F);
                float a = Range(0.0F, 2.0F * Mathf.PI);
                float r = (float)Math.Sqrt(1.0F - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v = onUnitSphere;
                return v * (float)Math.Pow(NextFloat01(), 1.0 / 3.0);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                var q = new Quaternion(Range(-1.0F, 1.0F), Range(-1.0F, 1.0F), Range(-1.0F, 1.0F), Range(-1.0F, 1.0F));
                return Quaternion.Normalize(q);
            }
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // AnimationCurve / Keyframe
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] float m_Time;
        [SerializeField] float m_Value;
        [SerializeField] float m_InTangent;
        [SerializeField] float m_OutTangent;
        [SerializeField] float m_InWeight;
        [SerializeField] float m_OutWeight;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0; m_OutTangent = 0; m_InWeight = 1F / 3F; m_OutWeight = 1F / 3F;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; m_InWeight = 1F / 3F; m_OutWeight = 1F / 3F;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    /// <summary>A curve of keys with tangents, evaluated by cubic Hermite interpolation and clamped outside its keys.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) m_Curve.AddRange(keys);
            Sort();
        }

        void Sort() { m_Curve.Sort((p, q) => p.time.CompareTo(q.time)); }

        public float Evaluate(float time)
        {
            int count = m_Curve.Count;
            if (count == 0) return 0F;
            if (count == 1) return m_Curve[0].value;
            if (float.IsNaN(time)) return float.NaN;

            Keyframe first = m_Curve[0], last = m_Curve[count - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;

            // Binary search for the segment [k0, k1] holding time.
            int lo = 0, hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (m_Curve[mid].time <= time) lo = mid; else hi = mid;
            }
            return EvaluateSegment(m_Curve[lo], m_Curve[hi], time);
        }

        static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0F) return k1.value;
            // An infinite tangent on either side makes the segment a step.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            float t = (time - k0.time) / dt;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            float t2 = t * t, t3 = t2 * t;
            float a = 2F * t3 - 3F * t2 + 1F;
            float b = t3 - 2F * t2 + t;
            float c = -2F * t3 + 3F * t2;
            float d = t3 - t2;
            return a * k0.value + b * m0 + c * k1.value + d * m1;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0F, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0F));
        }
    }

    // ------------------------------------------------------------------------------------------------------------
    // Gradient
    // ------------------------------------------------------------------------------------------------------------
    [Serializable]
    public partial class Gradient { }
}
