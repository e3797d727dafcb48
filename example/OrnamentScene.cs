/*
 * Lays out twelve copies of a cube with OrnamentCrystal, first with a Circle alone and then with a
 * Spiral added to the same object. The crystal's mesh is rebuilt and printed after each step.
 * Print derives the copy count from the vertex counts and averages the vertices of the first three
 * copies to get their centres.
 */
using System;
using Sollevik.OrnamentGenerator;
using Sollevik.OrnamentGenerator.Algorithm;
using UnityEngine;

/// <summary>A cube shape laid out by a Circle, then by a Circle and a Spiral together, through OrnamentCrystal.</summary>
public static class OrnamentScene
{
    public static void Run()
    {
        var go = new GameObject("Ornament");
        var crystal = go.AddComponent<OrnamentCrystal>();
        crystal.BasicShape = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        crystal.MeshCount = 12;
        // 0.01 per copy times IterStep: Step 1 turns 30 degrees a copy.
        crystal.IterStep = 52.36f;
        var circle = go.AddComponent<Circle>();
        circle.Radius = 5;
        circle.RotateToCenter = true;
        crystal.CreatePattern();
        Print("Circle, radius 5", crystal);

        // The Spiral is added to the same object as the Circle, so the next CreatePattern uses
        // both.
        var spiral = go.AddComponent<Spiral>();
        spiral.Radius = 1;
        spiral.Step = 6;
        spiral.Ascension = 0.5f;
        spiral.SpiralPower = 0.2f;
        crystal.CreatePattern();
        Print("Circle + Spiral (radius 1, step 6, ascension 0.5, power 0.2)", crystal);
    }

    static void Print(string step, OrnamentCrystal crystal)
    {
        Mesh mesh = crystal.GetComponent<MeshFilter>().sharedMesh;
        Console.WriteLine(step + ":");
        Console.WriteLine($"  {mesh.vertexCount / crystal.BasicShape.vertexCount} copies, {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles, bounds center {mesh.bounds.center} size {mesh.bounds.size}");
        var v = mesh.vertices;
        for (int i = 0; i < 3; i++)
        {
            Vector3 c = Vector3.zero;
            // Each copy's vertices are taken as one contiguous block of 24, the cube's vertex
            // count, so copy i spans indices 24i to 24i+23 and their mean is that copy's centre.
            for (int k = 0; k < 24; k++) c += v[i * 24 + k];
            Console.WriteLine($"  copy {i} at {c / 24}");
        }
    }
}
