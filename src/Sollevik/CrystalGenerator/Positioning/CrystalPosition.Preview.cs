using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    //Class represents the possible positions a new crystal may be generated in
    public partial class CrystalPosition : MonoBehaviour
    {
        /// <summary>
        /// This method is called in crystal generator if one requests a preview for 
        /// how crystal generation will look like. Display mesh for visual represantation of 
        /// position or crystal
        /// </summary>
        /// <param name="Generator"></param>
        public virtual void Preview(CrystalGenerator Generator)
        {
            // Drawn at the generator's world position plus the local offset, unrotated and
            // uniformly scaled by NewCrystalSize.
            Gizmos.DrawMesh(Generator.CrystalShape, Generator.transform.position + CalculatePosition(Generator), Quaternion.identity, Vector3.one * Generator.NewCrystalSize);
        }
    }
}
