using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /** \addtogroup PositioningModules Positioning Modules
    *  CrystalGenerators positioning module branch
    *  Mainbranch: CrystalPosition
    *  @{
    */

    /// <summary>
    /// Basic Positioning module.
    /// </summary>
	public partial class CrystalPosition : MonoBehaviour
	{
		public bool UsePositionNoise = false;
        public PerlinNoiseSettings PositionNoise;

        /// <summary>
        /// Calculates the position using several algorithms (can be changed). All positions may also be offset by a PositionNoise (phase list)
        /// </summary>
        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Return a position as Vector3.</returns>
        public virtual Vector3 CalculatePosition(CrystalGenerator generator)
        {
            Vector3 pos;
            if (UsePositionNoise == true)
            {
                // Each axis samples the same noise row at a different offset, stepping by
                // Perlin_Factor per crystal created so far, so consecutive crystals get nearby but
                // distinct offsets. Mathf.PerlinNoise mostly returns values in 0..1, so the offset
                // is not centred on zero.
                pos = new Vector3(Mathf.PerlinNoise(PositionNoise.PerlinOffset_X + PositionNoise.Perlin_Factor * generator.CrystalCount, 0),
                Mathf.PerlinNoise(PositionNoise.PerlinOffset_Y + PositionNoise.Perlin_Factor * generator.CrystalCount, 0),
                Mathf.PerlinNoise(PositionNoise.PerlinOffset_Z + PositionNoise.Perlin_Factor * generator.CrystalCount, 0));
            }
            else
            {
                // Without noise the base offset is zero, so subclasses add their own spread around
                // the generator origin.
                pos = new Vector3(0f, 0f, 0f);
            }

            // Derived modules call this first and add their shape on top, so the noise offset
            // applies to every positioning mode.
            return pos;
          
        }

        

	}
    /** @}*/
}
