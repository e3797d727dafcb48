using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// Adds detail to the surface of a hull's pieces. A hull lists its modifiers in DetailGenerator and hands each
    /// finished piece with its vertices, triangles and normals to every enabled modifier that reports IsSave.
    /// </summary>
    public abstract class BasicSurfaceModifier : MonoBehaviour
    {
        public abstract bool IsSave();
        public abstract void DefineSurface(VoxelPiece piece, NativeList<Vector3> vertices, NativeList<int> triangles, NativeList<Vector3> normals, int slot);
        public abstract void SetSlotDirty(int slot);
        public abstract void PrepareWorks();
        public abstract void CompleteWorks();
        public abstract float GetChecksum();

        /// <summary>
        /// Keeps the first entry of each modifier listed more than once.
        /// </summary>
        public static void RemoveDuplicates(List<BasicSurfaceModifier> modifiers)
        {
            for (int i = modifiers.Count - 1; i > 0; i--)
            {
                if (modifiers.IndexOf(modifiers[i]) < i)
                    modifiers.RemoveAt(i);
            }
        }
    }
}
