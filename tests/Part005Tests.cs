/*
 * Tests how a voxel modifier samples a shape onto a grid and writes that grid into an engine of
 * two voxel blocks. Each test builds the engine with Multiblock and adds a modifier aimed at it
 * through Modifier. It then calls ApplyVoxelModifier and reads the blocks' Voxels dictionaries,
 * keyed by MaxDepth coordinates local to each block. Shapes feeds the same three shape setups to
 * both theories. SamplePoint maps a stored key back to the world point it was sampled at, so grid
 * values can be checked against EvaluatePreview.
 */
using System.Collections.Generic;
using System.Linq;
using Sollevik.VoxelGen;
using Sollevik.VoxelGen.Modify;
using UnityEngine;
using Xunit;

public class Part005Tests : SceneTest
{
    // Two blocks of 32 units side by side; at depth 4 a voxel is 2 units and 4 voxels of MaxDepth 6.
    static VoxelGeneratorMultiblock Multiblock()
    {
        var root = new GameObject("Multiblock");
        for (int i = 0; i < 2; i++)
        {
            var block = new GameObject("Block " + i);
            block.transform.SetParent(root.transform, false);
            // Block i starts at x = 32 * i, so block 1 spans x 32..64 and a world x of 45 lies 13
            // units into it.
            block.transform.localPosition = new Vector3(32 * i, 0, 0);
            block.AddComponent<VoxelGenerator>();
        }
        // The multiblock component is added only after both child blocks exist.
        return root.AddComponent<VoxelGeneratorMultiblock>();
    }

    static VoxelModifier_V2 Modifier(VoxelShape_MetaShape shape, VoxelGeneratorMultiblock engine, Vector3 position)
    {
        // The targeting module is cast to the multiblock target inside the spawn callback so the
        // engine is set before the position is.
        var modifier = Spawn<VoxelModifier_V2>("Modifier", m =>
        {
            m.Shape = shape;
            ((VoxelModifier_TargetMultiblock)m.TargetingModule.TargetingModule).MultiBlock = engine;
        });
        modifier.transform.position = position;
        return modifier;
    }

    public static IEnumerable<object[]> Shapes() => new[]
    {
        new object[] { new VoxelShape_Fractal { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_C = 2, SpecialValue_D = 0.3f } },
        new object[] { new VoxelShape_Icosahedron { Bounds = Vector3.one * 12, Radius = 3, ShapeParameter = 5 } },
        new object[] { new VoxelShape_Mandelbox { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_A = -1.5f, SpecialValue_B = 5 } },
    };

    /// <summary>World point a stored cell was sampled at: its voxel's middle, or its lower corner with the marching cubes offset.</summary>
    static Vector3 SamplePoint(VoxelGenerator g, Vector3Int key, VoxelModifier_V2 m)
    {
        float size = g.GetVoxelSize(m.Depth);
        // The key is divided by the inner voxel size and then scaled to world units. For example,
        // key x 8 at depth 4 gives 8 / 4 = 2 voxels, times size 2 gives 4, plus the half voxel 1
        // without the offset, so local x is 5.
        return g.transform.TransformPoint((Vector3)key / g.GetInnerVoxelSize(m.Depth) * size + Vector3.one * (m.MarchingCubesOffset ? 0 : size * 0.5f));
    }

