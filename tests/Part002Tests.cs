/*
 * Builds fractals from a cube pattern whose half-size child cubes are the steps, and checks the
 * combined mesh of the generator's single combiner piece. Each test spawns a generator through
 * Fractal, then either calls CreateFractal or runs frames through the updater. It then reads
 * Result and splits the mesh into 24-vertex cube blocks with Block to find each piece's centre and
 * edge. Piece ids run root first and then one level after another, so n steps and k iterations
 * give 1 + n + ... + n^k pieces. The tests cover play and edit mode, cutoffs, scale effects, the
 * updater, input checks, reset and rebuilding the job tables.
 */
using System.Linq;
using Sollevik.FraktalGen.Native;
using UnityEngine;
using Xunit;

public class Part002Tests : SceneTest
{
    /// <summary>
    /// Each step sits at 0.75 on one axis, so its half-size cube spans 0.5 to 1.0 and touches the
    /// face of its parent.
    /// </summary>
    static readonly Vector3[] XYZ = { Vector3.right * 0.75f, Vector3.up * 0.75f, Vector3.forward * 0.75f };

    /// <summary>A generator whose pattern is a cube under it, with one half-size child step per position.</summary>
    static FraktalGenerator_Native Fractal(int iterations, params Vector3[] steps)
    {
        return Spawn<FraktalGenerator_Native>("Fraktal", g =>
        {
            var pattern = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The pattern is parented without keeping its world position, so it sits at the
            // generator's origin, and its child cubes become the steps the generator reads.
            pattern.transform.SetParent(g.transform, false);
            foreach (var s in steps) AddStep(pattern.transform, s);
            g.FraktalPattern = pattern.GetComponent<MeshFilter>();
            g.Iterations = iterations;
        });
    }

    static void AddStep(Transform pattern, Vector3 position)
    {
        var child = GameObject.CreatePrimitive(PrimitiveType.Cube);
        child.transform.SetParent(pattern, false);
        child.transform.localPosition = position;
        // Every step halves the size, so pieces of level L have edge 0.5^L: 0.5, then 0.25, then
        // 0.125.
        child.transform.localScale = Vector3.one * 0.5f;
    }

    /// <summary>
    /// Every test here combines into one piece, index 0, whose shared mesh is the object that later
    /// rebuilds write into.
    /// </summary>
    static Mesh Result(FraktalGenerator_Native g) => g.combiner.pieces[0].meshfilter.sharedMesh;

    /// <summary>Centre and edge length of the cube at piece block i of the combined mesh.</summary>
    static (Vector3 center, float size) Block(Mesh mesh, int i)
    {
        // A Unity cube primitive has 24 vertices, four per face, so piece i owns vertices 24i to
        // 24i + 23 of the combined mesh; the edge is taken from the x extent, which is the same
        // for an unrotated cube and one turned 90° about z.
        var v = mesh.vertices.Skip(i * 24).Take(24).ToArray();
        Vector3 min = v.Aggregate(Vector3.Min), max = v.Aggregate(Vector3.Max);
        return ((min + max) * 0.5f, max.x - min.x);
    }

