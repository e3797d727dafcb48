using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// The mesh of one cell of a hull, on a child object with a MeshFilter and a MeshRenderer, and a MeshCollider
    /// once collision is enabled. The Set methods copy the lists, because calculators reuse them for the next cell.
    /// </summary>
    public class VoxelPiece : MonoBehaviour
    {
        public MeshFilter meshFilter;
        public MeshCollider meshCollider;

        Mesh mesh { get { return meshFilter.sharedMesh; } }

        internal static VoxelPiece Create(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            VoxelPiece piece = go.AddComponent<VoxelPiece>();
            piece.meshFilter = go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            piece.meshFilter.sharedMesh = new Mesh { name = name, indexFormat = IndexFormat.UInt32 };
            return piece;
        }

        public void Clear()
        {
            mesh.Clear();
        }

        /// <summary>
        /// Switches the collider on or off; switching it on also hands it the current mesh.
        /// </summary>
        public void EnableCollision(bool enable)
        {
            if (enable && !meshCollider)
                meshCollider = gameObject.AddComponent<MeshCollider>();
            if (meshCollider)
            {
                meshCollider.sharedMesh = mesh;
                meshCollider.enabled = enable;
            }
        }

        public void SetVertices(NativeList<Vector3> vertices)
        {
            mesh.SetVertices((NativeArray<Vector3>)vertices);
        }

        public void SetTriangles(NativeList<int> triangles)
        {
            mesh.SetTriangles((NativeArray<int>)triangles, 0);
        }

        public void SetNormals(NativeList<Vector3> normals)
        {
            mesh.SetNormals((NativeArray<Vector3>)normals);
        }

        public void SetTangents(NativeList<Vector4> tangents)
        {
            mesh.SetTangents((NativeArray<Vector4>)tangents);
        }

        public void SetUVs(int channel, NativeList<Vector2> uvs)
        {
            mesh.SetUVs(channel, (NativeArray<Vector2>)uvs);
        }

        public void SetUVs(int channel, NativeList<Vector4> uvs)
        {
            mesh.SetUVs(channel, (NativeArray<Vector4>)uvs);
        }

        public void SetColors(NativeList<Color> colors)
        {
            mesh.SetColors((NativeArray<Color>)colors);
        }
    }
}
