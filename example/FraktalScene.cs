/*
 * Builds a native fractal from a cube pattern with three scaled child cubes and prints the
 * combined mesh after each change. The pattern child offsets and Iterations are set before
 * activation, then CreateFractal runs. An updater component rebuilds the fractal once a child
 * moves, and the cutoff, an oversized iteration count, Reset and a missing pattern are tried in
 * turn. Print reads the first piece of the generator's combiner.
 */
using System;
using Sollevik.Core.LMS;
using Sollevik.FraktalGen.Native;
using UnityEngine;

/// <summary>A cube pattern with three child steps, built into a fractal of three iterations, then changed through the updater.</summary>
public static class FraktalScene
{
    public static void Run()
    {
        var go = new GameObject("Fraktal");
        go.SetActive(false);
        var generator = go.AddComponent<FraktalGenerator_Native>();
        var pattern = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pattern.name = "Pattern";
        // worldPositionStays false keeps the pattern's local transform under the generator.
        pattern.transform.SetParent(go.transform, false);
        Vector3[] steps = { Vector3.right, Vector3.up, Vector3.forward };
        foreach (var step in steps)
        {
            var child = GameObject.CreatePrimitive(PrimitiveType.Cube);
            child.transform.SetParent(pattern.transform, false);
            // Each child sits 0.75 along one axis at half scale.
            child.transform.localPosition = step * 0.75f;
            child.transform.localScale = Vector3.one * 0.5f;
        }
        generator.FraktalPattern = pattern.GetComponent<MeshFilter>();
        generator.Iterations = 3;
        go.SetActive(true);

        Console.WriteLine($"pattern: {pattern.GetComponent<MeshFilter>().sharedMesh.vertexCount} vertices, {pattern.transform.childCount} child steps, Iterations {generator.Iterations}");
        Console.WriteLine($"total pieces: {generator.CalculateTotalPieces(generator.Iterations)}");
        generator.CreateFractal();
        Print("CreateFractal (play mode, RealTimeBuilding)", generator);

        var updater = go.AddComponent<FraktalGenerator_NativeUpdater>();
        Engine.RunFrames(3);
        // Child 0 moves from 0.75 to 1 on x; the frames that follow let the updater rebuild.
        pattern.transform.GetChild(0).localPosition = Vector3.right;
        Engine.RunFrames(3);
        Console.WriteLine($"pattern renderer on: {pattern.GetComponent<MeshRenderer>().enabled}");
        Print("child 0 moved to (1, 0, 0), updater rebuilt", generator);

        generator.Iteration_Cutoff = 2;
        generator.CreateFractal();
        Print("Iteration_Cutoff 2", generator);

        generator.Iterations = 11;
        generator.CreateFractal();
        Console.WriteLine("Iterations 11, warnings: " + generator.Warnings.Trim());

        generator.Reset(false);
        Engine.RunFrames(1);
        Console.WriteLine($"Reset(false): pieces {generator.combiner.pieces.Count}, children of Fraktal {go.transform.childCount}, pattern active {pattern.activeSelf}");
        generator.FraktalPattern = null;
        generator.CreateFractal();
        Console.WriteLine("no pattern, errors: " + generator.Errors.Trim());
    }

    static void Print(string step, FraktalGenerator_Native generator)
    {
        // Assumes the combiner holds at least one piece.
        Mesh mesh = generator.combiner.pieces[0].meshfilter.sharedMesh;
        Console.WriteLine(step + ":");
        // A Unity cube has 24 vertices (4 per face × 6) and 12 triangles, so vertexCount / 24
        // counts cubes.
        Console.WriteLine($"  {mesh.vertexCount} vertices ({mesh.vertexCount / 24} cubes), {mesh.triangles.Length / 3} triangles, bounds center {mesh.bounds.center} size {mesh.bounds.size}");
    }
}
