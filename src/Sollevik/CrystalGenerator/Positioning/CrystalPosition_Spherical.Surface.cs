using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module with a sphere as limited area. All crsytal are aligned with the sphere normal.
    /// </summary>
	public partial class CrystalPosition_Spherical : CrystalPosition
	{
        public float MaxSize = 5;
   
        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns position in a sphere. The crystals are aligned with the sphere normal at the position.</returns>
        public Vector3 CalculateSurfacePosition(CrystalGenerator generator)
        {
            Vector3 pos = base.CalculatePosition(generator);

            // onUnitSphere yields a surface point, so every crystal sits exactly MaxSize from the
            // centre.
            Vector3 point = Random.onUnitSphere * MaxSize;
            pos += point;
            // Looking along the negated point aims each crystal's forward axis at the sphere
            // centre. The generator adds this on top of its random rotation and consumes it once.
            generator.OverrideRotation = Quaternion.LookRotation(new Vector3(-point.x, -point.y, -point.z)).eulerAngles;
            
            return pos;
        }

    }
}
