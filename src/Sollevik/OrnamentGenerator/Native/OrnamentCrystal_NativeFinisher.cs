using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

namespace Sollevik.OrnamentGenerator.Native
{
    /// <summary>
    /// Burst-compiled parallel job. Each index writes one copy of the shape, placed by its position,
    /// Euler rotation and scale, into its own slice of the combined output arrays. All buffers are
    /// Persistent and reused by the next build while the copy count and the shape stay the same.
    /// </summary>
    [BurstCompile]
    public struct OrnamentCrystal_NativeFinisher : IJobParallelFor
    {
        /// <summary>
        /// Holds the copy count the buffers were made for.
        /// </summary>
        [ReadOnly]
        public NativeArray<int> meshCount;
        [ReadOnly]
        public NativeArray<NativeGenerator_Data> gdata;

        /// <summary>
        /// Per copy, filled by the algorithms. Position and rotation are set back to zero once a copy
        /// is written, because the algorithms add onto them.
        /// </summary>
        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;

        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> verticeArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<int> triangleArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uvArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector4> tangentsArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> normalsArray;

        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> mesh_verticeArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<int> mesh_triangleArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uvArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector4> mesh_tangentsArray;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> mesh_normalsArray;

        /// <summary>
        /// Copies the shape into Persistent arrays. Execute reads uv, tangents and normals at every
        /// vertex index, so the shape must have one entry per vertex in each.
        /// </summary>
        public void SetMeshShape(Mesh meshshape)
        {
            mesh_verticeArray = new NativeArray<Vector3>(meshshape.vertices, Allocator.Persistent);
            mesh_triangleArray = new NativeArray<int>(meshshape.triangles, Allocator.Persistent);
            mesh_uvArray = new NativeArray<Vector2>(meshshape.uv, Allocator.Persistent);
            mesh_tangentsArray = new NativeArray<Vector4>(meshshape.tangents, Allocator.Persistent);
            mesh_normalsArray = new NativeArray<Vector3>(meshshape.normals, Allocator.Persistent);
        }

        /// <summary>
        /// Must run after SetMeshShape: outputs are the shape's counts times meshcount.
        /// </summary>
        public void Initialize(int meshcount)
        {
            int vertexCount = mesh_verticeArray.Length;
            int triangleCount = mesh_triangleArray.Length;

            verticeArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            triangleArray = new NativeArray<int>(triangleCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            uvArray = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            tangentsArray = new NativeArray<Vector4>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            normalsArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

            meshCount = new NativeArray<int>(1, Allocator.Persistent);
            meshCount[0] = meshcount;

            // Zeroed, because the algorithms add onto them.
            positionData = new NativeArray<Vector3>(meshcount, Allocator.Persistent);
            rotationData = new NativeArray<Vector3>(meshcount, Allocator.Persistent);
            scaleData = new NativeArray<Vector3>(meshcount, Allocator.Persistent);
        }

        public void Execute(int index)
        {
            Quaternion rotation = Quaternion.Euler(rotationData[index]);
            Matrix4x4 m = Matrix4x4.TRS(positionData[index], rotation, scaleData[index]);
            positionData[index] = Vector3.zero;
            rotationData[index] = Vector3.zero;

            int vertexCount = mesh_verticeArray.Length;
            for (int i = 0; i < vertexCount; i++)
            {
                int v = index * vertexCount + i;
                verticeArray[v] = m.MultiplyPoint3x4(mesh_verticeArray[i]);
                uvArray[v] = mesh_uvArray[i];
                normalsArray[v] = rotation * mesh_normalsArray[i];

                // w holds the tangent handedness and must survive the rotation.
                Vector4 tangent = mesh_tangentsArray[i];
                float w = tangent.w;
                tangent = rotation * (Vector3)tangent;
                tangent.w = w;
                tangentsArray[v] = tangent;
            }

            // Indices are offset into this copy's vertex block.
            int triangleCount = mesh_triangleArray.Length;
            for (int i = 0; i < triangleCount; i++)
            {
                triangleArray[index * triangleCount + i] = mesh_triangleArray[i] + index * vertexCount;
            }
        }

        /// <summary>
        /// Frees the per-build buffers; with CleanMesh also the shape copies. Only what exists is
        /// disposed, so it may run on a partly made or already freed job.
        /// </summary>
        [BurstDiscard]
        public void CleanUp(bool CleanMesh)
        {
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
            if (meshCount.IsCreated)
            {
                meshCount.Dispose();
            }
            if (positionData.IsCreated)
            {
                positionData.Dispose();
            }
            if (rotationData.IsCreated)
            {
                rotationData.Dispose();
            }
            if (scaleData.IsCreated)
            {
                scaleData.Dispose();
            }

            if (CleanMesh)
            {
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
            }
        }
    }
}
