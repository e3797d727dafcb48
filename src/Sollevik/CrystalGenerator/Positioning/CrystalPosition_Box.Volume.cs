using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a box as anchor 
    /// </summary>
	public partial class CrystalPosition_Box : CrystalPosition
	{
        public float MaxSize = 5;
        /// <summary>
        /// Places crystals anywhere in the cube of ±MaxSize instead of casting rays through BOX_Size.
        /// </summary>
        public bool Volume;

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position in a cuboid build from the MaxSize value.</returns>
        public Vector3 CalculateVolumePosition(CrystalGenerator generator)
        {
            Vector3 pos = base.CalculatePosition(generator);
            // Each axis is sampled independently, giving a cube of side 2 * MaxSize, e.g. MaxSize
            // 5 spans -5..5 per axis.
            pos += new Vector3(Random.Range(-MaxSize, MaxSize), Random.Range(-MaxSize, MaxSize), Random.Range(-MaxSize, MaxSize));


            return pos;
        }


    }
}
