using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// A hull that splits its chunk into Cell_Subdivision cubed cells, each meshed into its own VoxelPiece. Dirty
    /// cells wait in a queue; each CalculateHullAsync runs one step of the subclass's calculation, which takes up
    /// to NumCores cells from the queue. A cell's index is x + y*S + z*S*S with S = Cell_Subdivision.
    /// </summary>
    public abstract class UniformGridVisualHull_SingleStep_Async : BasicNativeVisualHull
    {
        /// <summary>
        /// Cells calculated side by side in one step.
        /// </summary>
        public int NumCores = 4;
        /// <summary>
        /// Voxels along each edge of a cell.
        /// </summary>
        public int width = 16;
        /// <summary>
        /// Cells along each edge of the chunk.
        /// </summary>
        public int Cell_Subdivision = 2;
        public int Shrink = 0;
        /// <summary>
        /// Frames a step may wait for its jobs before it completes them on the main thread.
        /// </summary>
        public int frameBudgetPerCell = 4;

        /// <summary>
        /// When set, collision is only switched for chunks whose LOD is below FarDistance.
        /// </summary>
        public bool NoDistanceCollision = false;
        public bool NoCollision = false;
        public float FarDistance = 2;

        public List<BasicSurfaceModifier> DetailGenerator = new List<BasicSurfaceModifier>();

        /// <summary>
        /// Per cell: waiting to be calculated.
        /// </summary>
        protected bool[] CellQueued;
        protected VoxelPiece[] VoxelMeshes;

        Queue<int> workerQueue;
        float checksum;

        public override bool IsIdle { get { return workerQueue == null || workerQueue.Count == 0; } }

        public override void InitVisualHull()
        {
            Initialize();
        }

        /// <summary>
        /// Makes one piece per cell and then the calculators.
        /// </summary>
        protected virtual void Initialize()
        {
            CleanVisualisation();
            int cells = Cell_Subdivision * Cell_Subdivision * Cell_Subdivision;
            CellQueued = new bool[cells];
            VoxelMeshes = new VoxelPiece[cells];
            for (int i = 0; i < cells; i++)
                VoxelMeshes[i] = VoxelPiece.Create(transform, "__PIECE_" + i);
            workerQueue = new Queue<int>();
            initializeCalculators();
            checksum = GetChecksum();
        }

        /// <summary>
        /// A changed setting sets the hull up again and re-meshes its chunk, once no calculation holds the pooled
        /// containers.
        /// </summary>
        void Update()
        {
            if (workerQueue != null && !Sollevik.Utility.ContainerStaticLibrary.AsyncLock && GetChecksum() != checksum)
            {
                Initialize();
                engine.SetVisualsDirty();
                engine.Generator.MakeChunkHot(engine);
            }
        }

        protected abstract void initializeCalculators();
        protected abstract IEnumerator beginCalculationasync(Queue<int> WorkerQueue, float cellSize, float voxelSize);
        protected abstract void finishCalculation(int coreindex, VoxelPiece piece, out NativeList<Vector3> vertices, out NativeList<int> triangles, out NativeList<Vector3> normals);
        protected abstract void cleanUpCalculation();

        protected virtual float GetChecksum()
        {
            return Shrink + frameBudgetPerCell + FarDistance + (NoCollision ? 1 : 0) + (NoDistanceCollision ? 2 : 0);
        }

        /// <summary>
        /// Queues every cell that overlaps the region, given in the chunk's own space.
        /// </summary>
        public override void SetRegionsDirty(VoxelRegion region)
        {
            if (workerQueue == null)
                return;
            float cellSize = engine.RootSize / Cell_Subdivision;
            Vector3Int min = Vector3Int.FloorToInt(region.RegionMin / cellSize);
            Vector3Int max = Vector3Int.CeilToInt(region.RegionMax / cellSize);
            for (int z = Mathf.Max(0, min.z); z < Mathf.Min(Cell_Subdivision, max.z); z++)
                for (int y = Mathf.Max(0, min.y); y < Mathf.Min(Cell_Subdivision, max.y); y++)
                    for (int x = Mathf.Max(0, min.x); x < Mathf.Min(Cell_Subdivision, max.x); x++)
                    {
                        int cell = x + y * Cell_Subdivision + z * Cell_Subdivision * Cell_Subdivision;
                        if (!CellQueued[cell])
                        {
                            CellQueued[cell] = true;
                            workerQueue.Enqueue(cell);
                        }
                    }
        }

        public override IEnumerator CalculateHullAsync()
        {
            if (!IsIdle)
            {
                float cellSize = engine.RootSize / Cell_Subdivision;
                IEnumerator step = beginCalculationasync(workerQueue, cellSize, cellSize / width);
                while (step.MoveNext() && step.Current != null)
                    yield return step.Current;
            }
            yield return null;
        }

        public override void CleanUp()
        {
            cleanUpCalculation();
            if (workerQueue != null)
                workerQueue.Clear();
            if (CellQueued != null)
                System.Array.Clear(CellQueued, 0, CellQueued.Length);
        }

        public override void CleanVisualisation()
        {
            if (VoxelMeshes == null)
                return;
            for (int i = 0; i < VoxelMeshes.Length; i++)
            {
                if (VoxelMeshes[i])
                    DestroyImmediate(VoxelMeshes[i].gameObject);
            }
            VoxelMeshes = null;
        }
    }
}
