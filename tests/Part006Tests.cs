using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Sollevik.Metaball;
using Sollevik.Metaball.Visualisation;
using UnityEngine;
using Xunit;

public class Part006Tests : SceneTest
{
    MetaballScene.MeshingLog log;

    /// <summary>A generator (chunks of 4 units, hull of 2x2x2 cells of 8 voxels) that starts itself; shapes are
    /// added by the caller before the first frame.</summary>
    MetaballGenerator Generator(Vector3Int min, Vector3Int max, Action<MetaballGenerator, MetaMarchingCubes_CPU_V2> setup = null)
    {
        log = new GameObject("log").AddComponent<MetaballScene.MeshingLog>();
        var gen = MetaballScene.Build(min, max, 16, log, out var hull);
        setup?.Invoke(gen, hull);
        return gen;
    }

    static MetaBall_GameObject Shape(MetaballGenerator gen, MetaType type, Vector3 position, float radius, float multiplier = 255)
        => MetaballScene.Shape(type.ToString(), gen.MetaObjectsRoot, type, position, radius, multiplier);

    static void Start(MetaballGenerator gen, int frames = 6)
    {
        gen.gameObject.SetActive(true);
        Engine.RunFrames(frames);
    }

    static MetaGeneratorChunk[] Chunks(MetaballGenerator gen)
        => gen.GetComponentsInChildren<MetaGeneratorChunk>(true).Where(c => c.IsExtension).ToArray();

    /// <summary>The field at p, read from the chunk that holds p.</summary>
    static float Density(MetaballGenerator gen, Vector3 p)
        => gen.GetChunk(Mathf.FloorToInt(p.x / 4), Mathf.FloorToInt(p.y / 4), Mathf.FloorToInt(p.z / 4)).Data[0]._PeekVoxelId(p.x, p.y, p.z);

    static void Near(float expected, float actual, float tolerance = 0.1f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

    /// <summary>A hull whose calculation waits a frame, as one does while its jobs run.</summary>
    class SlowHull : BasicNativeVisualHull
    {
        public override bool IsIdle => true;
        public override System.Collections.IEnumerator CalculateHullAsync() { yield return new YieldInstruction(); yield return null; }
        public override void InitVisualHull() { }
        public override void SetRegionsDirty(VoxelRegion region) { }
        public override void CleanUp() { }
        public override void CleanVisualisation() { }
    }

    [Fact]
    public void StartGeneratesChunksForShapesInsideTheBoundary()
    {
        var gen = Generator(new Vector3Int(-1, 0, 0), new Vector3Int(0, 0, 0));
        // The sphere's box (radius 3 around x = -1) reaches cells -2..0 on x and -1..0 on y and z; only x -1..0,
        // y 0, z 0 lie inside the boundary.
        var sphere = Shape(gen, MetaType.Blob, new Vector3(-1, 1, 1), 3);
        // A box scaled past its Radius reaches from x 1.5 across the border into chunk -1.
        var box = Shape(gen, MetaType.Box, new Vector3(1.5f, 1, 1), 0.5f);
        box.transform.localScale = new Vector3(2, 1, 1);
        Start(gen);
        Assert.Equal(2, box.FetchedGenerators.Count);

        Assert.True(gen.Initialized);
        var root = gen.transform.Find("__CHUNKROOT");
        Assert.NotNull(root.GetComponent<MetaGenerator_ChunkRoot>());
        Assert.True((root.gameObject.hideFlags & HideFlags.DontSaveInBuild) != 0);
        Assert.Equal(2, gen.ExtensionCount);
        var names = Chunks(gen).Select(c => c.name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "__EXTENSION_-1_0_0", "__EXTENSION_0_0_0" }, names);
        var left = gen.GetChunk(-1, 0, 0);
        Assert.Equal(new Vector3(-4, 0, 0), left.transform.localPosition);
        Assert.Equal(left.transform.localPosition, left.Offset);
        Assert.Same(left, gen.GetChunk(15, 0, 0));
        Assert.Equal(2, sphere.FetchedGenerators.Count);
        Assert.All(sphere.FetchedObjectID, id => Assert.Equal(0, id));
        // Both chunks hold the sphere: its centre reads 255 in each, even through the one it does not sit in.
        Assert.Equal(255f, left.Data[0]._PeekVoxelId(-1, 1, 1), 3);
        Assert.Equal(255f, gen.GetChunk(0, 0, 0).Data[0]._PeekVoxelId(-1, 1, 1), 3);
        Assert.True(gen.IsIdle);
        Assert.Null(gen.GetChunk(0, 1, 0));

        // CleanUp tears the chunks down and stops the loop; generating again rebuilds them.
        gen.CleanUp();
        Assert.False(gen.Initialized);
        Assert.Null(gen.transform.Find("__CHUNKROOT"));
        Assert.Empty(sphere.FetchedGenerators);
        gen._Generate();
        Engine.RunFrames(6);
        Assert.Equal(2, Chunks(gen).Length);
        Assert.True(gen.ExtractHull(0).vertexCount > 0);

        // Cleaned up while a hull's calculation waits a frame, the generator lets go of the shared lock, so
        // the next loop meshes again.
        new GameObject("slow").AddComponent<SlowHull>().transform.SetParent(gen.ChunkTemplate.transform, false);
        gen.CleanUp();
        gen._Generate();
        Engine.RunFrames(1);
        gen.CleanUp();
        gen._Generate();
        Engine.RunFrames(6);
        Assert.True(gen.ExtractHull(0).vertexCount > 0);
    }

