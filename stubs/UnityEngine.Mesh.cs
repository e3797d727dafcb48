// Stand-in of the Unity engine's Mesh, MeshFilter, Renderer/MeshRenderer, Material and Shader, for building and
// running the project outside Unity. The mesh is a real data container; renderers and materials only hold values.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] vertices_ = new Vector3[0];
        Vector3[] normals_ = new Vector3[0];
        Vector4[] tangents_ = new Vector4[0];
        Color[] colors_ = new Color[0];
        readonly Vector4[][] uvs = Enumerable.Range(0, 8).Select(_ => new Vector4[0]).ToArray();
        readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => vertices_.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])vertices_.Clone();
            set
            {
                vertices_ = (Vector3[])(value ?? new Vector3[0]).Clone();
                RecalculateBounds();
            }
        }
        /// <summary>
        /// Any array length is accepted here for normals, tangents and colors. Unity instead logs
        /// an error and ignores such an array when its length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])normals_.Clone(); set => normals_ = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector4[] tangents { get => (Vector4[])tangents_.Clone(); set => tangents_ = (Vector4[])(value ?? new Vector4[0]).Clone(); }
        public Color[] colors { get => (Color[])colors_.Clone(); set => colors_ = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            // Indices are stored unchecked in this stub. Unity refuses a triangle array whose
            // indices reach past the vertex count and logs an error.
            set { subMeshes.Clear(); subMeshes.Add((int[])(value ?? new int[0]).Clone()); }
        }

        Vector2[] GetUV2(int ch) => uvs[ch].Select(v => new Vector2(v.x, v.y)).ToArray();
        void SetUV2(int ch, Vector2[] v) => uvs[ch] = (v ?? new Vector2[0]).Select(x => new Vector4(x.x, x.y, 0, 0)).ToArray();
        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUV2(3, value); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUV2(4, value); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUV2(5, value); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUV2(6, value); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUV2(7, value); }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                while (subMeshes.Count > value && subMeshes.Count > 1) subMeshes.RemoveAt(subMeshes.Count - 1);
            }
        }

        public void Clear(bool keepVertexLayout = true)
        {
            vertices_ = new Vector3[0]; normals_ = new Vector3[0]; tangents_ = new Vector4[0]; colors_ = new Color[0];
            for (int i = 0; i < 8; i++) uvs[i] = new Vector4[0];
            triangles = new int[0];
            bounds = default;
        }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetVertices(NativeArray<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetNormals(NativeArray<Vector3> v) => normals = v.ToArray();
        public void SetTangents(NativeArray<Vector4> v) => tangents = v.ToArray();
        public void SetColors(NativeArray<Color> v) => colors = v.ToArray();

        public void SetUVs(int channel, List<Vector2> v) => SetUV2(channel, v.ToArray());
        public void SetUVs(int channel, NativeArray<Vector2> v) => SetUV2(channel, v.ToArray());
        public void SetUVs(int channel, NativeArray<Vector4> v) => uvs[channel] = v.ToArray();
        public void GetUVs(int channel, List<Vector2> v) { v.Clear(); v.AddRange(GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector4> v) { v.Clear(); v.AddRange(uvs[channel]); }

        /// <summary>
        /// calculateBounds is ignored here, so the bounds stay as the vertices setter left them.
        /// Unity recalculates the bounds when it is true.
        /// </summary>
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // A submesh index past the current count grows the submesh list in this stub. Unity
            // logs an error and sets nothing unless subMeshCount was raised first.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshes[submesh] = t.Select(i => i + baseVertex).ToArray();
        }
        public void SetTriangles(NativeArray<int> t, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetTriangles(t.ToArray(), submesh, calculateBounds, baseVertex);
        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void RecalculateBounds()
        {
            if (vertices_.Length == 0) { bounds = default; return; }
            Vector3 min = vertices_[0], max = vertices_[0];
            foreach (var v in vertices_) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices_.Length];
            foreach (var tris in subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    var face = Vector3.Cross(vertices_[tris[i + 1]] - vertices_[tris[i]], vertices_[tris[i + 2]] - vertices_[tris[i]]);
                    n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals_ = n;
        }

        public void RecalculateTangents()
        {
            int count = vertices_.Length;
            var tan1 = new Vector3[count];
            var tan2 = new Vector3[count];
            var uv0 = uvs[0];
            if (normals_.Length != count) RecalculateNormals();
            foreach (var tris in subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (uv0.Length != count) break;
                    Vector3 e1 = vertices_[b] - vertices_[a], e2 = vertices_[c] - vertices_[a];
                    float s1 = uv0[b].x - uv0[a].x, s2 = uv0[c].x - uv0[a].x, t1 = uv0[b].y - uv0[a].y, t2 = uv0[c].y - uv0[a].y;
                    float d = s1 * t2 - s2 * t1;
                    float r = Mathf.Abs(d) < 1e-12f ? 0f : 1f / d;
                    var sdir = (e1 * t2 - e2 * t1) * r;
                    var tdir = (e2 * s1 - e1 * s2) * r;
                    tan1[a] += sdir; tan1[b] += sdir; tan1[c] += sdir;
                    tan2[a] += tdir; tan2[b] += tdir; tan2[c] += tdir;
                }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                var n = normals_[i];
                var t = (tan1[i] - n * Vector3.Dot(n, tan1[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            tangents_ = result;
        }

        /// <summary>
        /// hasLightmapData is ignored in this stub. In Unity it applies each instance's lightmap
        /// scale and offset to the second UV channel.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<Vector4>(); var col = new List<Color>();
            var uvLists = Enumerable.Range(0, 8).Select(_ => new List<Vector4>()).ToArray();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int offset = v.Count;
                var matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                var normalMatrix = matrix.inverse.transpose;
                foreach (var p in m.vertices_) v.Add(matrix.MultiplyPoint3x4(p));
                bool hasN = m.normals_.Length == m.vertexCount;
                for (int i = 0; i < m.vertexCount; i++) n.Add(hasN ? normalMatrix.MultiplyVector(m.normals_[i]).normalized : Vector3.zero);
                bool hasT = m.tangents_.Length == m.vertexCount;
                for (int i = 0; i < m.vertexCount; i++)
                {
                    if (!hasT) { t.Add(Vector4.zero); continue; }
                    var dir = matrix.MultiplyVector(new Vector3(m.tangents_[i].x, m.tangents_[i].y, m.tangents_[i].z)).normalized;
                    t.Add(new Vector4(dir.x, dir.y, dir.z, m.tangents_[i].w));
                }
                bool hasC = m.colors_.Length == m.vertexCount;
                for (int i = 0; i < m.vertexCount; i++) col.Add(hasC ? m.colors_[i] : Color.white);
                for (int ch = 0; ch < 8; ch++)
                    for (int i = 0; i < m.vertexCount; i++) uvLists[ch].Add(m.uvs[ch].Length == m.vertexCount ? m.uvs[ch][i] : Vector4.zero);
                var tris = m.subMeshes[Mathf.Clamp(ci.subMeshIndex, 0, m.subMeshCount - 1)].Select(i => i + offset).ToArray();
                if (mergeSubMeshes) merged.AddRange(tris); else subs.Add(tris);
            }
            Clear();
            vertices = v.ToArray();
            normals_ = n.ToArray(); tangents_ = t.ToArray(); colors_ = col.ToArray();
            for (int ch = 0; ch < 8; ch++) uvs[ch] = uvLists[ch].Any(x => x != Vector4.zero) ? uvLists[ch].ToArray() : new Vector4[0];
            if (mergeSubMeshes) triangles = merged.ToArray();
            else
            {
                subMeshCount = Math.Max(1, subs.Count);
                for (int i = 0; i < subs.Count; i++) SetTriangles(subs[i], i);
            }
        }

        /// <summary>
        /// These do nothing here. In Unity they reorder the index and vertex data for the GPU, so
        /// there the vertex order can change, while here it stays as given.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        /// <summary>The built-in meshes of GameObject.CreatePrimitive (cube and plane as real geometry, others as a cube).</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Plane)
            {
                // The plane has only four corner vertices here. Unity's built-in plane has the
                // same 10 by 10 unit size but is split into a grid of 121 vertices.
                float s = 5f;
                m.vertices = new[] { new Vector3(-s, 0, -s), new Vector3(s, 0, -s), new Vector3(-s, 0, s), new Vector3(s, 0, s) };
                m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            }
            else
            {
                var v = new List<Vector3>(); var uv0 = new List<Vector2>(); var tri = new List<int>();
                Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                foreach (var d in dirs)
                {
                    var u = Mathf.Abs(d.y) > 0.5f ? Vector3.right : Vector3.up;
                    var w = Vector3.Cross(d, u);
                    int o = v.Count;
                    v.Add((d - u - w) * 0.5f); v.Add((d + u - w) * 0.5f); v.Add((d + u + w) * 0.5f); v.Add((d - u + w) * 0.5f);
                    uv0.Add(new Vector2(0, 0)); uv0.Add(new Vector2(0, 1)); uv0.Add(new Vector2(1, 1)); uv0.Add(new Vector2(1, 0));
                    tri.AddRange(new[] { o, o + 1, o + 2, o, o + 2, o + 3 });
                }
                m.vertices = v.ToArray(); m.uv = uv0.ToArray(); m.triangles = tri.ToArray();
            }
            m.RecalculateNormals();
            m.RecalculateTangents();
            return m;
        }
    }

    public sealed partial class MeshFilter : Component, ICloneState
    {
        Mesh mesh_;
        public Mesh sharedMesh { get => mesh_; set => mesh_ = value; }
        void ICloneState.CopyStateTo(object target) => ((MeshFilter)target).mesh_ = mesh_;
    }

    public partial class Renderer : Component, ICloneState
    {
        bool enabled_ = true;
        Material[] materials_ = new Material[0];
        MaterialPropertyBlock block;

        public bool enabled { get => enabled_; set => enabled_ = value; }
        public Material sharedMaterial { get => materials_.Length > 0 ? materials_[0] : null; set => materials_ = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set => materials_ = (Material[])(value ?? new Material[0]).Clone(); }
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock();
            block?.CopyFrom(properties);
        }
        void ICloneState.CopyStateTo(object target)
        {
            var r = (Renderer)target;
            r.enabled_ = enabled_; r.materials_ = (Material[])materials_.Clone();
            if (block != null) r.SetPropertyBlock(block);
        }
    }

    public sealed partial class MeshRenderer : Renderer { }

    public partial class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Named values of a renderer's property block (no drawing).</summary>
    public sealed partial class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var p in other.values) values[p.Key] = p.Value;
        }
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => values.TryGetValue(name, out var v) && v is int i ? i : 0;
    }

    public partial class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
    }
}
