using UnityEngine;
using System.Collections.Generic;
using Sollevik.Core.LMS;
using Sollevik.Core.Math;
using Sollevik.CrystalGenerator.Positioning;



namespace Sollevik.CrystalGenerator
{
    /** \addtogroup CrystalGenerator Crystal Generator
    * Crystal Generator is a Unity asset which allows for the creation of crystals with a variety of complex effects with one click.
    * 
    *  @{
    */

    /// <summary>
    /// Base Crystal generator class. Growth and position calulation are virtual functions.
    /// </summary>
    public class CrystalGenerator : MonoBehaviour
    {
        /// <summary>
        /// Reference to the mesh used.
        /// </summary>
        public Mesh CrystalShape;

        /// <summary>
        /// Reference to a module derived from Sollevik.CrystalGenerator.Positioning.CrystalPosition class  which 
        /// defines the position algorithm. Adds anchored growth capabilities.
        /// </summary>
        public Positioning.CrystalPosition NewPositioning;

        /// <summary>
        /// Range(0f, 100f)] Chance of spawning new crystal(0-100)
        /// </summary>
        [Range(0f, 100f)]
        public float NewCrystalchance = 50;

        /// <summary>
        /// The layer of the world geometry surface requiring the special position calculation defined by the Sollevik.CrystalGenerator.Positioning.CrystalPosition class module.
        /// </summary>
        public LayerMask CollisionLayer;

        /// <summary>
        /// Passed on to the combiner when the final mesh is built.
        /// </summary>
        public bool NoCollider;

        /// <summary>
        /// Removes the influence of the generator's scale on crystal positions.
        /// </summary>
        public bool NoScaleInfluence;

        /// <summary>
        /// Initial crystal scale
        /// </summary>
        public float NewCrystalSize = 1;

        /// <summary>
        /// The maximum amount of crystals.
        /// </summary>
        public int MaxCrystalCount = 25;

        /// <summary>
        /// The smallest scale a newly generated crystal can have. Per axis. 
        /// NewCrystalScaleMax - NewCrystalScaleMin defines the range of possible new crystal sizes.
        /// </summary>
        public Vector3 NewCrystalScaleMin = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The largest scale a newly generated crystal can have. Per axis. 
        /// NewCrystalScaleMax - NewCrystalScaleMin defines the range of possible new crystal sizes.
        /// </summary>
        public Vector3 NewCrystalScaleMax = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The minimum rotation. Per axis
        /// </summary>
        public Vector3 RandomRotation_Min = new Vector3(0, 0, 0); 
        /// <summary>
        /// The maximum rotation. Per axis
        /// </summary>
        public Vector3 RandomRotation_Max = new Vector3(360, 360, 360);

        /// <summary>
        /// Can crystals grow?
        /// </summary>
        public bool CanGrow = true;

        /// <summary>
        /// The growth speed per cycle.
        /// </summary>
        public float Growthspeed = .2f;

        /// <summary>
        ///Range(0f, 100f)] Percantage: Can crystals grow?
        /// </summary>
        [Range(0f, 100f)]
        public float GrowChance = 50;

        /// <summary>
        /// The maximum scale a crystal can grow to.
        /// </summary>
        public float MaxSize = 10;

        /// <summary>
        /// The maximum iterations per instance.
        /// </summary>
        public int MaxIterations = 5000;

        /// <summary>
        /// Draw seed points of placeholder geometry.
        /// </summary>
        public bool DrawSeeds = true;

        /// <summary>
        /// List of individual crystals.
        /// </summary>
        [HideInInspector]
        public List<CrystalInstance> Crystals = new List<CrystalInstance>();
        /// <summary>
        /// Current crystalcount (total)
        /// </summary>
        [HideInInspector]
        public int CrystalCount;

        /// <summary>
        /// Warning text. Will be displayed in the inspector at the bottom.
        /// </summary>
        public string Warnings;

        /// <summary>
        /// Error text. Will be displayed in the inspector at the bottom and stop generation.
        /// </summary>
        public string Errors;

        /// <summary>
        /// Hint text will be displayed in inspector at the bottom. Similar to warnings.
        /// </summary>
        public string Hints;



        //hidden
        protected bool OverridePosition;        
        /// <summary>
        /// The override (static) position.
        /// </summary>
        protected Vector3 customPosition;

        /// <summary>
        /// Current iteration.
        /// </summary>
        public int IterationCount = 0;

        /// <summary>
        /// The instance identifier.
        /// </summary>
		protected int instanceID = 0;