    [Fact]
    public void MovedShapeRemeshesTheChunksItLeavesAndEnters()
    {
        MetaBall_GameObject sphere = null;
        var gen = Generator(new Vector3Int(-2, 0, 0), new Vector3Int(1, 0, 0), (g, h) =>
        {
            sphere = Shape(g, MetaType.Sphere, new Vector3(-6, 2, 2), 1.5f);
            var box = Shape(g, MetaType.Box, new Vector3(6, 2, 2), 1.5f);
            box.BoxSize = Vector3.one;
        });
        Start(gen);
        Assert.Equal(new[] { "__EXTENSION_-2_0_0", "__EXTENSION_1_0_0" }, log.Chunks.OrderBy(n => n));
        log.Chunks.Clear();
        // A second generator whose hull is twice as wide fetches larger pooled grids; the first keeps its own.
        var wide = MetaballScene.Build(Vector3Int.zero, Vector3Int.zero, 16, new GameObject("log2").AddComponent<MetaballScene.MeshingLog>(), out var wideHull);
        wideHull.width = 16;
        MetaballScene.Shape("Sphere", wide.MetaObjectsRoot, MetaType.Sphere, new Vector3(2, 2, 2), 1.5f);
        Start(wide);
        Assert.True(wide.ExtractHull(0).vertexCount > 0);

        sphere.transform.position = new Vector3(-1, 2, 2);
        Engine.RunFrames(6);
        Assert.Equal(new[] { "__EXTENSION_-1_0_0", "__EXTENSION_-2_0_0", "__EXTENSION_0_0_0" }, log.Chunks.OrderBy(n => n));
        var hull = gen.ExtractHull(0);
        Assert.True(hull.bounds.min.x > -3f && hull.bounds.min.x < -2f);
        log.Chunks.Clear();

        Engine.RunFrames(6);
        Assert.Empty(log.Chunks);
        // A diagonal move, x up by as much as y goes down, is seen too.
        sphere.transform.position = new Vector3(0, 1, 2);
        Engine.RunFrames(6);
        Assert.NotEmpty(log.Chunks);
    }

    [Fact]
    public void ResizedDisabledEnabledAndDestroyedShapesChangeTheHull()
    {
        MetaBall_GameObject sphere = null;
        var gen = Generator(new Vector3Int(0, 0, 0), new Vector3Int(0, 0, 0), (g, h) => sphere = Shape(g, MetaType.Sphere, new Vector3(2, 2, 2), 1.5f));
        Start(gen);
        float size = gen.ExtractHull(0).bounds.size.x;

        sphere.Radius = 2.5f;
        Engine.RunFrames(6);
        float grown = gen.ExtractHull(0).bounds.size.x;
        // The surface lies where 255 * (1 - d²/r²) = 128, at d = 0.707 r.
        Near(0.707f * 2 * 1.5f, size);
        Near(0.707f * 2 * 2.5f, grown);

        sphere.SetDisabled();
        Engine.RunFrames(6);
        Assert.Equal(0, gen.ExtractHull(0).vertexCount);
        // Moved while disabled, it stays out of the field.
        sphere.transform.position = new Vector3(2, 2, 1.5f);
        Engine.RunFrames(6);
        Assert.Equal(0, gen.ExtractHull(0).vertexCount);
        sphere.SetEnabled();
        Engine.RunFrames(6);
        Assert.Equal(grown, gen.ExtractHull(0).bounds.size.x, 3);

        UnityEngine.Object.Destroy(sphere.gameObject);
        Engine.RunFrames(6);
        Assert.Equal(0, gen.ExtractHull(0).vertexCount);
    }

