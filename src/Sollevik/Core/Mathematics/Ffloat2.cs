using System;

namespace Sollevik.Core.Mathematics
{
    /// <summary>
    /// Two floats, as Unity.Mathematics' float2.
    /// </summary>
    [Serializable]
    public struct Ffloat2
    {
        public float x;
        public float y;

        public Ffloat2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
