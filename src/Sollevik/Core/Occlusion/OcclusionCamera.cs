/*
 * Renders only the occlusion layer into a render texture, then each LateUpdate runs two compute
 * kernels that clear and fill a per-ID visibility buffer and reads that buffer back
 * asynchronously. The readback callback passes each buffer slot to OcclusionManager, which toggles
 * the registered target holding that ID. While a readback is outstanding, the update is skipped
 * entirely, so only one is ever in flight. Awake publishes the layer and material through static
 * properties, which OcclusionMesh reads when it enables. When occlusion is switched off, every
 * target is shown and the camera stops rendering.
 */
using System;
using System.Runtime.CompilerServices;
using Sollevik.Core.SollevikAttributes;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevik.Core.Occlusion
{
    [RequireComponent(typeof(Camera))]
    public class OcclusionCamera : MonoBehaviour
    {
        [Header("Occlusion")]
        public Camera TargetCamera;
        public RenderTexture OcclusionMap;
        public ComputeShader VisibilityComputeShader;
        public Material Occlusionmaterial;
        public bool DisableOcclusion;
        [FrakLayer] public int OcclusionLayer;
        
        /// <summary>
        /// Static, so these hold the values of whichever instance ran Awake last; until one has
        /// run, the layer reads as 0 and the material as null.
        /// </summary>
        public static int             CurrentOcclusionLayer { get; private set; }
        public static Material        CurrentOcclusionMaterial { get; private set; }
        
        private ComputeBuffer visibilityBuffer;
        
        private int clearKernel;
        private int collectKernel;

        private int currentBufferSize;
        private bool readbackPending;

        void Awake()
        {
            if (TargetCamera == null)
            {
                TargetCamera = GetComponent<Camera>();
            }

            clearKernel = VisibilityComputeShader.FindKernel("ClearVisibility");
            collectKernel = VisibilityComputeShader.FindKernel("CollectVisibility");
            
            CurrentOcclusionLayer   = OcclusionLayer;
            CurrentOcclusionMaterial = Occlusionmaterial;
        }

        void OnEnable()
        {
            if (TargetCamera != null && OcclusionMap != null)
            {
                // Points the camera's output at OcclusionMap, which CollectVisibility reads later,
                // and limits what it draws to the occlusion layer.
                TargetCamera.targetTexture = OcclusionMap;
                TargetCamera.cullingMask = 1 << OcclusionLayer; // Only render meshes on this layer
            }
        }

        void LateUpdate()
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            if (OcclusionMap == null || VisibilityComputeShader == null)
                return;
            
            // only one outstanding readback at a time
            if (readbackPending)
                return;
            
            int requiredBufferSize = OcclusionManager.RequiredVisibilityBufferSize;
            // The size is the next unissued ID, so a value of 1 means no ID has ever been issued
            // and there is nothing to collect.
            if (requiredBufferSize <= 1)
                return;

            if (!DisableOcclusion)
            {
                // The order matters: the buffer must exist at the needed size, be zeroed, and then
                // be filled from the map before the readback copies it.
                EnsureVisibilityBuffer(requiredBufferSize);
                
                ClearVisibilityBuffer();
                CollectVisibility();

                RequestReadback();
                
                TargetCamera.enabled = true;
            }
            else
            {
                // Every target must be shown here, because targets hidden by the last readback
                // would otherwise stay hidden with no further updates.
                OcclusionManager.SetVisibilityOfAllTargets(true);
                TargetCamera.enabled = false;
            }
        }

        public void DebugOcclusionTexture()
        {
            AsyncGPUReadback.Request(OcclusionMap, 0, (request =>
            {
                if (request.hasError)
                {
                    Debug.LogError("Failed to read OcclusionMap");
                    return;
                }
                
                var data = request.GetData<uint>();
                int occlValues = 0;
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] == 30)
                    {
                        occlValues++;
                    }

                    if (data[i] > 0)
                    {
                        var single = BitConverter.Int32BitsToSingle((int) data[i]);
                        var value  = single * 64;
                        if (value == 30)
                            occlValues++;
                    }
                }

                if (occlValues > 0)
                {
                    Debug.Log("OcclusionMap values: " + string.Join(", ", occlValues));
                }
            }));
        }
        
        /// <summary>
        /// The buffer only grows: with 8 slots, a request for 5 keeps it, while a request for 12
        /// releases it and allocates 12 uint slots. Because IDs are recycled, the required size
        /// never shrinks.
        /// </summary>
        void EnsureVisibilityBuffer(int requiredSize)
        {
            if (visibilityBuffer != null && currentBufferSize >= requiredSize)
                return;

            visibilityBuffer?.Release();

            currentBufferSize = requiredSize;
            visibilityBuffer = new ComputeBuffer(currentBufferSize, sizeof(uint), ComputeBufferType.Structured);
        }
        
        void ClearVisibilityBuffer()
        {
            VisibilityComputeShader.SetInt("_VisibilityCount", currentBufferSize);
            VisibilityComputeShader.SetBuffer(clearKernel, "_Visibility", visibilityBuffer);
            // One group covers 64 slots, rounded up, so 100 slots give 2 groups.
            var groups = Mathf.CeilToInt(currentBufferSize / 64.0f);
            VisibilityComputeShader.Dispatch(clearKernel, groups, 1, 1);
        }
        
        void CollectVisibility()
        {
            VisibilityComputeShader.SetInt("_VisibilityCount", currentBufferSize);
            VisibilityComputeShader.SetInt("_TextureWidth", OcclusionMap.width);
            VisibilityComputeShader.SetInt("_TextureHeight", OcclusionMap.height);
            
            VisibilityComputeShader.SetTexture(collectKernel, "_OcclusionMap", OcclusionMap);
            VisibilityComputeShader.SetBuffer(collectKernel, "_Visibility", visibilityBuffer);

            // Groups of 8 by 8 pixels cover the whole map, rounded up, so a 1920 by 1080 map gives
            // 240 by 135 groups.
            var groupX = Mathf.CeilToInt(OcclusionMap.width / 8.0f);
            var groupY = Mathf.CeilToInt(OcclusionMap.height / 8.0f);
            VisibilityComputeShader.Dispatch(collectKernel, groupX, groupY, 1);
        }
        
        void RequestReadback()
        {
            // Set before the request so that UpdateVisibility skips frames until
            // OnVisibilityReadback clears the flag.
            readbackPending = true;
            AsyncGPUReadback.Request(visibilityBuffer, OnVisibilityReadback);
        }

        void OnVisibilityReadback(AsyncGPUReadbackRequest request)
        {
            // Cleared even on error, so a failed readback lets the next frame issue a new request
            // instead of stalling.
            readbackPending = false;
            if (request.hasError)
                return;

            var data = request.GetData<uint>();
            for (int i = 0; i < data.Length; i++)
            {
                // Element i holds ID i; element 0 and IDs with no registered target are ignored.
                OcclusionManager.SetVisibility((uint)i, data[i] != 0);
            }
        }
        
        void OnDisable()
        {
            // The next enable reallocates through EnsureVisibilityBuffer, since the size is reset
            // to 0. Targets hidden by the last readback are shown, as with DisableOcclusion.
            OcclusionManager.SetVisibilityOfAllTargets(true);
            visibilityBuffer?.Release();
            visibilityBuffer = null;
            currentBufferSize = 0;
        }

        public bool OcclusionDisabled
        {
            get => DisableOcclusion;
            set => DisableOcclusion = value;
        }
    }
}
