using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevik.Core.LMS
{
    /// <summary>
    /// Combines many meshes into child pieces of at most MaxVertex vertices each, so that a mesh never
    /// grows past what one renderer should draw.
    /// </summary>
    public class LargeMeshCombiner : MonoBehaviour
    {
        [Tooltip("Highest vertex count of one combined piece")]
        public int MaxVertex = 65000;
        [Tooltip("Additive combining starts new pieces instead of merging into the last one")]
        public bool SupressMerges;
        private Material material;

        private readonly List<MeshFilter> pieces = new List<MeshFilter>();

        /// <summary>
        /// Replaces all pieces with the combined meshes.
        /// </summary>
        public void CombineMesh(CombineInstance[] meshes, bool noCollider)
        {
            Reset();
            AdditiveCombineMesh(meshes, noCollider);
        }

        /// <summary>
        /// Appends the meshes to the existing pieces. The last piece takes them while it has room,
        /// unless SupressMerges is set.
        /// </summary>
        public void AdditiveCombineMesh(CombineInstance[] meshes, bool noCollider)
        {
            var batch = new List<CombineInstance>();
            int batchVertices = 0;
            MeshFilter target = null;

            if (!SupressMerges && pieces.Count > 0 && pieces[pieces.Count - 1])
            {
                target = pieces[pieces.Count - 1];
                // The last piece's own mesh is the first entry of its next combine.
                batch.Add(new CombineInstance { mesh = target.sharedMesh, transform = Matrix4x4.identity });
                batchVertices = target.sharedMesh.vertexCount;
            }

            foreach (CombineInstance instance in meshes)
            {
                if (instance.mesh == null)
                    continue;

                int count = instance.mesh.vertexCount;
                if (batchVertices > 0 && batchVertices + count > MaxVertex)
                {
                    BuildPiece(target, batch, noCollider);
                    target = null;
                    batch.Clear();
                    batchVertices = 0;
                }

                batch.Add(instance);
                batchVertices += count;
            }

            if (batch.Count > 0 && (target == null || batch.Count > 1))
                BuildPiece(target, batch, noCollider);
        }

        private void BuildPiece(MeshFilter target, List<CombineInstance> batch, bool noCollider)
        {
            var mesh = new UnityEngine.Mesh { name = "LMC_Piece" };
            mesh.indexFormat = IndexFormat.UInt32;
            mesh.CombineMeshes(batch.ToArray(), true, true);

            if (target == null)
            {
                var piece = new GameObject("LMC_Piece_" + pieces.Count);
                piece.transform.SetParent(transform, false);
                piece.layer = gameObject.layer;
                target = piece.AddComponent<MeshFilter>();
                piece.AddComponent<MeshRenderer>().sharedMaterial = material;
                pieces.Add(target);
            }

            target.sharedMesh = mesh;

            var meshCollider = target.GetComponent<MeshCollider>();
            if (!noCollider)
            {
                if (!meshCollider)
                    meshCollider = target.gameObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = mesh;
            }
            else if (meshCollider)
            {
                DestroyImmediate(meshCollider);
            }
        }

        /// <summary>
        /// Sets the material of the current and all later pieces.
        /// </summary>
        public void SetMaterial(Material newMaterial)
        {
            material = newMaterial;
            foreach (MeshFilter piece in pieces)
            {
                if (piece)
                    piece.GetComponent<MeshRenderer>().sharedMaterial = newMaterial;
            }
        }

        /// <summary>
        /// Removes all pieces.
        /// </summary>
        public void Reset()
        {
            foreach (MeshFilter piece in pieces)
            {
                if (piece)
                    DestroyImmediate(piece.gameObject);
            }
            pieces.Clear();
        }
    }
}