    /// <summary>
    /// Positions are compared with a tolerance of 1e-4 instead of exactly, since transforms are
    /// multiplied in floating point.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    [Fact]
    public void PlayModeBuildCombinesEveryPieceIntoOneMesh()
    {
        var g = Fractal(3, XYZ);
        g.CreateFractal();

        // 1 + 3 + 9 + 27 cubes of 24 vertices and 12 triangles.
        Mesh mesh = Result(g);
        Assert.Equal(960, mesh.vertexCount);
        Assert.Equal(40 * 36, mesh.triangles.Length);
        Assert.Equal(960, mesh.normals.Length);
        Assert.Equal(960, mesh.tangents.Length);
        Assert.Equal(960, mesh.uv.Length);
        // The x chain reaches 0.75, 1.125 and 1.3125 with half-edges 0.25, 0.125 and 0.0625, so x
        // spans -0.5 to 1.375, giving size 1.875 and centre 0.4375; y and z match by symmetry.
        Near(new Vector3(0.4375f, 0.4375f, 0.4375f), mesh.bounds.center);
        Near(Vector3.one * 1.875f, mesh.bounds.size);
        // Level 1 piece id k takes child step k % 3; its indices point into its own vertex block.
        Near(new Vector3(0.75f, 0, 0), Block(mesh, 3).center);
        Assert.Equal(0.5f, Block(mesh, 3).size, 4);
        // Block 3 starts at vertex 72 and at index 3 * 36, so its first index is the pattern's
        // first index shifted by 3 * 24.
        Assert.Equal(g.FraktalPattern.sharedMesh.triangles[0] + 72, mesh.triangles[3 * 36]);

        var piece = g.combiner.pieces[0];
        // After a play-mode build the piece hangs under the generator, its collider shares the
        // render mesh, the build has finished inside CreateFractal and the job's vertex buffer is
        // still allocated.
        Assert.Same(g.transform, piece.transform.parent);
        Assert.Same(mesh, piece.meshcollider.sharedMesh);
        Assert.False(g.isWorking);
        Assert.True(g.calculator.verticeArray.IsCreated);

        // A rebuild reuses the piece and its mesh.
        g.CreateFractal();
        Assert.Single(g.combiner.pieces);
        Assert.Same(mesh, Result(g));
        Assert.Equal(960, mesh.vertexCount);

        // Iterations 0 builds the root piece alone.
        g.Iterations = 0;
        g.CreateFractal();
        // The same mesh object is reused even when it shrinks to a single cube.
        Assert.Equal(24, mesh.vertexCount);
    }

    [Fact]
    public void EditModeBuildsAtOnceFromTheCutoffAndFreesTheJob()
    {
        // Outside play mode the build must finish inside CreateFractal, and the native buffers are
        // released afterwards.
        Engine.IsPlaying = false;
        var g = Fractal(3, XYZ);
        // Child 1 is the up step; turning it 90° about z makes its own right step point up.
        g.FraktalPattern.transform.GetChild(1).localRotation = Quaternion.Euler(0, 0, 90);
        g.Iteration_Cutoff = 2;
        g.CreateFractal();

        Mesh mesh = Result(g);
        // Cutoff 2 keeps only levels 2 and 3: 9 + 27 pieces.
        Assert.Equal(36 * 24, mesh.vertexCount);
        // The first kept piece is id 4: root, then the turned up step, then the right step.
        Near(new Vector3(0, 1.125f, 0), Block(mesh, 0).center);
        // The centre is 0.75 up plus the right step of 0.75, turned to point up and halved to
        // 0.375, so y is 1.125; the edge is 0.5 * 0.5.
        Assert.Equal(0.25f, Block(mesh, 0).size, 4);
        // Normals and tangents turn with the piece; the tangent keeps its w.
        Vector4 tangent = g.FraktalPattern.sharedMesh.tangents[0];
        Near(Vector3.up, mesh.normals[0]);
        Near(Quaternion.Euler(0, 0, 90) * (Vector3)tangent, mesh.tangents[0]);
        Assert.Equal(tangent.w, mesh.tangents[0].w);
        Assert.False(g.calculator.verticeArray.IsCreated);
        Assert.False(g.calculator.meshCount.IsCreated);

        // A cutoff above Iterations skips every level.
        g.Iteration_Cutoff = 5;
        g.CreateFractal();
        Assert.Equal(0, Result(g).vertexCount);
    }

