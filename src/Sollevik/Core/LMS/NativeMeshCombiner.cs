using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;

namespace Sollevik.Core.LMS
{
    /// <summary>
    /// Turns the native arrays of a mesh job into Unity meshes. Each slot is one child piece
    /// (MeshFilter, MeshRenderer and, with HasCollision, a MeshCollider) that is built on first use
    /// and updated in place by later builds.
    /// </summary>
    public class NativeMeshCombiner : MonoBehaviour
    {
        [Tooltip("Adds and updates a MeshCollider on every piece")] public bool HasCollision = true;

        /// <summary>
        /// The pieces by slot. A slot may be set to null to detach its piece; the next build of that
        /// slot makes a new one.
        /// </summary>
        public List<NativeMeshPiece> pieces = new List<NativeMeshPiece>();

        // Managed copies of the native data, kept between builds so repeated builds do not allocate.
        Vector3[] verticeCache;
        int[] triangleCache;
        Vector2[] uvCache;
        Vector4[] tangentsCache;
        Vector3[] normalsCache;

        /// <summary>
        /// Builds the mesh of the piece at slot from the arrays, making the piece first if the slot is
        /// empty. NoCollider skips the collider for this build even when HasCollision is on.
        /// </summary>
        public void CreateMeshFromNative(ref NativeArray<Vector3> vertices, ref NativeArray<int> triangles, ref NativeArray<Vector2> uv, ref NativeArray<Vector4> tangents, ref NativeArray<Vector3> normals, int slot = 0, bool NoCollider = false)
        {
            while (pieces.Count <= slot)
            {
                pieces.Add(null);
            }
            NativeMeshPiece piece = pieces[slot];
            if (!piece)
            {
                piece = CreateMeshPiece(name + "_Piece" + slot, transform);
                pieces[slot] = piece;
            }

            UnityEngine.Mesh mesh = piece.meshfilter.sharedMesh;
            CreateMeshOnly(ref vertices, ref triangles, ref uv, ref tangents, ref normals, ref mesh);
            piece.meshfilter.sharedMesh = mesh;

            if (HasCollision && !NoCollider)
            {
                if (!piece.meshcollider)
                {
                    piece.meshcollider = piece.gameObject.AddComponent<MeshCollider>();
                }
                // Assigned again so the collider takes the changed mesh.
                piece.meshcollider.sharedMesh = null;
                piece.meshcollider.sharedMesh = mesh;
                piece.meshcollider.enabled = true;
            }
            else if (piece.meshcollider)
            {
                piece.meshcollider.enabled = false;
            }
        }

        /// <summary>
        /// Writes the arrays into target, which is created when null, without making a piece.
        /// </summary>
        public void CreateMeshOnly(ref NativeArray<Vector3> vertices, ref NativeArray<int> triangles, ref NativeArray<Vector2> uv, ref NativeArray<Vector4> tangents, ref NativeArray<Vector3> normals, ref UnityEngine.Mesh target)
        {
            if (target == null)
            {
                target = new UnityEngine.Mesh();
            }
            target.Clear();
            // 16 bit indices reach 65535 vertices.
            if (vertices.Length > 65535)
            {
                target.indexFormat = IndexFormat.UInt32;
            }
            target.vertices = copy(vertices, ref verticeCache);
            target.uv = copy(uv, ref uvCache);
            target.tangents = copy(tangents, ref tangentsCache);
            target.normals = copy(normals, ref normalsCache);
            target.triangles = copy(triangles, ref triangleCache);
            target.RecalculateBounds();
        }

        static T[] copy<T>(NativeArray<T> source, ref T[] cache) where T : struct
        {
            if (cache == null || cache.Length != source.Length)
            {
                cache = new T[source.Length];
            }
            source.CopyTo(cache);
            return cache;
        }

        /// <summary>
        /// Makes a hidden child object with the components of a piece.
        /// </summary>
        public NativeMeshPiece CreateMeshPiece(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable;
            go.transform.SetParent(parent, false);

            NativeMeshPiece piece = go.AddComponent<NativeMeshPiece>();
            piece.meshfilter = go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            if (HasCollision)
            {
                piece.meshcollider = go.AddComponent<MeshCollider>();
            }
            return piece;
        }

        /// <summary>
        /// Destroys the piece at slot and its mesh, leaving the slot empty.
        /// </summary>
        public void RemoveMeshAtSlot(int slot)
        {
            if (slot < pieces.Count && pieces[slot])
            {
                destroy(pieces[slot].meshfilter.sharedMesh);
                destroy(pieces[slot].gameObject);
            }
            if (slot < pieces.Count)
            {
                pieces[slot] = null;
            }
        }

        /// <summary>
        /// Frees the managed copies; the pieces keep their meshes.
        /// </summary>
        public void ClearMemory()
        {
            verticeCache = null;
            triangleCache = null;
            uvCache = null;
            tangentsCache = null;
            normalsCache = null;
        }

        /// <summary>
        /// Destroys every piece still in a slot and empties the list.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                RemoveMeshAtSlot(i);
            }
            pieces.Clear();
            ClearMemory();
        }

        static void destroy(Object obj)
        {
            if (!obj)
                return;
            if (Application.isPlaying)
                Destroy(obj);
            else
                DestroyImmediate(obj);
        }
    }
}