        /// <summary>
        /// Do not grow crystals and pass on to combiner?
        /// </summary>
        [HideInInspector]
        public bool SuspendCrystalGeneration;


        /// <summary>
        /// Set via OverrideRotation by a positioning module and cleared after the next crystal uses
        /// it, so an override affects exactly one crystal.
        /// </summary>
        protected bool HasOverrideRotation = false;
        protected Vector3 overriderot;

        /// <summary>
        /// Overridedes the rotation.
        /// </summary>
        /// <value>The override rotation.</value>
        public Vector3 OverrideRotation { set { HasOverrideRotation = true; overriderot = value; } }

        #region Unity_Events
        private void OnDrawGizmosSelected()
        {

            // Gizmo drawing runs this hook every time the object is selected in the editor.
            OnDuplicate();
            if (DrawSeeds == false) return;
            // ErrorHandling also fills in missing Crystals and NewPositioning, so the preview
            // below runs with those repaired.
            if (ErrorHandling()) return;

            //draws simulation position
            if (NewPositioning)
            {
                NewPositioning.Preview(this);
            }

        }

        /// <summary>
        /// Called on duplicate. Duplicate handling. Not implemented.
        /// </summary>
        public virtual void OnDuplicate()
        {

        }

        #endregion

        #region Algorithms
        /// <summary>
        /// Main growth algorithm. Called via Generator.CrystalGrowth()
        /// </summary>
        public virtual void CrystalGrowth()
        {
            // Validation runs on every step and aborts growth while any error is set.
            if (ErrorHandling()) return;


            //Stop Growth if maximum iteration count has be reached
            if (IterationCount > MaxIterations) return;
            // The check uses greater-than before incrementing, so MaxIterations + 1 steps run in
            // total.
            IterationCount += 1;


            //Growth Branch
            //Spawns new crystals(this algorithm is hacked together http://gamedev.stackexchange.com/questions/20753/creating-organic-crystal-like-structures ,but was adapted to work with dynamic scaling and rotating any more complex editing would break it.
            if (Crystals.Count < MaxCrystalCount && Random.Range(0f, 100f) < NewCrystalchance)
            {
                // At most one new crystal per step, with NewCrystalchance percent probability.
                CreateCrystal();
            }




            //Growth for all crystals
            if (!CanGrow) return;


            for (int i = 0; i < Crystals.Count; i++)
            {

                // Only the x scale is compared with MaxSize, so y and z may exceed it, and one
                // step may overshoot by up to Growthspeed.
                if (Random.Range(0f, 100f) < GrowChance) if (Crystals[i].scale.x < MaxSize) Crystals[i].Grow(Growthspeed);




            }
        }

        /// <summary>
        /// Rebuilds the final mesh.
        /// </summary>
        public virtual void UpdateFinalMesh()
        {

            //make the mesh out of crystals
            CombineInstance[] meshes = new CombineInstance[Crystals.Count];

            // Crystals is rebuilt in full every call, so cost grows with crystal count.
            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i] = Crystals[i].GetCombineInstance();
            }


