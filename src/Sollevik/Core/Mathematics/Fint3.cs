using System;

namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// Three ints with component-wise operators, as Unity.Mathematics' int3.
    /// </summary>
    [Serializable]
    public struct Fint3
    {
        public int x;
        public int y;
        public int z;

        public static readonly Fint3 one = new Fint3(1, 1, 1);

        public Fint3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Fint3 operator +(Fint3 a, Fint3 b) { return new Fint3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Fint3 operator -(Fint3 a, Fint3 b) { return new Fint3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }
}
