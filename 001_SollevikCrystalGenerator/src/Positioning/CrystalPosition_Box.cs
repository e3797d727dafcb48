using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a box as anchor 
    /// </summary>
	public class CrystalPosition_Box : CrystalPosition
	{
        public float MaxSize = 5;

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position in a cuboid build from the MaxSize value.</returns>
        public override Vector3 CalculatePosition(CrystalGenerator generator)
        {
            Vector3 pos = base.CalculatePosition(generator);
            // Each axis is sampled independently, giving a cube of side 2 * MaxSize, e.g. MaxSize
            // 5 spans -5..5 per axis.
            pos += new Vector3(Random.Range(-MaxSize, MaxSize), Random.Range(-MaxSize, MaxSize), Random.Range(-MaxSize, MaxSize));


            return pos;
        }


    }
}
