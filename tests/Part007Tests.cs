/*
 * Builds cube patterns with the ornament generators and checks where each copy of the cube lands.
 * The helpers attach a generator and its algorithm components to an inactive object, so every
 * field is set before activation. After a build, the combined mesh is read back in blocks of 24
 * vertices, one block per copy, to recover each copy's centre and scale. The Layouts table drives
 * one theory over the algorithms it lists. The facts cover stacking algorithms, the curve painter,
 * the pipe extruder, edit-mode builds, error reporting, memory release, the geodesic and the
 * animation updater, each starting from a scene that SceneTest resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sollevik.Core.Pipe.Native;
using Sollevik.OrnamentGenerator;
using Sollevik.OrnamentGenerator.Algorithm;
using Sollevik.OrnamentGenerator.Native;
using Sollevik.OrnamentGenerator.Native.Algorithm;
using UnityEngine;
using Xunit;

public class Part007Tests : SceneTest
{
    /// <summary>
    /// Each call creates a new cube primitive and returns its shared mesh. A Unity cube has 24
    /// vertices (four per face, so faces stay flat-shaded) and 36 triangle indices, the per-copy
    /// counts the tests multiply by.
    /// </summary>
    static Mesh Cube() => GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;

    /// <summary>
    /// Compares by distance with a 0.001 tolerance, so drift from sin, cos and matrix products
    /// still passes; the label only goes into the failure message.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, string what = "") => Assert.True((expected - actual).magnitude < 1e-3f, $"{what} expected {expected}, got {actual}");

    /// <summary>Centre of copy i of a combined cube mesh, and its scale (a cube corner lies 0.866 from the centre).</summary>
    static (Vector3 center, float scale) Copy(Mesh mesh, int i)
    {
        // Copy i is read from vertices 24 i to 24 i + 23, so this only holds when the combined
        // mesh stores copies one after another in build order.
        var v = mesh.vertices.Skip(i * 24).Take(24).ToArray();
        // The cube's vertices are symmetric about its origin, so their mean is the copy's
        // translation whatever its rotation or uniform scale.
        Vector3 center = v.Aggregate(Vector3.zero, (a, b) => a + b) / 24;
        // Worked example: a copy scaled by 2 has its first vertex 1.732 from the centre, and 1.732
        // / 0.866 gives 2; a length can't be negative, so a mirrored copy reads as positive.
        return (center, (v[0] - center).magnitude / Mathf.Sqrt(0.75f));
    }

    /// <summary>
    /// Spawn keeps the object inactive while this setup runs, so shape, count, step and algorithms
    /// are all in place before the generator's Awake and OnEnable.
    /// </summary>
    static OrnamentCrystal Crystal(int count, Action<GameObject> add) => Spawn<OrnamentCrystal>("Ornament", g =>
    {
        g.BasicShape = Cube();
        g.MeshCount = count;
        // 0.01 per copy times 10.
        g.IterStep = 10;
        add(g.gameObject);
    });

    /// <summary>
    /// Same pattern for the native generator, which takes its count as TargetMeshCount.
    /// </summary>
    static OrnamentGenerator_Native Native(int count, Action<GameObject> add) => Spawn<OrnamentGenerator_Native>("OrnamentNative", g =>
    {
        g.BasicShape = Cube();
        g.TargetMeshCount = count;
        // The jobs step by IterStep itself.
        g.IterStep = 0.1f;
        add(g.gameObject);
        // Read after add has run, so the array holds the algorithm components in the order they
        // were added; the stacked NativeCircle+NativeSpiral case depends on that order.
        g.Algorithms = g.GetComponents<NativeAlgorithm>();
    });

    /// <summary>
    /// Native copies are read from the combiner's first piece, not from the generator's own
    /// MeshFilter, which the pipe test shows holds the tube.
    /// </summary>
    static Mesh Result(OrnamentGenerator_Native g) => g.combiner.pieces[0].meshfilter.sharedMesh;

    /// <summary>
    /// Returns the component so the caller can keep a handle on it; inside Crystal or Native setup
    /// it runs before activation.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> setup) where T : Component
    {
        var c = go.AddComponent<T>();
        setup(c);
        return c;
    }

    /// <summary>
    /// Three corners of an L with 4-unit sides; the curve layouts expect copy i at point i, or at i
    /// mod 3 once the curve closes back to its start.
    /// </summary>
    static readonly List<Vector3> CurvePoints = new List<Vector3> { Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 0, 4) };

    /// <summary>Copy i of a walk of MeshLineDensity 2 between the corners: even copies on a corner, odd ones halfway,
    /// lifted and lowered in turn by the ascension alternator.</summary>
    static Vector3 Walk(int i, Func<float, Vector3> corner)
    {
        // Integer division makes copies 2k and 2k+1 share the angle k·π/2, which matches Step =
        // 90. For i = 3, a = π/2 and the copy sits halfway between corner(π/2) and corner(π).
        float a = i / 2 * Mathf.PI / 2;
        Vector3 p = i % 2 == 0 ? corner(a) : (corner(a) + corner(a + Mathf.PI / 2)) / 2;
        // Even copies are lifted by 1 and odd copies lowered by 1.
        return p + Vector3.up * (i % 2 == 0 ? 1 : -1);
    }

    /// <summary>
    /// StarCorner starts on +z at radius 5. MagicCorner scales its radius by cos(a): at a = π/2 it
    /// falls to the origin, and at a = π it gives (-5,0,0)·(-1) = (5,0,0).
    /// </summary>
    static Vector3 StarCorner(float a) => new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * 5;
    static Vector3 MagicCorner(float a) => new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 5 * Mathf.Cos(a);

    /// <summary>Each algorithm with its settings, the copy count asked for and the one expected, and where copy i
    /// lands (I = 0.1 i on both generators) with its scale.</summary>
    static readonly Dictionary<string, (Action<GameObject> add, int count, int expected, Func<int, float, Vector3> at, Func<float, float> scale)> Layouts =
        new Dictionary<string, (Action<GameObject>, int, int, Func<int, float, Vector3>, Func<float, float>)>
    {
        // Row 3 places copy i in column i mod 3, at x = -2, 0 or 2, and in row i / 3 starting at z
        // = -1; copy 4 lands at (0,0,0). A null scale means the expected scale is 1.
        ["Box"] = (go => Add<Box>(go, a => { a.row = 3; a.Space_X = 2; a.Space_Y = 1; }), 7, 7, (i, I) => new Vector3(2 * (i % 3) - 2, 0, i / 3 - 1), null),
        ["Circle"] = (go => Add<Circle>(go, a => a.Ascension = 1), 8, 8, (i, I) => new Vector3(5 * Mathf.Sin(I), I, 5 * Mathf.Cos(I)), null),
        ["Curve"] = (go => Add<Curve>(go, a => { a.Points = CurvePoints; a.MeshcountFit = true; }), 20, 3, (i, I) => CurvePoints[i], null),
        // Copy 1 comes to 0.99999994 points along, so it still blends from the first point towards the second.
        ["Curve, a hair short"] = (go => Add<Curve>(go, a => { a.Points = CurvePoints; a.Step = 0.1f; }), 9, 9, (i, I) => CurvePoints[i % 3], null),
        ["CurvedCircle"] = (go => Add<CurvedCircle>(go, a => a.curve = AnimationCurve.Constant(0, 10, 0.5f)), 8, 8, (i, I) => new Vector3(2.5f * Mathf.Sin(I), 0, 2.5f * Mathf.Cos(I)), null),
        ["HowToCreate"] = (go => Add<HowToCreate>(go, a => { a.Radius = 2; a.Value_a = 1; a.Value_b = 2; a.Value_c = 3; }), 8, 8,
            (i, I) => 2 * new Vector3(Mathf.Cos(I), Mathf.Cos(2 * I) + Mathf.Cos(3 * I), Mathf.Cos(2 * I) - Mathf.Cos(3 * I) + Mathf.Cos(I)), I => Mathf.Cos(I)),
        ["Line"] = (go => Add<Line>(go, a => a.Direction = new Vector3(1, 2, 3)), 8, 8, (i, I) => new Vector3(I, 3 * I, 2 * I), null),
        ["MagicStar"] = (go => Add<MagicStar>(go, a => { a.Step = 90; a.MagicValue_B = 10; }), 20, 8, (i, I) => Walk(i, MagicCorner), null),
        ["Sphere"] = (go => Add<Sphere>(go, a => a.ZStep = 36), 8, 8, (i, I) => 5 * new Vector3(Mathf.Cos(I) * Mathf.Sin(I), Mathf.Cos(I), Mathf.Sin(I) * Mathf.Sin(I)), null),
        ["Sphere_Wave"] = (go => Add<Sphere_Wave>(go, a => { a.ZStep = 36; a.WavePower = 1; a.WaveModifierX = 1; a.WaveModifierY = 2; a.WaveModifierZ = 3; }), 8, 8,
            (i, I) => 5 * new Vector3(Mathf.Cos(I) * Mathf.Sin(I), Mathf.Cos(I), Mathf.Sin(I) * Mathf.Sin(I)) + new Vector3(Mathf.Sin(I), Mathf.Sin(3 * I), Mathf.Sin(2 * I)), null),
        ["Spiral"] = (go => Add<Spiral>(go, a => { a.SpiralPower = 2; a.Ascension = 1; }), 8, 8, (i, I) => new Vector3((5 + 2 * I) * Mathf.Sin(I), I, (5 + 2 * I) * Mathf.Cos(I)), null),
        ["Star"] = (go => Add<Star>(go, a => { a.Step = 90; a.MeshLineDensity = 2; }), 20, 8, (i, I) => Walk(i, StarCorner), null),

        ["NativeCircle"] = (go => Add<NativeCircle>(go, a => a.Ascension = 1), 8, 8, (i, I) => new Vector3(5 * Mathf.Sin(I), I, 5 * Mathf.Cos(I)), null),
        // Step 10 reaches the next point every copy; the curve closes back to its first point.
        ["NativeCurve"] = (go => Add<NativeCurve>(go, a => { a.Points = CurvePoints; a.Step = 10; }), 5, 5, (i, I) => CurvePoints[i % 3], null),
        // Copy 1 comes to 0.99999994 points along, so it still blends from the first point towards the second.
        ["NativeCurve, a hair short"] = (go => { go.GetComponent<OrnamentGenerator_Native>().IterStep = 0.02f; Add<NativeCurve>(go, a => { a.Points = CurvePoints; a.Step = 10; a.ResolitionDistance = 5; }); },
            9, 9, (i, I) => CurvePoints[i % 3], null),
        ["NativeMagicStar"] = (go => Add<NativeMagicStar>(go, a => { a.Step = 90; a.MeshLineDensity = 2; a.MagicValue_B = 10; }), 8, 8, (i, I) => Walk(i, MagicCorner), null),
        ["NativeSphere"] = (go => Add<NativeSphere>(go, a => { a.ZStep = 36; a.ScaleMultiplier = Vector3.one * 2; }), 8, 8,
            (i, I) => 5 * new Vector3(Mathf.Cos(I) * Mathf.Sin(I), Mathf.Cos(I), Mathf.Sin(I) * Mathf.Sin(I)), I => 2),
        ["NativeSpiral"] = (go => Add<NativeSpiral>(go, a => { a.SpiralPower = 2; a.Ascension = 1; }), 8, 8, (i, I) => new Vector3((5 + 2 * I) * Mathf.Sin(I), I, (5 + 2 * I) * Mathf.Cos(I)), null),
        ["NativeStar"] = (go => Add<NativeStar>(go, a => { a.Step = 90; a.MeshLineDensity = 2; }), 8, 8, (i, I) => Walk(i, StarCorner), null),
        // Algorithms add onto the same buffers in component order.
        ["NativeCircle+NativeSpiral"] = (go => { go.AddComponent<NativeCircle>(); Add<NativeSpiral>(go, a => a.Radius = 1); }, 8, 8,
            (i, I) => new Vector3(6 * Mathf.Sin(I), 0, 6 * Mathf.Cos(I)), null),
    };

    /// <summary>
    /// xUnit's MemberData yields one argument array per key, so each layout runs and reports as its
    /// own case.
    /// </summary>
    public static IEnumerable<object[]> LayoutNames => Layouts.Keys.Select(k => new object[] { k });

    [Theory]
    [MemberData(nameof(LayoutNames))]
    public void EachAlgorithmLaysOutItsCopiesByItsRule(string name)
    {
        var layout = Layouts[name];
        Mesh mesh;
        // The key prefix decides the generator, so any new native layout must be named with
        // "Native" first.
        if (name.StartsWith("Native"))
        {
            var g = Native(layout.count, layout.add);
            // Builds after the second reuse the buffers: positions and rotations do not pile up, scales start
            // from one.
            for (int k = 0; k < 3; k++)
                g.CreatePattern();
            mesh = Result(g);
        }
        else
        {
            var g = Crystal(layout.count, layout.add);
            // Stateful algorithms start over in Initialize.
            g.CreatePattern();
            g.CreatePattern();
            mesh = g.GetComponent<MeshFilter>().sharedMesh;
            // Only the crystal path checks the count it rewrites: Curve with MeshcountFit is asked
            // for 20 copies and keeps 3, one per point.
            Assert.Equal(layout.expected, g.MeshCount);
        }

        // With 24 vertices and 36 indices per copy, this catches dropped or duplicated copies
        // before the per-copy positions are compared.
        Assert.Equal(layout.expected * 24, mesh.vertexCount);
        Assert.Equal(layout.expected * 36, mesh.triangles.Length);
        for (int i = 0; i < layout.expected; i++)
        {
            var copy = Copy(mesh, i);
            // The same I = 0.1 i goes to the expected layout, so copy 3 is compared with at(3,
            // 0.3).
            Near(layout.at(i, i * 0.1f), copy.center, name + " copy " + i);
            // Copy measures a length, so the expected scale is compared as an absolute value, to
            // three decimal places.
            Assert.Equal(Mathf.Abs(layout.scale == null ? 1 : layout.scale(i * 0.1f)), copy.scale, 3);
        }
    }

    [Fact]
    public void CrystalAddsPositionsAndRotationsAndMultipliesScales()
    {
        var g = Crystal(5, go =>
        {
            Add<Line>(go, a => a.Direction = Vector3.right);
            // Opposite circles cancel their positions; their rotations add to 45 degrees.
            Add<Circle>(go, a => a.eulerRotation = new Vector3(0, 15, 0));
            // StartAngle π puts this circle opposite the first, so their offsets cancel at every
            // I.
            Add<Circle>(go, a => { a.eulerRotation = new Vector3(0, 30, 0); a.StartAngle = Mathf.PI; });
            // Radius 0 leaves only the scale, cos(I) times cos(2 I).
            Add<HowToCreate>(go, a => { a.Radius = 0; a.Value_a = 1; });
            // Scales multiply: at I = 0.4 the copy scale is cos 0.4 · cos 0.8 ≈ 0.921 · 0.697 ≈
            // 0.642.
            Add<HowToCreate>(go, a => { a.Radius = 0; a.Value_a = 2; });
        });
        g.CreatePattern();

        Mesh mesh = g.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] shape = g.BasicShape.vertices;
        for (int i = 0; i < 5; i++)
        {
            float I = i * 0.1f;
            // The expected transform takes its translation from Line alone, a 45° yaw from both
            // circles and the product scale; each shape vertex mapped through it must match the
            // mesh vertex at the same index.
            var m = Matrix4x4.TRS(new Vector3(I, 0, 0), Quaternion.Euler(0, 45, 0), Vector3.one * Mathf.Cos(I) * Mathf.Cos(2 * I));
            for (int k = 0; k < 24; k++)
                Near(m.MultiplyPoint3x4(shape[k]), mesh.vertices[i * 24 + k], $"copy {i} vertex {k}");
        }
    }

    [Fact]
    public void PainterKeepsItsSpacingAndClearEmptiesTheCurveAndTheCounts()
    {
        // With MinDrawDistance 1, (0.5,0,0) is 0.5 from the origin and is dropped, and (1.5,0,0.9)
        // is 0.9 from the kept (1.5,0,0) and is dropped too.
        var painter = Spawn<Curve_Painter>("Painter", p => p.MinDrawDistance = 1);
        var crystal = painter.gameObject.AddComponent<OrnamentCrystal>();
        var native = painter.gameObject.AddComponent<OrnamentGenerator_Native>();
        // The painter is linked to both curve components so one stroke feeds both generators.
        painter.curve = painter.gameObject.AddComponent<Curve>();
        painter.nativeCurve = painter.gameObject.AddComponent<NativeCurve>();
        crystal.BasicShape = native.BasicShape = Cube();
        native.Algorithms = native.GetComponents<NativeAlgorithm>();
        crystal.MeshCount = 10;
        native.TargetMeshCount = 10;

        painter.PaintPoint(Vector3.zero);
        painter.PaintPoint(new Vector3(0.5f, 0, 0));
        painter.PaintPoint(new Vector3(1.5f, 0, 0));
        painter.PaintPoint(new Vector3(1.5f, 0, 0.9f));
        Assert.Equal(new[] { Vector3.zero, new Vector3(1.5f, 0, 0) }, painter.Points);

        // Constant distance fills the gap from the last point in steps of MinDrawDistance and drops the rest.
        painter.ConstantDistance = true;
        // The point (1.5,0,3.5) is 3.5 past (1.5,0,0), so points are filled at z = 1, 2 and 3 and
        // the remaining 0.5 is dropped.
        painter.PaintPoint(new Vector3(1.5f, 0, 3.5f));
        Assert.Equal(new[] { new Vector3(1.5f, 0, 1), new Vector3(1.5f, 0, 2), new Vector3(1.5f, 0, 3) }, painter.Points.Skip(2));
        // This point equals the last stored one, a gap of 0, so the count stays at 5.
        painter.PaintPoint(new Vector3(1.5f, 0, 3));
        Assert.Equal(5, painter.Points.Count);

        // Both curves lay their copies along the stroke, one point a copy, closing back to its start.
        crystal.CreatePattern();
        native.CreatePattern();
        // Ten copies over five points: copy i sits on point i mod 5, so copies 5 to 9 retrace the
        // stroke.
        for (int i = 0; i < 10; i++)
        {
            Near(painter.Points[i % 5], Copy(crystal.GetComponent<MeshFilter>().sharedMesh, i).center, "copy " + i);
            Near(painter.Points[i % 5], Copy(Result(native), i).center, "native copy " + i);
        }

        // Clear resets both generators' counts as well as all three point lists.
        painter.Clear();
        Assert.Empty(painter.Points);
        Assert.Empty(painter.curve.Points);
        Assert.Empty(painter.nativeCurve.Points);
        Assert.Equal(0, crystal.MeshCount);
        Assert.Equal(0, native.TargetMeshCount);
    }

    [Fact]
    public void PlayModeBuildPutsTheCopiesIntoTheCombinerAndThePipeThroughThem()
    {
        var g = Native(32, go =>
        {
            go.AddComponent<NativeCircle>();
            go.AddComponent<PipeExtruder_Native>();
        });
        g.ClampRange = true;
        g.IterStep = 2 * Mathf.PI;
        g.ScaleMultiplier = 2;
        g.CreatePattern();
        Assert.False(g.isWorking);

        // Clamped, the range IterStep is spread over the copies: a whole turn.
        Mesh mesh = Result(g);
        Assert.Equal(32 * 24, mesh.vertexCount);
        // Copy 7's first index is the shape's own first index shifted by 24 · 7, so each copy's
        // triangles point into its own block of vertices.
        Assert.Equal(g.BasicShape.triangles[0] + 24 * 7, mesh.triangles[36 * 7]);
        // The 2π range over 32 copies gives π/16 per copy, so copy 8 sits at angle π/2: (5 sin
        // π/2, 0, 5 cos π/2) = (5,0,0).
        Near(new Vector3(5, 0, 0), Copy(mesh, 8).center);
        // Every copy starts from the generator's ScaleMultiplier.
        Assert.Equal(2, Copy(mesh, 8).scale, 3);
        // The combined piece is parented under the generator's transform.
        Assert.Same(g.transform, g.combiner.pieces[0].transform.parent);

        // One ring of 8 sides (9 vertices, the seam twice) at radius 0.1 around each copy.
        var pipe = g.GetComponent<PipeExtruder_Native>();
        Mesh tube = g.GetComponent<MeshFilter>().sharedMesh;
        Assert.False(pipe.IsWorking);
        // There are 32 rings of 9 vertices, and the 31 gaps between rings each hold 8 quads of 6
        // indices.
        Assert.Equal(32 * 9, tube.vertexCount);
        Assert.Equal(31 * 8 * 6, tube.triangles.Length);
        Vector3[] rings = tube.vertices;
        for (int i = 0; i < 32; i++)
        {
            Vector3 center = Copy(mesh, i).center;
            // The ring centre averages only its first 8 vertices; the ninth repeats the seam and
            // would pull the mean towards it.
            Near(center, rings.Skip(i * 9).Take(8).Aggregate(Vector3.zero, (a, b) => a + b) / 8, "ring " + i);
            Assert.Equal(0.1f, (rings[i * 9 + 3] - center).magnitude, 4);
        }
        // Faces wind the way their normals point, out of the tube.
        int[] t = tube.triangles;
        // The cross product of the first triangle's edges follows its winding; a positive dot with
        // the vertex normal means both point the same way.
        Vector3 face = Vector3.Cross(rings[t[1]] - rings[t[0]], rings[t[2]] - rings[t[0]]);
        Assert.True(Vector3.Dot(face, tube.normals[t[0]]) > 0);

        // NoCrystals removes the copies and keeps the pipe.
        g.NoCrystals = true;
        g.CreatePattern();
        // The piece slot stays in the list but reads as null once its object is gone.
        Assert.Null(g.combiner.pieces[0]);
        // The tube reference is the mesh read before the rebuild, and it still has the same vertex
        // count.
        Assert.Equal(32 * 9, tube.vertexCount);
    }

    [Fact]
    public void EditModeBuildsAtOnceOnlyWithAutoUpdate()
    {
        // Switches to edit mode, where the tests expect a build only for a selected generator with
        // AutoUpdate on.
        Engine.IsPlaying = false;
        var g = Native(12, go => go.AddComponent<NativeSpiral>());
        // With Algorithms cleared and AutoUpdate off, the first redraw builds nothing; the next
        // shows the generator collecting its algorithms itself.
        g.Algorithms = null;
        Engine.Selection.Add(g.gameObject);
        Engine.RunFrames(1);
        Assert.Empty(g.combiner.pieces);

        // The selected generator takes its algorithms and builds on each redraw.
        g.AutoUpdate = true;
        Engine.RunFrames(1);
        Assert.Single(g.Algorithms);
        Assert.Equal(12 * 24, Result(g).vertexCount);
        g.TargetMeshCount = 4;
        Engine.RunFrames(1);
        Assert.Equal(4 * 24, Result(g).vertexCount);
        // Copy 3 of the four is checked at I = 0.3 on a flat radius-5 path, so the smaller count
        // rebuilt without changing the step.
        Near(new Vector3(5 * Mathf.Sin(0.3f), 0, 5 * Mathf.Cos(0.3f)), Copy(Result(g), 3).center);
    }

    [Fact]
    public void BadInputFillsErrorsAndWarningsAndBuildsNothing()
    {
        var g = Native(10, go => go.AddComponent<NativeCircle>());
        Mesh cube = g.BasicShape;

        g.BasicShape = null;
        g.CreatePattern();
        // Errors is compared exactly, trailing newline included.
        Assert.Equal("No Basic Shape assigned!\n", g.Errors);
        g.BasicShape = cube;
        g.TargetMeshCount = -1;
        g.CreatePattern();
        Assert.Equal("Negative Meshes are not allowed", g.Errors);
        g.Algorithms = null;
        g.TargetMeshCount = 10;
        g.CreatePattern();
        Assert.Contains("No Algorithm assigned", g.Errors);
        Assert.Empty(g.combiner.pieces);

        g.Algorithms = g.GetComponents<NativeAlgorithm>();
        // A count of 50001 is just above the 50000 AutoUpdate limit, and the 301-vertex shape
        // draws the vertex warning; either warning stops the build.
        g.TargetMeshCount = 50001;
        g.AutoUpdate = true;
        g.BasicShape = new Mesh { vertices = new Vector3[301], uv = new Vector2[301], tangents = new Vector4[301], normals = new Vector3[301], triangles = new[] { 0, 1, 2 } };
        g.CreatePattern();
        Assert.Contains("Autoupdate for Meshcounts > 50000", g.Warnings);
        Assert.Contains("to many vertices", g.Warnings);
        Assert.DoesNotContain("crazy", g.Warnings);
        Assert.Empty(g.combiner.pieces);

        g.AutoUpdate = false;
        g.TargetMeshCount = 2;
        // With ignoreWarnings set, the build goes ahead despite the vertex warning: 2 copies of
        // 301 vertices give 602.
        g.ignoreWarnings = true;
        g.CreatePattern();
        Assert.Equal(602, Result(g).vertexCount);

        // A radius turned to 0 after the launch still completes the job and frees its arrays.
        var circle = g.GetComponent<NativeCircle>();
        // Launches the job directly on the finisher's buffers, passed by ref, without going
        // through CreatePattern.
        circle.LaunchAlgorithm(0.1f, ref g.finisher.positionData, ref g.finisher.rotationData, ref g.finisher.scaleData, g);
        circle.Radius = 0;
        Assert.True(circle.AttemptCompletion());
        // Reflection reads the private job field to confirm that its data array was disposed once
        // the job completed.
        var job = (NativeCircle_Job)typeof(NativeCircle).GetField("job", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(circle);
        Assert.False(job.data.IsCreated);
    }

    [Fact]
    public void CleanMemoryFreesTheBuffersAndResetRemovesTheCopies()
    {
        var g = Native(10, go => go.AddComponent<NativeCircle>());
        g.CreatePattern();
        Mesh mesh = Result(g);

        // CleanMemory releases the finisher's native buffers but leaves the built mesh on the
        // combiner untouched.
        g.CleanMemory();
        Assert.False(g.finisher.meshCount.IsCreated);
        Assert.False(g.finisher.mesh_verticeArray.IsCreated);
        Assert.Same(mesh, Result(g));

        g.CreatePattern();
        // 10 copies of 24 vertices give 240, so a build after CleanMemory recreates the buffers it
        // needs.
        Assert.Equal(240, Result(g).vertexCount);
        var piece = g.combiner.pieces[0].gameObject;
        g.Reset();
        Engine.RunFrames(1);
        Assert.Empty(g.combiner.pieces);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the piece
        // was destroyed during the frame after Reset.
        Assert.True(piece == null);
        Assert.False(g.finisher.positionData.IsCreated);
    }

    [Fact]
    public void GeodesicPutsOneCopyOnEachFacetAndLeavesTheRest()
    {
        // Asks for 82 copies: 80 for the facets, and 2 more that keep the circle's positions.
        var g = Native(82, go =>
        {
            // Set first, its positions are replaced by the geodesic's.
            go.AddComponent<NativeCircle>();
            Add<NativeGeodesic>(go, a => { a.Radius = 3; a.GeodesicPower = 1; a.ScaleMultiplier = Vector3.one; });
        });
        g.CreatePattern();
        g.CreatePattern();

        // Power 1 splits the 20 facets into 80.
        var centers = Enumerable.Range(0, 82).Select(i => Copy(Result(g), i).center).ToArray();
        Assert.All(centers.Take(80), c => Assert.Equal(3, c.magnitude, 3));
        // Rounding coordinates to hundredths and counting distinct triples shows 80 separate facet
        // positions rather than repeats.
        Assert.Equal(80, centers.Take(80).Select(c => (Mathf.Round(c.x * 100), Mathf.Round(c.y * 100), Mathf.Round(c.z * 100))).Distinct().Count());
        // The facet centres are symmetric about the origin, so their mean is zero.
        Near(Vector3.zero, centers.Take(80).Aggregate(Vector3.zero, (a, b) => a + b) / 80);
        // Copy 80 is untouched by the geodesic and keeps the circle's position at I = 0.1 · 80 =
        // 8.
        Near(new Vector3(5 * Mathf.Sin(8), 0, 5 * Mathf.Cos(8)), centers[80]);
    }

    [Fact]
    public void UpdaterDrivesTheFieldFromItsCurveAndRebuilds()
    {
        // The geodesic at radius 0 builds nothing; it only lends its int field to a bad target below.
        var g = Native(16, go => { go.AddComponent<NativeCircle>(); go.AddComponent<NativeGeodesic>(); });
        var circle = g.GetComponent<NativeCircle>();
        g.CreatePattern();
        var updater = g.gameObject.AddComponent<OrnamentGenerator_NativeUpdater>();
        // Sets frameSkip to 0.
        updater.frameSkip = 0;
        // Animates the circle's float Radius field starting from 5; TargetAlgorithm is left at
        // index 0, the circle.
        updater.NativeAnimations.Add(new NativeAlgorithmAnimation { FieldKey = "Radius", curve = AnimationCurve.Linear(0, 0, 1, 1), start = 5, speed = 1, curvepower = 10 });
        Assert.False(g.combiner.HasCollision);

        // Three fixed steps of delay, then a rebuild on every step while the value changes.
        Engine.RunFrames(30);
        // Target is filled with the name of the algorithm at the chosen index.
        Assert.Equal("NativeCircle", updater.NativeAnimations[0].Target);
        Assert.InRange(circle.Radius, 8, 10);
        // Copy 0 sits at I = 0, which is (0, 0, Radius), so its z shows the rebuild used the
        // animated radius.
        Assert.Equal(circle.Radius, Copy(Result(g), 0).center.z, 3);

        // Bad targets are reported, not thrown.
        updater.NativeAnimations.Add(new NativeAlgorithmAnimation { TargetAlgorithm = 3, FieldKey = "Radius" });
        updater.NativeAnimations.Add(new NativeAlgorithmAnimation { FieldKey = "Radiu" });
        // Index 1 is the NativeGeodesic, whose GeodesicPower is an int, so it is rejected as a
        // non-float field.
        updater.NativeAnimations.Add(new NativeAlgorithmAnimation { TargetAlgorithm = 1, FieldKey = "GeodesicPower" });
        Engine.RunFrames(3);
        Assert.Equal("No algorithm found at index: 3", updater.NativeAnimations[1].Target);
        Assert.Equal("Field does not exist", updater.NativeAnimations[2].Field);
        Assert.Equal("Not a float field, Type = Int32", updater.NativeAnimations[3].Field);

        // Static objects turn the updater off.
        g.gameObject.isStatic = true;
        Engine.RunFrames(3);
        Assert.False(updater.enabled);
        // The radius is sampled after the updater is turned off, so any change in the next frames
        // would mean it was still running.
        float radius = circle.Radius;
        Engine.RunFrames(3);
        Assert.Equal(radius, circle.Radius);
    }
}
