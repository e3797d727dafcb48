/*
 * Copies one template mesh into a combined mesh buffer once per crystal, as a Burst-compiled
 * parallel job, moving each copy by that crystal's matrix. SetMeshShape copies the template's
 * vertex, index, normal, tangent and UV channels into persistent native arrays. Initialize then
 * sizes the output buffers and the matrix array from the template size and the crystal count. The
 * caller fills crystals, schedules Execute with one index per crystal, reads the outputs, and
 * calls CleanUp to release the job buffers and, if asked, the template copies. Each index writes
 * its own contiguous slice of every output array, so parallel indices never write the same slot.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;


namespace Sollevik.CrystalGenerator.Native
{
    /// <summary>
    /// Because this is a struct, SetMeshShape and Initialize assign handles only on the instance
    /// they are called on. Scheduling copies the struct, but the copies share the same native
    /// memory, so CleanUp belongs on the instance that holds the allocated handles. The output
    /// arrays carry NativeDisableParallelForRestriction because each Execute index writes a whole
    /// slice rather than only the element at its own index.
    /// </summary>
    [BurstCompile]
    public struct CrystalCalculationJob : IJobParallelFor
    {
        /// <summary>
        /// Array with number of meshes. has always k_crystalmeshcount as entry
        /// </summary>
        [ReadOnly]
        public NativeArray<int> meshCount;
        /// <summary>
        /// Array for vertices
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> verticeArray;
        /// <summary>
        /// Array for triangles
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<int> triangleArray;
        /// <summary>
        /// Array for uv
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uvArray;
        /// <summary>
        /// Array for tangents
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector4> tangentsArray;
        /// <summary>
        /// Array for Normals
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> normalsArray;
        /// <summary>
        /// Array with Matrix, defining position, rotation and scale
        /// </summary>
        public NativeArray<Matrix4x4> crystals;
        /// <summary>
        /// Array of vertices of crystal
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> mesh_verticeArray;
        /// <summary>
        /// Array of triangles of crystal
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<int> mesh_triangleArray;
        /// <summary>
        /// Array of UV of crystal
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uvArray;
        /// <summary>
        /// Array of tangents of crystal
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector4> mesh_tangentsArray;
        /// <summary>
        /// Array of normals of crystal
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> mesh_normalsArray;
        /// <summary>
        /// Extra UV channels 2 to 8 of the combined output, laid out like uvArray with one entry
        /// per template vertex per crystal. A channel's slots are written only when the matching
        /// template channel has entries.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv2Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv3Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv4Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv5Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv6Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv7Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> uv8Array;

        /// <summary>
        /// Template copies of UV channels 2 to 8. SetMeshShape creates each one only when the mesh
        /// returns a non-null array for that channel, and Execute checks Length to decide whether
        /// to copy it.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv2Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv3Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv4Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv5Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv6Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv7Array;
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector2> mesh_uv8Array;

        /// <summary>
        /// Replaces the template data with copies of the given mesh's channels in Persistent
        /// memory, so they outlive a single job run and can be reused across several Initialize and
        /// Execute cycles until CleanUp(true). Each earlier copy is disposed first, so calling this
        /// again does not keep the old allocation alive. This must run before Initialize, which
        /// sizes its buffers from these arrays.
        /// </summary>
        public void SetMeshShape(Mesh meshshape)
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

            // Execute reads the uv, tangent and normal arrays with the same vertex index, so the
            // mesh needs one entry per vertex in each of these channels.
            mesh_verticeArray = new NativeArray<Vector3>(meshshape.vertices, Allocator.Persistent);
            mesh_triangleArray = new NativeArray<int>(meshshape.triangles, Allocator.Persistent);
            mesh_uvArray = new NativeArray<Vector2>(meshshape.uv, Allocator.Persistent);
            mesh_tangentsArray = new NativeArray<Vector4>(meshshape.tangents, Allocator.Persistent);
            mesh_normalsArray = new NativeArray<Vector3>(meshshape.normals, Allocator.Persistent);

            if (mesh_uv2Array.IsCreated)
            {
                mesh_uv2Array.Dispose();
            }
            if (mesh_uv3Array.IsCreated)
            {
                mesh_uv3Array.Dispose();
            }
            if (mesh_uv4Array.IsCreated)
            {
                mesh_uv4Array.Dispose();
            }
            if (mesh_uv5Array.IsCreated)
            {
                mesh_uv5Array.Dispose();
            }
            if (mesh_uv6Array.IsCreated)
            {
                mesh_uv6Array.Dispose();
            }
            if (mesh_uv7Array.IsCreated)
            {
                mesh_uv7Array.Dispose();
            }
            if (mesh_uv8Array.IsCreated)
            {
                mesh_uv8Array.Dispose();
            }
            // A channel is copied only when the mesh returns a non-null array; an empty array
            // still makes a zero-length copy, which Execute treats as no data.
            if (meshshape.uv2 != null)
            {
                mesh_uv2Array = new NativeArray<Vector2>(meshshape.uv2, Allocator.Persistent);
            }
            if (meshshape.uv3 != null)
            {
                mesh_uv3Array = new NativeArray<Vector2>(meshshape.uv3, Allocator.Persistent);
            }
            if (meshshape.uv4 != null)
            {
                mesh_uv4Array = new NativeArray<Vector2>(meshshape.uv4, Allocator.Persistent);
            }
            if (meshshape.uv5 != null)
            {
                mesh_uv5Array = new NativeArray<Vector2>(meshshape.uv5, Allocator.Persistent);
            }
            if (meshshape.uv6 != null)
            {
                mesh_uv6Array = new NativeArray<Vector2>(meshshape.uv6, Allocator.Persistent);
            }
            if (meshshape.uv7 != null)
            {
                mesh_uv7Array = new NativeArray<Vector2>(meshshape.uv7, Allocator.Persistent);
            }
            if (meshshape.uv8 != null)
            {
                mesh_uv8Array = new NativeArray<Vector2>(meshshape.uv8, Allocator.Persistent);
            }
        }

        // init data
        public void Initialize(int meshcount)
        {
            // Every output buffer is sized as template size times crystal count, read from the
            // template copies, so SetMeshShape must already have run. Example: a 24-vertex,
            // 36-index template with 10 crystals gives 240-entry vertex channel buffers and a
            // 360-entry index buffer.
            int vertexCount = mesh_verticeArray.Length;
            int triangleIndexCount = mesh_triangleArray.Length;

            // TempJob memory is for short-lived job data and is released by CleanUp.
            // UninitializedMemory skips zeroing because Execute overwrites every vertex, uv,
            // tangent, normal and index slot.
            verticeArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            triangleArray = new NativeArray<int>(triangleIndexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uvArray = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            tangentsArray = new NativeArray<Vector4>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            normalsArray = new NativeArray<Vector3>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            // A single-element array holding the crystal count given to Initialize.
            meshCount = new NativeArray<int>(1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            meshCount[0] = meshcount;

            // The matrices are left uninitialized here, and Execute reads crystals[index]
            // directly. The caller must write one matrix per crystal before scheduling.
            crystals = new NativeArray<Matrix4x4>(meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

            uv2Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv3Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv4Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv5Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv6Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv7Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            uv8Array = new NativeArray<Vector2>(vertexCount * meshcount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
        }
        /// <summary>
        /// Runs once per crystal index, in parallel with the other indices. Vertex positions go
        /// through the full matrix. Normals and tangents get only the matrix's rotation, since they
        /// are directions.
        /// </summary>
        public void Execute(int index)
        {
            // Extract matrix
            Matrix4x4 crystalPosition = crystals[index];
            // normalstransformation
            Quaternion rotation = crystalPosition.rotation;
            // Calculate Mesh Sizes
            // verts has to be one array for always k_crystalmeshcount meshes
            int k_meshvertexcount = mesh_verticeArray.Length;
            int vertexIndex = 0;

            // calculate new vertex positions
            for (int i = 0; i < k_meshvertexcount; i++)
            {
                // calculate worldpoint of vertex
                Vector3 newposition = crystalPosition.MultiplyPoint3x4(mesh_verticeArray[i]);

                // save it
                vertexIndex = index * k_meshvertexcount + i;
                // Vertex i of crystal index lands in the block that starts at index times the
                // template vertex count. Example: 24 template vertices, index 2, i 5 gives slot
                // 53.
                verticeArray[vertexIndex] = newposition;
                uvArray[vertexIndex] = mesh_uvArray[i];

                // Quaternion multiplication takes a Vector3, so the Vector4 tangent is implicitly
                // converted with w dropped, and the result comes back with w set to 0. w is saved
                // here and restored afterwards because it holds the tangent's handedness sign.
                Vector4 newtangents = mesh_tangentsArray[i];
                float Wtmp = newtangents.w;
                // convert tangents
                newtangents = rotation * newtangents;
                // correct w
                newtangents.w = Wtmp;
                tangentsArray[vertexIndex] = newtangents;

                // save normals
                normalsArray[vertexIndex] = rotation * mesh_normalsArray[i];

                // A zero-length template channel means the mesh had no data for it, so this
                // crystal's slots in that output channel are left unwritten.
                if (mesh_uv2Array.Length > 0)
                {
                    uv2Array[vertexIndex] = mesh_uv2Array[i];
                }
                if (mesh_uv3Array.Length > 0)
                {
                    uv3Array[vertexIndex] = mesh_uv3Array[i];
                }
                if (mesh_uv4Array.Length > 0)
                {
                    uv4Array[vertexIndex] = mesh_uv4Array[i];
                }
                if (mesh_uv5Array.Length > 0)
                {
                    uv5Array[vertexIndex] = mesh_uv5Array[i];
                }
                if (mesh_uv6Array.Length > 0)
                {
                    uv6Array[vertexIndex] = mesh_uv6Array[i];
                }
                if (mesh_uv7Array.Length > 0)
                {
                    uv7Array[vertexIndex] = mesh_uv7Array[i];
                }
                if (mesh_uv8Array.Length > 0)
                {
                    uv8Array[vertexIndex] = mesh_uv8Array[i];
                }
            }

            // offset triangle indices
            {
                // Triangle indices are copied slice by slice and shifted by this crystal's first
                // vertex slot, so they point at its own vertices in the combined vertex array.
                // Example: with a 24-vertex, 36-index template, crystal 2 writes index slots 72 to
                // 107, and a template index of 3 becomes 51.
                int k_meshtrianglecount = mesh_triangleArray.Length;
                for (int i = 0; i < k_meshtrianglecount; i++)
                {
                    triangleArray[index * k_meshtrianglecount + i] = mesh_triangleArray[i] + index * k_meshvertexcount;
                }
            }
        }
        /// <summary>
        /// BurstDiscard leaves this method out of Burst-compiled code, so it does its work only
        /// when called from managed code. It releases the buffers made by Initialize. The IsCreated
        /// checks skip handles that were never allocated, so it can run after a partial setup.
        /// </summary>
        [BurstDiscard]
        public void CleanUp(bool CleanMesh)
        {
            // dispose the buffers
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
            if (crystals.IsCreated)
            {
                crystals.Dispose();
            }
            if (meshCount.IsCreated)
            {
                meshCount.Dispose();
            }

            if (uv2Array.IsCreated)
            {
                uv2Array.Dispose();
            }
            if (uv3Array.IsCreated)
            {
                uv3Array.Dispose();
            }
            if (uv4Array.IsCreated)
            {
                uv4Array.Dispose();
            }
            if (uv5Array.IsCreated)
            {
                uv5Array.Dispose();
            }
            if (uv6Array.IsCreated)
            {
                uv6Array.Dispose();
            }
            if (uv7Array.IsCreated)
            {
                uv7Array.Dispose();
            }
            if (uv8Array.IsCreated)
            {
                uv8Array.Dispose();
            }

            // Passing false keeps the persistent template copies, so the next run with the same
            // shape needs only Initialize. Passing true also frees them, and SetMeshShape must
            // then run again before the next Initialize.
            if (CleanMesh)
            {
                // dispose the buffers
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
                if (mesh_uv2Array.IsCreated)
                {
                    mesh_uv2Array.Dispose();
                }
                if (mesh_uv3Array.IsCreated)
                {
                    mesh_uv3Array.Dispose();
                }
                if (mesh_uv4Array.IsCreated)
                {
                    mesh_uv4Array.Dispose();
                }
                if (mesh_uv5Array.IsCreated)
                {
                    mesh_uv5Array.Dispose();
                }
                if (mesh_uv6Array.IsCreated)
                {
                    mesh_uv6Array.Dispose();
                }
                if (mesh_uv7Array.IsCreated)
                {
                    mesh_uv7Array.Dispose();
                }
                if (mesh_uv8Array.IsCreated)
                {
                    mesh_uv8Array.Dispose();
                }
            }
        }
    }
}