    [Fact]
    public void ChunksMadeHotBeforeAQueuedPassAreStillRemeshed()
    {
        MetaBall_GameObject sphere = null, box = null;
        var gen = Generator(new Vector3Int(-2, 0, 0), new Vector3Int(1, 0, 0), (g, h) =>
        {
            sphere = Shape(g, MetaType.Sphere, new Vector3(-6, 2, 2), 1.5f);
            box = Shape(g, MetaType.Box, new Vector3(6, 2, 2), 1.5f);
            box.BoxSize = Vector3.one;
        });
        Start(gen);
        // The move queues the sphere's old chunk for the next pass; the box is disabled before that pass.
        sphere.transform.position = new Vector3(-5, 2, 2);
        Engine.RunFrames(1);
        box.SetDisabled();
        Engine.RunFrames(6);
        Assert.True(gen.ExtractHull(0).bounds.max.x < 0);
        box.SetEnabled();
        Engine.RunFrames(6);
        Assert.True(gen.ExtractHull(0).bounds.max.x > 6);
    }

    [Fact]
    public void BallEllipseBoxAndDiamondDensities()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, new Vector3Int(13, 0, 0), (g, h) =>
        {
            Shape(g, MetaType.Sphere, c, 2, 1);
            var ellipse = Shape(g, MetaType.Ellypse, c + new Vector3(10, 0, 0), 1, 1);
            ellipse.BoxSize = new Vector3(1, 2, 1);
            ellipse.transform.rotation = Quaternion.Euler(0, 0, 90);
            var box = Shape(g, MetaType.Box, c + new Vector3(20, 0, 0), 1, 1);
            box.RadialAxis = new Vector3(0.5f, 0.5f, 0.5f);
            Shape(g, MetaType.Diamond, c + new Vector3(30, 0, 0), 1, 1);
        });
        Start(gen, 1);

        // Ball: 1 - d²/r².
        Assert.Equal(0.75f, Density(gen, c + new Vector3(1, 0, 0)), 4);
        Assert.Equal(0f, Density(gen, c + new Vector3(2.5f, 0, 0)), 4);
        // Ellipse turned 90° about z: the world y axis is its x axis (size 1), so 1 - 0.33 * 1.
        Assert.Equal(0.67f, Density(gen, c + new Vector3(10, 1, 0)), 4);
        // Box of half size 1 with edge radius 0.5: 0.25 beyond the core gives 1 - 0.0625 / 0.25; outside it is 0.
        Assert.Equal(0.75f, Density(gen, c + new Vector3(20.75f, 0, 0)), 4);
        Assert.Equal(0f, Density(gen, c + new Vector3(21.1f, 0, 0)), 4);
        // Diamond: 1 - (|x| + |y| + |z|) / size.
        Assert.Equal(0.5f, Density(gen, c + new Vector3(30.25f, 0.25f, 0)), 4);
    }

    [Fact]
    public void ConeDensitiesInBothVariants()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, new Vector3Int(13, 0, 0), (g, h) =>
        {
            foreach (var variant in new[] { 0f, 1f })
            {
                var cone = Shape(g, MetaType.Cone, c + new Vector3(variant * 10, 0, 0), 1, 1);
                cone.SpecialValue_A = 1;
                cone.SpecialValue_B = variant == 0 ? 1 : 0.5f;
                cone.SpecialValue_C = 2;
                cone.SpecialValue_F = variant;
            }
        });
        Start(gen, 1);

        // Spherical cone with equal radii 1 over length 2 along z: a capsule; 0.5 outside its side or its end
        // gives 1 - 0.5, on its axis 1 + 1.
        Assert.Equal(0.5f, Density(gen, c + new Vector3(1.5f, 0, 1)), 4);
        Assert.Equal(0.5f, Density(gen, c + new Vector3(0, 0, -1.5f)), 4);
        Assert.Equal(2f, Density(gen, c + new Vector3(0, 0, 1)), 4);
        // Capped cone from radius 1 at z 0 to 0.5 at z 2: at mid height its radius is 0.75, so x 0.25 lies 0.5
        // inside the side, measured across the slant (0.5 * 2 / sqrt(4.25)).
        Assert.Equal(1 + 0.5f * 2 / Mathf.Sqrt(4.25f), Density(gen, c + new Vector3(10.25f, 0, 1)), 4);
        Assert.Equal(0.5f, Density(gen, c + new Vector3(10, 0, -0.5f)), 4);
    }

    [Fact]
    public void SuperAndPolygonDensities()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, new Vector3Int(13, 0, 0), (g, h) =>
        {
            var super = Shape(g, MetaType.Super, c, 2, 1);
            super.SpecialValue_A = super.SpecialValue_B = super.SpecialValue_D = super.SpecialValue_E = super.SpecialValue_F = 1;
            super.SpecialValue_H = super.SpecialValue_I = super.SpecialValue_K = super.SpecialValue_L = super.SpecialValue_M = 1;
            super.SpecialValue_O = super.SpecialValue_P = 1;
            var polygon = Shape(g, MetaType.Polygon, c + new Vector3(10, 0, 0), 2, 1);
            polygon.SpecialValue_A = 4;
            polygon.SpecialValue_C = polygon.SpecialValue_D = polygon.SpecialValue_E = polygon.SpecialValue_G = 1;
        });
        Start(gen, 1);

        // Superformula with m = 0 is a circle: both radii are r/2 = 1, so 1 - d² / 2; nothing past the radius.
        Assert.Equal(0.875f, Density(gen, c + new Vector3(0.5f, 0, 0)), 4);
        Assert.Equal(1f, Density(gen, c), 4);
        Assert.Equal(0f, Density(gen, c + new Vector3(2.1f, 0, 0)), 4);
        // Square prism (4 edges): radius 1 across a side and sqrt 2 at the corners, rounded ends past |z| 0, cut
        // past |z| 1.
        Assert.Equal(0.75f, Density(gen, c + new Vector3(10.5f, 0, 0)), 4);
        Assert.Equal(0.75f, Density(gen, c + new Vector3(10.5f, 0.5f, 0)), 3);
        Assert.Equal(0.75f, Density(gen, c + new Vector3(10, 0, 0.5f)), 4);
        Assert.Equal(0f, Density(gen, c + new Vector3(10, 0, 1.2f)), 4);
    }

    [Fact]
    public void IcosahedronDensitiesInItsVariants()
    {
        var c = new Vector3(2, 2, 2);
        var variants = new[] { -1f, 1f, 2f, 3f, 5f, 6f };
        var gen = Generator(Vector3Int.zero, new Vector3Int(13, 0, 0), (g, h) =>
        {
            for (int i = 0; i < variants.Length; i++)
            {
                var shape = Shape(g, MetaType.Icosahedron, c + new Vector3(10 * i, 0, 0), 1, 1);
                shape.SpecialValue_A = variants[i] == 5 ? 2 : variants[i] == 6 ? 1 : 5;
                shape.SpecialValue_B = variants[i] == 5 ? 1 : 0;
                shape.SpecialValue_F = variants[i];
            }
        });
        Start(gen, 1);

        float phi = (Mathf.Sqrt(5) + 1) / 2;
        var face = new Vector3(phi, 1 / phi, 0).normalized;
        // Icosahedron of radius 1: 1 + 1 at the centre, 1 on a face one unit out.
        Assert.Equal(2f, Density(gen, c), 4);
        Assert.Equal(1f, Density(gen, c + face), 4);
        // Dodecahedron: the plane normal is (phi, 1, 0) normalised.
        Assert.Equal(1f, Density(gen, c + new Vector3(10, 0, 0) + new Vector3(phi, 1, 0).normalized), 4);
        // Tetrahedron: (max(|x+y|-z, |x-y|+z) - 1) / sqrt 3 - radius.
        Assert.Equal(1 + 1 / Mathf.Sqrt(3) + 1, Density(gen, c + new Vector3(20, 0, 0)), 4);
        // Fractal with no iterations is a sphere distance: 1 - 0.5.
        Assert.Equal(0.5f, Density(gen, c + new Vector3(30.5f, 0, 0)), 4);
        // MandelBox with no iterations: |p| - |2 - 1| - 2^-9.
        Assert.Equal(1 - (0.5f - 1 - Mathf.Pow(2, -9)), Density(gen, c + new Vector3(40.5f, 0, 0)), 4);
        // Bubble with no iterations: |y| / 4.
        Assert.Equal(1 - 0.1f, Density(gen, c + new Vector3(50, 0.4f, 0)), 4);
    }

    [Fact]
    public void TreeSumsInInsertionOrderOrByTypeWithItsLimits()
    {
        float Sum(bool order, bool limit)
        {
            Engine.Reset();
            var c = new Vector3(2, 2, 2);
            var gen = Generator(Vector3Int.zero, Vector3Int.zero, (g, h) =>
            {
                g.OrderMode = order;
                g.ApplyLimit = limit;
                Shape(g, MetaType.Sphere, c, 1, 200);
                // A Disabled shape adds nothing and drops no other shape from the ordered sum.
                Shape(g, MetaType.Disabled, c, 1, 255);
                var box = Shape(g, MetaType.Box, c, 1, -150);
                box.RadialAxis = Vector3.one;
                Shape(g, MetaType.Sphere, c, 1, 100);
            });
            Start(gen, 1);
            return Density(gen, c);
        }
        // Insertion order, clamped to 0..255 after each shape: 200 - 150 + 100.
        Assert.Equal(150f, Sum(true, true), 3);
        // By type (both balls first), clamped to -255..255: min(300, 255) - 150.
        Assert.Equal(105f, Sum(false, true), 3);
        Assert.Equal(150f, Sum(false, false), 3);
    }

    [Fact]
    public void MarchingCubesMeshesAClosedSphereWithItsVertexData()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, Vector3Int.zero, (g, h) =>
        {
            g.ChunkTemplate.FourthDimensionLength = 2;
            Shape(g, MetaType.Sphere, c, 2.5f);
            var paint = Shape(g, MetaType.Sphere, c + new Vector3(2, 0, 0), 2f, 100);
            paint.TargetDimension = 1;
        });
        Start(gen);
        var chunk = gen.GetChunk(0, 0, 0);
        var pieces = chunk.GetComponentsInChildren<VoxelPiece>().Select(p => p.meshFilter.sharedMesh).Where(m => m.vertexCount > 0).ToArray();
        Assert.Equal(8, pieces.Length);

        var edges = new Dictionary<(Vector3Int, Vector3Int), int>();
        Vector3Int Key(Vector3 v) => Vector3Int.RoundToInt(v * 10000);
        float radius = 0.707f * 2.5f;
        foreach (var m in pieces)
        {
            var v = m.vertices; var n = m.normals; var t = m.tangents; var col = m.colors;
            var uv = new List<Vector2>(); m.GetUVs(0, uv);
            var layers = new List<Vector4>(); m.GetUVs(2, layers);
            var tris = m.triangles;
            Assert.Equal(Enumerable.Range(0, v.Length), tris);
            Assert.Equal(v.Length, layers.Count);
            for (int i = 0; i < v.Length; i++)
            {
                // The surface lies at the iso radius, normals point outward, tangents are unit length and
                // perpendicular to them.
                Assert.InRange((v[i] - c).magnitude, radius - 0.05f, radius + 0.05f);
                Assert.True(Vector3.Dot(n[i].normalized, (v[i] - c).normalized) > 0.9f);
                Assert.Equal(0, Vector3.Dot(n[i].normalized, t[i]), 3);
                Assert.Equal(1, ((Vector3)t[i]).magnitude, 3);
                Assert.Equal(new[] { Color.red, Color.green, Color.blue }[i % 3], col[i]);
                // Layer 1 weight is the paint sphere's density at the vertex.
                float d = (v[i] - c - new Vector3(2, 0, 0)).sqrMagnitude;
                Assert.Equal(Mathf.Max(0, 1 - d / 4) * 100, layers[i].x, 2);
            }
            for (int i = 0; i < v.Length; i += 3)
            {
                // Box projection: the dominant axis of the face normal picks the plane.
                var face = Vector3.Cross(v[i + 1] - v[i], v[i + 2] - v[i]);
                var a = new Vector3(Mathf.Abs(face.x), Mathf.Abs(face.y), Mathf.Abs(face.z));
                var expected = a.x > a.y && a.x > a.z ? new Vector2(v[i].z, v[i].y) : a.y > a.z ? new Vector2(v[i].x, v[i].z) : new Vector2(v[i].x, v[i].y);
                Assert.Equal(expected, uv[i]);
                var k = new[] { Key(v[i]), Key(v[i + 1]), Key(v[i + 2]) };
                if (k[0] == k[1] || k[1] == k[2] || k[0] == k[2]) continue;
                for (int e = 0; e < 3; e++)
                {
                    var p = k[e]; var q = k[(e + 1) % 3];
                    var key = p.x < q.x || (p.x == q.x && (p.y < q.y || (p.y == q.y && p.z < q.z))) ? (p, q) : (q, p);
                    edges[key] = edges.TryGetValue(key, out int count) ? count + 1 : 1;
                }
            }
        }
        // Every edge is shared by two triangles: the cells' pieces join into one closed surface.
        Assert.All(edges.Values, count => Assert.Equal(2, count));
    }

    [Fact]
    public void RecalculatedNormalsAreSmoothedAcrossTrianglesWithinTheAngle()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, Vector3Int.zero, (g, h) =>
        {
            h.RecalculateNormals = true;
            h.SmoothAngle = 60;
            Shape(g, MetaType.Sphere, c, 2.5f);
        });
        Start(gen);
        foreach (var mesh in gen.GetChunk(0, 0, 0).GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh))
        {
            var v = mesh.vertices; var n = mesh.normals;
            var face = Enumerable.Range(0, v.Length / 3).Select(t => Vector3.Cross(v[3 * t + 1] - v[3 * t], v[3 * t + 2] - v[3 * t]).normalized).ToArray();
            // Where all faces meeting at a position lie within the angle, its vertices share the normalised sum
            // of those faces.
            foreach (var group in Enumerable.Range(0, v.Length).GroupBy(i => v[i]))
            {
                var faces = group.Select(i => face[i / 3]).ToArray();
                if (faces.Any(a => faces.Any(b => Vector3.Dot(a, b) < 0.5f))) continue;
                var sum = faces.Aggregate(Vector3.zero, (s, f) => s + f).normalized;
                foreach (int i in group)
                    Assert.True(Vector3.Distance(sum, n[i]) < 1e-4f);
            }
            Assert.All(Enumerable.Range(0, v.Length), i => Assert.True(Vector3.Dot(n[i], (v[i] - c).normalized) > 0.9f));
        }
    }

    [Fact]
    public void PiecesCollideUnlessTheHullSaysNoCollision()
    {
        var c = new Vector3(2, 2, 2);
        var gen = Generator(Vector3Int.zero, Vector3Int.zero, (g, h) => Shape(g, MetaType.Sphere, c, 2.5f));
        Start(gen);
        Assert.True(Physics.Raycast(new Vector3(2, 2, -5), Vector3.forward, out var hit));
        Near(2 - 0.707f * 2.5f, hit.point.z);

        // The hull of the chunk (a copy of the template's) is told to drop collision and to mesh the chunk as one
        // cell; the changed settings set it up again and re-mesh the chunk.
        var hull = gen.GetChunk(0, 0, 0).GetComponentInChildren<MetaMarchingCubes_CPU_V2>();
        hull.NoCollision = true;
        hull.Cell_Subdivision = 1;
        log.Chunks.Clear();
        Engine.RunFrames(6);
        Assert.False(Physics.Raycast(new Vector3(2, 2, -5), Vector3.forward));
        Assert.Equal(new[] { "__EXTENSION_0_0_0" }, log.Chunks);
        Near(0.707f * 5, Assert.Single(hull.GetComponentsInChildren<VoxelPiece>()).meshFilter.sharedMesh.bounds.size.x);
    }

    [Fact]
    public void ExtractHullCombinesAllChunksAroundTheGeneratorPivot()
    {
        var gen = Generator(new Vector3Int(-1, 0, 0), new Vector3Int(0, 0, 0), (g, h) => Shape(g, MetaType.Sphere, new Vector3(0, 2, 2), 2.5f));
        gen.transform.position = new Vector3(100, 0, 0);
        Start(gen);

        var mesh = gen.ExtractHull(0);
        int pieces = gen.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount);
        Assert.Equal(pieces, mesh.vertexCount);
        Assert.Equal(mesh.vertexCount, mesh.triangles.Length);
        // The sphere sits at (0, 2, 2) in the generator's space, across both chunks.
        Assert.Equal(0, mesh.bounds.center.x, 1);
        Assert.Equal(2, mesh.bounds.center.y, 1);
        Near(0.707f * 5, mesh.bounds.size.x);
        // One hull's own extract places each piece by its transform, in the hull's space.
        var left = gen.GetChunk(-1, 0, 0).hullGenerators[0];
        foreach (var piece in left.GetComponentsInChildren<VoxelPiece>())
            piece.transform.localPosition = new Vector3(10, 0, 0);
        Near(14, MetaGeneratorChunk.ExtractHull(left).bounds.max.x);
        var centred = gen.ExtractHull(0, true);
        Near(0, (centred.vertices.Aggregate(Vector3.zero, (s, p) => s + p) / centred.vertexCount).magnitude, 1e-4f);
    }

    [Fact]
    public void RefreshDataRebuildsTheFieldFromEnabledShapesAndRemeshesEveryChunk()
    {
        MetaBall_GameObject a = null, b = null;
        var gen = Generator(Vector3Int.zero, new Vector3Int(1, 0, 0), (g, h) =>
        {
            a = Shape(g, MetaType.Sphere, new Vector3(6, 2, 2), 1);
            b = Shape(g, MetaType.Sphere, new Vector3(3, 2, 2), 1, 1);
        });
        Start(gen);
        Assert.True(gen.ExtractHull(0).bounds.max.x > 6);
        // a moves from chunk 1 into chunk 0 and is placed again only by the refresh.
        a.transform.position = new Vector3(1, 2, 2);
        b.Disabled = true;
        gen.RefreshData();
        var tree = gen.GetChunk(0, 0, 0).Data[0];
        Assert.Equal(1, tree.Balls);
        Assert.Equal(255f, tree._PeekVoxelId(1, 2, 2), 4);
        Assert.Equal(0f, tree._PeekVoxelId(3, 2, 2), 4);
        Assert.Single(a.FetchedGenerators);
        Assert.Empty(b.FetchedGenerators);
        // Chunk 1, left empty, is meshed again too.
        Engine.RunFrames(6);
        var hull = gen.ExtractHull(0);
        Assert.True(hull.vertexCount > 0 && hull.bounds.max.x < 2);
    }

    [Fact]
    public void FrustumTestUsesTheCullingCameraViewport()
    {
        var gen = Generator(Vector3Int.zero, Vector3Int.zero);
        gen.ViewCulling = new GameObject("cam").AddComponent<Camera>();
        gen.ViewCulling.aspect = 1;
        Assert.True(gen.IsInsideCameraFrustum(new Vector3(0, 0, 10)));
        Assert.False(gen.IsInsideCameraFrustum(new Vector3(0, 0, -10)));
        Assert.False(gen.IsInsideCameraFrustum(new Vector3(20, 0, 10)));
    }

    [Fact]
    public void ConverterFillsOneSamplePerVoxelOfACell()
    {
        var gen = Generator(Vector3Int.zero, Vector3Int.zero, (g, h) => Shape(g, MetaType.Sphere, new Vector3(1, 1, 1), 2));
        Start(gen, 1);
        MetaToUniformGridConverter.Initialize(4);
        try
        {
            // Cell 1 of a 2x2x2 split of the chunk is the one at x 2..4; four samples a side, 0.5 apart.
            MetaToUniformGridConverter.ConvertChunk(Vector3.zero, 1, 2, 0.5f, 4, 2, 3, gen.GetChunk(0, 0, 0).Data[0]);
            var data = MetaToUniformGridConverter.ModificationData;
            Assert.Equal(64, data.Length);
            var first = data[0];
            Assert.Equal(new Vector3(2, 0, 0), new Vector3(first.X, first.Y, first.Z));
            Assert.Equal(3, first.Depth);
            Assert.Equal((byte)(255 * (1 - 3 / 4f)), first.ID);
            var last = data[63];
            Assert.Equal(new Vector3(3.5f, 1.5f, 1.5f), new Vector3(last.X, last.Y, last.Z));
            Assert.Equal(0, last.ID);
            // z changes fastest.
            Assert.Equal(0.5f, data[1].Z);
        }
        finally
        {
            MetaToUniformGridConverter.CleanUp();
        }
    }
}
