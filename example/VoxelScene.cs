/*
 * Creates two VoxelGenerator blocks 32 units apart under a VoxelGeneratorMultiblock. For each of
 * three shapes it makes a modifier aimed at that multiblock and applies it at one position in each
 * block. A second pass reapplies the fractal with a Y rotation, a doubled ShapeScale, the marching
 * cubes offset and a changed SpecialValue_D, undoing each change before the next. Apply clears
 * every block before writing, so each printout shows that one application alone.
 */
using System;
using System.Linq;
using Sollevik.VoxelGen;
using Sollevik.VoxelGen.Modify;
using UnityEngine;

/// <summary>
/// A multiblock of two generator blocks side by side, and a modifier with each shape in turn, applied at a position in
/// each block; then the fractal with a rotation, a ShapeScale, the marching cubes offset and a changed parameter.
/// </summary>
public static class VoxelScene
{
    /// <summary>
    /// The block origins sit at x 0 and x 32, so x 10.3 lies past the first origin and x 45 past
    /// the second. GetGenerator picks the target block for each position.
    /// </summary>
    static readonly Vector3[] Positions = { new Vector3(10.3f, 12.7f, 16.1f), new Vector3(45, 16, 16) };

    public static void Run()
    {
        var multiblock = new GameObject("Multiblock");
        for (int i = 0; i < 2; i++)
        {
            var block = new GameObject("Block " + i);
            block.transform.SetParent(multiblock.transform, false);
            block.transform.localPosition = new Vector3(32 * i, 0, 0);
            block.AddComponent<VoxelGenerator>();
        }
        // The multiblock component is added only after both child blocks exist, and its Generators
        // are read right afterwards.
        var engine = multiblock.AddComponent<VoxelGeneratorMultiblock>();
        var first = engine.Generators[0];
        Console.WriteLine($"multiblock: {engine.Generators.Length} blocks of {first.BlockSize} units, MaxDepth {first.MaxDepth}; depth 4: voxel size {first.GetVoxelSize(4)}, inner size {first.GetInnerVoxelSize(4)}");

        VoxelShape_MetaShape[] shapes =
        {
            new VoxelShape_Fractal { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_C = 2, SpecialValue_D = 0.3f },
            new VoxelShape_Icosahedron { Bounds = Vector3.one * 12, Radius = 3, ShapeParameter = 5 },
            new VoxelShape_Mandelbox { Bounds = Vector3.one * 12, Radius = 4, SpecialValue_A = -1.5f, SpecialValue_B = 5 },
        };
        var modifiers = new VoxelModifier_V2[shapes.Length];
        for (int i = 0; i < shapes.Length; i++)
        {
            var shape = shapes[i];
            var go = new GameObject(shape.GetType().Name);
            // The modifier's object stays inactive while Shape and the target multiblock are set,
            // so the modifier is enabled with both in place.
            go.SetActive(false);
            var modifier = modifiers[i] = go.AddComponent<VoxelModifier_V2>();
            modifier.Shape = shape;
            ((VoxelModifier_TargetMultiblock)modifier.TargetingModule.TargetingModule).MultiBlock = engine;
            go.SetActive(true);
            Console.WriteLine($"{shape.GetType().Name}, Bounds {shape.Bounds}, Radius {shape.Radius}, InitialID {shape.InitialID}, checksum {shape.CalculateParametersChecksum()}:");
            foreach (var position in Positions)
                Apply(modifier, engine, position, "at " + position);
        }

        var fractal = (VoxelShape_Fractal)shapes[0];
        var fractalModifier = modifiers[0];
        Console.WriteLine("VoxelShape_Fractal again, at " + Positions[0] + ":");
        // Each variation is undone before the next one, so every line differs from the plain
        // fractal in exactly one setting.
        fractal.Rotation = new Vector3(0, 45, 0);
        Apply(fractalModifier, engine, Positions[0], "Rotation (0, 45, 0)");
        fractal.Rotation = Vector3.zero;
        fractalModifier.ShapeScale = 2;
        Apply(fractalModifier, engine, Positions[0], "ShapeScale 2");
        fractalModifier.ShapeScale = 1;
        fractalModifier.MarchingCubesOffset = true;
        Apply(fractalModifier, engine, Positions[0], "MarchingCubesOffset");
        fractalModifier.MarchingCubesOffset = false;
        fractal.SpecialValue_D = 0.1f;
        Apply(fractalModifier, engine, Positions[0], $"SpecialValue_D 0.1 (checksum {fractal.CalculateParametersChecksum()})");
    }

    /// <summary>Applies the modifier at the position on empty blocks and prints what was written.</summary>
    static void Apply(VoxelModifier_V2 modifier, VoxelGeneratorMultiblock engine, Vector3 position, string step)
    {
        // Clearing every block's voxels first makes the counts printed below belong to this
        // application alone.
        foreach (var g in engine.Generators) g.Voxels.Clear();
        modifier.transform.position = position;
        modifier.ApplyVoxelModifier(modifier.transform.position);
        var target = engine.GetGenerator(position);
        var shape = modifier.Shape;
        int cells = shape.ModifierTemplateData.Length;
        float voxelsize = target.GetVoxelSize(modifier.Depth);
        // This point lies one voxel past the shape's scaled radius along +X. For example, radius
        // 4, ShapeScale 2 and voxel size v give position + (8 + v, 0, 0).
        var outside = position + Vector3.right * (shape.Radius * modifier.ShapeScale + voxelsize);
        // Counts from the target block and from the other block show whether any cells were
        // written across the block boundary.
        Console.WriteLine($"  {step}: {cells} cells into {target.name} (stored there {target.Voxels.Count}, in the other block {engine.Generators.Where(g => g != target).Sum(g => g.Voxels.Count)}), "
            + $"{target.Voxels.Values.Count(v => v.ID > 0)} above 0, highest {target.Voxels.Values.Max(v => v.ID)}");
        Console.WriteLine($"    centre's voxel {target.GetVoxelID(position, modifier.Depth)} (preview at the centre {shape.EvaluatePreview(modifier, position):0.##}), "
            + $"just outside at {outside}: {target.GetVoxelID(outside, modifier.Depth)}");
    }
}
