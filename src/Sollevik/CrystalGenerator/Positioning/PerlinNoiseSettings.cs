using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Where a positioning module samples Mathf.PerlinNoise: one offset per axis, and the step per crystal.
    /// </summary>
    [System.Serializable]
    public class PerlinNoiseSettings
    {
        public float PerlinOffset_X;
        public float PerlinOffset_Y;
        public float PerlinOffset_Z;
        /// <summary>
        /// Step along the noise per crystal; whole steps would land on the lattice, where the noise is flat.
        /// </summary>
        public float Perlin_Factor = 0.1f;
    }
}
