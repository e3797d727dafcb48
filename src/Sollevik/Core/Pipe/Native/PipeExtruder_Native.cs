using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

namespace Sollevik.Core.Pipe.Native
{
    /// <summary>
    /// Extrudes a tube of Radius with Sides faces through a line of points, in order, into the mesh
    /// of this object's MeshFilter. The points are copied, so the caller may change its array as soon
    /// as CreateLineMesh returns.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class PipeExtruder_Native : MonoBehaviour
    {
        public float Radius = 0.1f;
        [Range(3, 64)] public int Sides = 8;

        public bool IsWorking { get; private set; }

        PipeExtruder_Job job;
        JobHandle handle;
        UnityEngine.Mesh pipe;

        public void CreateLineMesh(ref NativeArray<Vector3> positions)
        {
            if (IsWorking) return;
            IsWorking = true;

            // Buffers are kept while the point count stays the same.
            if (!job.points.IsCreated || job.points.Length != positions.Length || job.sides != Sides)
            {
                CleanMemory();
                int ring = Sides + 1;
                int rings = positions.Length;
                job.points = new NativeArray<Vector3>(rings, Allocator.Persistent);
                job.vertices = new NativeArray<Vector3>(rings * ring, Allocator.Persistent);
                job.normals = new NativeArray<Vector3>(rings * ring, Allocator.Persistent);
                job.tangents = new NativeArray<Vector4>(rings * ring, Allocator.Persistent);
                job.uv = new NativeArray<Vector2>(rings * ring, Allocator.Persistent);
                job.triangles = new NativeArray<int>(Mathf.Max(rings - 1, 0) * Sides * 6, Allocator.Persistent);
            }
            job.points.CopyFrom(positions);
            job.radius = Radius;
            job.sides = Sides;
            handle = job.Schedule();
            handle.Complete();

            if (pipe == null)
            {
                pipe = new UnityEngine.Mesh();
                pipe.name = name + "_Pipe";
            }
            pipe.Clear();
            pipe.indexFormat = job.vertices.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            pipe.SetVertices(job.vertices);
            pipe.SetNormals(job.normals);
            pipe.SetTangents(job.tangents);
            pipe.SetUVs(0, job.uv);
            pipe.SetTriangles(job.triangles, 0);
            pipe.RecalculateBounds();
            GetComponent<MeshFilter>().sharedMesh = pipe;

            IsWorking = false;
        }

        /// <summary>
        /// Frees the buffers; the pipe mesh stays.
        /// </summary>
        public void CleanMemory()
        {
            handle.Complete();
            job.CleanUp();
        }
    }

    /// <summary>
    /// One ring of sides + 1 vertices per point (the first and last share a place, so the uv wraps),
    /// turned to the line's direction there. Each ring's side vector is the one before carried along
    /// the line, so the tube does not twist.
    /// </summary>
    [BurstCompile]
    public struct PipeExtruder_Job : IJob
    {
        public float radius;
        public int sides;
        [ReadOnly] public NativeArray<Vector3> points;
        public NativeArray<Vector3> vertices;
        public NativeArray<Vector3> normals;
        public NativeArray<Vector4> tangents;
        public NativeArray<Vector2> uv;
        public NativeArray<int> triangles;

        public void Execute()
        {
            int ring = sides + 1;
            int count = points.Length;
            Vector3 direction = Vector3.forward;
            Vector3 side = Vector3.zero;
            for (int i = 0; i < count; i++)
            {
                // Central difference, one-sided at the ends; a point on top of its neighbours keeps
                // the direction before it.
                Vector3 d = points[Mathf.Min(i + 1, count - 1)] - points[Mathf.Max(i - 1, 0)];
                if (d.sqrMagnitude > 1e-12f)
                    direction = d.normalized;

                side -= direction * Vector3.Dot(side, direction);
                if (side.sqrMagnitude < 1e-12f)
                {
                    side = Vector3.Cross(direction, Vector3.up);
                    if (side.sqrMagnitude < 1e-12f)
                        side = Vector3.Cross(direction, Vector3.right);
                }
                side.Normalize();
                Vector3 up = Vector3.Cross(direction, side);

                for (int j = 0; j < ring; j++)
                {
                    float angle = j * 2 * Mathf.PI / sides;
                    Vector3 normal = side * Mathf.Cos(angle) + up * Mathf.Sin(angle);
                    int v = i * ring + j;
                    vertices[v] = points[i] + normal * radius;
                    normals[v] = normal;
                    tangents[v] = new Vector4(direction.x, direction.y, direction.z, 1);
                    uv[v] = new Vector2((float)j / sides, count > 1 ? (float)i / (count - 1) : 0);
                }
            }

            for (int i = 0; i < count - 1; i++)
            {
                for (int j = 0; j < sides; j++)
                {
                    int a = i * ring + j;
                    int b = a + ring;
                    int t = (i * sides + j) * 6;
                    triangles[t] = a;
                    triangles[t + 1] = a + 1;
                    triangles[t + 2] = b;
                    triangles[t + 3] = a + 1;
                    triangles[t + 4] = b + 1;
                    triangles[t + 5] = b;
                }
            }
        }

        public void CleanUp()
        {
            if (points.IsCreated)
                points.Dispose();
            if (vertices.IsCreated)
                vertices.Dispose();
            if (normals.IsCreated)
                normals.Dispose();
            if (tangents.IsCreated)
                tangents.Dispose();
            if (uv.IsCreated)
                uv.Dispose();
            if (triangles.IsCreated)
                triangles.Dispose();
        }
    }
}
