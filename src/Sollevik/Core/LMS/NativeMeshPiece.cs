using UnityEngine;

namespace Sollevik.Core.LMS
{
    /// <summary>
    /// One child object of a NativeMeshCombiner, holding the mesh of one slot. The collider is null
    /// when the piece was made while the combiner had no collision.
    /// </summary>
    public class NativeMeshPiece : MonoBehaviour
    {
        public MeshFilter meshfilter;
        public MeshCollider meshcollider;
    }
}
