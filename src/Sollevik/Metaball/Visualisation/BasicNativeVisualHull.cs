using System.Collections;
using UnityEngine;

namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// Turns the density data of the chunk it sits under (engine) into meshes on child objects. The chunk starts
    /// it with InitVisualHull, marks regions dirty, and steps CalculateHullAsync until it yields null.
    /// </summary>
    public abstract class BasicNativeVisualHull : MonoBehaviour
    {
        public MetaGeneratorChunk engine;

        /// <summary>
        /// True when no dirty region waits to be calculated.
        /// </summary>
        public abstract bool IsIdle { get; }

        /// <summary>
        /// Calculates part of the dirty regions. A non-null yield asks the caller to come back next frame; the
        /// last value yielded is null.
        /// </summary>
        public abstract IEnumerator CalculateHullAsync();

        public abstract void InitVisualHull();
        public abstract void SetRegionsDirty(VoxelRegion region);
        public abstract void CleanUp();

        /// <summary>
        /// Destroys the meshes the hull made.
        /// </summary>
        public abstract void CleanVisualisation();

        /// <summary>
        /// Called on the hulls of a chunk that was copied in the editor, before the chunk drops its shared state.
        /// </summary>
        public virtual void OnDuplicate()
        {
        }
    }
}
