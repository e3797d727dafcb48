/*
 * Adds crystals one per growth step and bakes them into a single mesh. CrystalGrowth counts
 * iterations and calls CreateCrystal while both the iteration and crystal limits allow, and
 * CreateCrystal appends a CrystalInstance with random rotation, position and size to Crystals.
 * UpdateFinalMesh turns every stored crystal into a combine entry and passes them to the required
 * LargeMeshCombiner.
 */
using Sollevik.Utility;
using UnityEngine;
using Sollevik.Core.Math;
using Sollevik.Core.LMS;

namespace Sollevik.CrystalGenerator
{
    [RequireComponent (typeof (LargeMeshCombiner))]
    public class ExtremeCrystalGenerator : CrystalGenerator
    {
        public override void CrystalGrowth ()
        {
            if (ErrorHandling ()) { return; }

            // Stops once IterationCount passes MaxIterations; the counter still rises on steps
            // where the crystal cap blocks a new crystal.
            if (IterationCount > MaxIterations)
            {
                return;
            }

            IterationCount++;

            if (Crystals.Count<MaxCrystalCount)
            {
                CreateCrystal ();
            }

        }

        public override void CreateCrystal ()
        {
            Vector3 rotation = new Vector3 ();
            rotation.x = UnityEngine.Random.Range (RandomRotation_Min.x, RandomRotation_Max.x);
            rotation.y = UnityEngine.Random.Range (RandomRotation_Min.y, RandomRotation_Max.y);
            rotation.z = UnityEngine.Random.Range (RandomRotation_Min.z, RandomRotation_Max.z);

            Vector3 newpos = new Vector3 (0, 0);
            if (NewPositioning)
            {
                newpos = NewPositioning.CalculatePosition (this);
            }


            // Undoes the generator's rotation so the position is expressed in its local frame;
            // with NoScaleInfluence its lossy scale is divided out too, so a scale of 2 halves the
            // offset.
            newpos = Quaternion.Inverse (transform.rotation) * newpos;
            if (NoScaleInfluence)
            {
                newpos.Scale (new Vector3 (1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z));
            }

            // A pending suspend discards this one crystal and clears itself, after the position
            // has already been computed.
            if (SuspendCrystalGeneration)
            {
                SuspendCrystalGeneration = false;
                return;
            }
            else
            {
            
                // An override rotation is added to the random one for a single crystal, then
                // cleared.
                if (HasOverrideRotation)
                {
                    rotation += overriderot;
                    HasOverrideRotation = false;
                }
                CrystalCount++;
                Vector3 scale = Sollevik.Core.Math.MathUtilities.RandomVector (NewCrystalScaleMin, NewCrystalScaleMax);
                float newsize = UnityEngine.Random.Range (NewCrystalSize, MaxSize);



                Crystals.Add (new CrystalInstance (CrystalShape, newpos, Quaternion.Euler (rotation), scale * newsize));
            }

           
        }

        public override void UpdateFinalMesh ()
        {
            CombineInstance[] combine = new CombineInstance[Crystals.Count];

            for (int i = 0; i < combine.Length; i++)
            {
                combine[i] =   Crystals[i].GetCombineInstance ();
            }

            if (GetComponent<LargeMeshCombiner> ())
            {
                GetComponent<LargeMeshCombiner> ().AdditiveCombineMesh (combine, NoCollider);
               
            }

            cleanupMesh ();
        }

        void OnDestroy ()
        {
            cleanupMesh ();
        }
    }
}