    [Fact]
    public void ScaleEffectsScaleEachPieceAroundItsOrigin()
    {
        // Two iterations of three steps give 13 pieces, ids 0 to 12.
        var g = Fractal(2, XYZ);
        g.ApplyScalefactors = true;

        // MinMax keeps the pieces strictly between the bounds and collapses the rest to a point.
        g.AppliedScaleEffect = FraktalGenerator_Native.ScaleEffect.MinMax;
        g.ScaleCutoffMinMax = new Vector2Int(2, 6);
        g.CreateFractal();
        float[] sizes = Enumerable.Range(0, 13).Select(i => Block(Result(g), i).size).ToArray();
        // Only ids 3, 4 and 5 lie strictly between 2 and 6; id 3 is a level 1 cube of edge 0.5,
        // ids 4 and 5 are level 2 cubes of edge 0.25.
        Assert.Equal(new[] { 0f, 0f, 0f, 0.5f, 0.25f, 0.25f, 0f, 0f, 0f, 0f, 0f, 0f, 0f }, sizes.Select(s => (float)System.Math.Round(s, 4)));

        // The curve is sampled at i / meshCount.
        g.AppliedScaleEffect = FraktalGenerator_Native.ScaleEffect.AnimationCurve;
        // Keys at (0,0) and (1,1) with slope 1 make a straight line, so the factor equals the
        // sample time.
        g.ScaleCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        g.CreateFractal();
        Assert.Equal(6f / 13f, g.ScaleFactors[6], 4);
        // Piece 6 keeps its level 2 edge of 0.25, scaled by 6/13; its centre, the right step plus
        // a halved up step, does not move because scaling is about the piece origin.
        Assert.Equal(0.25f * 6f / 13f, Block(Result(g), 6).size, 4);
        Near(new Vector3(0.75f, 0.375f, 0), Block(Result(g), 6).center);

        // None uses the factors another script wrote.
        g.AppliedScaleEffect = FraktalGenerator_Native.ScaleEffect.None;
        // A factor of 2 doubles the root to edge 2 and doubles level 2 piece 12 from 0.25 to 0.5.
        g.ScaleFactors = Enumerable.Repeat(2f, 13).ToArray();
        g.CreateFractal();
        Assert.Equal(2f, Block(Result(g), 0).size, 4);
        Assert.Equal(0.5f, Block(Result(g), 12).size, 4);
    }

    [Fact]
    public void UpdaterRebuildsWhenAChildStepMoves()
    {
        var g = Fractal(3, XYZ);
        var updater = g.gameObject.AddComponent<FraktalGenerator_NativeUpdater>();
        // The updater builds within these frames without any CreateFractal call from the test.
        Engine.RunFrames(3);

        Mesh mesh = Result(g);
        Assert.Equal(960, mesh.vertexCount);
        // After an updater build the pattern's own renderer is hidden and the piece has no
        // collider.
        Assert.False(g.FraktalPattern.GetComponent<MeshRenderer>().enabled);
        Assert.Null(g.combiner.pieces[0].meshcollider);

        // Moving the right step from 0.75 to 1 along x has to trigger a rebuild.
        g.FraktalPattern.transform.GetChild(0).localPosition = Vector3.right;
        Engine.RunFrames(3);
        // The chain of right steps now reaches 1 + 0.5 + 0.25 plus half of the last cube.
        Assert.Equal(1.8125f, Result(g).bounds.max.x, 4);
        // Piece 3, the level 1 right step, follows the moved child to x = 1.
        Near(Vector3.right, Block(Result(g), 3).center);

        // An added child step rebuilds too: 1 + 4 + 16 + 64 cubes.
        AddStep(g.FraktalPattern.transform, Vector3.back);
        Engine.RunFrames(3);
        Assert.Equal(85 * 24, Result(g).vertexCount);

        // Once the generator is static, changes are ignored: the updater turns itself off with a
        // warning and the old mesh stays.
        g.gameObject.isStatic = true;
        g.FraktalPattern.transform.GetChild(0).localPosition = Vector3.zero;
        Engine.RunFrames(3);
        Assert.False(updater.enabled);
        Assert.Equal(1.8125f, Result(g).bounds.max.x, 4);
        Assert.Contains(Debug.Logs, l => l.type == LogType.Warning && l.message.Contains("static"));
    }