    [Theory]
    [MemberData(nameof(Shapes))]
    public void EachShapeFillsItsGridAroundThePositionAndWritesItIntoTheBlockItFallsIn(VoxelShape_MetaShape shape)
    {
        var engine = Multiblock();
        var position = new Vector3(45, 16.7f, 16);
        var modifier = Modifier(shape, engine, position);
        modifier.ApplyVoxelModifier(modifier.transform.position);

        // Bounds 12 over voxels of 2 plus 2 cells of extension: 8 cells an axis, each once, in voxels of MaxDepth.
        var cells = shape.ModifierTemplateData.ToList();
        Assert.Equal(512, cells.Count);
        Assert.Equal(512, cells.Select(c => (c.X, c.Y, c.Z)).Distinct().Count());
        // Keys step by 4 because one depth-4 voxel spans 4 MaxDepth voxels, so 8 cells give 0..28
        // on each axis.
        Assert.All(cells, c => Assert.True(c.Depth == 4 && c.X % 4 == 0 && c.X <= 28 && c.Y <= 28 && c.Z <= 28 && c.ID >= 0 && c.ID <= 255));

        // The grid lands in block 1, centred on the voxel the position falls in: (13, 16.7, 16) is voxel (6, 8, 8).
        VoxelGenerator block0 = engine.Generators[0], block1 = engine.Generators[1];
        Assert.Same(block1, engine.GetGenerator(position));
        Assert.Empty(block0.Voxels);
        Assert.Equal(512, block1.Voxels.Count);
        // Min key (8, 16, 16) is voxel (2, 4, 4), which is the centre voxel (6, 8, 8) minus 4
        // cells. Max key (36, 44, 44) is voxel (9, 11, 11), which is the centre plus 3.
        Assert.Equal(new Vector3Int(8, 16, 16), block1.Voxels.Keys.Aggregate(Vector3Int.Min));
        Assert.Equal(new Vector3Int(36, 44, 44), block1.Voxels.Keys.Aggregate(Vector3Int.Max));
        Assert.InRange(block1.GetVoxelID(position, 4), 1, shape.InitialID);
        // A point one radius plus 2 units from the centre lies outside the shape and reads 0.
        Assert.Equal(0, block1.GetVoxelID(position + Vector3.right * (shape.Radius + 2), 4));
    }

    [Fact]
    public void OverlapsKeepTheHigherValueNothingIsWrittenOutsideTheBlocksAndTheSelectedModifierDrawsItsPreview()
    {
        var engine = Multiblock();
        var position = new Vector3(45, 16.7f, 16);
        var first = Modifier(new VoxelShape_Fractal { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_C = 2, SpecialValue_D = 0.3f }, engine, position);
        first.ApplyVoxelModifier(position);
        VoxelGenerator block0 = engine.Generators[0], block1 = engine.Generators[1];

        // Where shapes overlap the higher value stays; outside every block nothing is written.
        var second = Modifier(new VoxelShape_Icosahedron { Bounds = Vector3.one * 12, Radius = 3, ShapeParameter = 5 }, engine, position + Vector3.right * 4);
        // IDs are copied before the second apply so each cell's old value can be compared
        // afterwards.
        var before = block1.Voxels.ToDictionary(v => v.Key, v => v.Value.ID);
        second.ApplyVoxelModifier(second.transform.position);
        Assert.All(before, v => Assert.True(block1.Voxels[v.Key].ID >= v.Value));
        Assert.True(block1.Voxels.Count > 512);
        int stored = block1.Voxels.Count;
        // World x 100 lies past the end of block 1 at x 64, so the combined count stays unchanged
        // and block 0 stays empty.
        second.ApplyVoxelModifier(new Vector3(100, 0, 0));
        Assert.Equal(stored, block1.Voxels.Count + block0.Voxels.Count);

        // The selected modifier draws its preview where the shape has a value.
        Engine.IsPlaying = false;
        Engine.Selection.Add(first.gameObject);
        Engine.RunFrames(1);
        // At least one gizmo but fewer than the 512 cells shows the preview is drawn only where
        // the shape has a value.
        Assert.InRange(Gizmos.DrawCalls, 1, 511);
    }

