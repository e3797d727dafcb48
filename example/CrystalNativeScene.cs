/*
 * Runs a regional native crystal generator through placement, growth and each destruction mode,
 * printing regions and combiner slots after every step. Twenty crystals are placed in four groups,
 * the dirty regions are built by one frame, grown, and then cut by the destroyer in Remove,
 * ShatterIndividuals and ShatterRegion modes, with a final-mesh rebuild after each. Print reads
 * the generator's region dictionary, bank slot ids and dirty list together with the combiner's
 * pieces.
 */
using System;
using System.Linq;
using Sollevik.Core.LMS;
using Sollevik.CrystalGenerator.Native;
using Sollevik.CrystalGenerator.Positioning;
using UnityEngine;

/// <summary>A native crystal generator with crystals in four regions, grown, then cut by a destroyer in each mode.</summary>
public static class CrystalNativeScene
{
    public static void Run()
    {
        // A fixed seed makes the random growth and placement repeat from run to run.
        UnityEngine.Random.InitState(2);
        var go = new GameObject("NativeCrystals");
        // Inactive while configuring, so the components wake with these settings.
        go.SetActive(false);
        var combiner = go.AddComponent<NativeMeshCombiner>();
        var generator = go.AddComponent<CrystalGenerator_Native>();
        generator.CrystalShape = CrystalScene.CubeMesh();
        // A constant curve: the value is 1 everywhere over 0..1.
        generator.InitialSizeDistribution = AnimationCurve.Constant(0, 1, 1);
        generator.NewCrystalSize = 0.5f;
        generator.Growthspeed = 1.05f;
        generator.MaxSize = 1f;
        // With 6-unit sectors each group stays in one cell: offsets reach only ±1.6, so x runs
        // 7.4..10.6 around 9, inside 6..12.
        generator.SectorSize = 6;
        generator.NewCrystalchance = 40;
        go.AddComponent<CrystalPosition_RandomSphere>().Boundary = 5;
        var destroyer = go.AddComponent<CrystalDestroyer_Native>();
        destroyer.Debug_Mouse = false;
        go.SetActive(true);
        generator.Reset();

        // Five crystals in each of the regions (0,0,0), (1,0,0), (0,0,1) and (1,0,1).
        Vector3[] centers = { new Vector3(3, 3, 3), new Vector3(9, 3, 3), new Vector3(3, 3, 9), new Vector3(9, 3, 9) };
        foreach (var c in centers)
            for (int i = 0; i < 5; i++)
                generator.CreateCrystalAtPos(c + new Vector3(i - 2, 0, 0) * 0.8f);
        Print("CreateCrystalAtPos 20 times", generator, combiner);
        Engine.RunFrames(1);
        Print("after one frame (Update built the dirty regions)", generator, combiner);

        for (int i = 0; i < 5; i++) generator.CrystalGrowth();
        Print("5 growth steps (GrowChance 50)", generator, combiner);
        generator.UpdateFinalMesh();
        Print("UpdateFinalMesh", generator, combiner);

        destroyer.DestructionMode = CrystalDestructionMode.Remove;
        // Returns the produced pieces; their count is printed beside the region totals.
        var pieces = destroyer._DestroyCrystal(generator, centers[0], 1.0f);
        Print($"Remove at {centers[0]} radius 1 ({pieces.Count} pieces returned)", generator, combiner);
        generator.UpdateFinalMesh();
        Print("  rebuilt", generator, combiner);

        destroyer.DestructionMode = CrystalDestructionMode.ShatterIndividuals;
        destroyer.ColliderSetting = FragmentColliderSetting.Sphere;
        pieces = destroyer._DestroyCrystal(generator, centers[1], 2.0f);
        // Indexing pieces[0] assumes at least one fragment came back.
        Console.WriteLine($"ShatterIndividuals at {centers[1]} radius 2, Sphere colliders: {pieces.Count} fragment, {Vertices(pieces[0])} vertices, sphere radius {pieces[0].GetComponent<SphereCollider>().radius:0.00}, rigidbody {pieces[0].GetComponent<Rigidbody>() != null}");
        Print("  regions", generator, combiner);
        generator.UpdateFinalMesh();
        Print("  rebuilt", generator, combiner);

        destroyer.DestructionMode = CrystalDestructionMode.ShatterRegion;
        destroyer.ColliderSetting = FragmentColliderSetting.Convex;
        pieces = destroyer._DestroyCrystal(generator, centers[2], 1.0f);
        // Assumes the region piece has a parent transform.
        Console.WriteLine($"ShatterRegion at {centers[2]} radius 1, Convex colliders: {pieces.Count} region piece, {Vertices(pieces[0])} vertices, convex {pieces[0].meshcollider.convex}, parent {pieces[0].transform.parent.name}");
        Print("  regions", generator, combiner);
        generator.UpdateFinalMesh();
        Print("  rebuilt", generator, combiner);

        // Clearing the shape makes the next growth step report through Errors.
        generator.CrystalShape = null;
        generator.CrystalGrowth();
        Console.WriteLine("no CrystalShape, Errors: " + generator.Errors.Trim());
    }

    static int Vertices(NativeMeshPiece piece) => piece.meshfilter.sharedMesh.vertexCount;

    static void Print(string step, CrystalGenerator_Native generator, NativeMeshCombiner combiner)
    {
        // Regions are ordered by their bank slot id, so the listing follows slot order rather than
        // dictionary order.
        string regions = string.Join(", ", generator.ultracrystals.OrderBy(r => generator.bankIDs[r.Key])
            .Select(r => $"{r.Key}: {r.Value.Count} in slot {generator.bankIDs[r.Key]}"));
        // Unity's bool conversion on the piece prints '-' for an empty or destroyed slot.
        string slots = string.Join(", ", combiner.pieces.Select(p => p ? p.meshfilter.sharedMesh.vertexCount.ToString() : "-"));
        // DefaultIfEmpty(0) keeps Max from throwing when no crystals exist.
        float largest = generator.ultracrystals.SelectMany(r => r.Value).Select(m => m.lossyScale.x).DefaultIfEmpty(0).Max();
        Console.WriteLine($"{step}: {generator.CrystalCount} crystals, largest x scale {largest:0.000}, dirty regions {generator.requiresWork.Count}");
        Console.WriteLine($"  regions [{regions}], slot vertices [{slots}]");
    }
}
