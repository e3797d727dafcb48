/*
 * Issues numeric IDs to occlusion targets, maps them back to their targets, and passes visibility
 * results to them; the camera sizes its buffer as the highest ID ever issued plus one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.Core.Occlusion
{
    public interface IOcclusionTarget
    {
        void SetOcclusionVisible(uint occlusionID, bool visible);
    }
    
    public static class OcclusionManager
    {
        // 0 is the resolved default for renderers without property blocks.
        private static uint nextOcclusionID = 1;

        private static readonly Stack<uint> freeOcclusionIDs = new Stack<uint>();
        
        private static readonly Dictionary<uint, IOcclusionTarget> occlusionTargets = new Dictionary<uint, IOcclusionTarget>();

        /// <summary>
        /// Covers IDs 1 to nextOcclusionID-1 plus the unused slot 0: after three targets register,
        /// the IDs are 1, 2 and 3 and the size is 4.
        /// </summary>
        public static int RequiredVisibilityBufferSize => (int)nextOcclusionID;
        
        public static void SetVisibilityOfAllTargets(bool visible)
        {
            // Passes ID 0 because the call applies to every target rather than to one ID.
            foreach (var idOcclusionTargetPair in occlusionTargets)
                idOcclusionTargetPair.Value.SetOcclusionVisible(0, visible);
        }
        
        public static void SetVisibility(uint occlusionID, bool visible)
        {
            if (!occlusionTargets.TryGetValue(occlusionID, out var target))
                return;

            target.SetOcclusionVisible(occlusionID, visible);
        }
        
        public static uint RegisterOcclusionTarget(IOcclusionTarget target)
        {
            uint occlusionID;
            // Freed IDs are reused last-in-first-out before new ones are issued, so the buffer
            // stays as small as the peak number of live targets.
            if (freeOcclusionIDs.Count > 0)
                occlusionID = freeOcclusionIDs.Pop();
            else
                occlusionID = nextOcclusionID++;

            occlusionTargets.Add(occlusionID, target);
            return occlusionID;
        }

        public static void UnregisterOcclusionTarget(uint occlusionID)
        {
            if (occlusionTargets.Remove(occlusionID))
                freeOcclusionIDs.Push(occlusionID);
        }   
    }
}
