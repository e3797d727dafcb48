/*
 * Builds one metaball generator whose hull reports to a logging surface modifier, places a sphere
 * and a box, and starts the generator just by activating it. It prints the chunk count, the meshed
 * chunks and the hull, then moves the sphere and prints again. The log is shared between the hull
 * and Run: DefineSurface fills it during meshing and PrintLog empties it. Each report therefore
 * lists only the chunks meshed since the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Sollevik.Metaball;
using Sollevik.Metaball.Visualisation;
using UnityEngine;

/// <summary>
/// A metaball generator with an overlapping sphere and box: the chunks built and the extracted hull, then the
/// sphere moves and the chunks re-meshed are listed (a surface modifier on the hull notes each piece it is handed).
/// </summary>
public static class MetaballScene
{
    /// <summary>Notes the chunk of every piece the hull finishes.</summary>
    public class MeshingLog : BasicSurfaceModifier
    {
        /// <summary>
        /// A SortedSet lists a chunk meshed several times only once, in name order.
        /// </summary>
        public readonly SortedSet<string> Chunks = new SortedSet<string>();
        /// <summary>
        /// IsSave returns true, the other overrides do nothing and the checksum is always 0, so the
        /// modifier only records chunk names.
        /// </summary>
        public override bool IsSave() => true;
        public override void DefineSurface(VoxelPiece piece, NativeList<Vector3> vertices, NativeList<int> triangles, NativeList<Vector3> normals, int slot)
            => Chunks.Add(piece.GetComponentInParent<MetaGeneratorChunk>().name);
        public override void SetSlotDirty(int slot) { }
        public override void PrepareWorks() { }
        public override void CompleteWorks() { }
        public override float GetChecksum() => 0;
    }

    public static void Run()
    {
        var log = new GameObject("MeshingLog").AddComponent<MeshingLog>();

        // The hull from the out parameter is discarded; the log already reaches it through Build.
        var generator = Build(new Vector3Int(-2, -1, -1), new Vector3Int(1, 0, 1), 8, log, out _);
        var genGo = generator.gameObject;
        var sphere = Shape("Sphere", generator.MetaObjectsRoot, MetaType.Sphere, new Vector3(-3, 1, 1), 2.5f);
        // The sphere at x -3 with radius 2.5 and the box at x -0.5 with radius 2 are 2.5 apart,
        // less than 2.5 + 2 = 4.5, so they overlap.
        var box = Shape("Box", generator.MetaObjectsRoot, MetaType.Box, new Vector3(-0.5f, 1, 1), 2f);
        // BoxSize and RadialAxis are set after Shape returns, since Shape sets only type, radius
        // and multiplier.
        box.BoxSize = new Vector3(1.5f, 1, 1);
        box.RadialAxis = new Vector3(0.5f, 0.5f, 0.5f);

        // Build set InitializeOnStart, so activating the object is the only start needed; no
        // Initialize call follows.
        genGo.SetActive(true);
        Engine.RunFrames(10);
        Console.WriteLine($"chunks built: {generator.ExtensionCount}");
        PrintLog(log);
        PrintHull(generator);

        // Only the sphere moves, 5 units along z from 1 to 6; the box stays.
        sphere.transform.position = new Vector3(-3, 1, 6);
        Console.WriteLine("sphere moved to " + sphere.transform.position);
        Engine.RunFrames(10);
        Console.WriteLine($"chunks built: {generator.ExtensionCount}");
        PrintLog(log);
        PrintHull(generator);
    }

    /// <summary>An inactive generator that starts itself: chunks of 4 units, a hull of 2x2x2 cells of 8 voxels
    /// that reports to log, and an empty MetaObjectsRoot for the caller's shapes.</summary>
    public static MetaballGenerator Build(Vector3Int min, Vector3Int max, int loadContainerWidth, MeshingLog log, out MetaMarchingCubes_CPU_V2 hull)
    {
        var genGo = new GameObject("MetaballGenerator");
        genGo.SetActive(false);
        var generator = genGo.AddComponent<MetaballGenerator>();
        // With InitializeOnStart set, the generator starts itself once its object is activated.
        generator.InitializeOnStart = true;
        generator.LoadContainerWidth = loadContainerWidth;
        generator.BoundaryMin = min;
        generator.BoundaryMax = max;

        var template = new GameObject("ChunkTemplate").AddComponent<MetaGeneratorChunk>();
        template.transform.SetParent(genGo.transform, false);
        template.RootSize = 4;
        hull = new GameObject("Hull").AddComponent<MetaMarchingCubes_CPU_V2>();
        hull.transform.SetParent(template.transform, false);
        hull.width = 8;
        hull.Cell_Subdivision = 2;
        // Adding the log to DetailGenerator is how it is handed the finished pieces.
        hull.DetailGenerator.Add(log);
        generator.ChunkTemplate = template;

        generator.MetaObjectsRoot = new GameObject("Shapes").transform;
        generator.MetaObjectsRoot.SetParent(genGo.transform, false);
        return generator;
    }

    public static MetaBall_GameObject Shape(string name, Transform parent, MetaType type, Vector3 position, float radius, float multiplier = 255)
    {
        var shape = new GameObject(name).AddComponent<MetaBall_GameObject>();
        shape.transform.SetParent(parent, false);
        // The position is set after parenting, so it is a world position.
        shape.transform.position = position;
        shape.MetaObjectType = type;
        shape.TargetDimension = 0;
        shape.FinalMultiplier = multiplier;
        shape.Radius = radius;
        return shape;
    }

    static void PrintLog(MeshingLog log)
    {
        Console.WriteLine($"chunks meshed ({log.Chunks.Count}): " + string.Join(" ", log.Chunks));
        // Clearing after printing makes the next report show only chunks meshed after this point.
        log.Chunks.Clear();
    }

    static void PrintHull(MetaballGenerator generator)
    {
        var mesh = generator.ExtractHull(0);
        var b = mesh.bounds;
        // Each triangle takes three indices, so the triangle count is the index count divided by
        // three.
        Console.WriteLine($"hull: {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles, bounds {b.min} .. {b.max}");
    }
}
