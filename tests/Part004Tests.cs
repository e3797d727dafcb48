using System.Linq;
using Sollevik.Core.Occlusion;
using UnityEngine;
using Xunit;

public class Part004Tests : SceneTest
{
    class Target : IOcclusionTarget
    {
        public bool? Visible;
        /// <summary>
        /// Starting at uint.MaxValue lets a later 0 show that a call really passed ID 0.
        /// </summary>
        public uint LastID = uint.MaxValue;
        public void SetOcclusionVisible(uint id, bool visible) { Visible = visible; LastID = id; }
    }

    [Fact]
    public void ManagerIssuesReusesAndRoutesIDs()
    {
        var a = new Target(); var b = new Target(); var c = new Target();
        uint ia = OcclusionManager.RegisterOcclusionTarget(a);
        uint ib = OcclusionManager.RegisterOcclusionTarget(b);
        // IDs start at 1 and are unique; the buffer size is one past the highest ID issued.
        Assert.True(ia >= 1 && ib >= 1 && ia != ib);
        int size = OcclusionManager.RequiredVisibilityBufferSize;
        Assert.True(size > System.Math.Max(ia, ib));

        OcclusionManager.UnregisterOcclusionTarget(ia);
        // Unregistering the same ID twice is tolerated.
        OcclusionManager.UnregisterOcclusionTarget(ia);
        uint ic = OcclusionManager.RegisterOcclusionTarget(c);
        // The freed ID is handed out again, so the required buffer size does not grow.
        Assert.Equal(ia, ic);
        Assert.Equal(size, OcclusionManager.RequiredVisibilityBufferSize);

        OcclusionManager.SetVisibility(ic, false);
        Assert.False(c.Visible);
        Assert.Null(a.Visible);
        // An ID nobody holds is ignored rather than throwing.
        OcclusionManager.SetVisibility(9999, true);
        OcclusionManager.SetVisibilityOfAllTargets(true);
        Assert.True(b.Visible);
        Assert.True(c.Visible);
        // Broadcast visibility reaches targets with ID 0, not with their own IDs.
        Assert.Equal(0u, c.LastID);
        OcclusionManager.UnregisterOcclusionTarget(ib);
        OcclusionManager.UnregisterOcclusionTarget(ic);
    }

    [Fact]
    public void MeshRegistersOnEnableTogglesAndRestoresOnDisable()
    {
        Spawn<OcclusionCamera>("cam", c => { c.OcclusionLayer = 30; c.VisibilityComputeShader = new ComputeShader(); });
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.layer = 4;
        var mesh = go.AddComponent<OcclusionMesh>();
        var rend = go.GetComponent<MeshRenderer>();

        Assert.NotEqual(0, mesh.CurrentOcclusionID);
        // The mesh moves its object from layer 4 onto the camera's occlusion layer 30; disabling
        // it restores layer 4.
        Assert.Equal(30, go.layer);
        var block = new MaterialPropertyBlock();
        rend.GetPropertyBlock(block);
        Assert.Equal(mesh.CurrentOcclusionID, block.GetInteger("_OcclusionID"));

        OcclusionManager.SetVisibility((uint)mesh.CurrentOcclusionID, false);
        Assert.False(rend.enabled);
        // Calling the mesh directly with ID 0 still re-enables its renderer.
        mesh.SetOcclusionVisible(0, true);
        Assert.True(rend.enabled);

        int id = mesh.CurrentOcclusionID;
        OcclusionManager.SetVisibility((uint)id, false);
        // Disabling the mesh re-enables its renderer and unregisters it, so the old ID no longer
        // reaches it.
        mesh.enabled = false;
        Assert.True(rend.enabled);
        Assert.Equal(0, mesh.CurrentOcclusionID);
        Assert.Equal(4, go.layer);
        OcclusionManager.SetVisibility((uint)id, false);
        Assert.True(rend.enabled);
    }

    [Fact]
    public void CameraReadbackSetsVisibilityFromBufferAndDisableShowsAll()
    {
        // The host plays the GPU: the collect kernel marks the element of the second target only.
        var shader = new ComputeShader();
        shader.Kernels["ClearVisibility"] = (s, x, y, z) =>
        {
            var buf = s.Get<ComputeBuffer>("ClearVisibility", "_Visibility");
            // Clearing writes zeros over every element before collection runs.
            buf.SetData(new uint[buf.count]);
        };
        uint visibleElement = 0;
        shader.Kernels["CollectVisibility"] = (s, x, y, z) =>
        {
            var buf = s.Get<ComputeBuffer>("CollectVisibility", "_Visibility");
            var data = new uint[buf.count];
            // Only the element indexed by the second mesh's ID is set to 1.
            data[visibleElement] = 1;
            buf.SetData(data);
        };
        var cam = Spawn<OcclusionCamera>("cam", c =>
        {
            c.OcclusionMap = new RenderTexture(16, 16, 0);
            c.VisibilityComputeShader = shader;
            c.OcclusionLayer = 30;
        });
        var meshes = Enumerable.Range(0, 3).Select(i => GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<OcclusionMesh>()).ToArray();
        // The camera renders only the occlusion layer: 1 << 30.
        Assert.Equal(1 << 30, cam.GetComponent<Camera>().cullingMask);
        visibleElement = (uint)meshes[1].CurrentOcclusionID;

        Engine.RunFrames(1);
        Assert.Equal(new[] { "ClearVisibility", "CollectVisibility" }, shader.Dispatches);
        // Element i of the buffer holds ID i.
        var visible = meshes.Where(m => m.GetComponent<MeshRenderer>().enabled).ToArray();
        Assert.Equal(new[] { meshes[1] }, visible);
        Assert.True(cam.TargetCamera.enabled);
        // Disabling the camera makes every mesh visible again.
        cam.enabled = false;
        Assert.All(meshes, m => Assert.True(m.GetComponent<MeshRenderer>().enabled));
        cam.enabled = true;

        // With occlusion off, the next frame dispatches nothing (the count stays 2), turns the
        // target camera off and shows every mesh.
        cam.OcclusionDisabled = true;
        Engine.RunFrames(1);
        Assert.All(meshes, m => Assert.True(m.GetComponent<MeshRenderer>().enabled));
        Assert.False(cam.TargetCamera.enabled);
        Assert.Equal(2, shader.Dispatches.Count);
    }
}
