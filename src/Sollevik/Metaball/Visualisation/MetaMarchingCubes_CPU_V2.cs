/*
 * Builds a polygon mesh for a metaball field by handing grid cells to a fixed pool of
 * marching-cubes jobs, one per worker slot. Each async pass finishes the previous jobs and takes
 * up to one queued cell index per slot. It decodes that index into x/y/z cell coordinates, fills
 * the slot's calculator with the density data, up to twelve texture layers and shading settings,
 * and schedules it. It then waits on each job within a frame budget and copies the resulting
 * arrays into that cell's VoxelPiece. Finally it runs the enabled surface modifiers on the new
 * geometry. currentWorkTable links each slot to the cell it is computing, so results land in the
 * right piece.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// Visual hull generation controller for an implicit surface defined by metaballs.
    /// Makes use of marching cubes algorithm to compute the polygonal mesh.
    /// </summary>
    public class MetaMarchingCubes_CPU_V2 : UniformGridVisualHull_SingleStep_Async
    {
        /// <summary>
        /// Indicates whether vertex shading will be calculated by Unity or the precalculation of the normals should be skipped
        /// </summary>
        public bool RecalculateNormals;

        /// <summary>
        /// A value of -1, or any index not below engine.Data.Length, leaves the layer unassigned on
        /// the calculators. The same check applies to all twelve layer fields.
        /// </summary>
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 1 
        /// </summary>
        public int Layer1Dimension = 1;

        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 2
        /// </summary>
        public int Layer2Dimension = 2;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 3
        /// </summary>
        public int Layer3Dimension = 3;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 4 
        /// </summary>
        public int Layer4Dimension = 4;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 5
        /// </summary>
        public int Layer5Dimension = 5;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 6
        /// </summary>
        public int Layer6Dimension = 6;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 7 
        /// </summary>
        public int Layer7Dimension = 7;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 8
        /// </summary>
        public int Layer8Dimension = 8;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 9
        /// </summary>
        public int Layer9Dimension = 9;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 10
        /// </summary>
        public int Layer10Dimension = 10;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 11
        /// </summary>
        public int Layer11Dimension = 11;
        [Range(-1, 32)]
        /// <summary>
        /// Choose the texture id for layer 12
        /// </summary>
        public int Layer12Dimension = 12;


        /// <summary>
        /// Copied into each calculator's Surface field on every pass and added into GetChecksum.
        /// </summary>
        [Header("Appearance Settings:")]
        [Range(0, 255)]
        /// <summary>
        /// The shell offset value. Can be used to offset the surface by this value from the evaluation of the function. 
        /// </summary>
        public float SurfacePoint = 128;

        /// <summary>
        /// Passed to each calculator as UVPower on every pass and added into GetChecksum.
        /// </summary>
        public float UVPower = 1;

        /// <summary>
        /// Passed to each calculator as SmoothingAngle on every pass and added into GetChecksum.
        /// </summary>
        public float SmoothAngle = 60;

        [Space]
        [Tooltip("Bakes barycentric colors into the mesh. Is required for seamless tesselation.")]
        public bool AddTesselationColors = true;

        /// <summary>
        /// Settings are adjusted before base.Initialize so the base runs with the corrected values.
        /// NumCores is clamped to 1..8, and width and Cell_Subdivision are snapped to the nearest
        /// power of two, e.g. a width of 20 becomes 16.
        /// </summary>
        protected override void Initialize()
        {
            NumCores = Mathf.Clamp(NumCores, 1, 8);
            width = Mathf.ClosestPowerOfTwo(width);
            Cell_Subdivision = Mathf.ClosestPowerOfTwo(Cell_Subdivision);

            base.Initialize();

        }

        /// <summary>
        /// Creates one calculator, one job handle and one work-table entry per core, so index i in
        /// all three arrays refers to the same worker slot.
        /// </summary>
        protected override void initializeCalculators()
        {
            calculators_v2 = new MarchingCubes_CPU_v2_Calculation_V2Texturing[NumCores];

            jobhandles = new JobHandle[NumCores];

            currentWorkTable = new int[NumCores];

            for (int i = 0; i < calculators_v2.Length; i++)
            {
                calculators_v2[i].Init(width, i);

                calculators_v2[i].Shrink = Shrink;

                // Index 0 of engine.Data is always the field being polygonised. The layer indices
                // below select the other entries as texture data.
                calculators_v2[i].data = engine.Data[0];




                // The sample grid has width+3 points per axis. For width 16 that is 19*19*19 =
                // 6859 floats, fetched from the container library with the slot index i as its
                // second argument.
                int gridsize = width + 3;
                calculators_v2[i].UniformGrid = Sollevik.Utility.ContainerStaticLibrary.GetArray_float(
                    gridsize * gridsize * gridsize, i);

                // Layers that fail this check keep whatever value the calculator already holds.
                if (Layer1Dimension != -1 && Layer1Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer1 = engine.Data[Layer1Dimension];

                if (Layer2Dimension != -1 && Layer2Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer2 = engine.Data[Layer2Dimension];

                if (Layer3Dimension != -1 && Layer3Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer3 = engine.Data[Layer3Dimension];

                if (Layer4Dimension != -1 && Layer4Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer4 = engine.Data[Layer4Dimension];

                if (Layer5Dimension != -1 && Layer5Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer5 = engine.Data[Layer5Dimension];

                if (Layer6Dimension != -1 && Layer6Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer6 = engine.Data[Layer6Dimension];

                if (Layer7Dimension != -1 && Layer7Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer7 = engine.Data[Layer7Dimension];

                if (Layer8Dimension != -1 && Layer8Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer8 = engine.Data[Layer8Dimension];

                if (Layer9Dimension != -1 && Layer9Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer9 = engine.Data[Layer9Dimension];

                if (Layer10Dimension != -1 && Layer10Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer10 = engine.Data[Layer10Dimension];

                if (Layer11Dimension != -1 && Layer11Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer11 = engine.Data[Layer11Dimension];

                if (Layer12Dimension != -1 && Layer12Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer12 = engine.Data[Layer12Dimension];



                calculators_v2[i].CalculateNormals = RecalculateNormals;

            }
        }
        /// <summary>
        /// Indexed by worker slot. Elements are changed and scheduled through the array index, so
        /// they are reused across passes.
        /// </summary>
        MarchingCubes_CPU_v2_Calculation_V2Texturing[] calculators_v2;





        private JobHandle[] jobhandles;
        /// <summary>
        /// Holds the cell index each slot took from the queue. It is read back after the job
        /// completes to find the matching CellQueued flag and VoxelMeshes entry.
        /// </summary>
        int[] currentWorkTable;

        /// <summary>
        /// Coroutine for one pass. It schedules up to NumCores cells at once, then collects the
        /// results in slot order while yielding frames.
        /// </summary>
        protected override IEnumerator beginCalculationasync(Queue<int> WorkerQueue, float cellSize, float voxelSize)
        {
            int works = 0;

            // Every earlier job must finish before its calculator's inputs and output arrays are
            // overwritten below.
            for (int i = 0; i < jobhandles.Length; i++)
                jobhandles[i].Complete();

            for (int i = 0; i < calculators_v2.Length; i++)
            {
                // When fewer cells are queued than there are slots, the loop stops early. works
                // counts the slots actually used, so the collection loop touches only those.
                if (WorkerQueue.Count == 0) break;
                works++;
                int Q = WorkerQueue.Dequeue();
                // Decodes Q = xi + yi*S + zi*S*S with S = Cell_Subdivision. For S=4 and Q=27:
                // xi=3, yi=(24/4)%4=2, zi=(6-2)/4=1, and 3+2*4+1*16=27.
                int xi = Q % Cell_Subdivision;
                int yi = (((Q - xi) / Cell_Subdivision) %
                    Cell_Subdivision);
                int zi = (((((Q - xi) / Cell_Subdivision) - yi) / Cell_Subdivision));

                float x = xi * cellSize;
                float y = yi * cellSize;
                float z = zi * cellSize;
              
                // Data references are reassigned on every pass so the job reads the engine's
                // current arrays.
                calculators_v2[i].data = engine.Data[0];

                if (Layer1Dimension != -1 && Layer1Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer1 = engine.Data[Layer1Dimension];

                if (Layer2Dimension != -1 && Layer2Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer2 = engine.Data[Layer2Dimension];

                if (Layer3Dimension != -1 && Layer3Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer3 = engine.Data[Layer3Dimension];

                if (Layer4Dimension != -1 && Layer4Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer4 = engine.Data[Layer4Dimension];

                if (Layer5Dimension != -1 && Layer5Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer5 = engine.Data[Layer5Dimension];

                if (Layer6Dimension != -1 && Layer6Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer6 = engine.Data[Layer6Dimension];

                if (Layer7Dimension != -1 && Layer7Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer7 = engine.Data[Layer7Dimension];

                if (Layer8Dimension != -1 && Layer8Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer8 = engine.Data[Layer8Dimension];

                if (Layer9Dimension != -1 && Layer9Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer9 = engine.Data[Layer9Dimension];

                if (Layer10Dimension != -1 && Layer10Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer10 = engine.Data[Layer10Dimension];

                if (Layer11Dimension != -1 && Layer11Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer11 = engine.Data[Layer11Dimension];

                if (Layer12Dimension != -1 && Layer12Dimension < engine.Data.Length)
                    calculators_v2[i].texturedata_layer12 = engine.Data[Layer12Dimension];



                // Voxel edge length inside a cell. For example, a cellSize of 8 with a width of 16
                // gives 0.5.
                calculators_v2[i].voxelSize = cellSize / (width);
                calculators_v2[i].cellSize = cellSize;
                // World-space corner of the cell: its grid coordinates times cellSize, shifted by
                // engine.Offset.
                calculators_v2[i].positionoffset = new Vector3(x, y, z) + engine.Offset;
                calculators_v2[i].engineoffset = engine.Offset;
                calculators_v2[i].SmoothingAngle = SmoothAngle;
                calculators_v2[i].Surface = SurfacePoint;
                calculators_v2[i].UVPower = UVPower;
                //Schedule the calculation
                jobhandles[i] = calculators_v2[i].Schedule();

                currentWorkTable[i] = Q;
            }


            // One counter is shared across all jobs, so frameBudgetPerCell caps the waiting frames
            // for the whole pass. Once it is used up, the remaining jobs are finished
            // synchronously by Complete.
            int framesWaited = 0;

            for (int i = 0; i < works; i++)
            {
                while (!jobhandles[i].IsCompleted && framesWaited < frameBudgetPerCell)
                {
                    framesWaited++;
                    // Hands control back to Unity so the job can keep running while the next frame
                    // proceeds.
                    yield return new YieldInstruction();
                }


                // Blocks the main thread if the job is still running after the budget ran out.
                jobhandles[i].Complete();

                int j = currentWorkTable[i];
                // Clears the queued flag so this cell can be queued again later.
                CellQueued[j] = false;



                VoxelPiece piece = VoxelMeshes[j];
                // With no piece for this cell, the results are dropped, though the cell is still
                // marked as no longer queued.
                if (piece != null)
                {
                    // The piece is cleared first, so a cell that produced no vertices ends up
                    // empty.
                    piece.Clear();

                    NativeList<Vector3> vertices;
                    NativeList<int> triangles;
                    NativeList<Vector3> normals;


                    finishCalculation(i, piece, out vertices, out triangles, out normals);

                    // Collision is enabled unless NoDistanceCollision is set and the current LOD
                    // is at or beyond FarDistance. Even when enabled here, NoCollision can still
                    // turn it off.
                    if (!NoDistanceCollision || engine.CurrentLOD < FarDistance)
                        piece.EnableCollision(!NoCollision);

                    for (int k = 0; k < DetailGenerator.Count; k++)
                    {
                        BasicSurfaceModifier m = DetailGenerator[k];
                        // Skips destroyed or null modifiers, those whose IsSave returns false, and
                        // disabled ones.
                        if (m && m.IsSave() && m.enabled)
                        {
                            // Each modifier receives the same native vertex, triangle and normal
                            // lists that finishCalculation returned, plus the cell index as the
                            // slot.
                            m.DefineSurface(
                                    piece,
                                    vertices,
                                    triangles,
                                    normals,
                                    j
                                    );

                            m.SetSlotDirty(j);

                            // Work is prepared and then completed right away, so the modifier's
                            // output is finished before the next slot is handled.
                            m.PrepareWorks();
                            m.CompleteWorks();

                        }
                    }
                }



            }

            yield return null;
        }




        /// <summary>
        /// Copies a finished job's mesh arrays into the piece and hands the vertex, triangle and
        /// normal lists back to the caller. Mesh data is set only when there are vertices. The
        /// lists are still returned when empty, so modifiers then receive empty geometry.
        /// </summary>
        protected override void finishCalculation(int coreindex, VoxelPiece piece, out NativeList<Vector3> vertices, out NativeList<int> triangles, out NativeList<Vector3> normals)
        {


            // The local copy still refers to the same native arrays the job filled.
            var calc = calculators_v2[coreindex];

            if (calc.verticeArray.Length != 0)
            {
                 piece.SetVertices(calc.verticeArray);
                 piece.SetTriangles(calc.triangleArray);
                  piece.SetNormals(calc.normalArray);


                  piece.SetTangents(  calc.tangentsArray);
                 // UVs go to channels 0, 2, 3, 4 and 5. Channel 1 is not written here.
                 piece.SetUVs(0, calc.uvArray);
             piece.SetUVs(2, calc.uv3Array);
              piece.SetUVs(3, calc.uv4Array);
              piece.SetUVs(4, calc.uv5Array);
              piece.SetUVs(5, calc.uv6Array);

                 


                if(AddTesselationColors)
                    piece.SetColors(calculators_v2[coreindex].colorArray);
            }
            vertices = calc.verticeArray;
            triangles = calc.triangleArray;
            normals = calc.normalArray;




        }

        /// <summary>
        /// Finishes every outstanding job so none keeps running against the calculators afterwards.
        /// The null check covers the case where calculators were never created. jobhandles is
        /// indexed by calculator count because both arrays are created together.
        /// </summary>
        protected override void cleanUpCalculation()
        {
            if (calculators_v2 != null)
            {
                for (int i = 0; i < calculators_v2.Length; i++)
                {
                    jobhandles[i].Complete();
                }
            }
        }
        /// <summary>
        /// Combines settings into one weighted sum. With Cell_Subdivision 4, width 16 and NumCores
        /// 4, the weighted part is 4000+1600+40. Adding the defaults UVPower 1, SmoothAngle 60 and
        /// SurfacePoint 128 gives 5829, before the base and modifier values are added.
        /// </summary>
        protected override float GetChecksum()
        {
            float detaillChecksum = 0;

            // Removes duplicates from DetailGenerator itself before summing, so a modifier listed
            // twice counts once. This also changes which modifiers later passes run.
            BasicSurfaceModifier.RemoveDuplicates(DetailGenerator);
            for (int i = 0; i < DetailGenerator.Count; i++)
            {
                // Null or destroyed entries add nothing.
                if (DetailGenerator[i]) detaillChecksum += DetailGenerator[i].GetChecksum();
            }

            return base.GetChecksum() + Cell_Subdivision * 1000 + width * 100 + NumCores * 10 + UVPower + SmoothAngle + SurfacePoint + detaillChecksum;
        }
    }
}
