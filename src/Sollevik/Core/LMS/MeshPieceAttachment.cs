using UnityEngine;

namespace Sollevik.Core.LMS
{
    /// <summary>
    /// An effect that a destroyer applies to every mesh piece it breaks off; put subclasses next to the destroyer.
    /// </summary>
    public abstract class MeshPieceAttachment : MonoBehaviour
    {
        /// <summary>
        /// Applies the effect to the piece's GameObject.
        /// </summary>
        public abstract void Effect(GameObject piece);
    }
}
