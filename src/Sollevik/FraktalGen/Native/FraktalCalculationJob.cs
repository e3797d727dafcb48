/*
 * Builds the vertex, index, UV, tangent and normal buffers of a fractal in parallel, one job index
 * per piece, each piece being a transformed copy of a single pattern mesh. Initialize copies the
 * pattern mesh into persistent native arrays, sizes the outputs for a given piece count and builds
 * a cumulative table of pieces per level. The caller then fills the matrices and the cutoff before
 * scheduling. Each Execute call derives its piece's level and child path from its id, chains the
 * matching matrices and writes its copy into its own block of the outputs.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

namespace Sollevik.FraktalGen.Native
{
  [BurstCompile]
  public struct FraktalCalculationJob : IJobParallelFor
  {
    /// <summary>
    /// Entry i holds the number of pieces in levels 0 through i, so Execute finds a piece's level
    /// by counting the entries not above its id.
    /// </summary>
    [ReadOnly] public NativeArray<int> iterationTable;
    [ReadOnly] public NativeArray<int> iterationborder;
    [ReadOnly] public NativeArray<int> cutoffborder;
    /// <summary>
    /// Piece count and child count live in one-element native arrays so the job can read them and
    /// the generator can compare them with new settings before deciding to reallocate.
    /// </summary>
    [ReadOnly] public NativeArray<int> meshCount;
    [ReadOnly] public NativeArray<int> childCount;
    /// <summary>
    /// Entry 0 is the root matrix and entries 1 to children are the child matrices, which is why
    /// Execute adds one to each path digit.
    /// </summary>
    [ReadOnly] public NativeArray<Matrix4x4> fraktalChildren;
    /// <summary>
    /// Each index writes a whole block far beyond its own slot, which needs this attribute; the
    /// blocks of different indices do not overlap.
    /// </summary>
    [NativeDisableParallelForRestriction] public NativeArray<Vector3> verticeArray;
    [NativeDisableParallelForRestriction] public NativeArray<int> triangleArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector2> uvArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector4> tangentsArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector3> normalsArray;
    [NativeDisableParallelForRestriction] public NativeArray<float> scaleArray;
    [NativeDisableParallelForRestriction] public NativeArray<int> path;

    [NativeDisableParallelForRestriction] public NativeArray<Vector3> mesh_verticeArray;
    [NativeDisableParallelForRestriction] public NativeArray<int> mesh_triangleArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector2> mesh_uvArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector4> mesh_tangentsArray;
    [NativeDisableParallelForRestriction] public NativeArray<Vector3> mesh_normalsArray;

    /// <summary>
    /// A value of 1 multiplies every source vertex by the piece's scaleArray entry; any other value
    /// uses a scale of 1.
    /// </summary>
    public int UseScaleFactor;

    public void Initialize(int meshcount, int children, int iterationcount, Mesh fraktalMesh)
    {
      // Execute reads uv, tangent and normal i for every vertex i, so the pattern mesh is expected
      // to supply all of them per vertex.
      mesh_verticeArray = new NativeArray<Vector3>(fraktalMesh.vertices, Allocator.Persistent);
      mesh_triangleArray = new NativeArray<int>(fraktalMesh.triangles, Allocator.Persistent);
      mesh_uvArray = new NativeArray<Vector2>(fraktalMesh.uv, Allocator.Persistent);
      mesh_tangentsArray = new NativeArray<Vector4>(fraktalMesh.tangents, Allocator.Persistent);
      mesh_normalsArray = new NativeArray<Vector3>(fraktalMesh.normals, Allocator.Persistent);

      int vertexCount = mesh_verticeArray.Length;
      int triangleCount = mesh_triangleArray.Length;

      // Piece p occupies vertices from p*vertexCount and indices from p*triangleCount;
      // uninitialized memory works because running all meshcount indices overwrites every slot.
      verticeArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      triangleArray = new NativeArray<int>(triangleCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      uvArray = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      tangentsArray = new NativeArray<Vector4>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      normalsArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

      scaleArray = new NativeArray<float>(meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

      iterationTable = new NativeArray<int>(iterationcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      if (iterationTable.Length > 0)
      {
        iterationTable[0] = 1;
      }

      // For 3 children and 3 iterations the table becomes 1, 4, 13, the running sum of 1, 3 and 9.
      for (int i = 1; i < iterationcount; i++)
      {
        iterationTable[i] = ((int)Mathf.Pow(children, i)) + iterationTable[i - 1];
      }
      iterationborder = new NativeArray<int>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      cutoffborder = new NativeArray<int>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);


      meshCount = new NativeArray<int>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      meshCount[0] = meshcount;

      childCount = new NativeArray<int>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
      childCount[0] = children;

      fraktalChildren = new NativeArray<Matrix4x4>(children + 1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);//Actual amount of elements in array + 1 (1 for parent, n*children)

      path = new NativeArray<int>(iterationcount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
    }

    public void Execute(int index)
    {
      // The cutoff turns the job index, which starts at the first kept piece, back into an id
      // counted from the fractal root.
      int id = index + cutoffborder[0];
      int level = 0;

      int children = childCount[0];


      int tableLength = iterationTable.Length;
      // With the table 1, 4, 13, id 0 gives level 0, ids 1 to 3 give level 1 and ids 4 to 12 give
      // level 2.
      for (int i = 0; i < tableLength; i++)
      {
        if (id >= iterationTable[i])
        {
          level++;
        }
      }

      #region PathFinding

      int rest = id;
      float scaleFactor = 1;
      if (UseScaleFactor == 1)
      {
        // Scales are indexed by job index, not id, so scaleArray entry 0 belongs to the first
        // piece after the cutoff.
        scaleFactor = scaleArray[index];
      }

      // One digit per level; for 3 children, id 7 at level 2 gives 7 % 3 = 1, then rest (7 - 3) /
      // 3 = 1 and a second digit of 1.
      for (int i = 0; i < level; i++)
      {
        path[index * tableLength + i] = rest % children;
        rest -= children;
        rest /= children;
      }
      #endregion
      #region vertices

      int verticeCount = mesh_verticeArray.Length;
      for (int i = 0; i < verticeCount; i++)
      {
        // The chain starts at the root and multiplies in each path digit's child matrix in order,
        // so a level 0 piece gets the root matrix alone.
        Matrix4x4 m = fraktalChildren[0];

        for (int j = 0; j < level; j++)
        {
          m = m * fraktalChildren[path[index * tableLength + j] + 1];
        }

        Vector3 v = mesh_verticeArray[i] * scaleFactor; //Scale individually if necessary

        // The scale is applied in pattern space before the chained transform, so the piece's
        // origin stays where the matrix puts it.
        Vector3 worldPoint = m.MultiplyPoint3x4(v);

        verticeArray[index * verticeCount + i] = worldPoint;

        // Normals and tangents are only rotated; the tangent's w is saved and restored because the
        // Vector3 round trip sets it to zero.
        Quaternion quat = m.rotation;
        Vector4 tang = mesh_tangentsArray[i];

        float tangW = tang.w;
        tang = quat * (Vector3)tang;
        tang.w = tangW;

        tangentsArray[index * verticeCount + i] = tang;
        normalsArray[index * verticeCount + i] = quat * mesh_normalsArray[i];

        uvArray[index * verticeCount + i] = mesh_uvArray[i];


      }
      #endregion
      #region triangles
      int triangleCount = mesh_triangleArray.Length;
      for (int i = 0; i < triangleCount; i++)
      {
        // Indices are shifted to the piece's vertex block, so with 24 pattern vertices piece 2
        // refers to vertices 48 to 71.
        triangleArray[index * triangleCount + i] = mesh_triangleArray[i] + index * verticeCount;
      }
      #endregion
    }

    [BurstDiscard]
    public void CleanUp(bool CleanMesh)
    {
      // Every array is checked first, so a repeated call or a call before Initialize skips arrays
      // that do not exist.
      if (verticeArray.IsCreated)
      {
        verticeArray.Dispose();
      }
      if (triangleArray.IsCreated)
      {
        triangleArray.Dispose();
      }
      if (uvArray.IsCreated)
      {
        uvArray.Dispose();
      }
      if (tangentsArray.IsCreated)
      {
        tangentsArray.Dispose();
      }
      if (normalsArray.IsCreated)
      {
        normalsArray.Dispose();
      }
      if (scaleArray.IsCreated)
      {
        scaleArray.Dispose();
      }
      if (mesh_verticeArray.IsCreated)
      {
        mesh_verticeArray.Dispose();
      }
      if (mesh_triangleArray.IsCreated)
      {
        mesh_triangleArray.Dispose();
      }
      if (mesh_uvArray.IsCreated)
      {
        mesh_uvArray.Dispose();
      }
      if (mesh_tangentsArray.IsCreated)
      {
        mesh_tangentsArray.Dispose();
      }
      if (mesh_normalsArray.IsCreated)
      {
        mesh_normalsArray.Dispose();
      }
      if (iterationborder.IsCreated)
      {
        iterationborder.Dispose();
      }
      if (cutoffborder.IsCreated)
      {
        cutoffborder.Dispose();
      }
      if (meshCount.IsCreated)
      {
        meshCount.Dispose();
      }
      if (childCount.IsCreated)
      {
        childCount.Dispose();
      }
      if (fraktalChildren.IsCreated)
      {
        fraktalChildren.Dispose();
      }
      if (iterationTable.IsCreated)
      {
        iterationTable.Dispose();
      }
      if (path.IsCreated)
      {
        path.Dispose();
      }
    }
  }
}
