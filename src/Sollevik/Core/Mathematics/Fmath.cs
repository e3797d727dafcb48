namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// The functions of Unity.Mathematics' math class that the F-types need, with the same semantics (mul treats
    /// a vector on the left as a row vector; max and min return x when y is NaN).
    /// </summary>
    public static class Fmath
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

        public static Ffloat3 clamp(Ffloat3 x, float a, float b) { return new Ffloat3(clamp(x.x, a, b), clamp(x.y, a, b), clamp(x.z, a, b)); }
        public static float dot(Ffloat3 x, Ffloat3 y) { return x.x * y.x + x.y * y.y + x.z * y.z; }
        public static float length(Ffloat3 x) { return sqrt(dot(x, x)); }
        public static Ffloat3 normalize(Ffloat3 x) { return x * (1.0f / sqrt(dot(x, x))); }
        public static Ffloat3 frac(Ffloat3 x) { return x - new Ffloat3(System.MathF.Floor(x.x), System.MathF.Floor(x.y), System.MathF.Floor(x.z)); }
        public static Ffloat3 lerp(Ffloat3 x, Ffloat3 y, float s) { return x + s * (y - x); }

        public static Ffloat2 mul(Ffloat2 a, Ffloat2x2 b)
        {
            return new Ffloat2(a.x * b.c0.x + a.y * b.c0.y, a.x * b.c1.x + a.y * b.c1.y);
        }
    }
}
