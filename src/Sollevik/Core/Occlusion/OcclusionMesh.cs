/*
 * While enabled, registers a group of renderers under one occlusion ID, writes that ID into each
 * occlusion renderer's property block, and moves those renderers onto the camera's occlusion layer
 * so the occlusion pass draws them. Visibility results from the manager then enable or disable the
 * target renderers together. Disabling unregisters the ID, shows the targets again and restores
 * the saved layers.
 */
using Unity.Collections;
using UnityEngine;

namespace Sollevik.Core.Occlusion
{
    [DisallowMultipleComponent]
    public class OcclusionMesh : MonoBehaviour, IOcclusionTarget
    {
        [Header("Renderers rendered into the occlusion pass")]
        public MeshRenderer[] OcclusionRenderers;
        [Header("Renderers enabled/disabled by occlusion")]
        public MeshRenderer[] OcclusionTargets;
        [ReadOnly] public int CurrentOcclusionID;
        private uint occlusionID;
        private MaterialPropertyBlock propertyBlock;
        private int[] originalLayers;
        
        void Awake()
        {
            if (propertyBlock == null)
                propertyBlock = new MaterialPropertyBlock();
            
            // With nothing assigned, every child MeshRenderer, inactive ones included, serves as
            // an occlusion renderer, and the same renderers serve as the targets.
            if (OcclusionRenderers == null || OcclusionRenderers.Length == 0)
                OcclusionRenderers = GetComponentsInChildren<MeshRenderer>(true);
            if (OcclusionTargets == null || OcclusionTargets.Length == 0)
                OcclusionTargets = OcclusionRenderers;
        }
        
        void OnEnable()
        {
            occlusionID = OcclusionManager.RegisterOcclusionTarget(this);
            CurrentOcclusionID = (int)occlusionID;
            
            // store original layers
            originalLayers = new int[OcclusionRenderers.Length];
            
            // set occlusion id in material property block
            for (int i = 0; i < OcclusionRenderers.Length; i++)
            {
                var rend = OcclusionRenderers[i];
                if (!rend)
                    continue;
                
                // Indices match OcclusionRenderers, so OnDisable pairs each saved layer with its
                // renderer; slots for null renderers stay 0 and are skipped there as well.
                originalLayers[i] = rend.gameObject.layer;
                // The shared block is first filled with this renderer's existing overrides, so
                // those overrides are kept when the ID is added.
                rend.GetPropertyBlock(propertyBlock);
                propertyBlock.SetInteger("_OcclusionID", (int)occlusionID);
                rend.SetPropertyBlock(propertyBlock);
                
                // set occlusion renderer layer so that it gets caught by the occlusion camera
                rend.gameObject.layer = OcclusionCamera.CurrentOcclusionLayer;
            }
            
            // initial visibility setting
            SetOcclusionVisible(occlusionID, true);
        }

        void OnDisable()
        {
            // A zero ID means not registered, since the manager never issues 0. Targets that
            // occlusion hid are shown again, since nothing toggles them once unregistered.
            if (occlusionID != 0)
            {
                OcclusionManager.UnregisterOcclusionTarget(occlusionID);
                occlusionID = 0;
                CurrentOcclusionID = 0;
                SetOcclusionVisible(0, true);
            }

            if (originalLayers == null)
                return;
            
            // restore original layers
            for (int i = 0; i < OcclusionRenderers.Length; i++)
            {
                var rend = OcclusionRenderers[i];
                if (!rend)
                    continue;
                
                rend.gameObject.layer = originalLayers[i];
            }
        }

        /// <summary>
        /// The ID argument is ignored, and every non-null target is toggled together, which is why
        /// the manager can pass 0 when it addresses all targets.
        /// </summary>
        public void SetOcclusionVisible(uint occlusionID, bool visible)
        {
            for (int i = 0; i < OcclusionTargets.Length; i++)
            {
                var rend = OcclusionTargets[i];
                if (!rend)
                    continue;
                
                rend.enabled = visible;
            }
        }   
    }
}
