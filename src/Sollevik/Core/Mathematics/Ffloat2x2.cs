using System;

namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// A 2x2 matrix stored by columns, as Unity.Mathematics' float2x2; the constructor takes the values row by row.
    /// </summary>
    [Serializable]
    public struct Ffloat2x2
    {
        public Ffloat2 c0;
        public Ffloat2 c1;

        public Ffloat2x2(float m00, float m01, float m10, float m11)
        {
            c0 = new Ffloat2(m00, m10);
            c1 = new Ffloat2(m01, m11);
        }
    }
}
