using UnityEngine;
using Sollevik.Core.LMS;
using Sollevik.Core.Math;



namespace Sollevik.CrystalGenerator
{
    /// <summary>
    /// Crystal generator with paint capabilities 
    /// </summary>
    [RequireComponent(typeof(LargeMeshCombiner))]
    public class CrystalGenerator_Paint : CrystalGenerator
    {
        /// <summary>
        /// Where should the new crystals be spawned. different from transform.position. 
        /// Generators transform is from the object to which it was initially attached.
        /// Paintposition hovers arround this location and spawns crystals with possible seed addition.(see spread)
        ///<para> your task is to set this to a location to draw at </para>
        ///</summary>
        public Vector3 PaintPosition;
        /// <summary>
        /// How fast should the 3d-placeholder-crystals be spawned. 1 = slow and high performance
        /// <para>Value should be reasinablly low of high fidelity 3d-placeholder-model is used.</para>
        /// </summary>
        public int PaintSpeed = 1;
        /// <summary>
        /// How large a area should be considered as paintspread. so 5 is PaintPosition.position +-5
        /// </summary>
        public float Spread = 5;


        /// <summary>
        /// These paint plane and spread settings are not read by this class.
        /// </summary>
        public bool Paint_2D;
        public bool PaintPlane_XY;
        public bool PaintPlane_XZ;
        public bool PaintPlane_YZ;
        public float ZSpread;


        //Algorithm
        /// <summary>
        /// Crystall growth method
        /// </summary>
        public override void CrystalGrowth()
        {
            if (ErrorHandling()) return;
            
            // Each growth step tries one brush placement, gated inside CreateCrystal by
            // NewCrystalchance, and ignores MaxCrystalCount and growth.
            CreateCrystal();

        }

        /// <summary>
        /// Rebuilds the final mesh using additive painting.
        /// </summary>
        public override void UpdateFinalMesh()
        {
            ////make the mesh out of crystals
            CombineInstance[] meshes = new CombineInstance[Crystals.Count];

            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i] = Crystals[i].GetCombineInstance();
            }




            if (GetComponent<LargeMeshCombiner>())
            {
                // Additive combining appends to the existing mesh, which is why the list is
                // cleared afterwards.
                GetComponent<LargeMeshCombiner>().AdditiveCombineMesh(meshes, NoCollider);

            }

            // Clearing ensures each crystal is merged only once; without this, crystals would be
            // added again on every update.
            cleanupMesh();
        }

        /// <summary>
        /// Creates a crystal. Main function.
        /// </summary>
        public override void CreateCrystal()
        {


            // The chance check comes first, so a failed roll also leaves SuspendCrystalGeneration
            // set for a later call.
            if (Random.Range(0f, 100f) >= NewCrystalchance) return;

            Vector3 randompart = new Vector3();
            randompart.x = Random.Range(RandomRotation_Min.x, RandomRotation_Max.x);
            randompart.y = Random.Range(RandomRotation_Min.y, RandomRotation_Max.y);
            randompart.z = Random.Range(RandomRotation_Min.z, RandomRotation_Max.z);






            // The brush point is taken into the generator's local space, where the combine
            // matrices are, and Spread is not applied.
            Vector3 pos = transform.worldToLocalMatrix.MultiplyPoint3x4(PaintPosition);

            if (SuspendCrystalGeneration)
            {
                SuspendCrystalGeneration = false;
                return;
            }

            Vector3 scale = Sollevik.Core.Math.MathUtilities.RandomVector(NewCrystalScaleMin, NewCrystalScaleMax);
            // Size is random between NewCrystalSize and MaxSize instead of growing over time; if
            // the bounds are swapped, Random.Range still returns a value between them.
            float multiplier = Random.Range(NewCrystalSize, MaxSize);



            // The rotation is not corrected for the generator's rotation, and override rotations
            // are ignored.
            Crystals.Add(new CrystalInstance(CrystalShape, pos, Quaternion.Euler(randompart), scale * multiplier));
            CrystalCount = CrystalCount + 1;


        }
        #region Unity_Events
        private void OnDrawGizmosSelected()
        {

            OnDuplicate();

            Gizmos.color = Color.yellow;

            // This replaces the base seed preview, so painting shows only a fixed 3-unit sphere at
            // the generator.
            Gizmos.DrawSphere(transform.position, 3f);

        }
        #endregion
        #region Error_Handling
        /// <summary>
        /// Generates Warnings, Errors and Hints(only)Method called from generator()
        /// </summary>
        /// <returns>The hints.</returns>
        public override bool CheckHints()
        {
            Hints = "";
            bool hasHints = false;
            //hints
            
            //layer invlaid
            if (CollisionLayer.value == 0)
            {
                Hints += "- Collision Layer is Nothing!\n";
                Hints += "No Crystals may spawn if 3D Painting\n\n";
                hasHints = true;
            }

            return hasHints;

        }
        #region Generation_Functions
        private void OnDestroy()
        {
            
            cleanupMesh();
        }

        #endregion

        #endregion
    }

}
