using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a sphere as limited area 
    /// </summary>
	public partial class CrystalPosition_RandomSphere : CrystalPosition
	{
        public float MaxSize = 5;
        /// <summary>
        /// Places crystals anywhere in the ball of radius MaxSize instead of along the HitAngle window.
        /// </summary>
        public bool Volume;

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position in a sphere using Random.insideUnitSphere. </returns>
        public Vector3 CalculateVolumePosition(CrystalGenerator generator)
        {

            Vector3 pos = base.CalculatePosition(generator);
            // Points fill the ball volume, not just the surface, up to radius MaxSize.
            pos += Random.insideUnitSphere * MaxSize;


            return pos;
        }
    }
}
