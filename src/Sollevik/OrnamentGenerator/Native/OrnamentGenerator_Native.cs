/*
 * Generates a pattern of MeshCount copies of BasicShape by running a fixed pipeline of Unity jobs.
 * The pipeline runs a scale job, then each attached NativeAlgorithm writing into the finisher's
 * position, rotation and scale arrays, then an optional pipe extruder, then the finisher job that
 * builds vertex data, and finally the NativeMeshCombiner. In edit mode the whole pipeline runs
 * synchronously inside CreatePattern, triggered from gizmo drawing when AutoUpdate is on. In play
 * mode the same steps run in the RealTimeBuilding coroutine, which yields while jobs are
 * unfinished, and isWorking blocks a second start. The finisher's buffers are reallocated only
 * when the mesh count or base mesh changes, and CleanMemory must complete pending jobs before
 * those buffers are freed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Unity.Jobs;
using Unity.Burst;
using Sollevik.Core.LMS;
using Sollevik.Core.Interpolator;
using Sollevik.Core.Pipe.Native;
using Sollevik.OrnamentGenerator.Native.Algorithm;
using Unity.Collections;
using Sollevik.Core.SollevikAttributes;

namespace Sollevik.OrnamentGenerator.Native
{
    /// <summary>
    /// Generator settings copied into a plain struct so they can be handed to the finisher job
    /// through a one-element NativeArray, with the bool ClampRange stored as 0 or 1.
    /// </summary>
    public struct NativeGenerator_Data
    {
        public float IterStep;
        public float ScaleMultiplier;
        public int ClampRange;
        public int MeshCount;

        public NativeGenerator_Data(OrnamentGenerator_Native generator)
        {
            IterStep = generator.IterStep;
            ScaleMultiplier = generator.ScaleMultiplier;
            if (generator.ClampRange)
                ClampRange = 1;
            else
                ClampRange = 0;
            MeshCount = generator.MeshCount;
        }
    }

    [ExecuteInEditMode]
    [RequireComponent(typeof(NativeMeshCombiner))]
    public class OrnamentGenerator_Native : MonoBehaviour {

        /// <summary>
        /// Copied from TargetMeshCount only while no build is running, so a running coroutine keeps
        /// the count its arrays were sized for.
        /// </summary>
        public int MeshCount { get; private set; }

        public float IterStep = 1;
        public float ScaleMultiplier = 1;
        public bool HasCollision = true;
        public Mesh BasicShape;
        public NativeAlgorithm[] Algorithms;

        public bool ClampRange = false;

        public bool ignoreWarnings = false;
        public string Warnings = "";
        public string Errors = "";

        [Tooltip("Auto Updates content during edit mode. Use Updater script for ingame updating.")]
        public bool AutoUpdate = false;

        public bool NoCrystals = false;
        [Tooltip("Reloads the crystal structure on startup. Could be required when Mesh information is not saved into the scene file.")]
        public bool ReloadOnStart = false;

        public int TargetMeshCount = 0;

        public OrnamentCrystal_NativeFinisher finisher;
        protected int instanceID;
        public bool isWorking { get; private set; }

        public NativeMeshCombiner combiner;
        PipeExtruder_Native pipextruder;
        Mesh usedMesh;
        [HideInInspector]
        public bool playmodeChanged = false;


        JobHandle handle;
        int algorithmIndex;

        private void OnDrawGizmos()
        {
        }

        public virtual void OnDrawGizmosSelected()
        {
            if (!isWorking)
                MeshCount = TargetMeshCount;

            // When another component sets this flag, exactly one gizmo pass is skipped and the
            // flag is cleared.
            if (playmodeChanged)
            {
                playmodeChanged = false;
                return;
            }

            if (Application.isPlaying) return;



            // Component references are refreshed on each edit-mode gizmo pass, so algorithms added
            // or removed in the inspector are picked up, and they run in GetComponents order.
            Algorithms = GetComponents<NativeAlgorithm>();
            combiner = GetComponent<NativeMeshCombiner>();
            pipextruder = GetComponent<PipeExtruder_Native>();

            if (AutoUpdate)
                CreatePattern();
        }

        //Create the pattern
        public virtual void CreatePattern()
        {

            if (!isWorking)
                MeshCount = TargetMeshCount;

            if (ErrorHandling()) return;
            // Errors always stop generation, while warnings stop it only unless ignoreWarnings is
            // set.
            if (!ignoreWarnings && GenerationNotSafety())
                return;

            if (Application.isPlaying)
            {
                if (isWorking)
                    return;

                //Do this stuff in coroutine to make it more synced with the gameobject updates
                StartCoroutine("RealTimeBuilding");
                return;
            }




            //First create initial data
            if (!finisher.meshCount.IsCreated || MeshCount != finisher.meshCount[0])
            {
                //Clean old data and set initial data
                finisher.CleanUp(true);
                // The shape is set before Initialize, and both run after CleanUp has released the
                // old buffers, because the buffers are rebuilt for the new count and shape.
                finisher.SetMeshShape(BasicShape);
                finisher.Initialize(MeshCount);
            }
            else if (usedMesh != BasicShape || usedMesh == null || !finisher.mesh_verticeArray.IsCreated)
            {
                //Clean old data and set new data
                finisher.CleanUp(true);
                finisher.SetMeshShape(BasicShape);
                finisher.Initialize(MeshCount);
                usedMesh = BasicShape;
            }

            //Calculates the scale multiplied the scale by the correct Iteration
            SetScale_Job setscaleJob = new SetScale_Job();
            setscaleJob.Initialize(this);
            setscaleJob.scaleData = finisher.scaleData;

            // The job is completed immediately because edit-mode generation is synchronous; the
            // batch size is the processor count.
            JobHandle scaleJobHandle = setscaleJob.Schedule(MeshCount, SystemInfo.processorCount);
            scaleJobHandle.Complete();

            // CleanUp runs only after Complete, since the job may still use what it frees.
            setscaleJob.CleanUp();

            //Compute the positions etc.

            calculatePointData();

            // The extruder reads positionData, so it has to run after calculatePointData has
            // filled it.
            if (pipextruder)
                pipextruder.CreateLineMesh(ref finisher.positionData);


            //Computes the mesh points
            finisher.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            finisher.gdata[0] = new NativeGenerator_Data(this);
            // The finisher reads gdata, so gdata is disposed only after the job completes, as
            // TempJob memory must be freed within a few frames.
            JobHandle finishHandle = finisher.Schedule(MeshCount, SystemInfo.processorCount);
            finishHandle.Complete();
            finisher.gdata.Dispose();

            //Apply the mesh points
            if (!NoCrystals)
                combiner.CreateMeshFromNative(ref finisher.verticeArray, ref finisher.triangleArray, ref finisher.uvArray, ref finisher.tangentsArray, ref finisher.normalsArray);
            else
                combiner.RemoveMeshAtSlot(0);
        }

        /// <summary>
        /// Returns the step each algorithm receives. For example, with ClampRange off and IterStep
        /// 1 the step is 0.01. With ClampRange on, MeshCount 200 and IterStep 1 it is 0.005, so the
        /// whole run spans IterStep, and a MeshCount of 0 gives infinity.
        /// </summary>
        public float GetIteration()
        {
            if (!ClampRange)
            {
                return IterStep * 0.01f;
            }
            else
            {
                return 1.0f / MeshCount * IterStep;
            }
        }

        /// <summary>
        /// Passes the same step as GetIteration and forces each algorithm to complete before the
        /// next one launches, so later algorithms see the earlier ones' writes to the shared
        /// arrays.
        /// </summary>
        protected void calculatePointData()
        {
            int meshCount = MeshCount;
            for (int i = 0; i < Algorithms.Length; i++)
            {
                if (!ClampRange)
                    Algorithms[i].LaunchAlgorithm(IterStep * 0.01f, ref finisher.positionData, ref finisher.rotationData, ref finisher.scaleData, this);
                else
                    Algorithms[i].LaunchAlgorithm(1.0f / meshCount * IterStep, ref finisher.positionData, ref finisher.rotationData, ref finisher.scaleData, this);

                Algorithms[i].AttemptCompletion(true);
            }
        }

        public IEnumerator RealTimeBuilding()
        {
            // Set before any work and cleared only at the end, so CreatePattern and the updater
            // skip new builds until this finishes or CleanMemory stops it.
            isWorking = true;


            //First create initial data
            if (!finisher.meshCount.IsCreated || MeshCount != finisher.meshCount[0])
            {
                //Clean old data and set initial data
                finisher.CleanUp(true);
                finisher.SetMeshShape(BasicShape);
                finisher.Initialize(MeshCount);
            }
            else if (usedMesh != BasicShape || usedMesh == null || !finisher.mesh_verticeArray.IsCreated)
            {
                //Clean old data and set new data
                finisher.CleanUp(true);
                finisher.SetMeshShape(BasicShape);
                finisher.Initialize(MeshCount);
                usedMesh = BasicShape;
            }

            //Calculates the scale multiplied the scale by the correct Iteration
            SetScale_Job setscaleJob = new SetScale_Job();
            setscaleJob.Initialize(this);
            setscaleJob.scaleData = finisher.scaleData;

            // Kept in the field rather than a local so CleanMemory can complete a job left pending
            // by a stopped coroutine.
            handle = setscaleJob.Schedule(MeshCount, SystemInfo.processorCount);
            handle.Complete();

            setscaleJob.CleanUp();

            //Compute the positions etc.
            int meshCount = MeshCount;
            for (int i = 0; i < Algorithms.Length; i++)
            {
                if (!ClampRange)
                    Algorithms[i].LaunchAlgorithm(IterStep * 0.01f, ref finisher.positionData, ref finisher.rotationData, ref finisher.scaleData, this);
                else
                    Algorithms[i].LaunchAlgorithm(1.0f / meshCount * IterStep, ref finisher.positionData, ref finisher.rotationData, ref finisher.scaleData, this);

                // Unlike the edit-mode path, this yields a frame whenever an algorithm's job is
                // not yet done, and the next algorithm waits for it.
                while (!Algorithms[i].AttemptCompletion(true))
                    yield return null;
            }

            if (pipextruder)
            {
                pipextruder.CreateLineMesh(ref finisher.positionData);
                while (pipextruder.IsWorking)
                    yield return null;
            }


            //Computes the mesh points
            finisher.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            finisher.gdata[0] = new NativeGenerator_Data(this);
            handle = finisher.Schedule(MeshCount, SystemInfo.processorCount);
            // Polling IsCompleted avoids blocking the frame, but Complete is still called because
            // Unity requires it before the main thread touches the job's data.
            while (!handle.IsCompleted)
                yield return null;
            handle.Complete();
            finisher.gdata.Dispose();

            //Apply the mesh points
            if (!NoCrystals)
                combiner.CreateMeshFromNative(ref finisher.verticeArray, ref finisher.triangleArray, ref finisher.uvArray, ref finisher.tangentsArray, ref finisher.normalsArray);
            else
                combiner.RemoveMeshAtSlot(0);

            isWorking = false;
        }

        /// <summary>
        /// Does nothing while ErrorHandling reports errors; otherwise frees native memory and
        /// resets the combiner.
        /// </summary>
        public virtual void Reset()
        {
            if (ErrorHandling()) return;

            CleanMemory();
            combiner.Reset();
        }

        public void CleanMemory()
        {
            // The coroutine is stopped first so it cannot resume with buffers freed below, and the
            // handle is completed before CleanUp because a running job may still read them.
            StopAllCoroutines();

            if (pipextruder)
                pipextruder.CleanMemory();

            handle.Complete();
            finisher.CleanUp(true);
            isWorking = false;
            // Algorithms are fetched again and reset, which clears their isWorking flags so a
            // later LaunchAlgorithm is not ignored.
            Algorithms = GetComponents<NativeAlgorithm>();
            for (int i = 0; i < Algorithms.Length; i++)
            {
                Algorithms[i].Reset();
            }

            if (combiner)
                combiner.ClearMemory();
        }

        public virtual void OnDuplicate()
        {

        }

        //Check if something is wrong
        public virtual bool ErrorHandling()
        {
            // Besides checking, this repairs component references and adds a NativeMeshCombiner
            // when none exists.
            if (!pipextruder)
                pipextruder = GetComponent<PipeExtruder_Native>();
            if (!combiner)
                combiner = GetComponent<NativeMeshCombiner>();
            if (!combiner)
                combiner = gameObject.AddComponent<NativeMeshCombiner>();


            bool hasErrors = false;
            // Each failed check overwrites Errors, so when several fail only the last message
            // remains, while hasErrors still reports any failure.
            Errors = "";

            //HasSomethingToDO:
            if (Algorithms == null)
            {
                Errors = "Impossible to create Pattern. No Algorithm assigned\n";
                hasErrors = true;
            }
            if (MeshCount < 0)
            {
                Errors = "Negative Meshes are not allowed";
                hasErrors = true;
            }

            if (BasicShape == null)
            {
                Errors = "No Basic Shape assigned!\n";
                hasErrors = true;
            }

            return hasErrors;
        }
        /// <summary>
        /// Returns true when any limit is exceeded, and warnings accumulate. For example,
        /// AutoUpdate with MeshCount 60000 produces one warning, and MeshCount 2000000 with
        /// AutoUpdate produces two.
        /// </summary>
        public virtual bool GenerationNotSafety()
        {
            Warnings = "";
            bool hasCritical = false;
            if (AutoUpdate && MeshCount > 50000)
            {
                Warnings += "- Autoupdate for Meshcounts > 50000 is disabled to prevent slowdown!\n\n";
                hasCritical = true;
            }
            if (BasicShape && BasicShape.vertexCount > 300)
            {
                Warnings += "- This mesh has to many vertices. Low Poly shapes are highly recommended!\n\n";
                hasCritical = true;
            }

            if (MeshCount > 1000000)
            {
                Warnings += "- Results with over 1000000 Pieces is crazy\n\n";
                hasCritical = true;
            }
            return hasCritical;
        }

        /// <summary>
        /// Releases native arrays and pending jobs when the object goes away.
        /// </summary>
        private void OnDestroy()
        {
            CleanMemory();
        }
        void Start()
        {
            if (ReloadOnStart)
                CreatePattern();
        }
    }

}
