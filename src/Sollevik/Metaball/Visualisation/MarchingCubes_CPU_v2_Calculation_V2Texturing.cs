/*
 * Builds a triangle mesh from a density tree with marching cubes, as a Burst-compiled job, and
 * fills per-vertex normals, tangents, colors, box-projected UVs and twelve texture-layer weights.
 * Init must run first on the managed side, because it sets the private Width and BorderWidth and
 * binds every output list that Execute then uses as set. Execute samples the density tree once
 * into the flat UniformGrid and walks every cell of a Width³ block against Surface. It emits three
 * unshared vertices per kept triangle. After that pass it appends colors, then CalculateCubemap
 * writes uvArray, ExecuteTangents reads those UVs, and RecalculateNormals overwrites the gradient
 * normals when CalculateNormals is set. All output lists are indexed by the same vertex number, so
 * each one is kept at one entry per vertex.
 */
using UnityEngine;

namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// Creates a mesh through the marching cubes algorithm on the given voxeldata 
    /// </summary>
    [Unity.Burst.BurstCompile]
    public unsafe struct MarchingCubes_CPU_v2_Calculation_V2Texturing : Unity.Jobs.IJob
    {
        /// <summary>
        /// Density source, read only through VoxelValue while Execute fills UniformGrid; the cell
        /// walk itself never touches the tree.
        /// </summary>
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree data;

        /// <summary>
        /// Twelve optional texture trees; a layer whose tree is not created contributes a zero
        /// weight in FillUVs instead of being sampled.
        /// </summary>
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer1;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer2;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer3;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer4;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer5;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer6;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer7;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer8;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer9;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer10;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer11;
        [Unity.Collections.NativeDisableParallelForRestriction]
        public Sollevik.Metaball.Internal.NativeVoxelTree texturedata_layer12;

        public Unity.Mathematics.int3 positionoffset_Inner;
        /// <summary>
        /// World origin of the block: sample (x,y,z) sits at positionoffset + (x,y,z) * voxelSize,
        /// and emitted vertices use the same mapping before engineoffset is subtracted.
        /// </summary>
        public Unity.Mathematics.float3 positionoffset;
        /// <summary>
        /// Subtracted only from stored vertex positions; texture lookups in FillUVs use the
        /// position before this shift.
        /// </summary>
        public Unity.Mathematics.float3 engineoffset;
        /// <summary>
        /// Spacing between samples in world units; it scales both the sampling positions and the
        /// cell-local vertex positions.
        /// </summary>
        public float voxelSize;
        public float cellSize;
        /// <summary>
        /// Iso level: a corner sets its bit in the cube index when its value is &lt;= Surface, and
        /// edge crossings are interpolated to this value.
        /// </summary>
        public float Surface;
        public float minimumID;
        public float maximumID;
        /// <summary>
        /// Scale applied to box-projected UVs; e.g. 0.5 maps a 2-unit span along a projected axis
        /// to 1 UV unit.
        /// </summary>
        public float UVPower;
        /// <summary>
        /// Angle in degrees passed to RecalculateNormals; neighbouring faces within it are averaged
        /// together.
        /// </summary>
        public float SmoothingAngle;
        /// <summary>
        /// Set by Init to Width cubed, the number of cells Execute walks; e.g. Width 16 gives 4096.
        /// </summary>
        public int MaxBlocks;
        public int Shrink;
        /// <summary>
        /// Cells per axis; private and set only by Init.
        /// </summary>
        int Width;
        /// <summary>
        /// Samples per axis in UniformGrid, Width + 3: Width + 1 cube corners plus one extra sample
        /// on each side for the central-difference gradient.
        /// </summary>
        int BorderWidth;
        public int voxelSizeBitPosition;

        // Output

        public Unity.Collections.NativeList<Vector3> verticeArray;
        /// <summary>
        /// Holds 0, 1, 2, ... in order, since every triangle gets three fresh vertices, so vertex i
        /// always has index i.
        /// </summary>
        public Unity.Collections.NativeList<int> triangleArray;
        public Unity.Collections.NativeList<Vector2> uvArray;

        /// <summary>
        /// uv3 to uv5 carry texture-layer weights, four per channel; uv6 is filled with zeros so
        /// its length still matches the vertex count.
        /// </summary>
        public Unity.Collections.NativeList<Vector4> uv3Array;
        public Unity.Collections.NativeList<Vector4> uv4Array;
        public Unity.Collections.NativeList<Vector4> uv5Array;
        public Unity.Collections.NativeList<Vector4> uv6Array;


        public Unity.Collections.NativeList<Vector3> normalArray;
        public Unity.Collections.NativeList<Vector4> tangentsArray;
        /// <summary>
        /// Per-vertex accumulators for the UV-derived s and t directions; Execute clears them and
        /// seeds a zero per vertex before ExecuteTangents adds into them.
        /// </summary>
        public Unity.Collections.NativeList<Vector3> tan1;
        public Unity.Collections.NativeList<Vector3> tan2;
        public Unity.Collections.NativeList<Color> colorArray;

        /// <summary>
        /// Maps an exact vertex position to every (triangle, vertex) pair found at that position;
        /// rebuilt on each RecalculateNormals call.
        /// </summary>
        public Unity.Collections.NativeMultiHashMap<Vector3, Sollevik.Utility.VertexEntry> normalrecalculationDictionary;
        /// <summary>
        /// Each distinct position is added once, which gives RecalculateNormals a key list to
        /// iterate over the multimap.
        /// </summary>
        public Unity.Collections.NativeList<Vector3> normalrecalculationDictionaryKeys;

        /// <summary>
        /// One face normal per triangle, indexed by vertex index / 3.
        /// </summary>
        public Unity.Collections.NativeList<Vector3> triNormals;

        /// <summary>
        /// Scratch buffer of at least BorderWidth³ floats, refilled at the start of each Execute;
        /// e.g. Width 16 needs 19³ = 6859 entries.
        /// </summary>
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        public Unity.Collections.NativeArray<float> UniformGrid;
        /// <summary>
        /// When false, normals stay as the interpolated gradients and RecalculateNormals is
        /// skipped.
        /// </summary>
        internal bool CalculateNormals;

        // Methods

        [Unity.Burst.BurstDiscard]
        public void Init(int width, int coreIndex)
        {
            // Marked BurstDiscard, so it runs only from managed code; call it on the struct before
            // the job is scheduled, because Width and BorderWidth have no other setter.
            Width = width;
            BorderWidth = width + 3;
            int maxblockscount = Width * Width * Width;

            MaxBlocks = maxblockscount;

            // Every output and scratch container is bound here; Execute only clears or appends to
            // them.
            verticeArray = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("VertexList", coreIndex);
            triangleArray = Sollevik.Utility.ContainerStaticLibrary.GetIntNativeList("IndexList", coreIndex);
            uvArray = Sollevik.Utility.ContainerStaticLibrary.GetVector2NativeList("UVList", coreIndex);

            uv3Array = Sollevik.Utility.ContainerStaticLibrary.GetVector4NativeList("UV3List", coreIndex);
            uv4Array = Sollevik.Utility.ContainerStaticLibrary.GetVector4NativeList("UV4List", coreIndex);
            uv5Array = Sollevik.Utility.ContainerStaticLibrary.GetVector4NativeList("UV5List", coreIndex);
            uv6Array = Sollevik.Utility.ContainerStaticLibrary.GetVector4NativeList("UV6List", coreIndex);

            normalArray = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("NormalList", coreIndex);
            tangentsArray = Sollevik.Utility.ContainerStaticLibrary.GetVector4NativeList("TangentList", coreIndex);
            tan1 = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("Tangent1", coreIndex);
            tan2 = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("Tangent2", coreIndex);


            normalrecalculationDictionary = Sollevik.Utility.ContainerStaticLibrary.GetNativeVector3VertexEntryDict("RecalcNormal", coreIndex);
            normalrecalculationDictionaryKeys = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("RecalcNormalKeys", coreIndex);
            triNormals = Sollevik.Utility.ContainerStaticLibrary.GetVector3NativeList("TriNormalList", coreIndex);
            colorArray = Sollevik.Utility.ContainerStaticLibrary.GetColorNativeList("ColorList", coreIndex);

        }

        #region Voxel

        /// <summary>
        /// Converts a grid sample index to a world position and reads the density tree there; x, y
        /// and z range from -1 to Width + 1, because the grid fill walks one sample past each side
        /// of the block.
        /// </summary>
        private float VoxelValue(int x, int y, int z)
        {
            float vx = (positionoffset.x + (x) * voxelSize);
            float vy = (positionoffset.y + (y) * voxelSize);
            float vz = (positionoffset.z + (z) * voxelSize);

            return data._PeekVoxelId(vx, vy, vz, 0, 0);
        }
        

        private float VoxelValueFromUniformGrid(int x, int y, int z)
        {
            // Flattened with z fastest and x slowest, the same order the triple loop in Execute
            // writes; grid index g holds sample g - 1. Example: BorderWidth 19 and (1, 2, 3) give
            // 3 + 38 + 361 = 402.
            int localindex = (z) + ((y) * BorderWidth) + ((x) * BorderWidth * BorderWidth);
            return UniformGrid[localindex];
        }

        private void VoxelValueWithGradient(Unity.Mathematics.int3 i, int index, out float value, out Unity.Mathematics.float3 gradient)
        {
            // Needs i - 1 and i + 1 to stay inside 0..BorderWidth - 1 on every axis; Execute
            // passes corners in 1..Width + 1, so the neighbours reach at most Width + 2 =
            // BorderWidth - 1.
            var below = i - Unity.Mathematics.int3.one;
            var above = i + Unity.Mathematics.int3.one;


            float voxelid = VoxelValueFromUniformGrid(i.x, i.y, i.z);

            var valueBelowX = VoxelValueFromUniformGrid(below.x, i.y, i.z);
            var valueAboveX = VoxelValueFromUniformGrid(above.x, i.y, i.z);
            var valueBelowY = VoxelValueFromUniformGrid(i.x, below.y, i.z);
            var valueAboveY = VoxelValueFromUniformGrid(i.x, above.y, i.z);
            var valueBelowZ = VoxelValueFromUniformGrid(i.x, i.y, below.z);
            var valueAboveZ = VoxelValueFromUniformGrid(i.x, i.y, above.z);

            value = voxelid;
            // This is a central difference: each component is the value one step up minus the
            // value one step down on that axis, so it points toward increasing values.
            gradient = new Unity.Mathematics.float3(valueAboveX - valueBelowX, valueAboveY - valueBelowY, valueAboveZ - valueBelowZ);
        }
        /// <summary>
        /// Reads the eight corners of the cell whose lowest grid corner is (x,y,z): corners 1-4 go
        /// around the z face and corners 5-8 repeat that order at z + 1, landing in the slots that
        /// Cube[a] and CubeNormals[a] read back.
        /// </summary>
        private void FillCube(int x, int y, int z, ref VoxelCorner<float> Cube, ref VoxelCorner<Unity.Mathematics.float3> CubeNormals)
        {
            float voxel;
            Unity.Mathematics.float3 normal;
            VoxelValueWithGradient(new Unity.Mathematics.int3(x, y, z), 0, out voxel, out normal);
            Cube.Corner1 = voxel;
            CubeNormals.Corner1 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x + 1, y, z), 1, out voxel, out normal);
            Cube.Corner2 = voxel;
            CubeNormals.Corner2 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x + 1, y + 1, z), 2, out voxel, out normal);
            Cube.Corner3 = voxel;
            CubeNormals.Corner3 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x, y + 1, z), 3, out voxel, out normal);
            Cube.Corner4 = voxel;
            CubeNormals.Corner4 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x, y, z + 1), 4, out voxel, out normal);
            Cube.Corner5 = voxel;
            CubeNormals.Corner5 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x + 1, y, z + 1), 5, out voxel, out normal);
            Cube.Corner6 = voxel;
            CubeNormals.Corner6 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x + 1, y + 1, z + 1), 6, out voxel, out normal);
            Cube.Corner7 = voxel;
            CubeNormals.Corner7 = normal;

            VoxelValueWithGradient(new Unity.Mathematics.int3(x, y + 1, z + 1), 7, out voxel, out normal);
            Cube.Corner8 = voxel;
            CubeNormals.Corner8 = normal;
        }

        #endregion

       
        public void Execute()
        {

            // Clears the per-vertex outputs so each run starts empty; the normal-recalculation
            // containers are cleared inside RecalculateNormals instead.
            verticeArray.Clear();
            triangleArray.Clear();
            uvArray.Clear();
            uv3Array.Clear();
            uv4Array.Clear();
            uv5Array.Clear();
            uv6Array.Clear();
            tangentsArray.Clear();
            normalArray.Clear();
            tan1.Clear();
            tan2.Clear();
            colorArray.Clear();

            // Running vertex count; it doubles as the next triangle index and is passed to
            // CalculateCubemap as the number of vertices.
            int index = 0;

            // IsCreated is checked once here and passed to FillUVs, rather than being tested again
            // for each vertex.
            bool layer1Created = texturedata_layer1.IsCreated;
            bool layer2Created = texturedata_layer2.IsCreated;
            bool layer3Created = texturedata_layer3.IsCreated;
            bool layer4Created = texturedata_layer4.IsCreated;
            bool layer5Created = texturedata_layer5.IsCreated;
            bool layer6Created = texturedata_layer6.IsCreated;
            bool layer7Created = texturedata_layer7.IsCreated;
            bool layer8Created = texturedata_layer8.IsCreated;
            bool layer9Created = texturedata_layer9.IsCreated;
            bool layer10Created = texturedata_layer10.IsCreated;
            bool layer11Created = texturedata_layer11.IsCreated;
            bool layer12Created = texturedata_layer12.IsCreated;

            // Generate Uniform Grid
            VoxelCorner<float> Cube = new VoxelCorner<float>();
            VoxelCorner<Unity.Mathematics.float3> CubeNormals = new VoxelCorner<Unity.Mathematics.float3>();
            VertexList<Unity.Mathematics.float3> cubeEdgeVertices = new VertexList<Unity.Mathematics.float3>();
            VertexList<Unity.Mathematics.float3> cubeEdgeNormals = new VertexList<Unity.Mathematics.float3>();

            int index2 = 0;

            // u, v and w run from -1 to BorderWidth - 2, i.e. BorderWidth samples per axis, so
            // index2 ends at BorderWidth³; with Width 16 that is -1..17 on each axis and 6859
            // writes.
            int borderwidthsub = BorderWidth - 1;
            for (int u = -1; u < borderwidthsub; u++)
            {
                for (int v = -1; v < borderwidthsub; v++)
                {
                    for (int w = -1; w < borderwidthsub; w++)
                    {
                        UniformGrid[index2] = VoxelValue(u, v, w);
                        index2++;
                    }
                }
            }

            // Cell x uses grid corners x + 1 and x + 2, which hold samples x and x + 1; the
            // gradient reaches samples x - 1 and x + 2, all inside the grid filled above.
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Width; y++)
                {
                    for (int z = 0; z < Width; z++)
                    {

                            // Cube
                            FillCube(x + 1, y + 1, z + 1, ref Cube, ref CubeNormals);
                            int cubeindex = CalculateCubeIndex(Cube, Surface);

                            // 0 means every corner is above Surface and 255 means every corner is
                            // at or below it; neither case crosses the surface, so the cell emits
                            // nothing.
                            if (cubeindex == 0 || cubeindex == 255)
                                continue;


                            // Bit e of the flag is set for each of the 12 edges the surface
                            // crosses in this case.
                            int edgeflag = MarchingCubes_Data.ReadOnlyCubeEdgeFlags[cubeindex];

                            // Find the vertices where the surface intersects the cube 

                            int edgeconnectionEdge;
                            float u;
                            int edgeconnectionIndex;

                            for (edgeconnectionEdge = 0; edgeconnectionEdge < 12; edgeconnectionEdge++)
                            {
                                if ((edgeflag & (1 << edgeconnectionEdge)) != 0)
                                {
                                    int a = MarchingCubes_Data.ReadOnlyEdgeConnection[(edgeconnectionEdge * 2)];
                                    int b = MarchingCubes_Data.ReadOnlyEdgeConnection[(edgeconnectionEdge * 2) + 1];

                                    // Fraction along the edge from corner a to corner b where the
                                    // value reaches Surface; e.g. Cube[a] = 0.2, Cube[b] = 0.8 and
                                    // Surface 0.5 give 0.5.
                                    u = GetOffset(Cube[a], Cube[b]);


                                    // Corner offsets and edge directions are stored as flat
                                    // triples, so a * 3 and edge * 3 select the x, y, z of corner
                                    // a and of the edge direction.
                                    int piid = a * 3;
                                    int pjid = edgeconnectionEdge * 3;

                                    Unity.Mathematics.float3 point;
                                    // The point is in cell-local units from the block origin: cell
                                    // (x,y,z), plus corner a's offset, plus u along the edge; it
                                    // is scaled to world space only when triangles are built.
                                    point.x = x + (MarchingCubes_Data.ReadOnlyVertexOffset[piid + 0] + u * MarchingCubes_Data.ReadOnlyEdgeDirection[pjid + 0]);
                                    point.y = y + (MarchingCubes_Data.ReadOnlyVertexOffset[piid + 1] + u * MarchingCubes_Data.ReadOnlyEdgeDirection[pjid + 1]);
                                    point.z = z + (MarchingCubes_Data.ReadOnlyVertexOffset[piid + 2] + u * MarchingCubes_Data.ReadOnlyEdgeDirection[pjid + 2]);

                                    cubeEdgeVertices[edgeconnectionEdge] = point;

                                    //Store normals

                                    var a_normal = CubeNormals[a];
                                    var b_normal = CubeNormals[b];


                                    // Interpolates the two corner gradients by the same u and
                                    // negates the result, so the normal points toward decreasing
                                    // values; it is left unnormalized, and only RecalculateNormals
                                    // writes normalized values back.
                                    cubeEdgeNormals[edgeconnectionEdge] = -Unity.Mathematics.math.lerp(a_normal, b_normal, u);
                                }
                            }
                            // Each case owns 16 table entries, with up to five triangles as 15
                            // edge indices, so the case's row starts at cubeindex * 16 and the
                            // loop never reads past 15.
                            int caseTableStart = (cubeindex << 4);

                            for (edgeconnectionEdge = 0; edgeconnectionEdge < 15; edgeconnectionEdge += 3)
                            {
                                // A -1 entry ends the case's triangle list early.
                                edgeconnectionIndex = MarchingCubes_Data.ReadOnlyTriangleConnectionTable[caseTableStart + edgeconnectionEdge];

                                if (edgeconnectionIndex == -1)
                                {
                                    break;
                                }

                                int secondEdge, thirdEdge;

                                secondEdge = MarchingCubes_Data.ReadOnlyTriangleConnectionTable[caseTableStart + edgeconnectionEdge + 1];
                                thirdEdge = MarchingCubes_Data.ReadOnlyTriangleConnectionTable[caseTableStart + edgeconnectionEdge + 2];

                                Unity.Mathematics.float3 pos0, pos1, pos2;
                                // Scales cell-local points to world space with the same mapping
                                // VoxelValue uses, because grid index g + 1 holds sample g.
                                pos0 = (cubeEdgeVertices[edgeconnectionIndex] * voxelSize) + positionoffset;
                                pos1 = (cubeEdgeVertices[secondEdge] * voxelSize) + positionoffset;
                                pos2 = (cubeEdgeVertices[thirdEdge] * voxelSize) + positionoffset;

                                // Triangles with two coincident corners are dropped, so they add
                                // nothing to any list; e.g. a corner exactly at Surface gives u =
                                // 0 on every edge leaving it.
                                if (pos0.Equals(pos1) || pos0.Equals(pos2) || pos1.Equals(pos2))
                                {
                                }
                                else
                                {
                                    var currentnormal1 = cubeEdgeNormals[edgeconnectionIndex];
                                    var currentnormal2 = cubeEdgeNormals[secondEdge];
                                    var currentnormal3 = cubeEdgeNormals[thirdEdge];

                                    // Each vertex gets one entry in every per-vertex list here:
                                    // the shifted position, the normal, the index, zeroed tangent
                                    // accumulators and the layer weights. uvArray, colorArray and
                                    // tangentsArray are filled after the loop.
                                    verticeArray.Add(pos0 - engineoffset);
                                    normalArray.Add(currentnormal1);
                                    triangleArray.Add(index);
                                    tan1.Add(new Vector3(0, 0, 0));
                                    tan2.Add(new Vector3(0, 0, 0));

                                    // The unshifted world position is passed so texture layers are
                                    // sampled in the same space as the density tree.
                                    FillUVs(pos0, layer1Created, layer2Created, layer3Created, layer4Created, layer5Created, layer6Created, layer7Created, layer8Created, layer9Created, layer10Created, layer11Created, layer12Created);

                                    index += 1;

                                    verticeArray.Add(pos1 - engineoffset);
                                    normalArray.Add(currentnormal2);
                                    triangleArray.Add(index);
                                    tan1.Add(new Vector3(0, 0, 0));
                                    tan2.Add(new Vector3(0, 0, 0));

                                    FillUVs(pos1, layer1Created, layer2Created, layer3Created, layer4Created, layer5Created, layer6Created, layer7Created, layer8Created, layer9Created, layer10Created, layer11Created, layer12Created);

                                    index += 1;

                                    verticeArray.Add(pos2 - engineoffset);
                                    normalArray.Add(currentnormal3);
                                    triangleArray.Add(index);
                                    tan1.Add(new Vector3(0, 0, 0));
                                    tan2.Add(new Vector3(0, 0, 0));

                                    FillUVs(pos2, layer1Created, layer2Created, layer3Created, layer4Created, layer5Created, layer6Created, layer7Created, layer8Created, layer9Created, layer10Created, layer11Created, layer12Created);

                                    index += 1;


                                }
                            }


                }
            }

            }


            // Each triangle's three vertices get red, green and blue in that order, one color per
            // vertex index.
            int Count = triangleArray.Length;
            for (int t = 0; t < Count; t = t + 3)
            {
                colorArray.Add(new Color(1, 0, 0));
                colorArray.Add(new Color(0, 1, 0));
                colorArray.Add(new Color(0, 0, 1));
            }


            // Must run before ExecuteTangents, which reads the uvArray entries this creates; index
            // equals the vertex count.
            CalculateCubemap(index);
            
            // Runs on the gradient normals; a later RecalculateNormals replaces normalArray but
            // leaves tangentsArray as computed here.
            ExecuteTangents();


            if (CalculateNormals)
            {
                RecalculateNormals(SmoothingAngle);
            }
        }

        /// <summary>
        /// Returns (Surface - v1) / (v2 - v1); when both values are equal it returns Surface itself
        /// rather than dividing. Crossing edges have one corner &lt;= Surface and the other above
        /// it, so the result lies in 0..1.
        /// </summary>
        private float GetOffset(float v1, float v2)
        {
            float mv = v2 - v1;
            if (mv == 0)                
                return Surface;

            return (Surface - v1) / mv;
        }
        /// <summary>
        /// For each triangle, solves the 2x2 system that maps UV deltas to edge vectors, giving the
        /// directions of increasing u (sdir) and v (tdir), and adds them to tan1 and tan2 for its
        /// three vertices. Requires uvArray, tan1 and tan2 to hold one entry per vertex.
        /// </summary>
        public void ExecuteTangents()
        {
            int trianglecount, vertexcount;
            int i;
            int i1, i2, i3;
            Vector3 v1, v2, v3;

            Vector2 w1, w2, w3;
            float x1, x2, y1, y2, z1, z2;
            float s1, s2, t1, t2;
            float r;

            trianglecount = triangleArray.Length;
            vertexcount = verticeArray.Length;

            for (i = 0; i < trianglecount; i += 3)
            {
                i1 = triangleArray[i];
                i2 = triangleArray[i + 1];
                i3 = triangleArray[i + 2];

                v1 = verticeArray[i1];
                v2 = verticeArray[i2];
                v3 = verticeArray[i3];

                w1 = uvArray[i1];
                w2 = uvArray[i2];
                w3 = uvArray[i3];

                x1 = v2.x - v1.x;
                x2 = v3.x - v1.x;
                y1 = v2.y - v1.y;
                y2 = v3.y - v1.y;
                z1 = v2.z - v1.z;
                z2 = v3.z - v1.z;

                s1 = w2.x - w1.x;
                s2 = w3.x - w1.x;
                t1 = w2.y - w1.y;
                t2 = w3.y - w1.y;

                // Determinant of the UV deltas; a zero determinant, e.g. from coincident or
                // collinear UVs, sets r to 0 so the triangle adds zero vectors instead of
                // infinities.
                r = (s1 * t2 - s2 * t1);
                r = r == 0 ? 0 : 1.0f / r;

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);

                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                // Vertices are never shared between triangles here, so each accumulator receives
                // exactly one triangle's direction.
                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;

            }

            Vector3 n;
            Vector3 t;
            Vector4 resultant;
            // OrthoNormalize normalizes a local copy of the normal and makes t unit length and
            // perpendicular to it; normalArray itself is left unchanged.
            for (i = 0; i < vertexcount; i++)
            {
                n = normalArray[i];
                t = tan1[i];

                Vector3.OrthoNormalize(ref n, ref t);

                // w is -1 when n × t points away from the accumulated t direction, which marks a
                // mirrored UV layout, and 1 otherwise.
                resultant = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f ? new Vector4(t.x, t.y, t.z, -1) : new Vector4(t.x, t.y, t.z, 1);

                resultant.x = t.x;
                resultant.y = t.y;
                resultant.z = t.z;

                tangentsArray.Add(resultant);
            }
        }
        

        /// <summary>
        /// Replaces each vertex normal with the normalized sum of face normals of the triangles
        /// sharing its exact position. A neighbour counts only when its face normal's dot product
        /// with the vertex's own face normal is at least cos(angle). Example: angle 60 gives a
        /// threshold of 0.5, so faces up to 60 degrees apart are smoothed together and sharper
        /// creases stay split.
        /// </summary>
        public void RecalculateNormals(float angle)
        {
            normalrecalculationDictionary.Clear();
            normalrecalculationDictionaryKeys.Clear();
            triNormals.Clear();

            float cosineThreshold = Mathf.Cos(angle * Mathf.Deg2Rad);

            // One slot per triangle, so triNormals[a / 3] can be assigned below.
            for (int i = 0; i < triangleArray.Length / 3; i++)
            {
                triNormals.Add(new Vector3());
            }


            //Triangle normals

            var triangles = triangleArray;

            int a;

            for (a = 0; a < triangles.Length; a = a + 3)
            {
                var a1 = triangles[a];
                var a2 = triangles[a + 1];
                var a3 = triangles[a + 2];

                Vector3 side1 = verticeArray[a2] - verticeArray[a1];
                Vector3 side2 = verticeArray[a3] - verticeArray[a1];

                // The face normal follows the winding of the stored vertices; a zero-area triangle
                // gives a zero vector from normalized.
                Vector3 normal = Vector3.Cross(side1, side2).normalized;

                int index = a / 3;

                triNormals[index] = normal;


                Vector3 pos;
                Vector3 keypos1, keypos2, keypos3;
                pos = verticeArray[a1];
                keypos1 = pos;
                var vertEntry = new Sollevik.Utility.VertexEntry();
                Unity.Collections.NativeMultiHashMapIterator<Vector3> iter;
                // The first entry at a position also records that position in the key list, so
                // each distinct position is listed once however many vertices share it.
                if (!normalrecalculationDictionary.TryGetFirstValue(pos, out vertEntry, out iter))
                {
                    normalrecalculationDictionaryKeys.Add(keypos1);
                }
                // Positions are matched by exact Vector3 equality as the hash-map key, so vertices
                // from neighbouring cells merge only when their floats are identical.
                normalrecalculationDictionary.Add(pos, new Sollevik.Utility.VertexEntry(index, a1));


                pos = verticeArray[a2];
                keypos2 = pos;
                if (!normalrecalculationDictionary.TryGetFirstValue(pos, out vertEntry, out iter))
                {
                    normalrecalculationDictionaryKeys.Add(keypos2);
                }
                normalrecalculationDictionary.Add(pos, new Sollevik.Utility.VertexEntry(index, a2));


                pos = verticeArray[a3];
                keypos3 = pos;
                if (!normalrecalculationDictionary.TryGetFirstValue(pos, out vertEntry, out iter))
                {
                    normalrecalculationDictionaryKeys.Add(keypos3);
                }
                normalrecalculationDictionary.Add(pos, new Sollevik.Utility.VertexEntry(index, a3));
            }

            //Recalculate and interpolate normals
            Unity.Collections.NativeMultiHashMapIterator<Vector3> iterator;
            Unity.Collections.NativeMultiHashMapIterator<Vector3> iterator2;

            Sollevik.Utility.VertexEntry key, value;
            // For each position, the outer loop picks each vertex there and the inner loop rescans
            // all entries at that position, which costs n² for n coincident vertices.
            for (a = 0; a < normalrecalculationDictionaryKeys.Length; a++)
            {
                bool tryfirst = normalrecalculationDictionary.TryGetFirstValue(normalrecalculationDictionaryKeys[a], out key, out iterator);


                while (tryfirst)
                {
                    bool tryfirst2 = normalrecalculationDictionary.TryGetFirstValue(normalrecalculationDictionaryKeys[a], out value, out iterator2);

                    Vector3 newnormal = new Vector3();

                    while (tryfirst2)
                    {

                        // The vertex's own triangle is added without the angle test.
                        if (key.VertexIndex == value.VertexIndex)
                        {
                            newnormal += triNormals[value.TriangleIndex];
                        }
                        else
                        {
                            if (Vector3.Dot(triNormals[key.TriangleIndex], triNormals[value.TriangleIndex]) >= cosineThreshold)
                            {
                                newnormal += triNormals[value.TriangleIndex];
                            }
                        }

                        tryfirst2 = normalrecalculationDictionary.TryGetNextValue(out value, ref iterator2);
                    }


                    // Each vertex appears under exactly one key, so each normal is written once; a
                    // vertex whose accepted faces sum to zero gets a zero normal.
                    normalArray[key.VertexIndex] = newnormal.normalized;
                    tryfirst = normalrecalculationDictionary.TryGetNextValue(out key, ref iterator);
                }
            }
        }
        /// <summary>
        /// Picks the axis with the largest absolute face-normal component and uses the other two
        /// stored, engineoffset-shifted coordinates, times UVPower, as UVs for all three vertices
        /// of the triangle. It appends to uvArray in vertex order, so count must be the vertex
        /// count and uvArray must start empty.
        /// </summary>
        public void CalculateCubemap(int count)
        {
            // Box Projector
            for (int i = 0; i < count; i = i + 3)
            {
                var v0 = verticeArray[i];
                var v1 = verticeArray[i + 1];
                var v2 = verticeArray[i + 2];

                var faceNormal = (Vector3.Cross(v1 - v0, v2 - v0)).normalized;

                float x = (faceNormal.x < 0 ? -faceNormal.x : faceNormal.x);
                float y = (faceNormal.y < 0 ? -faceNormal.y : faceNormal.y);
                float z = (faceNormal.z < 0 ? -faceNormal.z : faceNormal.z);

                int xDominant, yDominant, zDominant;
                xDominant = 0;
                yDominant = 0;
                zDominant = 0;

                // Ties break toward later axes: x wins only when strictly larger than both others,
                // otherwise y wins when larger than z. Example: normal (0.6, 0.6, 0.53) picks y,
                // and a zero normal from a degenerate triangle falls through to z.
                if (x > y && x > z)
                {
                    xDominant = 1;
                }
                else if (y > z)
                {
                    yDominant = 1;
                }
                else
                {
                    zDominant = 1;
                }


                var pos = v0;
                // Exactly one dominance flag is 1, so the sum reduces to a single projection:
                // (z,y) for x, (x,z) for y and (x,y) for z.
                var uv0 = ((new Vector2(pos.z, pos.y)) * xDominant + (new Vector2(pos.x, pos.z)) * yDominant + (new Vector2(pos.x, pos.y)) * zDominant) * UVPower;
                uvArray.Add(uv0);

                pos = v1;
                var uv1 = ((new Vector2(pos.z, pos.y)) * xDominant + (new Vector2(pos.x, pos.z)) * yDominant + (new Vector2(pos.x, pos.y)) * zDominant) * UVPower;
                uvArray.Add(uv1);

                pos = v2;
                var uv2 = ((new Vector2(pos.z, pos.y)) * xDominant + (new Vector2(pos.x, pos.z)) * yDominant + (new Vector2(pos.x, pos.y)) * zDominant) * UVPower;
                uvArray.Add(uv2);
            }
        }
        #region ALGORITHM    
        /// <summary>
        /// Packs the eight corners into a byte, with bit k-1 set when corner k is at or below
        /// surface. Example: only Corner1 and Corner3 at or below surface give 1 | 4 = 5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte CalculateCubeIndex(VoxelCorner<float> voxelDensities, float surface)
        {
            return (byte)(
                Unity.Mathematics.math.select(0, 1, (voxelDensities.Corner1 <= surface)) |
                Unity.Mathematics.math.select(0, 2, (voxelDensities.Corner2 <= surface)) |
                Unity.Mathematics.math.select(0, 4, (voxelDensities.Corner3 <= surface)) |
                Unity.Mathematics.math.select(0, 8, (voxelDensities.Corner4 <= surface)) |
                Unity.Mathematics.math.select(0, 16, (voxelDensities.Corner5 <= surface)) |
                Unity.Mathematics.math.select(0, 32, (voxelDensities.Corner6 <= surface)) |
                Unity.Mathematics.math.select(0, 64, (voxelDensities.Corner7 <= surface)) |
                Unity.Mathematics.math.select(0, 128, (voxelDensities.Corner8 <= surface))
            );
        }
        #endregion
        /// <summary>
        /// Appends exactly one entry to each of uv3 to uv6 per call, so it must be called once per
        /// emitted vertex. Layers 1-4 go to uv3, 5-8 to uv4 and 9-12 to uv5, in x, y, z, w order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void FillUVs(Unity.Mathematics.float3 inner, bool layer1Created, bool layer2Created, bool layer3Created, bool layer4Created, bool layer5Created, bool layer6Created, bool layer7Created, bool layer8Created, bool layer9Created, bool layer10Created, bool layer11Created, bool layer12Created)
        {
            // These defaults stay 0 for any layer whose tree is not created.
            float layer1 = 0;
            float layer2 = 0;
            float layer3 =0;
            float layer4 =0;
            float layer5 =0;
            float layer6 =0;
            float layer7 =0;
            float layer8 = 0;
            float layer9 = 0;
            float layer10 =0;
            float layer11  = 0;
            float layer12 = 0;

            if (layer1Created)
            {
               layer1 = texturedata_layer1._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer2Created)
            {
                layer2 = texturedata_layer2._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer3Created)
            {
                layer3 = texturedata_layer3._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer4Created)
            {
                 layer4 = texturedata_layer4._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
             }
            if (layer5Created)
            {
                 layer5 = texturedata_layer5._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer6Created)
            {
                layer6 = texturedata_layer6._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer7Created)
            {
                layer7 = texturedata_layer7._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer8Created)
            {
                layer8 = texturedata_layer8._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer9Created)
            {
                layer9 = texturedata_layer9._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer10Created)
            {
                layer10 = texturedata_layer10._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer11Created)
            {
                layer11 = texturedata_layer11._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }
            if (layer12Created)
            {
                layer12 = texturedata_layer12._PeekVoxelId(inner.x, inner.y, inner.z, 10, 0);
            }

            uv3Array.Add(new Vector4(layer1, layer2, layer3, layer4));
            uv4Array.Add(new Vector4(layer5, layer6, layer7, layer8));
            uv5Array.Add(new Vector4(layer9, layer10, layer11, layer12));
            uv6Array.Add(new Vector4(0, 0, 0, 0));
        }
    }
}
