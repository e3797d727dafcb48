using Sollevik.Core.Math;
using Sollevik.Core.Structs;
using Sollevik.Core.Voxel;
using Sollevik.Metaball.Visualisation;
using Sollevik.Utility;
using Sollevik.VoxelSystem.Graphs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.Metaball
{
    /// <summary>
    /// Meta-Generator that places and manages MetaObjects in Space
    /// </summary>
    public class MetaballGenerator : MonoBehaviour
    {
        /// <summary>
        /// Used to mark scripts that are created and used by this system
        /// </summary>
        public const string Identifier = "MetaballGenerator";

        /// <summary>
        /// Maximum possible Chunks that can be created and added to the meta Ball world
        /// </summary>
        private const int MAX_EXTENSIONS = 8096;

        /// <summary>
        /// Camera used for calculating and culling
        /// </summary>
        public Camera ViewCulling;

        /// <summary>
        /// Chunk that serves as a template for all chunks
        /// </summary>
        public MetaGeneratorChunk ChunkTemplate;

        /// <summary>
        /// Amount of chunks currently created
        /// </summary>
        public int ExtensionCount = 0;

        /// <summary>
        /// Defines the Maximum Amount of Chunks a Container can be loaded with at once.
        /// Increase or Decrease it in correlation with your computers capabilities.
        /// </summary>
        public int LoadContainerWidth = 100;

        /// <summary>
        /// Amount of chunks that were hot this or last frame
        /// </summary>
        public int HotCount = 0;

        /// <summary>
        /// Min boundary of how much chunks can be created in the infinite world
        /// </summary>
        public Vector3Int BoundaryMin = new Vector3Int(-1, -1, -1);

        /// <summary>
        /// Max Boundary of how much chunks can be created in the infinite world
        /// </summary>
        public Vector3Int BoundaryMax = new Vector3Int(0, 0, 0);

        /// <summary>
        /// The container transform through which all MetaballVolumes should be managed.
        /// </summary>
        public Transform MetaObjectsRoot = null;

        /// <summary>
        /// Defines whether or not the generator will try to initialize itself automatically when addinging it to a scene
        /// you can turn this off if you want to manually initatiate it throug script
        /// </summary>
        public bool InitializeOnStart = false;

        /// <summary>
        /// Defines wtether or not the generator was initialized.
        /// No changes can be applied and the Generator remains uninitialized until that flag is set true.
        /// </summary>
        [NonSerialized]
        public bool Initialized = false;

        /// <summary>
        /// Defines if the generator can only generate between boundaries
        /// </summary>
        public bool ApplyLimit = false;

        /// <summary>
        /// Defines whether or not the order in witch meta balls are added to the field is updated and kept or not.
        /// This uses more memory when active since all balls need an index to keep track.
        /// </summary>
        public bool OrderMode = false;

        /// <summary>
        /// 
        /// Enables boundary drawing of each spawned chunk
        /// </summary>
        public bool ShowBoundaries = false;

        /// <summary>
        /// All hot chunks that need to be updated.
        /// </summary>
        private List<MetaGeneratorChunk> HotExtensions = null;

        /// <summary>
        /// List of all created Chunks
        /// </summary>
        private List<MetaGeneratorChunk> CreatedGenerators = null;

        private List<MetaGeneratorChunk> GeneratorsToActivate = null;

        /// <summary>
        /// The map containing all generators
        /// </summary>
        private MetaGeneratorChunk[] ChunkLayoutMap;

        /// <summary>
        /// Tracker for what chunks are hot
        /// </summary>
        private bool[] HotObjects;

        /// <summary>
        /// All meta Objects currently managed by this generator
        /// </summary>
        private List<MetaBall_GameObject> MetaObjects = null;

        /// <summary>
        /// List of MetaObjects that are disabled
        /// </summary>
        private List<MetaBall_GameObject> DisabledMetaObjects = null;

        /// <summary>
        /// If field isn't synced with MetaObject layout
        /// </summary>
        private bool LayoutDirty = false;

        /// <summary>
        /// If this generator's update loop holds ContainerStaticLibrary.AsyncLock
        /// </summary>
        private bool holdsAsyncLock = false;

        /// <summary>
        /// If the debug mode is turned on or off
        /// </summary>
        internal bool DebugMode = false;

        /// <summary>
        /// Shows if the Voxel Tree is currently active or idle
        /// </summary>
        public bool IsIdle
        {
            // Not idle while the layout still has to be rebuilt, or while any chunk that was made
            // hot has pending hull work.
            get
            {
                if (LayoutDirty)
                    return false;
                for (int i = 0; i < HotExtensions.Count; i++)
                {
                    if (!HotExtensions[i].IsIdle)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Transform that contains all Chunks as childs
        /// </summary>
        Transform chunkContainer;

        /// <summary>
        /// Update coroutine that updates the voxel tree. Attention! Running this can lead to lag.
        /// </summary>
        public IEnumerator UpdateVoxelTreeRoutine = null;

        private void OnDrawGizmos()
        {

            if (Initialized)
            {
                float UnitSize = ChunkTemplate.RootSize;
                float LODFactor = 1;
                if (ShowBoundaries == true)
                {
                    foreach (MetaGeneratorChunk mGenerator in CreatedGenerators)
                    {
                        Gizmos.color = Color.blue;
                        Gizmos.matrix = mGenerator.transform.localToWorldMatrix;
                        Gizmos.DrawWireCube(new Vector3(UnitSize, UnitSize, UnitSize) * LODFactor / 2, new Vector3(UnitSize, UnitSize, UnitSize) * LODFactor);
                    }
                }

            }
            // Update is called here so the coroutine keeps advancing in the editor, where gizmo
            // drawing runs even when no frames play.
            Update();
        }

        private void OnDrawGizmosSelected()
        {
            if (Initialized)
            {
                float UnitSize = ChunkTemplate.RootSize;
                float LODFactor = 1;
                if (ShowBoundaries == true)
                {
                    foreach (MetaGeneratorChunk mGenerator in CreatedGenerators)
                    {
                        Gizmos.color = Color.blue;
                        Gizmos.matrix = mGenerator.transform.localToWorldMatrix;
                        Gizmos.DrawWireCube(new Vector3(UnitSize, UnitSize, UnitSize) * LODFactor / 2, new Vector3(UnitSize, UnitSize, UnitSize) * LODFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the generator.
        /// </summary>
        public void _Generate()
        {
            //Reset Extensions
            ChunkTemplate.CleanUp();
            ChunkTemplate.Generator = this;
            ChunkTemplate.transform.localPosition = new Vector3(0, 0, 0);
            ChunkTemplate.Offset = new Vector3();

            if (!chunkContainer)
            {
                GameObject CC = new GameObject("__CHUNKROOT");
                chunkContainer = CC.transform;
                CC.AddComponent<MetaGenerator_ChunkRoot>();
                chunkContainer.SetParent(transform);
                chunkContainer.localPosition = Vector3.zero;
                chunkContainer.localRotation = Quaternion.identity;
                chunkContainer.localScale = Vector3.one;

                // The chunk root is never saved, so chunks are rebuilt on every initialization
                // rather than loaded from the scene.
                CC.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            }
            // Both maps hold LoadContainerWidth cubed slots; the default width of 100 gives
            // 1,000,000 entries. Chunk coordinates wrap into this range through GetIndex.
            ChunkLayoutMap = new MetaGeneratorChunk[LoadContainerWidth * LoadContainerWidth * LoadContainerWidth];
            HotObjects = new bool[LoadContainerWidth * LoadContainerWidth * LoadContainerWidth];
            MetaObjects = new List<MetaBall_GameObject>();
            HotExtensions = new List<MetaGeneratorChunk>();
            CreatedGenerators = new List<MetaGeneratorChunk>();
            DisabledMetaObjects = new List<MetaBall_GameObject>();
            GeneratorsToActivate = new List<MetaGeneratorChunk>();

            ExtensionCount = 0;
            // Initialized has to be true before the coroutine is created, because processUpdate
            // loops only while it is set.
            Initialized = true;

            UpdateVoxelTreeRoutine = processUpdate();

            MetaObjects.Clear();
            MetaObjects.AddRange(MetaObjectsRoot.GetComponentsInChildren<MetaBall_GameObject>(true));

            // Each object gets its generator before UpdateChanges, which reads it. Forcing the
            // update places every enabled object even when its checksum is unchanged.
            for (int i = 0; i < MetaObjects.Count; i++)
            {
                MetaObjects[i].generator = this;
                if (!MetaObjects[i].Disabled)
                    MetaObjects[i].UpdateChanges(true);
            }
        }

        /// <summary>
        /// Returns Chunk at given world position
        /// </summary>
        public MetaGeneratorChunk WorldPositionToGenerator(Vector3 worldPosition)
        {
            // Chunk coordinates are measured in the generator's local space, so moving the
            // generator moves the whole grid.
            worldPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(worldPosition);
            float UnitSize = ChunkTemplate.RootSize;
            Vector3 chunkPos = new Vector3(worldPosition.x / UnitSize, worldPosition.y / UnitSize, worldPosition.z / UnitSize);

            // FloorToInt is used so negative positions land in the correct cell. For example, -0.5
            // / 1 gives -1, not 0.
            int X = Mathf.FloorToInt(chunkPos.x);
            int Y = Mathf.FloorToInt(chunkPos.y);
            int Z = Mathf.FloorToInt(chunkPos.z);

            int Index = GetIndex(X, Y, Z);
            MetaGeneratorChunk generator = ChunkLayoutMap[Index];

            // A missing chunk is created on demand. CreateExtender returns null outside the
            // boundaries, so the slot stays empty and the call is retried the next time this cell
            // is looked up.
            if (generator == null)
            {
                generator = CreateExtender(X, Y, Z);
                ChunkLayoutMap[Index] = generator;
            }
            if (generator == null)
            {
                return null;
            }
            // HotObjects stops the same chunk from being added to HotExtensions twice within one
            // update pass.
            if (HotObjects[Index] == false)
            {
                // CurrentHash stores the wrapped index so that processUpdate can later clear
                // exactly this flag.
                generator.CurrentHash = Index;
                HotExtensions.Add(generator);
                HotObjects[Index] = true;
            }
            return generator;
        }

        /// <summary>
        /// Retunrs list of chunks at given world position
        /// </summary>
        public void WorldPositionToGenerators(Vector3 worldPosition, Vector3 Extends_Min, Vector3 Extends_Max, List<MetaGeneratorChunk> generatorList)
        {
            worldPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(worldPosition);
            float UnitSize = ChunkTemplate.RootSize;

            // The box spans from position minus Extends_Min to position plus Extends_Max. For
            // example, position 1.5 with extents 1 and chunk size 1 covers cells 0 through 2.
            Vector3 gen_Pos_Min = (worldPosition - Extends_Min) / UnitSize;
            Vector3 gen_Pos_Max = (worldPosition + Extends_Max) / UnitSize;

            Vector3Int gen_Min = new Vector3Int(Mathf.FloorToInt(gen_Pos_Min.x), Mathf.FloorToInt(gen_Pos_Min.y), Mathf.FloorToInt(gen_Pos_Min.z));
            Vector3Int gen_Max = new Vector3Int(Mathf.FloorToInt(gen_Pos_Max.x), Mathf.FloorToInt(gen_Pos_Max.y), Mathf.FloorToInt(gen_Pos_Max.z));

            // The caller's list is cleared first, so it ends up holding only the chunks covered by
            // this box.
            generatorList.Clear();
            for (int x = gen_Min.x; x <= gen_Max.x; x++)
            {
                for (int y = gen_Min.y; y <= gen_Max.y; y++)
                {
                    for (int z = gen_Min.z; z <= gen_Max.z; z++)
                    {
                        int Index = GetIndex(x, y, z);
                        MetaGeneratorChunk generator = ChunkLayoutMap[Index];
                        if (generator == null)
                        {
                            generator = CreateExtender(x, y, z);
                            ChunkLayoutMap[Index] = generator;
                        }
                        if (generator != null)
                        {
                            generatorList.Add(generator);
                            if (HotObjects[Index] == false)
                            {
                                generator.CurrentHash = Index;
                                HotExtensions.Add(generator);
                                HotObjects[Index] = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Chunk at given relative chunk position
        /// </summary>
        public MetaGeneratorChunk CreateExtender(int x, int y, int z)
        {
            // Chunks are refused outside BoundaryMin and BoundaryMax, inclusive on both ends. With
            // the defaults, only the cells from -1 to 0 on each axis are allowed.
            if (x < BoundaryMin.x || x > BoundaryMax.x)
                return null;
            if (y < BoundaryMin.y || y > BoundaryMax.y)
                return null;
            if (z < BoundaryMin.z || z > BoundaryMax.z)
                return null;

            var NewWorld = Instantiate(ChunkTemplate, chunkContainer);
            // The local position and the Offset both equal the grid cell multiplied by RootSize.
            // The chunk's field is sampled in generator space, so the two values must stay the
            // same.
            NewWorld.transform.localPosition = new Vector3(x, y, z) * ChunkTemplate.RootSize;
            NewWorld.IsExtension = true;
            NewWorld.transform.name = "__EXTENSION_" + x + "_" + y + "_" + z;

            NewWorld.Offset = new Vector3(x, y, z) * ChunkTemplate.RootSize;

            // DontSave keeps runtime-created chunks out of the scene file.
            NewWorld.gameObject.hideFlags = HideFlags.DontSave;

            // These flags are copied before Initialize so the chunk is set up with the generator's
            // settings.
            NewWorld.ApplyLimit = ApplyLimit;
            NewWorld.OrderMode = OrderMode;
            NewWorld.Initialize();

            if (x == 0 && y == 0 && z == 0)
            {
                // The chunk at the origin cell is the only one that gets its LOD lowered by one.
                NewWorld.LOD--;
            }
            CreatedGenerators.Add(NewWorld);

            ExtensionCount++;
            return NewWorld;
        }

        public void CleanUp()
        {
            if (chunkContainer)
            {
                // Every chunk, active or inactive, is cleaned up before it is destroyed.
                // DestroyImmediate is used because this also runs in the editor.
                MetaGeneratorChunk[] chunks = chunkContainer.GetComponentsInChildren<MetaGeneratorChunk>(true);
                for (int i = 0; i < chunks.Length; i++)
                {
                    chunks[i].CleanUp();
                    DestroyImmediate(chunks[i].gameObject);
                }
            }

            MetaBall_GameObject[] metaBalls = GetComponentsInChildren<MetaBall_GameObject>(true);
            for (int i = 0; i < metaBalls.Length; i++)
            {
                metaBalls[i].CleanUp();
            }

            if (chunkContainer)
                DestroyImmediate(chunkContainer.gameObject);
            // Clearing Initialized makes the running processUpdate loop exit at its next check. A loop
            // stopped while a hull calculation holds the shared lock is never stepped again, so the
            // lock is let go here for the other generators' loops.
            Initialized = false;
            if (holdsAsyncLock)
                ContainerStaticLibrary.AsyncLock = holdsAsyncLock = false;
        }

        /// <summary>
        /// Calculates MetaObject Pos relative to Container
        /// </summary>
        internal Vector3 GetMetaPosition(MetaBall_GameObject metaBall_GameObject)
        {
            // Calculate relative position
            Transform relativeTo = transform;
            Transform target = metaBall_GameObject.transform;
            var output = target.localPosition;
            target = target.parent;

            // The walk multiplies local TRS matrices up to this generator, giving the position in
            // generator space. If the object is not under the generator, it runs up to the scene
            // root and gives the world position instead.
            while (target != null)
            {
                // Traverse back to find source
                if (target == relativeTo)
                    break;

                var targetMatrix = Matrix4x4.TRS(target.localPosition, target.localRotation, target.localScale);
                output = targetMatrix.MultiplyPoint3x4(output);

                target = target.parent;
            }
            return output;
        }

        /// <summary>
        /// Calculates MetaObject Rotation relative to Container
        /// </summary>
        internal Quaternion GetMetaRotation(MetaBall_GameObject metaBall_GameObject)
        {
            // Calculate relative rotation
            Transform relativeTo = transform;
            Transform target = metaBall_GameObject.transform;
            var output = target.localRotation;
            target = target.parent;

            while (target != null)
            {
                // Traverse back to find source
                if (target == relativeTo)
                    break;

                // Rotations are composed parent-first up to the generator.
                output = target.localRotation * output;

                target = target.parent;
            }
            // The inverse is returned so that shapes can rotate sample offsets into their own
            // local frame.
            return Quaternion.Inverse(output);
        }

        /// <summary>
        /// Mono Starter function
        /// </summary>
        private void Start()
        {
            if (InitializeOnStart)
                _Generate();
        }

        /// <summary>
        /// Mono update function
        /// </summary>
        public void Update()
        {
            // The update loop is stepped by hand once per call, and not started with
            // StartCoroutine, so it also advances in edit mode.
            if (Initialized)
                UpdateVoxelTreeRoutine.MoveNext();
        }

        /// <summary>
        /// Destroy event
        /// </summary>
        private void OnDestroy()
        {
            CleanUp();
        }

        /// <summary>
        /// called to refresh the whole chunk layout
        /// </summary>
        public void CreateMetaLayout()
        {
            // Removing disabled objects from the field is deferred to here, so their chunks are
            // refreshed inside the update pass.
            if (LayoutDirty)
            {
                MetaObjects.Clear();
                MetaObjects.AddRange(MetaObjectsRoot.GetComponentsInChildren<MetaBall_GameObject>(true));
                for (int i = 0; i < DisabledMetaObjects.Count; i++)
                    DisabledMetaObjects[i].RemoveFromField();
                DisabledMetaObjects.Clear();
                LayoutDirty = false;
            }

            // HotExtensions is rebuilt from the chunks queued by MakeChunkHot. Chunks made hot since
            // the last pass, or still waiting to be re-meshed, are kept.
            if (GeneratorsToActivate.Count > 0)
            {
                HotExtensions.RemoveAll(chunk => !HotObjects[chunk.CurrentHash] && !chunk.IsDirty);
                for (int i = 0; i < GeneratorsToActivate.Count; i++)
                {
                    int HashIndex = GeneratorsToActivate[i].CurrentHash;
                    if (HotObjects[HashIndex] == false)
                    {
                        HotExtensions.Add(GeneratorsToActivate[i]);
                        HotObjects[HashIndex] = true;
                    }
                }
                GeneratorsToActivate.Clear();
            }

            // Disabled objects stay out of the field until they are enabled again, even when they change.
            for (int i = 0; i < MetaObjects.Count; i++)
            {
                if (!MetaObjects[i].Disabled)
                    MetaObjects[i].UpdateChanges();
            }
        }

        /// <summary>
        /// Called to refresh all loaded chunks
        /// </summary>
        public void RefreshData()
        {
            // Every chunk's data is cleared, then each object's cached chunk list is reset and
            // re-placed with a forced update. Disabled objects stay out of the field.
            if (Initialized == false)
                return;
            foreach (var item in chunkContainer.GetComponentsInChildren<MetaGeneratorChunk>(true))
            {
                item.ClearData();
                item.SetVisualsDirty();
                MakeChunkHot(item);
            }

            MetaObjects.Clear();
            MetaObjects.AddRange(MetaObjectsRoot.GetComponentsInChildren<MetaBall_GameObject>(true));
            for (int i = 0; i < MetaObjects.Count; i++)
                MetaObjects[i].CleanUp();

            for (int i = 0; i < MetaObjects.Count; i++)
            {
                if (!MetaObjects[i].Disabled)
                    MetaObjects[i].UpdateChanges(true);
            }
        }

        /// <summary>
        /// Actual Terrainloop
        /// </summary>
        public IEnumerator processUpdate()
        {
            while (Initialized)
            {
                CreateMetaLayout();

                // A single coroutine handles layout, dirty-hull checks, and hull calculation for
                // every hot chunk.
                for (int i = 0; i < HotExtensions.Count; i++)
                {
                    HotExtensions[i].CheckDirtyHulls();
                }
                bool isFinished = false;

                while (isFinished == false && Initialized)
                {
                    isFinished = true;
                    for (int i = 0; i < HotExtensions.Count; i++)
                    {
                        // ContainerStaticLibrary.AsyncLock is shared static state. The loop waits
                        // until no one else holds it, then holds it while one chunk's hulls are
                        // calculated.
                        while (ContainerStaticLibrary.AsyncLock == true && Initialized)
                        {
                            yield return new YieldInstruction();
                        }
                        MetaGeneratorChunk chunk = HotExtensions[i];
                        ContainerStaticLibrary.AsyncLock = holdsAsyncLock = true;
                        for (int j = 0; j < chunk.hullGenerators.Length; j++)
                        {
                            BasicNativeVisualHull hull = chunk.hullGenerators[j];
                            IEnumerator wait = hull.CalculateHullAsync();
                            // The hull coroutine is stepped here. A null Current value means the
                            // hull is done; any other value yields one frame.
                            while (true)
                            {
                                wait.MoveNext();
                                if (wait.Current == null)
                                    break;
                                yield return new YieldInstruction();
                            }
                        }
                        ContainerStaticLibrary.AsyncLock = holdsAsyncLock = false;
                        // The pass repeats until every hot chunk reports idle.
                        if (HotExtensions[i].IsIdle == false)
                            isFinished = false;
                    }
                    yield return null;
                }

                // Hot flags are cleared only after all chunks have finished, so the next pass can
                // mark them again.
                for (int j = 0; j < HotExtensions.Count; j++)
                {
                    HotObjects[HotExtensions[j].CurrentHash] = false;
                }

                HotCount = HotExtensions.Count;

                yield return null;
            }
        }

        /// <summary>
        /// Checks if the position is inside the cameras frustum
        /// </summary>
        public bool IsInsideCameraFrustum(Vector3 worldPosition)
        {
            Vector3 viewportPosition = ViewCulling.WorldToViewportPoint(worldPosition);
            // A point counts as visible when it falls within viewport 0..1 on x and y and lies in
            // front of the camera, meaning z is greater than 0. The far plane is not checked.
            if (viewportPosition.x >= 0 && viewportPosition.x <= 1.0f &&
                viewportPosition.y >= 0 && viewportPosition.y <= 1.0f &&
                viewportPosition.z > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns hash Index at given position
        /// </summary>
        public int GetIndex(int X, int Y, int Z)
        {
            // This is a positive modulo, so negative cells wrap around. With width 100, -1 becomes
            // 99. Cells that are exactly one width apart share a slot.
            X = (X % LoadContainerWidth + LoadContainerWidth) % LoadContainerWidth;
            Y = (Y % LoadContainerWidth + LoadContainerWidth) % LoadContainerWidth;
            Z = (Z % LoadContainerWidth + LoadContainerWidth) % LoadContainerWidth;

            return MathUtilities.Convert3DTo1D(X, Y, Z, LoadContainerWidth, LoadContainerWidth, LoadContainerWidth);
        }

        /// <summary>
        /// Returns Chunk at given loaded coordinates, modulated with the width of loaded grid.
        /// </summary>
        public MetaGeneratorChunk GetChunk(int X, int Y, int Z)
        {
            int Index = GetIndex(X, Y, Z);
            return ChunkLayoutMap[Index];
        }

        /// <summary>
        /// Disables given meta ball in field
        /// </summary>
        public void DisableMetaObject(MetaBall_GameObject metaobject)
        {
            if (Initialized)
            {
                LayoutDirty = true;
                DisabledMetaObjects.Add(metaobject);
            }
        }

        /// <summary>
        /// Makes given chunk hot. Used by off hull chunks
        /// </summary>
        public void MakeChunkHot(MetaGeneratorChunk chunk)
        {
            // The chunk is only queued here; it becomes hot at the start of the next
            // CreateMetaLayout.
            GeneratorsToActivate.Add(chunk);
        }

        /// <summary>
        /// Enables given meta ball in field
        /// </summary>
        public void EnableMetaObject(MetaBall_GameObject metaobject)
        {
            // Re-enabling only flags the layout, and only for objects that sit under a generator.
            if (metaobject.GetComponentInParent<MetaballGenerator>())
            {
                LayoutDirty = true;
            }
        }

        /// <summary>
        /// Extracts the combined mesh of requested hull
        /// </summary>
        /// <param name="HullIndex">The index targeting the combined chunk container</param>
        /// <param name="centerPivot">A flag checking if the resulting pivot should be centered. If this is off the pivot will be equivalent to the generator.</param>
        /// <returns></returns>
        public Mesh ExtractHull(int HullIndex, bool centerPivot = false)
        {
            Mesh combinedMesh = new Mesh();
            // A 32-bit index buffer lets the combined mesh go past 65,535 vertices.
            combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            List<MeshFilter> Filters = new List<MeshFilter>();
            for (int i = 0; i < CreatedGenerators.Count; i++)
            {
                // HullIndex must be valid for every created chunk's hullGenerators array.
                BasicNativeVisualHull hull = CreatedGenerators[i].hullGenerators[HullIndex];
                Filters.AddRange(hull.GetComponentsInChildren<MeshFilter>(true));
            }
            CombineInstance[] combine = new CombineInstance[Filters.Count];
            for (int i = 0; i < Filters.Count; i++)
            {
                combine[i].mesh = Filters[i].sharedMesh;
                // Each filter's mesh is brought into the generator's space, so the pivot is the generator.
                combine[i].transform = transform.worldToLocalMatrix * Filters[i].transform.localToWorldMatrix;
            }
            combinedMesh.CombineMeshes(combine);
            // Centering subtracts the average of all vertices. An empty mesh is skipped, which
            // avoids dividing by zero.
            if (centerPivot)
                if (combinedMesh.vertexCount > 0)
                {
                    Vector3 centerPivotVal = new Vector3(0, 0, 0);
                    var vertices = combinedMesh.vertices;
                    for (int i = 0; i < combinedMesh.vertexCount; i++)
                    {
                        centerPivotVal += vertices[i];
                    }

                    centerPivotVal /= combinedMesh.vertexCount;
                    for (int i = 0; i < combinedMesh.vertexCount; i++)
                    {
                        vertices[i] -= centerPivotVal;
                    }
                    combinedMesh.vertices = vertices;
                }

            combinedMesh.RecalculateBounds();
            combinedMesh.Optimize();
            combinedMesh.OptimizeIndexBuffers();
            combinedMesh.OptimizeReorderVertexBuffer();

            return combinedMesh;
        }
    }
}