    [Fact]
    public void RotationScaleOffsetAndParametersChangeTheGrid()
    {
        var engine = Multiblock();
        var fractal = new VoxelShape_Fractal { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_C = 2, SpecialValue_D = 0.3f };
        var modifier = Modifier(fractal, engine, new Vector3(10.3f, 12.7f, 16.1f));
        var block = engine.Generators[0];
        Dictionary<Vector3Int, int> Apply()
        {
            // Clearing first makes each count reflect only the latest apply.
            block.Voxels.Clear();
            modifier.ApplyVoxelModifier(modifier.transform.position);
            return block.Voxels.ToDictionary(v => v.Key, v => v.Value.ID);
        }

        var plain = Apply();
        Assert.Equal(512, plain.Count);
        // Turned 45 degrees about y the box needs 12 * sqrt(2) / 2 = 8 (+2) cells on x and z.
        fractal.Rotation = new Vector3(0, 45, 0);
        // The y axis is not turned, so it keeps its 8 cells while x and z grow to 10.
        Assert.Equal(10 * 8 * 10, Apply().Count);
        fractal.Rotation = Vector3.zero;
        modifier.transform.rotation = Quaternion.Euler(0, 45, 0);
        // Turning the modifier's transform changes the grid the same way as turning the shape.
        Assert.Equal(800, Apply().Count);
        modifier.transform.rotation = Quaternion.identity;
        modifier.ShapeScale = 2;
        // Scale 2 doubles the bounds to 24, giving 24 / 2 = 12 cells plus 2, or 14 on each axis.
        Assert.Equal(14 * 14 * 14, Apply().Count);
        modifier.ShapeScale = 1;

        // The offset samples each voxel at its lower corner, half a voxel from its middle.
        modifier.MarchingCubesOffset = true;
        var corners = Apply();
        // Keys are ordered by their string form so the two key sets compare regardless of
        // dictionary order.
        Assert.Equal(plain.Keys.OrderBy(k => k.ToString()), corners.Keys.OrderBy(k => k.ToString()));
        Assert.NotEqual(plain, corners);
        var key = corners.First(c => c.Value > 0).Key;
        // The stored ID is the preview at the corner sample point, truncated to an int and clamped
        // to 0..255.
        Assert.Equal(corners[key], Mathf.Clamp((int)fractal.EvaluatePreview(modifier, SamplePoint(block, key, modifier)), 0, 255));
        modifier.MarchingCubesOffset = false;

        // A parameter change shows in the checksum, and the next apply calculates the grid again.
        float checksum = fractal.CalculateParametersChecksum();
        // Unchanged parameters reproduce the same grid.
        Assert.Equal(plain, Apply());
        fractal.SpecialValue_D = 0.1f;
        Assert.NotEqual(checksum, fractal.CalculateParametersChecksum());
        var changed = Apply();
        // Lowering SpecialValue_D keeps or raises every cell and raises the total.
        Assert.True(plain.All(v => changed[v.Key] >= v.Value) && changed.Values.Sum() > plain.Values.Sum());
    }

    [Theory]
    [MemberData(nameof(Shapes))]
    public void PreviewGivesTheGridsValuesAtTheSamePoints(VoxelShape_MetaShape shape)
    {
        var engine = Multiblock();
        shape.Rotation = new Vector3(20, 35, 0);
        var modifier = Modifier(shape, engine, new Vector3(10.3f, 12.7f, 16.1f));
        modifier.transform.rotation = Quaternion.Euler(0, 0, 10);
        modifier.ShapeScale = 2;
        modifier.ApplyVoxelModifier(modifier.transform.position);

        var block = engine.Generators[0];
        // At least one nonzero cell makes sure the comparison covers the shape and not only empty
        // cells.
        Assert.Contains(block.Voxels.Values, v => v.ID > 0);
        foreach (var cell in block.Voxels)
        {
            // The accepted range runs from one below the preview up to the preview, which covers
            // truncation toward zero.
            float preview = Mathf.Clamp(shape.EvaluatePreview(modifier, SamplePoint(block, cell.Key, modifier)), 0, 255);
            // The grid truncates the value to an int.
            Assert.InRange(cell.Value.ID, preview - 1.001f, preview + 0.001f);
        }
    }
}
