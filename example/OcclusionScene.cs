/*
 * Builds a camera on an inactive object and gives its OcclusionCamera a 32×32 render texture, a
 * blank compute shader and layer 30. It then activates the object and adds three cube targets in a
 * row. The targets' occlusion IDs, layers and renderer states are printed three times: after
 * enabling, after two frames, and after DisableOcclusion is turned on.
 */
using System;
using Sollevik.Core.Occlusion;
using UnityEngine;

/// <summary>A camera with OcclusionCamera (blank compute shader) and three OcclusionMesh targets.</summary>
public static class OcclusionScene
{
    public static void Run()
    {
        var camGo = new GameObject("OcclusionCamera");
        // The object stays inactive while the fields below are set, so its components are enabled
        // only after all of them are filled.
        camGo.SetActive(false);
        camGo.AddComponent<Camera>();
        var occlusion = camGo.AddComponent<OcclusionCamera>();
        occlusion.OcclusionMap = new RenderTexture(32, 32, 0);
        occlusion.VisibilityComputeShader = new ComputeShader { name = "Visibility (blank placeholder)" };
        occlusion.OcclusionLayer = 30;
        camGo.SetActive(true);

        var targets = new OcclusionMesh[3];
        for (int i = 0; i < targets.Length; i++)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Target" + i;
            go.transform.position = new Vector3(i * 2f, 0, 5);
            targets[i] = go.AddComponent<OcclusionMesh>();
        }

        Print("after enable", targets);
        Engine.RunFrames(2);
        Print("after 2 frames (nothing in the visibility buffer)", targets);
        // This is turned on between frames, and one frame is run so the change can show in the
        // next printout and in the camera's enabled flag.
        occlusion.DisableOcclusion = true;
        Engine.RunFrames(1);
        Print("DisableOcclusion on", targets);
        Console.WriteLine("camera enabled: " + occlusion.TargetCamera.enabled);
    }

    static void Print(string step, OcclusionMesh[] targets)
    {
        Console.WriteLine(step + ":");
        foreach (var t in targets)
            Console.WriteLine($"  {t.name}: occlusion ID {t.CurrentOcclusionID}, layer {t.gameObject.layer}, renderer on {t.GetComponent<MeshRenderer>().enabled}");
    }
}
