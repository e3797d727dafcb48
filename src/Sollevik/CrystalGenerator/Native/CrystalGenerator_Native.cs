using Sollevik.Core.LMS;
using Sollevik.Core.Math;
using Sollevik.CrystalGenerator.Positioning;
using NativeCopyFast;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevik.CrystalGenerator.Native
{
    [RequireComponent(typeof(NativeMeshCombiner))]
    public class CrystalGenerator_Native : CrystalGenerator
    {
        #region Logic instance variables

        /// <summary>
        /// dictionary containing the crystal information of each region
        /// </summary>
        public CrystalDictionary ultracrystals;

        /// <summary>
        /// List containing the crystal matrices to combine
        /// used during Serialization after loading the scene
        /// </summary>
        public List<Matrix4x4> crystalinformation;
        public bool crystalinformation_dirty = false;

        /// <summary>
        /// A dictionary between the region hash and the NativeMeshCombiner index
        /// </summary>
        public BanksDictionary bankIDs;

        /// <summary>
        /// is the region dirty, and needs to be updated
        /// </summary>
        public DirtyDictionary isdirtyList;

        /// <summary>
        /// A list containing the ids of the dirty regions. 
        /// </summary>
        public List<Vector3Int> requiresWork;

        /// <summary>
        /// The jobified crystal calculation containing all mesh information
        /// </summary>
        public CrystalCalculationJob crystalcalculation;
        public NativeMeshCombiner nativeMeshCombiner;
        #endregion

        /// <summary>
        /// Amount of Crystals per kernel level
        /// </summary>
        public int CrystalsPerPiece = 200;

        /// <summary>
        /// Length of the Region
        /// </summary>
        public int SectorSize = 6;

        public AnimationCurve InitialSizeDistribution;

        /// <summary>
        /// Reloads the crystal structure on startup. Could be required when Mesh information is not saved into the scene file.
        /// </summary>
        [Tooltip("Reloads the crystal structure on startup. Could be required when Mesh information is not saved into the scene file.")]
        public bool ReloadOnStart = false;

        public bool WasSaved = false;




        /// <summary>
        /// Renders some Gizmos, that help visualize whats going on.
        /// Mainly with the CrystalPosition.
        /// Marks the area of crystal generation
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            OnDuplicate();
            if (DrawSeeds)
            {
                if (ErrorHandling())
                    return;

                if (NewPositioning)
                {
                    NewPositioning.Preview(this);
                }

                // Draws one region cell anchored at the local origin, scaled by the object's lossy
                // scale, so it matches the SectorSize grid used by calculateHash.
                Gizmos.DrawWireCube(transform.position + transform.lossyScale * SectorSize / 2f, SectorSize * transform.lossyScale);
            }
        }

        /// <summary>
        /// Interface Implementation. Called by CrystalGrowth component
        /// Goes throught each region and spawns a crystal and makes crystals grow
        /// </summary>
        public override void CrystalGrowth()
        {
            if (ErrorHandling())
                return;

            // Growth stops once IterationCount exceeds MaxIterations; the check comes before the
            // increment, so MaxIterations + 1 calls still run.
            if (IterationCount > MaxIterations)
                return;

            IterationCount++;

            if (CrystalCount < MaxCrystalCount)
            {
                // NewCrystalchance is a percentage; a value of 25 spawns a crystal in about one
                // call of four.
                if (UnityEngine.Random.Range(0f, 100f) < NewCrystalchance)
                    CreateCrystal();
            }

            //Crystal Wachstum
            if (CanGrow)
            {
                // Set whenever growth is enabled, even if no crystal ends up changing this call.
                crystalinformation_dirty = true;
                if (ultracrystals.Count > 0)
                {
                    foreach (KeyValuePair<Vector3Int, List<Matrix4x4>> GrowthSector in ultracrystals)
                    {
                        List<Matrix4x4> Growthsectorlist = GrowthSector.Value;

                        for (int i = 0; i < Growthsectorlist.Count; i++)
                        {
                            if (UnityEngine.Random.Range(0f, 100f) < GrowChance)
                            {
                                Matrix4x4 Growthtransform = Growthsectorlist[i];
                                // Only the x axis of the lossy scale is tested against MaxSize, so
                                // a crystal stops growing once its x scale reaches the limit.
                                if (Growthtransform.lossyScale.x < MaxSize)
                                {
                                    // Right-multiplying by a uniform scale multiplies the
                                    // crystal's scale and keeps its position and rotation; with
                                    // Growthspeed 1.05 a scale of 1 becomes 1.05.
                                    Growthtransform *= Matrix4x4.Scale(new Vector3(Growthspeed, Growthspeed, Growthspeed));
                                }
                                Growthsectorlist[i] = Growthtransform;

                                // Same guard as setregiondirty: a region is queued into
                                // requiresWork only once per update, even if many of its crystals
                                // grow.
                                if (!isdirtyList[GrowthSector.Key])
                                {
                                    isdirtyList[GrowthSector.Key] = true;
                                    requiresWork.Add(GrowthSector.Key);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the Crystal. 
        /// </summary>
        public override void CreateCrystal()
        {
            if (ErrorHandling())
                return;

            Vector3 Crystal_Rotation = new Vector3
            {
                x = UnityEngine.Random.Range(RandomRotation_Min.x, RandomRotation_Max.x),
                y = UnityEngine.Random.Range(RandomRotation_Min.y, RandomRotation_Max.y),
                z = UnityEngine.Random.Range(RandomRotation_Min.z, RandomRotation_Max.z)
            };

            Vector3 Crystal_Position = new Vector3(0, 0);


            if (OverridePosition)
            {
                // The override is one-shot; it is cleared here so the next call falls back to
                // NewPositioning.
                OverridePosition = false;
                Crystal_Position = customPosition;
            }
            else
            if (NewPositioning)
            {
                
                Crystal_Position = NewPositioning.CalculatePosition(this);
                // The positioning result is turned into local space by undoing only the rotation;
                // scale is undone only when NoScaleInfluence is set.
                Crystal_Position = Quaternion.Inverse(transform.rotation) * Crystal_Position;
                   
                if(NoScaleInfluence)
                    Crystal_Position.Scale(new Vector3(1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z));
            }
            // The position step may ask to skip this crystal; the flag is one-shot and cleared
            // before returning.
            if (SuspendCrystalGeneration)
            {
                SuspendCrystalGeneration = false;
                return;
            }

            if (HasOverrideRotation)
            {
                Crystal_Rotation += overriderot;
                HasOverrideRotation = false;
            }

            Vector3 Crystal_Scale = MathUtilities.RandomVector(NewCrystalScaleMin, NewCrystalScaleMax);

            Vector3Int hash = calculateHash(Crystal_Position);

            //initialize if required
            if (!ultracrystals.ContainsKey(hash))
            {
                ultracrystals[hash] = new List<Matrix4x4>();
                // The bank index is the region's insertion order (0, 1, 2, ...), read after the
                // add, so Count - 1 is the new entry; it indexes the NativeMeshCombiner pieces.
                bankIDs[hash] = ultracrystals.Count-1;
                isdirtyList[hash] = false;
            }
            else if(!isdirtyList.ContainsKey(hash))
                isdirtyList[hash] = false;

            Quaternion rot = Quaternion.identity;
            rot.eulerAngles = Crystal_Rotation;
            // Final scale = random vector × NewCrystalSize × curve value at a random 0..1 point,
            // so InitialSizeDistribution shapes the spread of starting sizes.
            Matrix4x4 crystalmat = Matrix4x4.TRS(Crystal_Position, rot, Crystal_Scale * NewCrystalSize * InitialSizeDistribution.Evaluate(Random.value));

            // Regions hold at most CrystalsPerPiece crystals; a crystal hashed into a full region
            // is dropped without counting.
            if (ultracrystals[hash].Count < CrystalsPerPiece)
            {
                ultracrystals[hash].Add(crystalmat);
                CrystalCount++;

                //add to the "dirty" list
                setregiondirty(hash);
            }
        }

        public override void UpdateFinalMesh()
        {
            DoUpdate();
        }

        public void CreateCrystalAtPos(Vector3 worldposition)
        {
            // Stored in local space, since calculateHash and the crystal matrices work in this
            // object's local space.
            customPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(worldposition);
            OverridePosition = true;
            CreateCrystal();
        }

        /// <summary>
        /// Destroys Crystals in a certain radius, and returns the matrices of the removed crystals.
        /// </summary>
        /// <param name="worldposition"></param>
        /// <param name="radius"></param>
        public List<Matrix4x4> DestroyCrystalAtPos(Vector3 worldposition, float radius)
        {
            customPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(worldposition);
            OverridePosition = true;
            return DestroyCrystals(radius);
        }

        /// <summary>
        /// Destroys Crystals within a certain radius
        /// </summary>
        /// <param name="radius"></param>
        public List<Matrix4x4> DestroyCrystals(float radius)
        {
            List<Matrix4x4> result = new List<Matrix4x4>(10);

            if (ErrorHandling())
                return result;

            //find local position
            Vector3 worldcenter = new Vector3(0, 0);

            // Consumes the one-shot override set by DestroyCrystalAtPos.
            if (OverridePosition)
            {
                OverridePosition = false;
                worldcenter = customPosition;
            }
            else
            if (NewPositioning)
            {
                worldcenter = NewPositioning.CalculatePosition(this);
                worldcenter = Quaternion.Inverse(transform.rotation) * worldcenter;
            }

            //find the region hashes
            float rad = radius;
            Vector3 min = worldcenter;
            min.x -= rad;
            min.y -= rad;
            min.z -= rad;
            Vector3 max = worldcenter;
            max.x += rad;
            max.y += rad;
            max.z += rad;

            // The cube around the sphere gives the range of region cells to scan; with SectorSize
            // 6, centre (5,0,0) and radius 2 the x cells run from 0 to 1.
            Vector3Int minHash = calculateHash(min);
            Vector3Int maxHash = calculateHash(max);

            //go through each region to see which ones are affected by the radius
            for (int x = minHash.x; x <= maxHash.x; x++)
            {
                for (int y = minHash.y; y <= maxHash.y; y++)
                {
                    for (int z = minHash.z; z <= maxHash.z; z++)
                    {
                        Vector3Int hash = new Vector3Int(x, y, z);
                        if (ultracrystals.ContainsKey(hash))
                        {
                            List<Matrix4x4> crystal_region = ultracrystals[hash];
                            bool isdirty = false;

                            //remove crystals within the region
                            for (int i = 0; i < crystal_region.Count; i++)
                            {
                                // Column 3 of a TRS matrix is its translation, the crystal's local
                                // position.
                                Vector3 check = crystal_region[i].GetColumn(3); //position vector3 of the matrix4x4
                                check -= worldcenter;

                                //if within radius, remove
                                if (check.sqrMagnitude < radius * radius)
                                {
                                    result.Add(crystal_region[i]);

                                    crystal_region.RemoveAt(i);
                                    // Steps back after RemoveAt so the element shifted into slot i
                                    // is checked too.
                                    i--;
                                    crystalinformation_dirty = true;
                                    isdirty = true;
                                    CrystalCount--;
                                }
                            }

                            if (isdirty)
                                setregiondirty(hash);
                        }
                    }
                }
            }
            return result;
        }
        

        /// <summary>
        /// Called by the Editor. Used to clean up the crystals.
        /// </summary>
        public override void Reset()
        {
            // Called for its side effects: it creates missing containers and finds the combiner,
            // so the result is ignored.
            ErrorHandling();

            IterationCount = 0;
            CrystalCount = 0;

            cleanupMesh();

            GetComponent<NativeMeshCombiner>().Reset();
        }

        /// <summary>
        /// Called by the Editor. Updates the halting problems and checks for common configuration errors
        /// </summary>
        /// <returns></returns>
        public override bool ErrorHandling()
        {
            // Besides validation this fills in null containers and components, so almost every
            // entry point calls it first.
            Errors = "";
            bool error = false;

            if (!nativeMeshCombiner)
            {
                nativeMeshCombiner = GetComponent<NativeMeshCombiner>();
                if (!nativeMeshCombiner)
                {
                    Errors += "- This component has no NativeMeshCombiner.\n";
                    error = true;
                }
            }

            if (crystalinformation == null)
            {
                crystalinformation = new List<Matrix4x4>();
            }

            if (isdirtyList == null)
            {
                isdirtyList = new DirtyDictionary();
            }

            if (bankIDs == null)
            {
                bankIDs = new BanksDictionary();
            }

            //only reload when dictionary is missing
            if (ultracrystals == null || ultracrystals.Count == 0)
            {
                if (crystalinformation.Count > 0)
                {
                    initdictionarys();
                    crystalinformation.Clear();
                }
            }

            if (Crystals == null)
            {
                Crystals = new List<CrystalInstance>();
            }

            if (NewPositioning == null)
            {
                NewPositioning = GetComponent<CrystalPosition>();
            }

            if (NewCrystalSize == 0)
            {
                Errors += "- Crystals with zero size are forbidden(Initial Size)\n";
                error = true;
            }
            if (MaxSize == 0)
            {
                Errors += "- Maxium Size is zero!\n";
                error = true;
            }

            if (NewCrystalScaleMin.x == 0 && NewCrystalScaleMax.x == 0)
            {
                Errors += "- The x scale of the crystals would be zero\n";
                error = true;
            }
            if (NewCrystalScaleMin.y == 0 && NewCrystalScaleMax.y == 0)
            {
                Errors += "- The y scale of the crystals would be zero\n";
                error = true;
            }
            if (NewCrystalScaleMin.z == 0 && NewCrystalScaleMax.z == 0)
            {
                Errors += "- The z scale of the crystals would be zero\n";
                error = true;
            }

            if (CrystalShape == null)
            {
                Errors += "- Cannot generate crystals if no Crystalshape is assigned. Please assign one\n";
                error = true;
            }

            return error;
        }

        public override bool CheckHints()
        {
            Hints = "";
            bool hasHints = false;

            if (!NewPositioning)
            {
                Hints += "- No CrystalPosition component found\n";
                Hints += "Crystals will always spawn in the center\n\n";
                hasHints = true;
            }
            if (CollisionLayer.value == 0)
            {
                Hints += "- Collision Layer is Nothing!\n";
                Hints += "No Crystals may spawn if Positioning requires solid world geometry!\n\n";
                hasHints = true;
            }
            
            return hasHints;
        }

        private void OnDestroy()
        {
            //Cleanup NativeArrays
            cleanupMesh();
        }

        protected override void cleanupMesh()
        {
            requiresWork = new List<Vector3Int>();
            Crystals = new List<CrystalInstance>();
            crystalinformation = new List<Matrix4x4>();
            ultracrystals = new CrystalDictionary();
            isdirtyList = new DirtyDictionary();
            bankIDs = new BanksDictionary();
            crystalcalculation.CleanUp(true);
        }

        private void Start()
        {
            if (ReloadOnStart)
                Rebuild();
        }


        public void DoUpdate()
        {
            Update();
        }

        /// <summary>
        /// Checks if the crystals require any work. If there is any work, the crystals are sent to the job scheduler for mesh calculation.
        /// </summary>
        private void Update()
        {
            if (ErrorHandling())
                return;

            // The shape buffers are rebuilt when missing or when CrystalShape's vertex count
            // changed.
            if(!crystalcalculation.mesh_verticeArray.IsCreated || crystalcalculation.mesh_verticeArray.Length != CrystalShape.vertexCount)
                crystalcalculation.SetMeshShape(CrystalShape);

            //these areas require a combiner-update
            for (int a = 0; a < requiresWork.Count; a++)
            {
                Vector3Int calculatingarea = requiresWork[a];

                //work starts here
                List<Matrix4x4> crystals = ultracrystals[calculatingarea];

                //Initialize Native Arrays that act as data source for the job
                crystalcalculation.Initialize(crystals.Count);
                NativeUtility.CopyFromFast(ref crystalcalculation.crystals, crystals);

                //Run Job. The job calculates the meshes of the crystals async. The job is only set up for each primitive, the mesh data is collected from our predefined crystalshape.
                JobHandle jobHandle = crystalcalculation.Schedule(crystals.Count, crystals.Count/SystemInfo.processorCount);
                // Completed straight away because the result arrays are read on the next line.
                jobHandle.Complete();

                //copy data from jobhandle to final mesh
                nativeMeshCombiner.CreateMeshFromNative(ref crystalcalculation.verticeArray, ref crystalcalculation.triangleArray, ref crystalcalculation.uvArray, ref crystalcalculation.tangentsArray, ref crystalcalculation.normalsArray, bankIDs[calculatingarea], false);
                // false keeps the shape data for the next region; true also releases it.
                crystalcalculation.CleanUp(false); //reset Job information

                //setup data for next round
                isdirtyList[calculatingarea] = false;

            }
            // Every queued region was rebuilt in the loop, so the queue is emptied at once.
            requiresWork.Clear();
        }

        /// <summary>
        /// Loads the crystal information from the "crystal information list", and calculates the region hashes.
        /// Overrides current crystals.
        /// </summary>
        private void initdictionarys()
        {
            // Clears the combiner first because bank indices are given out again from 0.
            nativeMeshCombiner.Reset();
            ultracrystals = new CrystalDictionary();
            isdirtyList = new DirtyDictionary();
            bankIDs = new BanksDictionary();
            requiresWork = new List<Vector3Int>();
            CrystalCount = 0;


            for (int a = 0; a < crystalinformation.Count; a++)
            {
                Vector3 pos = crystalinformation[a].GetColumn(3);
                Vector3Int hash = calculateHash(pos);

                //initialize if required
                if (!ultracrystals.ContainsKey(hash))
                {
                    ultracrystals[hash] = new List<Matrix4x4>();
                    bankIDs[hash] = ultracrystals.Count - 1;
                    isdirtyList[hash] = false;
                }

                if (ultracrystals[hash].Count < CrystalsPerPiece)
                {
                    ultracrystals[hash].Add(crystalinformation[a]);
                    CrystalCount++;

                    //add to the "dirty" list
                    setregiondirty(hash);
                }
            }
            crystalcalculation.CleanUp(true);
            DoUpdate();
        }

        /// <summary>
        /// signals each crystal region as dirty, which will cause a full rebuild.
        /// </summary>
        public void Rebuild()
        {
            if (ErrorHandling())
                return;

            // The combiner is cleared and every region queued, so each bank is rebuilt from its
            // crystals in DoUpdate.
            nativeMeshCombiner.Reset();
            CrystalCount = 0;
            foreach (var crystals in ultracrystals)
            {
                setregiondirty(crystals.Key);

                // CrystalCount is recounted from the regions, not kept.
                CrystalCount += ultracrystals[crystals.Key].Count;
            }

            DoUpdate();
        }

        /// <summary>
        /// Removes a certain region from the crystal generation
        /// </summary>
        /// <param name="hash"></param>
        public NativeMeshPiece ShatterCrystal(Vector3Int hash, Transform parent)
        {
            if (ErrorHandling())
                return null;

            // A region shattered again before its bank is rebuilt has no piece left to detach.
            if (ultracrystals.ContainsKey(hash) && nativeMeshCombiner.pieces[bankIDs[hash]])
            {
                //detach and disable previous collider, so it will not collide
                NativeMeshPiece unitymesh = nativeMeshCombiner.pieces[bankIDs[hash]];

                // The detached piece keeps its mesh under the new parent.
                unitymesh.transform.SetParent(parent); //now, rigidbody will be run by collision
                // The slot is set to null so the combiner no longer reaches this piece; the
                // region's bank index stays and points to the empty slot.
                nativeMeshCombiner.pieces[bankIDs[hash]] = null; //remove, so nothing will be scaled to 0

                // The region stays in the dictionary with no crystals, so its rebuild produces an
                // empty mesh.
                CrystalCount -= ultracrystals[hash].Count;
                ultracrystals[hash].Clear();
                setregiondirty(hash);

                return unitymesh;
            }
            return null;
        }

        /// <summary>
        /// Detaches the crystal regions within a certain radius and returns their mesh pieces.
        /// </summary>
        /// <param name="worldposition"></param>
        /// <param name="radius"></param>
        public List<NativeMeshPiece> ShatterCrystals(Vector3 worldposition, Transform parent, float radius)
        {
            List<NativeMeshPiece> result = new List<NativeMeshPiece>();

            if (ErrorHandling())
                return result;

            //find local position
            Vector3 worldcenter = transform.worldToLocalMatrix.MultiplyPoint3x4(worldposition);

            //find the region hashes
            float rad = radius;
            Vector3 min = worldcenter;
            min.x -= rad;
            min.y -= rad;
            min.z -= rad;
            Vector3 max = worldcenter;
            max.x += rad;
            max.y += rad;
            max.z += rad;

            Vector3Int minHash = calculateHash(min);
            Vector3Int maxHash = calculateHash(max);

            //go through each region to see which ones are affected by the radius
            for (int x = minHash.x; x <= maxHash.x; x++)
            {
                for (int y = minHash.y; y <= maxHash.y; y++)
                {
                    for (int z = minHash.z; z <= maxHash.z; z++)
                    {
                        Vector3Int hash = new Vector3Int(x, y, z);

                        NativeMeshPiece crystalpiece = ShatterCrystal(hash, parent);

                        //add to final results
                        if (crystalpiece)
                        {
                            result.Add(crystalpiece);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// build a single unity mesh of a list of crystal matrices. used to create combined meshes and fractured meshes.
        /// </summary>
        /// <param name="crystals"></param>
        /// <returns></returns>
        public Mesh BuildCrystalMesh(List<Matrix4x4> crystals)
        {
            if (ErrorHandling())
                return null;

            Mesh target = new Mesh();
            // 32-bit indices allow meshes above 65535 vertices when many crystals are combined.
            target.indexFormat = IndexFormat.UInt32;

                //Initialize Native Arrays that act as data source for the job
                crystalcalculation.Initialize(crystals.Count);
                NativeUtility.CopyFromFast(ref crystalcalculation.crystals, crystals);

                //Run Job. The job calculates the meshes of the crystals async. The job is only set up for each primitive, the mesh data is collected from our predefined crystalshape.
                JobHandle jobHandle = crystalcalculation.Schedule(crystals.Count, crystals.Count / SystemInfo.processorCount);
                jobHandle.Complete();

                //copy data from jobhandle to final mesh
                nativeMeshCombiner.CreateMeshOnly(ref crystalcalculation.verticeArray, ref crystalcalculation.triangleArray, ref crystalcalculation.uvArray, ref crystalcalculation.tangentsArray, ref crystalcalculation.normalsArray, ref target);
                
                crystalcalculation.CleanUp(false); //reset Job information

            return target;
        }

        /// <summary>
        /// adds a region to the dirty list, which will cause an update.
        /// </summary>
        /// <param name="hash"></param>
        private void setregiondirty(Vector3Int hash)
        {
            // The indexer throws if the hash was never added to isdirtyList, so callers only pass
            // known regions.
            if (!isdirtyList[hash])
            {
                isdirtyList[hash] = true;
                requiresWork.Add(hash);
            }
        }


        /// <summary>
        /// Returns the region hashed based on worldspace position
        /// </summary>
        /// <param name="worldposition"></param>
        public Vector3Int getRegionHash(Vector3 worldposition)
        {
            Vector3 localposition = transform.worldToLocalMatrix.MultiplyPoint3x4(worldposition);

            return calculateHash(localposition);
        }

        /// <summary>
        /// duplicate this component in case another object wants to hold an own copy.
        /// </summary>
        public override void OnDuplicate()
        {
            //all good. no need to duplicate.
        }

        /// <summary>
        /// returns the region hash based on local space
        /// </summary>
        /// <param name="localposition"></param>
        private Vector3Int calculateHash(Vector3 localposition)
        {
            Vector3Int hash = new Vector3Int()
            {
                x = Mathf.FloorToInt(localposition.x / SectorSize),
                y = Mathf.FloorToInt(localposition.y / SectorSize),
                z = Mathf.FloorToInt(localposition.z / SectorSize)
            };

            return hash;
        }
    }
}
