/*
 * Sets up a native ornament generator on an inactive object with a cube shape, a NativeCircle, a
 * NativeStar and a pipe extruder, then builds the pattern and prints the combined mesh and the
 * pipe mesh. An updater then animates the first algorithm's Radius, printed after each of three
 * 12-frame spans. Next, edit mode with the object selected and AutoUpdate on rebuilds with 120
 * copies. A last build with no shape prints the generator's errors. Print reads the first combiner
 * piece, so a pattern must have been built before each call.
 */
using System;
using Sollevik.Core.Pipe.Native;
using Sollevik.OrnamentGenerator.Native;
using Sollevik.OrnamentGenerator.Native.Algorithm;
using UnityEngine;

/// <summary>A native generator with NativeCircle then NativeStar and a pipe through the copies, then animated by the updater.</summary>
public static class OrnamentNativeScene
{
    public static void Run()
    {
        var go = new GameObject("OrnamentNative");
        go.SetActive(false);
        var generator = go.AddComponent<OrnamentGenerator_Native>();
        generator.BasicShape = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        generator.TargetMeshCount = 360;
        generator.ClampRange = true;
        generator.IterStep = 6.2832f;
        var circle = go.AddComponent<NativeCircle>();
        circle.Radius = 5;
        var star = go.AddComponent<NativeStar>();
        star.Radius = 2;
        star.Step = 24;
        star.StarStep = 2;
        go.AddComponent<PipeExtruder_Native>();
        // What the editor keeps in the scene once the object has been selected.
        generator.Algorithms = go.GetComponents<NativeAlgorithm>();
        go.SetActive(true);

        generator.CreatePattern();
        Print("NativeCircle (radius 5) + NativeStar (radius 2, step 24, star step 2), 360 copies", generator);

        var updater = go.AddComponent<OrnamentGenerator_NativeUpdater>();
        // TargetAlgorithm 0 indexes the Algorithms array, where the NativeCircle comes first
        // because it was added first; the printout reads circle.Radius to show the animated value.
        updater.NativeAnimations.Add(new NativeAlgorithmAnimation { TargetAlgorithm = 0, FieldKey = "Radius", curve = AnimationCurve.Linear(0, 0, 1, 1), start = 5, speed = 1, curvepower = 3 });
        for (int i = 0; i < 3; i++)
        {
            Engine.RunFrames(12);
            Print($"updater, time {Time.time:0.00}: NativeCircle radius {circle.Radius:0.00}", generator);
        }

        // Edit mode: the selected generator rebuilds at once on each redraw while AutoUpdate is on.
        Engine.IsPlaying = false;
        Engine.Selection.Add(go);
        generator.AutoUpdate = true;
        generator.TargetMeshCount = 120;
        Engine.RunFrames(1);
        Print("edit mode, AutoUpdate, 120 copies", generator);
        Engine.IsPlaying = true;

        generator.BasicShape = null;
        generator.CreatePattern();
        Console.WriteLine("no shape, errors: " + generator.Errors.Trim());
    }

    static void Print(string step, OrnamentGenerator_Native generator)
    {
        Mesh mesh = generator.combiner.pieces[0].meshfilter.sharedMesh;
        Mesh pipe = generator.GetComponent<MeshFilter>().sharedMesh;
        Console.WriteLine(step + ":");
        // The primitive cube has 24 vertices (four per face), so dividing the vertex count by 24
        // gives the number of cube copies, e.g. 8640 vertices for 360 copies.
        Console.WriteLine($"  {mesh.vertexCount} vertices ({mesh.vertexCount / 24} cubes), bounds center {mesh.bounds.center} size {mesh.bounds.size}");
        Console.WriteLine($"  pipe {pipe.vertexCount} vertices, {pipe.triangles.Length / 3} triangles, bounds size {pipe.bounds.size}");
    }
}
