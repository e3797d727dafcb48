/*
 * Exercises ray-cast crystal generators against plane colliders. Run drives one generator through
 * CrystalGrowing by frames, stopping, refuelling and resetting it, then grows with no collider to
 * hit, checks the error and hint reporting, and finishes with a paint generator and an extreme
 * generator. Modules places a generator per positioning module, each 50 units further along x, and
 * prints the spread of the resulting crystal positions. The Print helpers report piece and vertex
 * totals from each combiner's child mesh filters.
 */
using System;
using System.Linq;
using Sollevik.Core.LMS;
using Sollevik.CrystalGenerator;
using Sollevik.CrystalGenerator.Positioning;
using UnityEngine;

/// <summary>A crystal generator 5 units above a plane collider, its Box module casting down, grown by CrystalGrowing.</summary>
public static class CrystalScene
{
    public static void Run()
    {
        // Fixed seed for repeatable output.
        UnityEngine.Random.InitState(1);
        var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        // Layer 8 is the only layer the generators' collision masks select.
        plane.layer = 8;
        plane.AddComponent<MeshCollider>().sharedMesh = plane.GetComponent<MeshFilter>().sharedMesh;

        var go = new GameObject("Crystals");
        go.SetActive(false);
        go.transform.position = new Vector3(0, 5, 0);
        // A 90° x rotation maps local forward (0, 0, 1) to world (0, −1, 0).
        go.transform.rotation = Quaternion.Euler(90, 0, 0); // local +z points down
        var combiner = go.AddComponent<LargeMeshCombiner>();
        var generator = go.AddComponent<CrystalGenerator>();
        generator.CrystalShape = CubeMesh();
        // 1 << 8 = 256, a mask holding only layer 8.
        generator.CollisionLayer = 1 << 8;
        generator.MaxCrystalCount = 20;
        generator.NewCrystalchance = 60;
        generator.NewCrystalSize = 0.5f;
        generator.NewCrystalScaleMin = new Vector3(0.5f, 1, 0.5f);
        generator.NewCrystalScaleMax = new Vector3(1, 3, 1);
        generator.MaxSize = 1.5f;
        var box = go.AddComponent<CrystalPosition_Box>();
        // The z extent runs along local z, which the rotation points down toward the plane 5 units
        // below.
        box.BOX_Size = new Vector3(8, 8, 20);
        generator.NewPositioning = box;
        var growing = go.AddComponent<CrystalGrowing>();
        // The editor fills these hidden references when the object is selected.
        growing.generator = generator;
        growing.combiner = combiner;
        growing.GrowSpeed_Min = 1;
        growing.GrowSpeed_Max = 3;
        growing.GrowFuel = 60;
        // Logs the frame at which the listener fires.
        growing.OnUsedUpFuel.AddListener(() => Console.WriteLine($"  OnUsedUpFuel at frame {Time.frameCount}"));
        go.SetActive(true);

        Console.WriteLine($"plane collider on layer 8 at y 0, generator at {go.transform.position} looking down, Box module {box.BOX_Size}, fuel {growing.GrowFuel}");
        growing._Play();
        Engine.RunFrames(12);
        Print("after 12 frames", generator, growing, combiner);
        Engine.RunFrames(60);
        Print("after 72 frames", generator, growing, combiner);
        // Read after Start has run during the frames above.
        Console.WriteLine($"combiner after _OptimizeForGrowing in Start: MaxVertex {combiner.MaxVertex}, SupressMerges {combiner.SupressMerges}");

        growing._Stop();
        growing.GrowFuel = 20;
        // Ten frames after stopping and setting fuel to 20, printed before any reset.
        Engine.RunFrames(10);
        Print("_Stop, fuel 20, 10 frames", generator, growing, combiner);
        growing._ResetAndPlay();
        // Printed straight after the reset, with no frame run in between.
        Print("_ResetAndPlay", generator, growing, combiner);
        Engine.RunFrames(30);
        Print("30 frames later", generator, growing, combiner);

        // With the plane inactive its collider is no longer hit; the cap goes to 1000 so the count
        // cannot hold new crystals back.
        plane.SetActive(false);
        generator.MaxCrystalCount = 1000;
        int before = generator.CrystalCount;
        for (int i = 0; i < 20; i++) generator.CrystalGrowth();
        // New crystals are counted as the difference from the count taken before the 20 steps.
        Console.WriteLine($"plane removed, 20 growth steps: {generator.CrystalCount - before} new crystals (every ray misses)");

        generator.CrystalShape = null;
        generator.CrystalGrowth();
        // Newlines become separators so the errors print on one line.
        Console.WriteLine("no CrystalShape, Errors: " + generator.Errors.Trim().Replace("\n", " | "));
        // DestroyImmediate removes the module now instead of at frame end, before the generator's
        // references and mask are cleared.
        UnityEngine.Object.DestroyImmediate(box);
        generator.NewPositioning = null;
        generator.CollisionLayer = 0;
        generator.CheckHints();
        // Double newlines are replaced before single ones, so paragraph breaks become ' | ' and
        // the remaining line breaks become spaces.
        Console.WriteLine("no module, layer Nothing, Hints: " + generator.Hints.Trim().Replace("\n\n", " | ").Replace("\n", " "));

        var paintGo = new GameObject("Paint");
        var paint = paintGo.AddComponent<CrystalGenerator_Paint>();
        paint.CrystalShape = CubeMesh();
        paint.NewCrystalchance = 100;
        paint.NewCrystalSize = 0.5f;
        paint.MaxSize = 1;
        // The combiner is fetched, not added; PrintCombined needs one on this object.
        var paintCombiner = paintGo.GetComponent<LargeMeshCombiner>();
        // Three strokes 4 units apart, each grown for 3 steps at chance 100, then rebuilt and
        // printed.
        foreach (var brush in new[] { new Vector3(-4, 0, 0), new Vector3(0, 0, 0), new Vector3(4, 0, 0) })
        {
            paint.PaintPosition = brush;
            for (int i = 0; i < 3; i++) paint.CrystalGrowth();
            paint.UpdateFinalMesh();
            Console.Write($"Paint stroke at {brush}: ");
            PrintCombined(paintCombiner);
        }

        var extremeGo = new GameObject("Extreme");
        var extreme = extremeGo.AddComponent<ExtremeCrystalGenerator>();
        extreme.CrystalShape = CubeMesh();
        extreme.MaxCrystalCount = 10;
        extreme.NewCrystalSize = 0.5f;
        extreme.MaxSize = 1;
        var sphere = extremeGo.AddComponent<CrystalPosition_RandomSphere>();
        sphere.Volume = true;
        sphere.MaxSize = 3;
        // Three batches of 15 steps against a cap of 10; each batch prints the running total.
        for (int batch = 1; batch <= 3; batch++)
        {
            for (int i = 0; i < 15; i++) extreme.CrystalGrowth();
            extreme.UpdateFinalMesh();
            Console.Write($"Extreme batch {batch} (15 steps, MaxCrystalCount 10): {extreme.CrystalCount} crystals in total, ");
            PrintCombined(extremeGo.GetComponent<LargeMeshCombiner>());
        }
    }

