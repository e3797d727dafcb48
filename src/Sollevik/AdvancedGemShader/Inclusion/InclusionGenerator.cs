using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevik.AdvancedGemShader.Inclusion
{
    /// <summary>
    /// Builds a gem mesh from _OriginalMesh with inclusions inside it. Each AdditionalInclusion slot becomes one extra
    /// sub-mesh after the original's, so every slot draws with its own material. An inclusion is a small octahedron;
    /// a slot with flat Proportions, such as (1, 0.05, 1), makes cracks.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class InclusionGenerator : MonoBehaviour
    {
        public UnityEngine.Mesh _OriginalMesh;
        public List<AdditionalInclusionSlot> AdditionalInclusion = new List<AdditionalInclusionSlot>();

        private UnityEngine.Mesh generatedMesh;

        [System.Serializable]
        public class AdditionalInclusionSlot
        {
            public int NumInclusions;
            [Tooltip("Size of one inclusion, drawn between the two")]
            public float MinSize = 0.05f;
            public float MaxSize = 0.15f;
            [Tooltip("Scale of the three axes of an inclusion")]
            public Vector3 Proportions = Vector3.one;
            [Tooltip("How far from the centre towards the surface an inclusion may lie, from 0 to 1")]
            public float Depth = 0.7f;
            [HideInInspector]
            public List<Matrix4x4> Placements = new List<Matrix4x4>();
        }

        /// <summary>
        /// Rebuilds the mesh from _OriginalMesh and the slots. Unless keepInclusions is set, every slot is emptied
        /// first.
        /// </summary>
        public void Reset(bool keepInclusions)
        {
            if (!keepInclusions)
            {
                foreach (AdditionalInclusionSlot slot in AdditionalInclusion)
                {
                    slot.NumInclusions = 0;
                    slot.Placements.Clear();
                }
            }
            Rebuild();
        }

        /// <summary>
        /// Adds one inclusion to the slot, at a random place between the mesh centre and one of its vertices, with a
        /// random rotation and size (UnityEngine.Random, so the caller's seed decides), and rebuilds the mesh.
        /// </summary>
        public void AddAdditionalInclusion(int slotIndex)
        {
            AdditionalInclusionSlot slot = AdditionalInclusion[slotIndex];
            Vector3 center = Vector3.zero;
            Vector3 towards = Vector3.zero;
            if (_OriginalMesh)
            {
                Vector3[] vertices = _OriginalMesh.vertices;
                center = _OriginalMesh.bounds.center;
                towards = vertices.Length > 0 ? vertices[Random.Range(0, vertices.Length)] : center;
            }
            Vector3 position = Vector3.Lerp(center, towards, Random.Range(0f, slot.Depth));
            Quaternion rotation = Random.rotation;
            float size = Random.Range(slot.MinSize, slot.MaxSize);

            slot.Placements.Add(Matrix4x4.TRS(position, rotation, slot.Proportions * size));
            slot.NumInclusions = slot.Placements.Count;
            Rebuild();
        }

        private void Rebuild()
        {
            if (!generatedMesh)
            {
                generatedMesh = new UnityEngine.Mesh { name = "InclusionMesh" };
            }
            generatedMesh.Clear();
            GetComponent<MeshFilter>().sharedMesh = generatedMesh;
            if (!_OriginalMesh)
            {
                return;
            }

            List<Vector3> vertices = new List<Vector3>(_OriginalMesh.vertices);
            List<Vector3> normals = new List<Vector3>(_OriginalMesh.normals);
            List<Vector2> uvs = new List<Vector2>(_OriginalMesh.uv);
            bool hasNormals = normals.Count == vertices.Count;
            bool hasUVs = uvs.Count == vertices.Count;

            List<int[]> subMeshes = new List<int[]>();
            for (int i = 0; i < _OriginalMesh.subMeshCount; i++)
            {
                subMeshes.Add(_OriginalMesh.GetTriangles(i));
            }

            foreach (AdditionalInclusionSlot slot in AdditionalInclusion)
            {
                List<int> triangles = new List<int>();
                for (int i = 0; i < slot.NumInclusions && i < slot.Placements.Count; i++)
                {
                    AddOctahedron(slot.Placements[i], vertices, normals, triangles);
                }
                subMeshes.Add(triangles.ToArray());
            }

            if (hasUVs)
            {
                while (uvs.Count < vertices.Count)
                {
                    uvs.Add(Vector2.zero);
                }
            }

            generatedMesh.indexFormat = vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            generatedMesh.SetVertices(vertices);
            if (hasUVs)
            {
                generatedMesh.SetUVs(0, uvs);
            }
            generatedMesh.subMeshCount = subMeshes.Count;
            for (int i = 0; i < subMeshes.Count; i++)
            {
                generatedMesh.SetTriangles(subMeshes[i], i);
            }
            if (hasNormals)
            {
                generatedMesh.SetNormals(normals);
            }
            else
            {
                generatedMesh.RecalculateNormals();
            }
            generatedMesh.RecalculateBounds();
        }

        private static readonly Vector3[] Corners = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

        /// <summary>
        /// Eight flat-shaded faces, one for each octant, so every face has its own three vertices.
        /// </summary>
        private static void AddOctahedron(Matrix4x4 placement, List<Vector3> vertices, List<Vector3> normals, List<int> triangles)
        {
            for (int octant = 0; octant < 8; octant++)
            {
                Vector3 a = placement.MultiplyPoint3x4(Corners[(octant & 1) == 0 ? 0 : 1]);
                Vector3 b = placement.MultiplyPoint3x4(Corners[(octant & 2) == 0 ? 2 : 3]);
                Vector3 c = placement.MultiplyPoint3x4(Corners[(octant & 4) == 0 ? 4 : 5]);
                // An odd number of negative axes mirrors the face; swapping two corners keeps it facing outwards.
                int negatives = (octant & 1) + ((octant >> 1) & 1) + ((octant >> 2) & 1);
                if (negatives % 2 == 1)
                {
                    Vector3 swap = b;
                    b = c;
                    c = swap;
                }
                Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
                int start = vertices.Count;
                vertices.Add(a);
                vertices.Add(b);
                vertices.Add(c);
                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
                triangles.Add(start);
                triangles.Add(start + 1);
                triangles.Add(start + 2);
            }
        }
    }
}