            //send it to a LMC if one is present
            if (GetComponent<LargeMeshCombiner>())
            {
                // Without a LargeMeshCombiner on the same object, the crystals are never turned
                // into a mesh.
                GetComponent<LargeMeshCombiner>().CombineMesh(meshes, NoCollider);
               
            }

        }

        /// <summary>
        /// Creates a crystal. Main function.
        /// </summary>
        public virtual void CreateCrystal()
        {

            Vector3 randompart = new Vector3();
            randompart.x = Random.Range(RandomRotation_Min.x, RandomRotation_Max.x);
            randompart.y = Random.Range(RandomRotation_Min.y, RandomRotation_Max.y);
            randompart.z = Random.Range(RandomRotation_Min.z, RandomRotation_Max.z);


            // Without a positioning module every crystal spawns at the local origin.
            Vector3 pos = new Vector3(0f, 0f);
            if (NewPositioning)
            {
                // Modules may set OverrideRotation or SuspendCrystalGeneration, and the dendrite
                // module may call CreateCrystal recursively, so they must run before those flags
                // are read.
                pos = NewPositioning.CalculatePosition(this);
            }

            // Converts the world-aligned offset into the generator's local space.
            pos = Quaternion.Inverse(transform.rotation) * pos;
            if (NoScaleInfluence)
            {
                // Divides by lossyScale, so a zero scale axis yields infinity.
                pos.Scale(new Vector3(1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z));
            }

            // The flag skips exactly one crystal creation and then clears itself.
            if (SuspendCrystalGeneration)
            {
                SuspendCrystalGeneration = false;
                return;
            }

            //fix of override from module and current parameters
            if (HasOverrideRotation)
            {
                // The override is added to the random rotation rather than replacing it, so keep
                // RandomRotation ranges at zero for a pure override.
                randompart += overriderot;
                HasOverrideRotation = false;    
            }



            Vector3 scale = Sollevik.Core.Math.MathUtilities.RandomVector(NewCrystalScaleMin, NewCrystalScaleMax);


            // The rotation is also made local by undoing the generator's rotation, matching the
            // position conversion.
            Crystals.Add(new CrystalInstance(CrystalShape, pos,Quaternion.Inverse(transform.rotation) * Quaternion.Euler(randompart), scale * NewCrystalSize));
            // CrystalCount keeps counting until Reset even when the list is cleared, and it drives
            // the position noise.
            CrystalCount = CrystalCount + 1;

        }
        #endregion 

        #region Error Handling
        /// <summary>
        /// Generates Warnings, Errors and HintsMethod called from generator()
        /// </summary>
        /// <returns>The handling.</returns>
        public virtual bool ErrorHandling()
        {
            // Errors is rebuilt on each call, but Warnings is never touched here.
            Errors = "";
            

            bool failure = false;
            if (Crystals == null)
            {
                Crystals = new List<CrystalInstance>();
            }
            if (NewPositioning == null)
            {
                // Falls back to a positioning module on the same object; it stays null if there is
                // none.
                NewPositioning = GetComponent<CrystalPosition>();
            }


            // Only an exact zero fails. A negative size or a min/max pair straddling zero still
            // passes.
            if (NewCrystalSize == 0)
            {
                Errors += "- Crystals with zero size are forbidden(Initial Size)\n";
                failure = true;
            }
            if (MaxSize == 0)
            {
                Errors += "- Maxium Size is zero!\n";
                failure = true;
            }

            

            // An axis fails only when both bounds are zero. Min 0 with max 1 can still produce
            // near-zero scales.
            if (NewCrystalScaleMin.x == 0 && NewCrystalScaleMax.x == 0)
            {
                Errors += "- The x scale of the crystals would be zero\n";
                failure = true;
            }
            if (NewCrystalScaleMin.y == 0 && NewCrystalScaleMax.y == 0)
            {
                Errors += "- The y scale of the crystals would be zero\n";
                failure = true;
            }
            if (NewCrystalScaleMin.z == 0 && NewCrystalScaleMax.z == 0)
            {
                Errors += "- The z scale of the crystals would be zero\n";
                failure = true;
            }

            //violent error
            if(CrystalShape == null)
            {
                Errors += "- Cannot generate crystals if no Crystalshape is assigned. Please assign one\n";
                failure = true;
            }

            // True means generation must not proceed. All failures are reported together.
            return failure;

        }

        /// <summary>
        /// Generates Warnings, Errors and HintsMethod called from generator()
        /// </summary>
        /// <returns>The hints.</returns>
        public virtual bool CheckHints()
        {
            Hints = "";
            // True means at least one hint was added; a missing module is not an error.
            bool hasHints = false;
            //hints
            //positioning empty
            if (!NewPositioning)
            {
                Hints += "- No CrystalPosition component found\n";
                Hints += "Crystals will always spawn in the center\n\n";
                hasHints = true;
            }
            //layer invlaid
            if (CollisionLayer.value == 0)
            {
                Hints += "- Collision Layer is Nothing!\n";
                Hints += "No Crystals may spawn if Positioning requires solid world geometry!\n\n";
                hasHints = true;
            }

            return hasHints;

        }
        #region Generation_Functions

        /// <summary>
        ///Method called from CrystalGenerator.Reset()
        /// </summary>
        public virtual void Reset()
        {
            // Runs first to repair null references before clearing state.
            ErrorHandling();
            IterationCount = 0;
            CrystalCount = 0;
            // Only the in-memory crystal list is cleared; the combined mesh is reset through the
            // combiner.
            cleanupMesh();
            if (GetComponent<LargeMeshCombiner>()) GetComponent<LargeMeshCombiner>().Reset();
            
        }

        private void OnDestroy()
        {
            
            // Drops the crystal list when the component is destroyed.
            cleanupMesh();
        }

        /// <summary>
        /// Cleanups the replacement mesh. Memory functions.
        /// </summary>
        protected virtual void cleanupMesh()
        {
            Crystals = new List<CrystalInstance>();
        }
        #endregion

        #endregion
    }

}

/** @}*/
