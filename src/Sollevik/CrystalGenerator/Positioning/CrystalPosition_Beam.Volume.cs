using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a beam (straight line) as anchor 
    /// </summary>
	public partial class CrystalPosition_Beam : CrystalPosition
	{
        public float MaxSize = 5;
        public Vector3 Direction = new Vector3(-1, 0, 0);
        /// <summary>
        /// Places crystals along Direction within ±MaxSize instead of casting rays through the cylinder.
        /// </summary>
        public bool Volume;

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position alog a beam (straight line).</returns>
        public Vector3 CalculateVolumePosition(CrystalGenerator generator)
        {

            Vector3 pos = base.CalculatePosition(generator);

            // The cross product with a random vector lies perpendicular to Direction, giving
            // sideways jitter; its length varies and is zero when the random vector is parallel to
            // Direction.
            Vector3 spread = Vector3.Cross(Direction, Random.insideUnitSphere);
            // Length along the beam spans -MaxSize..MaxSize scaled by Direction's length, so a
            // non-unit Direction stretches the beam.
            pos += Random.Range(-MaxSize, MaxSize) * Direction + Random.Range(-1f, 1f) * spread;


            return pos;
        }
    }
}
