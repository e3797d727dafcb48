using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a sphere as limited area 
    /// </summary>
	public class CrystalPosition_RandomSphere : CrystalPosition
	{
        public float MaxSize = 5;

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position in a sphere using Random.insideUnitSphere. </returns>
        public override Vector3 CalculatePosition(CrystalGenerator generator)
        {

            Vector3 pos = base.CalculatePosition(generator);
            // Points fill the ball volume, not just the surface, up to radius MaxSize.
            pos += Random.insideUnitSphere * MaxSize;


            return pos;
        }
    }
}