    /// <summary>Each positioning module on its own generator 3 units above a wide plane collider: 30 growth steps each.</summary>
    public static void Modules()
    {
        UnityEngine.Random.InitState(3);
        var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.layer = 8;
        // The plane primitive is 10 units across, so scale 200 makes it 2000 wide, under every
        // generator on the 50-unit row.
        plane.transform.localScale = new Vector3(200, 1, 200);
        plane.AddComponent<MeshCollider>().sharedMesh = plane.GetComponent<MeshFilter>().sharedMesh;
        Console.WriteLine("each module: 30 growth steps at chance 100, generator at y 3 above a plane collider (layer 8); world positions of the crystals:");
        int n = 0;
        // Each call builds a fresh generator; n++ spaces them 50 units apart on x so their
        // crystals and colliders stay apart.
        void Module<T>(string about, bool down, Action<T> setup, float y = 3) where T : CrystalPosition
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.position = new Vector3(50 * n++, y, 0);
            if (down) go.transform.rotation = Quaternion.Euler(90, 0, 0);
            var generator = go.AddComponent<CrystalGenerator>();
            generator.CrystalShape = CubeMesh();
            generator.CollisionLayer = 1 << 8;
            generator.NewCrystalchance = 100;
            generator.MaxCrystalCount = 100;
            generator.CanGrow = false;
            setup(go.AddComponent<T>());
            for (int i = 0; i < 30; i++) generator.CrystalGrowth();
            // Crystal positions are local; TransformPoint brings them to world space, and
            // subtracting the generator position makes them relative to it.
            var points = generator.Crystals.Select(c => go.transform.TransformPoint(c.position) - go.transform.position).ToArray();
            // Left empty when nothing was placed, since Min and Max throw on an empty array;
            // adding y back gives world heights.
            string range = points.Length == 0 ? "" : $", distance {points.Min(p => p.magnitude):0.00}..{points.Max(p => p.magnitude):0.00}, y {points.Min(p => p.y) + y:0.00}..{points.Max(p => p.y) + y:0.00}, x {points.Min(p => p.x):0.00}..{points.Max(p => p.x):0.00}";
            Console.WriteLine($"  {typeof(T).Name}, {about}: {points.Length} placed{range}");
        }
        Module<CrystalPosition_Box>("Volume, MaxSize 2", false, m => { m.Volume = true; m.MaxSize = 2; });
        Module<CrystalPosition_Box>("rays down through BOX_Size (6, 6, 10)", true, m => m.BOX_Size = new Vector3(6, 6, 10));
        Module<CrystalPosition_Beam>("Volume along Direction (1, 0, 0), MaxSize 4", false, m => { m.Volume = true; m.MaxSize = 4; m.Direction = Vector3.right; });
        Module<CrystalPosition_Beam>("rays down through a cylinder, Boundary 2, Range 10", true, m => { m.Boundary = 2; m.Range = 10; });
        Module<CrystalPosition_RandomSphere>("Volume, MaxSize 3", false, m => { m.Volume = true; m.MaxSize = 3; });
        Module<CrystalPosition_RandomSphere>("HitAngle 0..90 both, Boundary 5", false, m => { m.HitAngle_MAX = new Vector2(90, 90); m.Boundary = 5; });
        Module<CrystalPosition_Spherical>("Surface, MaxSize 4", false, m => { m.PositionType = SphericalType.Surface; m.MaxSize = 4; });
        Module<CrystalPosition_Spherical>("Outward rays, Boundary 10 (misses suspend)", false, m => m.Boundary = 10);
        // The ball shares the generator's centre on layer 8, and rays start at 2.5, outside its
        // 1.5 radius.
        Module<CrystalPosition_Spherical>("Invard rays from Boundary 2.5 onto a sphere collider of radius 1.5", false, m =>
        {
            var ball = new GameObject("Ball");
            ball.layer = 8;
            ball.transform.position = m.transform.position;
            ball.AddComponent<SphereCollider>().radius = 1.5f;
            m.PositionType = SphericalType.Invard;
            m.Boundary = 2.5f;
        });
        Module<CrystalPosition_Dendrite>("random walk, Range 0.5, Boundary 4, backtrack chance 0.2", false, m =>
        {
            m.Range = 0.5f; m.Boundary = 4; m.CollideWithWorld = false;
            m.Backtrack_chance = 0.2f; m.Backtrack_Min = 1; m.Backtrack_Max = 4;
        });
        Module<CrystalPosition_Dendrite>("AxisRays, MaxSize 4", false, m => { m.AxisRays = true; m.MaxSize = 4; });
        // At y −3 the generator sits below the plane; the direction range spans −45..45 on every
        // axis.
        Module<CrystalPosition_Dendrite>("AxisRays inward, MaxSize 4, generator at y -3 below the plane", false, m => { m.AxisRays = true; m.MaxSize = 4; m.OutwardDirection = false; m.MinDir = -45 * Vector3.one; m.MaxDir = 45 * Vector3.one; }, -3);
    }

    static void PrintCombined(LargeMeshCombiner combiner)
    {
        var filters = combiner.GetComponentsInChildren<MeshFilter>().Where(f => f.transform != combiner.transform).ToArray();
        // filters[0] requires at least one child piece; bounds are merged in each mesh's local
        // space, not transformed.
        var bounds = filters[0].sharedMesh.bounds;
        foreach (var f in filters) bounds.Encapsulate(f.sharedMesh.bounds);
        Console.WriteLine($"{filters.Length} pieces, {filters.Sum(f => f.sharedMesh.vertexCount)} vertices, bounds min {bounds.min} max {bounds.max}");
    }

    /// <summary>A unit cube mesh with uv, normals and tangents, as crystal shape.</summary>
    public static Mesh CubeMesh()
    {
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The mesh is taken before the temporary cube is destroyed and stays usable as the crystal
        // shape.
        Mesh mesh = cube.GetComponent<MeshFilter>().sharedMesh;
        UnityEngine.Object.DestroyImmediate(cube);
        return mesh;
    }

    static void Print(string step, CrystalGenerator generator, CrystalGrowing growing, LargeMeshCombiner combiner)
    {
        var filters = combiner.GetComponentsInChildren<MeshFilter>().Where(f => f.transform != combiner.transform).ToArray();
        int vertices = filters.Sum(f => f.sharedMesh.vertexCount);
        Console.WriteLine($"{step}: {generator.Crystals.Count} crystals, {generator.IterationCount} iterations, fuel {growing.GrowFuel}, {filters.Length} pieces, {vertices} vertices");
        // Returns before the bounds, which would have no vertex to start from.
        if (vertices == 0) return;
        var bounds = new Bounds();
        bool first = true;
        foreach (var f in filters)
        {
            var m = f.transform.localToWorldMatrix;
            foreach (var v in f.sharedMesh.vertices)
            {
                // The first vertex seeds a zero-size box, so the default box at the origin is
                // never merged in.
                if (first) { bounds = new Bounds(m.MultiplyPoint3x4(v), Vector3.zero); first = false; }
                else bounds.Encapsulate(m.MultiplyPoint3x4(v));
            }
        }
        float largest = generator.Crystals.Count > 0 ? generator.Crystals.Max(c => c.scale.x) : 0;
        Console.WriteLine($"  world bounds min {bounds.min} max {bounds.max}, largest x scale {largest:0.00} (MaxSize {generator.MaxSize})");
    }
}