    [Fact]
    public void BadInputFillsErrorsAndWarningsAndBuildsNothing()
    {
        var g = Fractal(3, XYZ);
        var pattern = g.FraktalPattern;

        // Each bad input fills Errors or Warnings in place of a build.
        g.FraktalPattern = null;
        g.CreateFractal();
        Assert.Contains("No Pattern assigned", g.Errors);

        g.FraktalPattern = pattern;
        pattern.sharedMesh = null;
        g.CreateFractal();
        Assert.Contains("has no Mesh", g.Errors);
        Assert.Empty(g.combiner.pieces);

        pattern.sharedMesh = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        // Eleven iterations count only as a warning, not an error, but that still blocks the
        // build.
        g.Iterations = 11;
        g.CreateFractal();
        Assert.Equal("", g.Errors);
        Assert.Contains("would freeze", g.Warnings);
        Assert.Empty(g.combiner.pieces);

        // More than 300 pattern vertices blocks the build unless warnings are ignored.
        var big = new Mesh
        {
            vertices = new Vector3[400], uv = new Vector2[400], tangents = new Vector4[400], normals = new Vector3[400],
            triangles = new[] { 0, 1, 2 },
        };
        pattern.sharedMesh = big;
        g.Iterations = 1;
        g.CreateFractal();
        Assert.Contains("to high vertex count", g.Warnings);
        Assert.Empty(g.combiner.pieces);
        g.ignoreWarnings = true;
        g.CreateFractal();
        // One iteration of three steps gives 4 pieces of 400 vertices each: 1600.
        Assert.Equal(1600, Result(g).vertexCount);
    }

    [Fact]
    public void ResetAndDisableFreeTheJobAndResetRemovesThePieces()
    {
        var g = Fractal(2, XYZ);
        g.CreateFractal();
        Mesh mesh = Result(g);

        // Disabling releases the native buffers but leaves the mesh that was already built.
        g.enabled = false;
        Assert.False(g.calculator.verticeArray.IsCreated);
        Assert.Equal(13 * 24, Result(g).vertexCount);

        g.enabled = true;
        g.CreateFractal();
        var piece = g.combiner.pieces[0].gameObject;
        // Reset(false) removes the pieces and hides the pattern; Reset() shows the pattern again,
        // and the next build makes a fresh piece of 13 cubes.
        g.Reset(false);
        // One frame passes so the destroyed piece object compares equal to null, as Unity objects
        // do after destruction.
        Engine.RunFrames(1);
        Assert.Empty(g.combiner.pieces);
        Assert.True(piece == null);
        Assert.False(g.FraktalPattern.gameObject.activeSelf);
        Assert.False(g.calculator.verticeArray.IsCreated);

        g.Reset();
        Assert.True(g.FraktalPattern.gameObject.activeSelf);
        g.CreateFractal();
        Assert.Equal(13 * 24, Result(g).vertexCount);
    }

    [Fact]
    public void ChangedChildrenOrIterationsWithTheSamePieceCountRebuildTheJobTables()
    {
        // 2 steps and 3 iterations give 15 pieces, as 14 steps and 1 iteration do.
        var g = Fractal(3, Vector3.right, Vector3.up);
        g.CreateFractal();
        // The build is run twice with unchanged input, so the next build changes only the children
        // and iterations while the piece count stays 15.
        g.CreateFractal();
        // Steps 2 to 13 sit at forward * i; level 1 piece k uses step k % 14, so piece 13 lands at
        // forward * 13 only if the step table was rebuilt.
        for (int i = 2; i < 14; i++) AddStep(g.FraktalPattern.transform, Vector3.forward * i);
        g.Iterations = 1;
        g.CreateFractal();
        Near(Vector3.forward * 13, Block(Result(g), 13).center);

        // 1 step: iterations 3 give 4 pieces, as iterations 4 from cutoff 1 do.
        var h = Fractal(3, Vector3.right);
        h.CreateFractal();
        h.CreateFractal();
        h.Iterations = 4;
        h.Iteration_Cutoff = 1;
        h.CreateFractal();
        // With cutoff 1 the root is dropped, so block 3 is level 4: 1 + 0.5 + 0.25 + 0.125 = 1.875
        // along x.
        Near(new Vector3(1.875f, 0, 0), Block(Result(h), 3).center);
    }
}
