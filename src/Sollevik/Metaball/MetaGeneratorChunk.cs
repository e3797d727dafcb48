/*
 * Holds one chunk's voxel data, with one NativeVoxelTree per entry of a fourth dimension, and
 * drives the visual hull components found among its children. Initialize must run first: it builds
 * the per-dimension trees and the queues of freed object IDs, then marks the whole cube from the
 * origin to RootSize dirty on every hull. UpdateMetaObject and RemoveMetaObject edit a tree and
 * only set a dirty flag. CheckDirtyHulls, called repeatedly, turns that flag into a full-region
 * refresh once every hull is idle. CleanUp releases hulls and trees, and runs again on destroy and
 * when a copy is detected in the editor.
 */
using Sollevik.Core;
using Sollevik.Metaball.Utilities;
using Sollevik.Metaball.Internal;
using Sollevik.Metaball.Visualisation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Sollevik.Metaball
{
    public class MetaGenerator_ChunkRoot : MonoBehaviour
    {

    }

    public class MetaGeneratorChunk : MonoBehaviour
    {
        public const int SAFETYLIMIT = 5000000;

        /// <summary>
        /// Initial value for each dimension's tree, matched by index; dimensions past the end of
        /// this array start at 0.
        /// </summary>
        public float[] InitialValues = new float[0];
        public MetaballGenerator Generator;
        public int CurrentHash = 0;

        [HideInInspector]
        public BasicNativeVisualHull[] hullGenerators;


        public NativeVoxelTree[] Data;
        public int FourthDimensionLength;

        private bool visualisationDirty = false;

        public bool IsDirty { get { return visualisationDirty; } }
        public bool IsInitialized { get; private set; } = false;
        /// <summary>
        /// True when every hull reports idle, and also when there are no hulls at all; it is the
        /// same check as AreVisualsIdle.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                for (int i = 0; i < hullGenerators.Length; i++)
                {
                    if (!hullGenerators[i].IsIdle)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Vector3 Offset
        {
            get;
            internal set;
        }

        public float RootSize;

        public int LOD = 0;
        public int CurrentLOD = 0;

        [HideInInspector]
        public int instanceID;
        [HideInInspector]
        public bool IsExtension;

        /// <summary>
        /// Freed object IDs, indexed as [dimension][(int)MetaType]; UpdateMetaObject hands these
        /// out again before asking a tree for a new ID.
        /// </summary>
        Queue<int>[][] removedmetaobjects;

        internal bool DebugMode = false;
        internal bool OrderMode = false;

        public bool ApplyLimit
        {
            get;
            internal set;
        }

        public bool HullsDirty
        {
            get;
            internal set;
        }


        /// <summary>
        /// Works in edit mode only. It refreshes the hull list and, if the generator asks for it,
        /// draws the chunk's cube in local space; centring the box at RootSize/2 puts one corner at
        /// the transform's origin, so a RootSize of 8 spans 0 to 8 on each axis.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (Application.isPlaying)
                return;
            if (IsExtension)
                return;

            hullGenerators = GetComponentsInChildren<BasicNativeVisualHull>();

            if (Generator.ShowBoundaries)
            {
                Gizmos.color = Color.blue;
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireCube(new Vector3(RootSize, RootSize, RootSize) / 2f, new Vector3(RootSize, RootSize, RootSize));
            }
        }

        public void Initialize()
        {
            // A length of 0 or less becomes 1, so there is always at least one tree and one row of
            // queues.
            FourthDimensionLength = Mathf.Max(1, FourthDimensionLength);

            removedmetaobjects = new Queue<int>[FourthDimensionLength][];
            for (int i = 0; i < removedmetaobjects.Length; i++)
            {
                removedmetaobjects[i] = new Queue<int>[(int)MetaType.COUNT];
                for (int j = 0; j < removedmetaobjects[i].Length; j++)
                {
                    removedmetaobjects[i][j] = new Queue<int>();
                }
            }

            hullGenerators = GetComponentsInChildren<BasicNativeVisualHull>();

            // Releases the trees and hull state left by any earlier Initialize before the arrays
            // below are replaced; it also clears IsInitialized, which is why the flag is set only
            // after this call.
            CleanUp();

            IsInitialized = true;

            Data = new NativeVoxelTree[FourthDimensionLength];

            for (int i = 0; i < Data.Length; i++)
            {
                Data[i].Initialize();
                if (i < InitialValues.Length)
                {
                    Data[i].InitialValue = InitialValues[i];
                }
                else
                {
                    Data[i].InitialValue = 0;
                }
                Data[i].RootSize = RootSize;


                Data[i].ApplyLimit = ApplyLimit;

                Data[i].OrderMode = OrderMode;
            }

            VoxelRegion Region = new VoxelRegion();
            Region.RegionMax = Vector3.one * RootSize;

            for (int i = 0; i<hullGenerators.Length; i++)
            {
                hullGenerators[i].engine = this;
                hullGenerators[i].InitVisualHull();

                // Each hull is told that the full cube, from the origin to RootSize, needs
                // rebuilding.
                hullGenerators[i].SetRegionsDirty(Region);
            }
            SetVisualsDirty();
        }

        public void SetVisualsDirty()
        {
            visualisationDirty = true;
        }

        /// <summary>
        /// Meant to be polled. A change of LOD sets the dirty flag, and while any hull is busy the
        /// flag simply stays set, so the refresh happens on a later call.
        /// </summary>
        public void CheckDirtyHulls()
        {
            if (LOD != CurrentLOD)
            {
                visualisationDirty = true;
                CurrentLOD = LOD;
            }


            if (visualisationDirty && AreVisualsIdle())
            {
                VoxelRegion Region = new VoxelRegion();
                Region.RegionMax = Vector3.one * RootSize;


                for (int i = 0; i < hullGenerators.Length; i++)
                {
                    hullGenerators[i].SetRegionsDirty(Region);
                }

                visualisationDirty = false;
            }

        }



        /// <summary>
        /// Adds metaballs to this metagenerator grid. This function may be quite expensive in time. It will check whether they are already included in which case it just assigns a new value.
        /// </summary>
        public int UpdateMetaObject(MetaBall_GameObject metaball, int ObjectID, int Dimension)
        {
            // Returns -1 when the chunk is uninitialised, when the dimension is outside Data, or
            // for the COUNT and Disabled types; otherwise it returns the ID the caller should keep
            // and pass back on later updates.
            if (!IsInitialized)
                return -1;

            if (Dimension >= Data.Length || Dimension < 0)
                return -1;

            if (metaball.MetaObjectType == MetaType.COUNT || metaball.MetaObjectType == MetaType.Disabled)
                return -1;

            // A negative ID means the metaball is not yet registered. A freed ID of the same
            // dimension and type is reused first; otherwise the tree inserts the metaball and
            // yields a new ID.
            if (ObjectID < 0)
            {
                Queue<int> removedObjectList = removedmetaobjects[Dimension][(int)metaball.MetaObjectType];
                if (removedObjectList.Count > 0)
                {
                    ObjectID = removedObjectList.Dequeue();
                }
                else
                {
                    ObjectID = Data[Dimension].InsertMetaball(metaball);
                }
            }


            Data[Dimension].UpdateMetaball(metaball, ObjectID);

            SetVisualsDirty();
            return ObjectID;
        }


        /// <summary>
        /// Removes metaballs from the grid. This function may be quite expensive in time.
        /// </summary>
        public int RemoveMetaObject(MetaBall_GameObject metaball, int ObjectID, int Dimension)
        {
            if (!IsInitialized)
                return -1;

            if (Dimension >= Data.Length || Dimension < 0)
                return -1;


            // Nothing is registered under a negative ID, so there is nothing to remove.
            if (ObjectID < 0)
                return -1;

            Data[Dimension].RemoveMetaball(metaball, ObjectID);

            // The freed ID is queued under the metaball's CurrentObjectType, which is the key
            // UpdateMetaObject reads when it reuses IDs for that type.
            removedmetaobjects[Dimension][(int)metaball.CurrentObjectType].Enqueue(ObjectID);

            SetVisualsDirty();


            // Every path returns -1, so a caller can assign the result straight to its stored ID
            // to mark the metaball as unregistered.
            return -1;
        }

        public bool AreVisualsIdle()
        {
            for (int i = 0; i < hullGenerators.Length; i++)
            {
                if (!hullGenerators[i].IsIdle)
                {
                    return false;
                }
            }
            return true;
        }

        public void CleanUp()
        {
            for (int i = 0; i < hullGenerators.Length; i++)
            {
                // Unity's object truth test skips entries that are null or already destroyed.
                if (hullGenerators[i])
                {
                    hullGenerators[i].CleanUp();
                    hullGenerators[i].CleanVisualisation();

                }
            }

            IsInitialized = false;

            // Data is null until the first Initialize, because Initialize calls CleanUp before the
            // trees exist.
            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    Data[i].CleanUp();
                }
            }
        }

        


        private void OnDestroy()
        {
            CleanUp();
        }

        /// <summary>
        /// In edit mode a copied GameObject gets an instance ID that differs from the stored one.
        /// The copy then resets its hulls, records its own ID and drops its state through CleanUp,
        /// which leaves it uninitialised.
        /// </summary>
        public void OnDuplicate()
        {
            if (Application.isPlaying == false && instanceID != gameObject.GetInstanceID())
            {
                for (int i = 0; i < hullGenerators.Length; i++)
                {
                    hullGenerators[i].OnDuplicate();
                }
                instanceID = gameObject.GetInstanceID();
                CleanUp();
            }
        }


        /// <summary>
        /// Bakes every child MeshFilter of a hull into one new mesh in the hull's local space;
        /// UInt32 indices allow more than 65535 vertices.
        /// </summary>
        public static Mesh ExtractHull(BasicNativeVisualHull hullgenerator, bool centerPivot = false)
        {
            Mesh mesh = new Mesh();
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

            MeshFilter[] meshes = hullgenerator.GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[meshes.Length];

            for (int i = 0; i < meshes.Length; i++)
            {
                combine[i].mesh = meshes[i].sharedMesh;
                // Multiplying world-to-hull by child-to-world maps each child mesh into the hull's
                // local frame.
                combine[i].transform = hullgenerator.transform.worldToLocalMatrix * meshes[i].transform.localToWorldMatrix;
            }

            // Merges all submeshes into one; each one is placed by its own transform in the hull's
            // space.
            mesh.CombineMeshes(combine, true, true);

            // Optional recentring subtracts the mean vertex: vertices at (0,0,0) and (2,0,0)
            // average to (1,0,0) and become (-1,0,0) and (1,0,0). The count check avoids dividing
            // by zero for an empty mesh.
            if (centerPivot && mesh.vertexCount > 0)
            {
                Vector3 center = new Vector3();

                Vector3[] vertices = mesh.vertices;

                for (int i = 0; i < mesh.vertexCount; i++)
                {
                    center += vertices[i];
                }
                center /= mesh.vertexCount;

                for (int i = 0; i < mesh.vertexCount; i++)
                {
                    vertices[i] -= center;
                }
                mesh.vertices = vertices;
            }

            // Recalculates the bounds so they follow any moved vertices.
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Empties every tree and forgets all freed IDs. The queues are created only in Initialize,
        /// so Initialize must have run before this is called.
        /// </summary>
        internal void ClearData()
        {
            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    Data[i].ClearData();
                }
            }

            for (int i = 0; i < removedmetaobjects.Length; i++)
            {
                for (int j = 0; j < removedmetaobjects[i].Length; j++)
                {
                    removedmetaobjects[i][j].Clear();
                }
            }

        }
    }
}
