using System;
using System.Collections.Generic;
using System.Linq;
using Sollevik.Core.LMS;
using Sollevik.CrystalGenerator;
using Sollevik.CrystalGenerator.Native;
using Sollevik.CrystalGenerator.Positioning;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class Part001Tests : SceneTest
{
    /// <summary>
    /// Layer index of the ground planes; generators get the mask 1 &lt;&lt; 8 = 256 so their rays
    /// only see this layer.
    /// </summary>
    const int Ground = 8;

    /// <summary>
    /// The primitive cube mesh has 24 vertices, so vertex counts below are crystal counts times 24.
    /// </summary>
    static Mesh Cube()
    {
        // Only the mesh is wanted: the object is destroyed and its shared mesh reference is kept.
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Mesh mesh = cube.GetComponent<MeshFilter>().sharedMesh;
        UnityEngine.Object.DestroyImmediate(cube);
        return mesh;
    }

    /// <summary>A plane collider of 100 x 100 at height y on the ground layer.</summary>
    static void Plane(float y = 0)
    {
        var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.layer = Ground;
        plane.transform.position = new Vector3(0, y, 0);
        // The 10 x 10 primitive plane scaled by 10 covers 100 x 100.
        plane.transform.localScale = new Vector3(10, 1, 10);
        plane.AddComponent<MeshCollider>().sharedMesh = plane.GetComponent<MeshFilter>().sharedMesh;
    }

    /// <summary>A generator at position whose crystals always spawn (chance 100), unit sized and unrotated.</summary>
    static T Generator<T>(Vector3 position, Action<T> setup = null) where T : CrystalGenerator
    {
        return Spawn<T>("Crystals", g =>
        {
            g.transform.position = position;
            g.CrystalShape = Cube();
            g.CollisionLayer = 1 << Ground;
            g.NewCrystalchance = 100;
            g.RandomRotation_Max = Vector3.zero;
            setup?.Invoke(g);
        });
    }

    /// <summary>
    /// The setup runs after AddComponent, so it changes a module that already sits on the
    /// generator.
    /// </summary>
    static T Module<T>(CrystalGenerator g, Action<T> setup = null) where T : CrystalPosition
    {
        var m = g.gameObject.AddComponent<T>();
        setup?.Invoke(m);
        return m;
    }

    /// <summary>Crystal positions relative to the generator, in world orientation.</summary>
    static Vector3[] Offsets(CrystalGenerator g, int steps)
    {
        // Each call is one growth step of the generator.
        for (int i = 0; i < steps; i++) g.CrystalGrowth();
        // The result includes the generator's rotation and scale but not its translation. For
        // example, a generator rotated 90 degrees about x turns a local (0, 0, 5) into (0, -5, 0).
        return g.Crystals.Select(c => g.transform.TransformPoint(c.position) - g.transform.position).ToArray();
    }

    /// <summary>
    /// Only direct children of the combiner count as pieces; its own filter and deeper ones are
    /// left out.
    /// </summary>
    static MeshFilter[] Pieces(LargeMeshCombiner lmc) => lmc.GetComponentsInChildren<MeshFilter>().Where(f => f.transform.parent == lmc.transform).ToArray();

    /// <summary>
    /// Compares by distance, so a single tolerance covers all three axes.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f) => Assert.True((expected - actual).magnitude < eps, $"expected {expected}, got {actual}");

    // ---- Job 1: CrystalGenerator driven by CrystalGrowing

    [Fact]
    public void GrowingAddsAndGrowsCrystalsIntoTheCombinerUntilTheFuelIsUsedUp()
    {
        Random.InitState(1);
        Plane();
        CrystalGrowing growing = null;
        var g = Generator<CrystalGenerator>(new Vector3(0, 5, 0), g =>
        {
            // Turned 90 degrees about x, the generator's local forward points straight down at the
            // plane five units below.
            g.transform.rotation = Quaternion.Euler(90, 0, 0);
            g.MaxCrystalCount = 6;
            g.GrowChance = 100;
            g.Growthspeed = 0.5f;
            g.MaxSize = 2;
            g.RandomRotation_Min = g.RandomRotation_Max = new Vector3(0, 45, 0);
            g.gameObject.AddComponent<LargeMeshCombiner>();
            // Ten units deep along local z, so the box reaches from the generator down to the
            // plane.
            Module<CrystalPosition_Box>(g, m => m.BOX_Size = new Vector3(4, 4, 10));
            growing = g.gameObject.AddComponent<CrystalGrowing>();
            growing.generator = g;
            growing.combiner = g.GetComponent<LargeMeshCombiner>();
            growing.GrowSpeed_Max = 1;
            growing.GrowFuel = 10;
        });
        int usedUp = 0;
        growing.OnUsedUpFuel.AddListener(() => usedUp++);
        growing._Play();
        Engine.RunFrames(40);

        // Ten steps of one growth each: a crystal per step up to six, each grown by 0.5 until its scale reaches 2.
        Assert.Equal(0, growing.GrowFuel);
        Assert.Equal(1, usedUp);
        Assert.Equal(10, g.IterationCount);
        Assert.Equal(6, g.Crystals.Count);
        foreach (var c in g.Crystals)
        {
            Near(Vector3.one * 2, c.scale);
            Assert.Equal(0, g.transform.TransformPoint(c.position).y, 3);
            // Crystal rotations are stored relative to the generator, so the generator's rotation
            // is applied before the comparison.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 45, 0), g.transform.rotation * c.rotation) < 0.01f);
        }
        var lmc = g.GetComponent<LargeMeshCombiner>();
        // The expected values are the ones left on the combiner after growing has run.
        Assert.Equal(16000, lmc.MaxVertex);
        Assert.True(lmc.SupressMerges);
        var piece = Assert.Single(Pieces(lmc));
        // Six cubes of 24 vertices in one piece gives 144.
        Assert.Equal(6 * 24, piece.sharedMesh.vertexCount);
        Assert.NotNull(piece.GetComponent<MeshCollider>());

        // Once the fuel is used up, further frames add no steps.
        Engine.RunFrames(10);
        Assert.Equal(10, g.IterationCount);
    }

    [Fact]
    public void PlayStopResetAndResetAndPlayControlTheGrowth()
    {
        CrystalGrowing growing = null;
        var g = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.gameObject.AddComponent<LargeMeshCombiner>();
            growing = g.gameObject.AddComponent<CrystalGrowing>();
            growing.generator = g;
        });
        // Without _Play no step runs.
        Engine.RunFrames(5);
        Assert.Equal(0, g.IterationCount);

        growing._Play();
        Engine.RunFrames(5);
        int steps = g.IterationCount;
        Assert.True(steps > 0);
        growing._Stop();
        Engine.RunFrames(5);
        Assert.Equal(steps, g.IterationCount);

        // Reset empties the crystals, the count and the combiner pieces, and does not restart
        // growth.
        growing._Reset();
        Assert.Empty(g.Crystals);
        Assert.Equal(0, g.CrystalCount);
        Assert.Empty(Pieces(g.GetComponent<LargeMeshCombiner>()));
        Engine.RunFrames(5);
        Assert.Equal(0, g.IterationCount);

        growing._ResetAndPlay();
        Engine.RunFrames(5);
        Assert.NotEmpty(g.Crystals);
        // Growth restarted from empty builds exactly one piece again.
        Assert.Single(Pieces(g.GetComponent<LargeMeshCombiner>()));
    }

    [Fact]
    public void NewCrystalsFollowChanceCountScaleAndRotationRanges()
    {
        var g = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.MaxCrystalCount = 4;
            g.CanGrow = false;
            g.NewCrystalSize = 2;
            g.NewCrystalScaleMin = new Vector3(1, 2, 1);
            g.NewCrystalScaleMax = new Vector3(1.5f, 3, 1.5f);
            g.RandomRotation_Min = new Vector3(0, 10, 0);
            g.RandomRotation_Max = new Vector3(0, 20, 0);
        });
        // Ten steps against a cap of four, so the cap is what stops the spawning.
        Offsets(g, 10);
        Assert.Equal(4, g.Crystals.Count);
        foreach (var c in g.Crystals)
        {
            // Without a module every crystal sits at the centre.
            Assert.Equal(Vector3.zero, c.position);
            // NewCrystalSize 2 times the scale range: x from 2 * 1 to 2 * 1.5, so 2..3; y from 2 *
            // 2 to 2 * 3, so 4..6.
            Assert.InRange(c.scale.x, 2f, 3f);
            Assert.InRange(c.scale.y, 4f, 6f);
            float yaw = c.rotation.eulerAngles.y;
            // The tolerance absorbs the float error of the quaternion-to-Euler round trip.
            Assert.InRange(yaw, 10f - 1e-3f, 20f + 1e-3f);
        }

        g.Reset();
        g.NewCrystalchance = 0;
        Offsets(g, 10);
        Assert.Empty(g.Crystals);
        // The step count still rises when nothing spawns.
        Assert.Equal(10, g.IterationCount);
    }

    // ---- Job 2: positioning modules

    [Fact]
    public void VolumePlacementsStayInTheirShapes()
    {
        Random.InitState(2);
        var box = Generator<CrystalGenerator>(new Vector3(5, 5, 5), g => Module<CrystalPosition_Box>(g, m => { m.Volume = true; m.MaxSize = 2; }));
        // With MaxSize 2 the box reaches 2 from the centre on every axis.
        Assert.All(Offsets(box, 20), p => Assert.True(Mathf.Abs(p.x) <= 2 && Mathf.Abs(p.y) <= 2 && Mathf.Abs(p.z) <= 2));

        var beam = Generator<CrystalGenerator>(Vector3.zero, g => Module<CrystalPosition_Beam>(g, m => { m.Volume = true; m.MaxSize = 4; m.Direction = Vector3.right; }));
        var along = Offsets(beam, 20);
        Assert.All(along, p => Assert.True(Mathf.Abs(p.x) <= 4 && new Vector2(p.y, p.z).magnitude <= 1));
        // At least one offset past 2 shows that the crystals spread along the beam and do not
        // bunch at its start.
        Assert.True(along.Max(p => Mathf.Abs(p.x)) > 2);

        var ball = Generator<CrystalGenerator>(Vector3.zero, g => Module<CrystalPosition_RandomSphere>(g, m => { m.Volume = true; m.MaxSize = 3; }));
        // The small tolerance absorbs float error at the sphere's edge.
        Assert.All(Offsets(ball, 20), p => Assert.True(p.magnitude <= 3 + 1e-4f));

        // The angle window 0..90 on both angles keeps every component positive.
        var window = Generator<CrystalGenerator>(Vector3.zero, g => Module<CrystalPosition_RandomSphere>(g, m => { m.HitAngle_MAX = new Vector2(90, 90); m.Boundary = 5; }));
        Assert.All(Offsets(window, 20), p => Assert.True(p.x >= -1e-4f && p.y >= -1e-4f && p.z >= -1e-4f && p.magnitude <= 5 + 1e-4f));

        // Surface: on the MaxSize sphere, each crystal turned to face the centre.
        var surface = Generator<CrystalGenerator>(Vector3.zero, g => { g.CanGrow = false; Module<CrystalPosition_Spherical>(g, m => { m.PositionType = SphericalType.Surface; m.MaxSize = 4; }); });
        Offsets(surface, 10);
        foreach (var c in surface.Crystals)
        {
            // Surface placement puts every crystal exactly at radius MaxSize 4.
            Assert.Equal(4, c.position.magnitude, 3);
            Near(-c.position.normalized, c.rotation * Vector3.forward);
        }
    }

    [Fact]
    public void PositionNoiseOffsetsEachCrystalAlongThePerlinRow()
    {
        var g = Generator<CrystalGenerator>(Vector3.zero, g => Module<CrystalPosition>(g, m =>
        {
            m.UsePositionNoise = true;
            m.PositionNoise.PerlinOffset_X = 0.3f;
            m.PositionNoise.PerlinOffset_Y = 5.7f;
            m.PositionNoise.PerlinOffset_Z = 11.1f;
            m.PositionNoise.Perlin_Factor = 0.25f;
        }));
        g.CanGrow = false;
        var offsets = Offsets(g, 3);
        for (int i = 0; i < 3; i++)
            Near(new Vector3(Mathf.PerlinNoise(0.3f + 0.25f * i, 0), Mathf.PerlinNoise(5.7f + 0.25f * i, 0), Mathf.PerlinNoise(11.1f + 0.25f * i, 0)), offsets[i], 1e-5f);
        // Guards against noise that stays the same from one crystal to the next.
        Assert.NotEqual(offsets[0], offsets[1]);
    }

    [Fact]
    public void RaycastPlacementsLandOnTheCollisionLayer()
    {
        Random.InitState(3);
        Plane();
        var other = GameObject.CreatePrimitive(PrimitiveType.Cube);
        other.AddComponent<BoxCollider>();
        other.transform.position = new Vector3(0, 0.5f, 0);
        // The cube spans y 0..1 on top of the plane. Hits still landing at y 0 show that layer 0
        // is ignored by the rays.
        other.transform.localScale = new Vector3(100, 1, 100); // layer 0: not in the CollisionLayer

        var beam = Generator<CrystalGenerator>(new Vector3(0, 5, 0), g =>
        {
            g.transform.rotation = Quaternion.Euler(90, 0, 0);
            Module<CrystalPosition_Beam>(g, m => { m.Boundary = 2; m.Range = 10; });
        });
        var hits = Offsets(beam, 20);
        Assert.Equal(20, hits.Length);
        // Each of the 20 rays lands on the plane 5 below, within Boundary 2 of the beam axis.
        Assert.All(hits, p => Assert.True(Mathf.Abs(p.y + 5) < 1e-3f && new Vector2(p.x, p.z).magnitude <= 2 + 1e-3f));

        var outward = Generator<CrystalGenerator>(new Vector3(0, 3, 0), g => Module<CrystalPosition_Spherical>(g, m => m.Boundary = 10));
        var down = Offsets(outward, 30);
        Assert.NotEmpty(down);
        // Hits lie on the plane 3 below the generator and within Boundary 10.
        Assert.All(down, p => Assert.True(Mathf.Abs(p.y + 3) < 1e-3f && p.magnitude <= 10 + 1e-3f));
        // The rays that point up miss and suspend their crystal.
        Assert.True(down.Length < 30);
        Assert.False(outward.SuspendCrystalGeneration);

        var inward = Generator<CrystalGenerator>(new Vector3(30, 3, 0), g =>
        {
            var ball = new GameObject("Ball");
            ball.layer = Ground;
            ball.transform.position = g.transform.position;
            ball.AddComponent<SphereCollider>().radius = 1.5f;
            Module<CrystalPosition_Spherical>(g, m => { m.PositionType = SphericalType.Invard; m.Boundary = 2.5f; m.Spread = 0; });
        });
        // With Spread 0 every inward ray stops on the ball's surface at radius 1.5.
        Assert.All(Offsets(inward, 10), p => Assert.Equal(1.5f, p.magnitude, 3));
    }

    [Fact]
    public void ARaycastMissSuspendsOnlyThatCrystal()
    {
        var g = Generator<CrystalGenerator>(new Vector3(0, 5, 0), g =>
        {
            g.transform.rotation = Quaternion.Euler(90, 0, 0);
            g.CanGrow = false;
            Module<CrystalPosition_Box>(g, m => m.BOX_Size = new Vector3(2, 2, 10));
        });
        Offsets(g, 5);
        // Without the plane no ray hits, so nothing is placed.
        Assert.Empty(g.Crystals);
        Assert.False(g.SuspendCrystalGeneration);

        Plane();
        // The plane added afterwards makes each of the next three steps place a crystal.
        Assert.Equal(3, Offsets(g, 3).Length);
    }

    [Fact]
    public void SelfOnlyPlacesOnTheGeneratorsOwnChildren()
    {
        Random.InitState(4);
        var g = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.gameObject.layer = 9;
            g.CanGrow = false;
            g.MaxCrystalCount = 100;
            var core = new GameObject("Core");
            core.layer = 9;
            // worldPositionStays false keeps the core at the generator's centre.
            core.transform.SetParent(g.transform, false);
            core.AddComponent<SphereCollider>().radius = 1;
            Module<CrystalPosition_Spherical>(g, m => { m.PositionType = SphericalType.Invard; m.SelfOnly = true; m.Boundary = 3; });
        });
        // A foreign object on the same layer shields the +x side.
        var wall = new GameObject("Wall");
        wall.layer = 9;
        // The wall spans x 1.5..1.7, between the core of radius 1 and Boundary 3.
        wall.transform.position = new Vector3(1.6f, 0, 0);
        wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 10, 10);

        var offsets = Offsets(g, 60);
        // The first crystal comes before any surface exists, at the centre; the rest lie on the core.
        Assert.Equal(Vector3.zero, offsets[0]);
        Assert.All(offsets.Skip(1), p => Assert.Equal(1, p.magnitude, 3));
        Assert.True(offsets.Length > 10);
        // Some steps place nothing, so fewer than 60 crystals result.
        Assert.True(offsets.Length < 60);
        // No crystal lands on the wall or on the core's shielded +x cap.
        Assert.DoesNotContain(offsets, p => p.x > 0.9f);
    }

    [Fact]
    public void DendriteWalksStepByStepWithinItsAngleAndBoundary()
    {
        Random.InitState(5);
        CrystalPosition_Dendrite d = null;
        var g = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.CanGrow = false;
            g.MaxCrystalCount = 100;
            d = Module<CrystalPosition_Dendrite>(g, m => { m.Range = 0.5f; m.MaxAngle = 30; m.Boundary = 3; m.CollideWithWorld = false; });
        });
        var p = Offsets(g, 40);
        Assert.Equal(40, p.Length);
        Assert.InRange(p[0].magnitude, 0.0f, 1.0f + 1e-4f);
        int restarts = 0;
        for (int i = 1; i < p.Length; i++)
        {
            // Boundary 3 compared as a squared length: 3 * 3 = 9.
            if (p[i - 1].sqrMagnitude > 9)
            {
                // Past the boundary the path starts again from the centre.
                restarts++;
                Assert.True(p[i].magnitude <= 1.0f + 1e-4f);
                continue;
            }
            // Every step is exactly Range 0.5 long.
            Assert.Equal(0.5f, (p[i] - p[i - 1]).magnitude, 3);
            if (i >= 2 && p[i - 2].sqrMagnitude <= 9)
                Assert.True(Vector3.Angle(p[i] - p[i - 1], p[i - 1] - p[i - 2]) < 30);
        }
        // Forty steps of 0.5 can pass the boundary, which needs at least six steps from the
        // centre.
        Assert.True(restarts > 0);
    }

    [Fact]
    public void DendriteBacktracksAndStopsAtTheWorld()
    {
        Random.InitState(6);
        CrystalPosition_Dendrite d = null;
        var g = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.CanGrow = false;
            d = Module<CrystalPosition_Dendrite>(g, m =>
            {
                m.Range = 0.5f; m.CollideWithWorld = false;
                m.Backtrack_chance = 1; m.Backtrack_Min = m.Backtrack_Max = 1;
            });
        });
        var p = Offsets(g, 6);
        // Every step goes back to the start of the path and restarts from there, so the dendrite stays near the centre.
        Assert.Equal(2, d.LastPoints.Count);
        Assert.All(p, o => Assert.True(o.magnitude <= 0.5f + 0.005f * 7));

        // The plane 0.3 below the centre is within one 0.5 step of the start.
        Plane(-0.3f);
        int hitSurface = 0;
        var walker = Generator<CrystalGenerator>(Vector3.zero, g =>
        {
            g.CanGrow = false;
            d = Module<CrystalPosition_Dendrite>(g, m =>
            {
                // InitialMinAngle 170 together with the narrow spawn zone aims the first step at
                // the plane.
                m.Range = 0.5f; m.MaxAngle = 20; m.InitialMinAngle = 170; m.InitialSpawnZone_Min = m.InitialSpawnZone_Max = 0.2f;
            });
        });
        d.OnHitSurface.AddListener(() => hitSurface++);
        Offsets(walker, 1);
        Assert.Equal(1, hitSurface);
        // A hit on the surface ends the path and clears its points.
        Assert.Empty(d.LastPoints);
    }

    [Fact]
    public void DendriteAxisRaysGrowOntoSurfacesNearCrystals()
    {
        Random.InitState(7);
        Plane();
        // The rays follow the axes of randomly turned crystals.
        var outward = Generator<CrystalGenerator>(new Vector3(10, 3, 0), g =>
        {
            g.RandomRotation_Max = Vector3.one * 360;
            Module<CrystalPosition_Dendrite>(g, m => { m.AxisRays = true; m.MaxSize = 4; });
        });
        var p = Offsets(outward, 20);
        Assert.Contains(p, o => Mathf.Abs(o.y + 3) < 1e-3f);
        // Offsets that are not zero are hits on the plane 3 below.
        Assert.All(p, o => Assert.True(o == Vector3.zero || Mathf.Abs(o.y + 3) < 1e-3f));

        // Inward rays come from outside the crystals; below the plane they reach its upper (front) face.
        var inward = Generator<CrystalGenerator>(new Vector3(30, -3, 0), g =>
        {
            g.RandomRotation_Max = Vector3.one * 360;
            Module<CrystalPosition_Dendrite>(g, m =>
            {
                m.AxisRays = true; m.MaxSize = 4; m.OutwardDirection = false;
                m.MinDir = -45 * Vector3.one; m.MaxDir = 45 * Vector3.one;
            });
        });
        p = Offsets(inward, 5);
        // Seen from 3 below the plane, a hit on it lies at +3.
        Assert.Contains(p, o => Mathf.Abs(o.y - 3) < 1e-3f);
        Assert.All(p, o => Assert.True(o.magnitude <= 7));

        // A crystal turned upside down two units above the plane: its up ray hits on every try, and the hit's
        // nested crystal lands there too, so the step ends with two crystals on the plane.
        var turned = Generator<CrystalGenerator>(new Vector3(-20, 2, 0), g =>
        {
            g.RandomRotation_Min = g.RandomRotation_Max = new Vector3(180, 0, 0);
            Module<CrystalPosition_Dendrite>(g, m => m.AxisRays = true);
        });
        // The first step places the upside-down crystal at the centre; the second adds the two
        // crystals on the plane.
        Offsets(turned, 1);
        p = Offsets(turned, 1);
        Assert.Equal(3, p.Length);
        Near(new Vector3(0, -2, 0), p[1]);
        Near(new Vector3(0, -2, 0), p[2]);
    }

    // ---- Job 3: paint and extreme generators

    [Fact]
    public void PaintPlacesAtThePaintPositionAndAppends()
    {
        var g = Generator<CrystalGenerator_Paint>(new Vector3(1, 0, 0), g => { g.NewCrystalSize = 0.5f; g.MaxSize = 1; });
        var lmc = g.GetComponent<LargeMeshCombiner>();
        g.PaintPosition = new Vector3(4, 0, 0);
        for (int i = 0; i < 3; i++) g.CrystalGrowth();
        // The paint position at x 4, seen from a generator at x 1, is the local position (3, 0,
        // 0).
        Assert.All(g.Crystals, c => Assert.Equal(new Vector3(3, 0, 0), c.position));
        // The scale is drawn between NewCrystalSize 0.5 and MaxSize 1.
        Assert.All(g.Crystals, c => Assert.InRange(c.scale.x, 0.5f, 1f));
        g.UpdateFinalMesh();
        // UpdateFinalMesh moves the crystals into the combiner and empties the list.
        Assert.Empty(g.Crystals);

        g.PaintPosition = new Vector3(-4, 0, 0);
        g.CrystalGrowth();
        g.UpdateFinalMesh();
        Mesh mesh = Assert.Single(Pieces(lmc)).sharedMesh;
        // The three earlier crystals and the new one are appended to the same piece: 4 * 24 = 96
        // vertices.
        Assert.Equal(4 * 24, mesh.vertexCount);
        Assert.Equal(4, g.CrystalCount);
        Assert.True(mesh.bounds.min.x < -4 && mesh.bounds.max.x > 3);

        // A turned and scaled generator still places at the paint position.
        g.transform.rotation = Quaternion.Euler(0, 90, 0);
        g.transform.localScale = Vector3.one * 2;
        g.CrystalGrowth();
        // The position is stored through the generator's inverse transform, so mapping it back
        // gives the paint position.
        Near(g.PaintPosition, g.transform.TransformPoint(g.Crystals[0].position));
    }

    [Fact]
    public void ExtremeAddsBatchesWithoutGrowth()
    {
        var g = Generator<ExtremeCrystalGenerator>(Vector3.zero, g => { g.MaxCrystalCount = 3; g.NewCrystalSize = 1; g.MaxSize = 2; });
        for (int batch = 0; batch < 2; batch++)
        {
            for (int i = 0; i < 5; i++) g.CrystalGrowth();
            // Five steps against MaxCrystalCount 3 leave three crystals per batch.
            Assert.Equal(3, g.Crystals.Count);
            Assert.All(g.Crystals, c => Assert.InRange(c.scale.x, 1f, 2f));
            g.UpdateFinalMesh();
        }
        var lmc = g.GetComponent<LargeMeshCombiner>();
        // The two batches of three are merged into one piece: 6 * 24 = 144.
        Assert.Equal(6 * 24, Assert.Single(Pieces(lmc)).sharedMesh.vertexCount);
        Assert.Equal(6, g.CrystalCount);
        Assert.Equal(10, g.IterationCount);

        // A full piece takes no more; new pieces hold at most MaxVertex vertices, and with SupressMerges each
        // batch starts its own.
        lmc.MaxVertex = 48;
        for (int i = 0; i < 3; i++) g.CrystalGrowth();
        g.UpdateFinalMesh();
        lmc.SupressMerges = true;
        g.CrystalGrowth();
        g.UpdateFinalMesh();
        // The 144-vertex piece is over the limit of 48, so it takes no more. The next three cubes
        // (72 vertices) split into 48 and 24. The batch of one made with SupressMerges gets its
        // own 24.
        Assert.Equal(new[] { 144, 48, 24, 24 }, Pieces(lmc).Select(p => p.sharedMesh.vertexCount));
    }

    // ---- Job 4: errors and hints

    [Fact]
    public void BadInputFillsErrorsAndHintsAndStopsGrowth()
    {
        // The scale (0, 1, 0) is zero on x and z only, which gives the x and z errors and no y
        // error.
        var g = Generator<CrystalGenerator>(Vector3.zero, g => { g.CrystalShape = null; g.NewCrystalSize = 0; g.MaxSize = 0; g.NewCrystalScaleMin = g.NewCrystalScaleMax = new Vector3(0, 1, 0); });
        g.CrystalGrowth();
        Assert.Empty(g.Crystals);
        // These checks look for substrings of the error text.
        Assert.Contains("Crystalshape", g.Errors);
        Assert.Contains("zero size", g.Errors);
        Assert.Contains("Maxium Size is zero", g.Errors);
        Assert.Contains("x scale", g.Errors);
        Assert.Contains("z scale", g.Errors);
        Assert.DoesNotContain("y scale", g.Errors);

        g.CollisionLayer = 0;
        // CheckHints returns true here, where two hints are raised.
        Assert.True(g.CheckHints());
        Assert.Contains("No CrystalPosition component found", g.Hints);
        Assert.Contains("Collision Layer is Nothing", g.Hints);

        // A module on the object is picked up by the error check.
        var module = g.gameObject.AddComponent<CrystalPosition_Box>();
        g.CrystalShape = Cube(); g.NewCrystalSize = 1; g.MaxSize = 1; g.NewCrystalScaleMin = g.NewCrystalScaleMax = Vector3.one;
        // With the inputs repaired, ErrorHandling returns false, clears Errors and picks up the
        // module.
        Assert.False(g.ErrorHandling());
        Assert.Equal("", g.Errors);
        Assert.Same(module, g.NewPositioning);
        g.CheckHints();
        Assert.DoesNotContain("No CrystalPosition", g.Hints);
    }

    // ---- Job 5: native generator

    static CrystalGenerator_Native Native(Vector3 position, Action<CrystalGenerator_Native> setup = null)
    {
        var g = Generator<CrystalGenerator_Native>(position, g =>
        {
            // A constant curve of 1 makes every new crystal unit sized. NewCrystalchance 0 leaves
            // spawning to the test's explicit calls.
            g.InitialSizeDistribution = AnimationCurve.Constant(0, 1, 1);
            g.NewCrystalchance = 0;
            g.Growthspeed = 1.5f;
            g.MaxSize = 2;
            setup?.Invoke(g);
        });
        g.Reset();
        return g;
    }

    /// <summary>
    /// The mesh of the bank that holds the given region.
    /// </summary>
    static Mesh Slot(CrystalGenerator_Native g, Vector3Int region) => g.nativeMeshCombiner.pieces[g.bankIDs[region]].meshfilter.sharedMesh;

    [Fact]
    public void NativeStoresCrystalsByRegionAndRebuildsOnlyChangedRegions()
    {
        var g = Native(new Vector3(100, 0, 0));
        g.CreateCrystalAtPos(new Vector3(101, 1, 1));
        g.CreateCrystalAtPos(new Vector3(102, 1, 1));
        g.CreateCrystalAtPos(new Vector3(107, 1, 1));
        Vector3Int a = Vector3Int.zero, b = new Vector3Int(1, 0, 0);
        // Relative to the generator, x 1 and x 2 fall in region (0, 0, 0) and x 7 in region (1, 0,
        // 0).
        Assert.Equal(2, g.ultracrystals[a].Count);
        Assert.Single(g.ultracrystals[b]);
        Assert.Equal(3, g.CrystalCount);
        // Banks are numbered in the order their regions are first used.
        Assert.Equal(new[] { 0, 1 }, new[] { g.bankIDs[a], g.bankIDs[b] });
        // Column 3 of the crystal matrix is its translation, here local (7, 1, 1).
        Near(new Vector3(7, 1, 1), g.ultracrystals[b][0].GetColumn(3));
        Assert.Equal(b, g.getRegionHash(new Vector3(107, 1, 1)));

        g.UpdateFinalMesh();
        Assert.Equal(48, Slot(g, a).vertexCount);
        Near(new Vector3(1.5f, 1, 1), Slot(g, a).bounds.center);
        // Unit cubes centred at x 1 and x 2 span x 0.5..2.5: centre 1.5, width 2.
        Near(new Vector3(2, 1, 1), Slot(g, a).bounds.size);

        var marker = new Mesh();
        // The marker mesh shows whether region b's bank is rebuilt or left alone.
        g.nativeMeshCombiner.pieces[g.bankIDs[b]].meshfilter.sharedMesh = marker;
        g.CreateCrystalAtPos(new Vector3(103, 1, 1));
        // Adding a crystal marks only its own region for rebuilding.
        Assert.Equal(new List<Vector3Int> { a }, g.requiresWork);
        g.UpdateFinalMesh();
        Assert.Equal(72, Slot(g, a).vertexCount);
        Assert.Same(marker, Slot(g, b));
        Assert.Empty(g.requiresWork);

        // Rebuild redoes every region and recounts.
        g.CrystalCount = 0;
        g.Rebuild();
        // CrystalCount was zeroed just before, so 4 comes from the recount.
        Assert.Equal(4, g.CrystalCount);
        Assert.Equal(24, Slot(g, b).vertexCount);
    }

    [Fact]
    public void NativeGrowthScalesUntilMaxSizeAndFullRegionsDropCrystals()
    {
        var g = Native(Vector3.zero, g => { g.GrowChance = 100; g.CrystalsPerPiece = 2; });
        // CrystalsPerPiece 2 drops the third crystal in the same region.
        for (int i = 0; i < 3; i++) g.CreateCrystalAtPos(new Vector3(1, 1, 1));
        Assert.Equal(2, g.CrystalCount);
        g.UpdateFinalMesh();

        for (int i = 0; i < 4; i++) g.CrystalGrowth();
        // 1 -> 1.5 -> 2.25, then MaxSize 2 is passed and growth stops.
        Assert.All(g.ultracrystals[Vector3Int.zero], m => Assert.Equal(2.25f, m.lossyScale.x, 4));
        Assert.Single(g.requiresWork);
        g.UpdateFinalMesh();
        Near(Vector3.one * 2.25f, Slot(g, Vector3Int.zero).bounds.size);

        // Spawns go through the positioning module while CrystalCount is below MaxCrystalCount.
        g.NewCrystalchance = 100;
        g.MaxCrystalCount = 5;
        Module<CrystalPosition_RandomSphere>(g, m => { m.Volume = true; m.MaxSize = 20; });
        for (int i = 0; i < 10; i++) g.CrystalGrowth();
        // The cap is 5: the 2 existing crystals plus 3 spawned.
        Assert.Equal(5, g.CrystalCount);
        // A sphere of radius 20 spreads the spawns over more than one region.
        Assert.True(g.ultracrystals.Count > 1);
    }

    [Fact]
    public void NativeDestroysShattersAndBuildsMeshesOfCrystals()
    {
        var g = Native(new Vector3(0, 10, 0));
        foreach (float x in new[] { 1f, 2f, 4f, 8f })
            g.CreateCrystalAtPos(new Vector3(x, 11, 1));
        g.UpdateFinalMesh();

        var removed = g.DestroyCrystalAtPos(new Vector3(1.5f, 11, 1), 1);
        // A radius of 1 around x 1.5 reaches the crystals at x 1 and x 2 (0.5 away each) but not
        // the one at x 4 (2.5 away).
        Assert.Equal(2, removed.Count);
        Assert.Equal(2, g.CrystalCount);
        Assert.Single(g.ultracrystals[Vector3Int.zero]);
        g.UpdateFinalMesh();
        Assert.Equal(24, Slot(g, Vector3Int.zero).vertexCount);

        Mesh built = g.BuildCrystalMesh(removed);
        Assert.Equal(48, built.vertexCount);
        // The built mesh uses 32-bit indices.
        Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, built.indexFormat);
        Near(new Vector3(1.5f, 1, 1), built.bounds.center);

        var parent = new GameObject("Parent").transform;
        NativeMeshPiece piece = g.ShatterCrystal(new Vector3Int(1, 0, 0), parent);
        Assert.Same(parent, piece.transform.parent);
        Assert.Equal(24, piece.meshfilter.sharedMesh.vertexCount);
        // The shattered region's bank slot is emptied until the next UpdateFinalMesh.
        Assert.Null(g.nativeMeshCombiner.pieces[1]);
        Assert.Empty(g.ultracrystals[new Vector3Int(1, 0, 0)]);
        Assert.Equal(1, g.CrystalCount);
        // Shattered again before its bank is rebuilt: no piece is left to detach.
        Assert.Null(g.ShatterCrystal(new Vector3Int(1, 0, 0), parent));
        g.UpdateFinalMesh();
        // After the rebuild the region has a mesh with no vertices.
        Assert.Equal(0, Slot(g, new Vector3Int(1, 0, 0)).vertexCount);
        // A region that was never used gives null.
        Assert.Null(g.ShatterCrystal(new Vector3Int(5, 5, 5), parent));

        var pieces = g.ShatterCrystals(new Vector3(4, 11, 1), parent, 7);
        Assert.Equal(2, pieces.Count);
        Assert.Equal(0, g.CrystalCount);
    }

    // ---- Job 6: destroyer

    class Marker : MeshPieceAttachment
    {
        /// <summary>
        /// Records every piece passed to Effect, so the test can check which fragments the
        /// attachment saw.
        /// </summary>
        public readonly List<GameObject> Pieces = new List<GameObject>();
        public override void Effect(GameObject piece) => Pieces.Add(piece);
    }

    [Fact]
    public void DestroyerRemovesOrShattersInEachMode()
    {
        var g = Native(Vector3.zero);
        foreach (var p in new[] { new Vector3(1, 1, 1), new Vector3(2, 1, 1), new Vector3(9, 1, 1), new Vector3(1, 1, 9) })
            g.CreateCrystalAtPos(p);
        g.UpdateFinalMesh();
        // The destroyer sits on its own object away from the generator.
        var destroyer = Spawn<CrystalDestroyer_Native>("Destroyer", d => { d.Debug_Mouse = false; d.transform.SetPositionAndRotation(new Vector3(20, 5, 0), Quaternion.Euler(0, 90, 0)); });
        var marker = destroyer.gameObject.AddComponent<Marker>();

        destroyer.DestructionMode = CrystalDestructionMode.Remove;
        // Remove mode deletes the crystal but returns no fragments.
        Assert.Empty(destroyer._DestroyCrystal(g, new Vector3(1, 1, 9), 0.5f));
        Assert.Equal(3, g.CrystalCount);

        destroyer.DestructionMode = CrystalDestructionMode.ShatterIndividuals;
        destroyer.ColliderSetting = FragmentColliderSetting.Sphere;
        // The two crystals at x 1 and x 2 become one fragment.
        var fragment = Assert.Single(destroyer._DestroyCrystal(g, new Vector3(1.5f, 1, 1), 1));
        Assert.Equal(1, g.CrystalCount);
        Assert.Equal("__Fragment", fragment.name);
        Assert.Same(destroyer.transform, fragment.transform.parent);
        Assert.Equal(48, fragment.meshfilter.sharedMesh.vertexCount);
        // The fragment stays where its crystals were.
        Near(new Vector3(1.5f, 1, 1), fragment.transform.TransformPoint(fragment.meshfilter.sharedMesh.bounds.center));
        var sphere = fragment.GetComponent<SphereCollider>();
        Near(new Vector3(1.5f, 1, 1), sphere.center);
        // The two cubes' bounds span 2 x 1 x 1, so the sphere's radius is the half diagonal:
        // sqrt(1 + 0.25 + 0.25), about 1.22.
        Assert.Equal(new Vector3(1, 0.5f, 0.5f).magnitude, sphere.radius, 3);
        Assert.False(fragment.meshcollider.enabled);
        Assert.NotNull(fragment.GetComponent<Rigidbody>());
        Assert.Equal(HideFlags.None, fragment.gameObject.hideFlags);
        Assert.Equal(new[] { fragment.gameObject }, marker.Pieces);
        // The same spot again finds no crystals and so gives no fragment.
        Assert.Empty(destroyer._DestroyCrystal(g, new Vector3(1.5f, 1, 1), 1));

        destroyer.DestructionMode = CrystalDestructionMode.ShatterRegion;
        destroyer.ColliderSetting = FragmentColliderSetting.Convex;
        destroyer.ColliderAreTrigger = true;
        var region = Assert.Single(destroyer._DestroyCrystal(g, new Vector3(9, 1, 1), 1));
        Assert.Same(destroyer.transform, region.transform.parent);
        Assert.True(region.meshcollider.enabled && region.meshcollider.convex && region.meshcollider.isTrigger);
        // The convex trigger collider uses the fragment's own mesh.
        Assert.Same(region.meshfilter.sharedMesh, region.meshcollider.sharedMesh);
        Assert.NotNull(region.GetComponent<Rigidbody>());
        Assert.Equal(0, g.CrystalCount);
    }

    [Fact]
    public void DestroyerBoxAndNoColliderFragmentsAndTheWhitelist()
    {
        var g = Native(Vector3.zero);
        g.CreateCrystalAtPos(new Vector3(1, 1, 1));
        g.CreateCrystalAtPos(new Vector3(3, 1, 1));
        g.UpdateFinalMesh();
        var destroyer = Spawn<CrystalDestroyer_Native>("Destroyer", d => d.Debug_Mouse = false);
        destroyer.DestructionMode = CrystalDestructionMode.ShatterIndividuals;

        destroyer.UseWhitelist = true;
        // With the whitelist on and the generator not listed, nothing is destroyed.
        Assert.Empty(destroyer._DestroyCrystal(g, new Vector3(1, 1, 1), 0.5f));
        Assert.Equal(2, g.CrystalCount);
        destroyer.WhiteList.Add(g);

        destroyer.ColliderSetting = FragmentColliderSetting.Box;
        var boxed = Assert.Single(destroyer._DestroyCrystal(g, new Vector3(1, 1, 1), 0.5f));
        var box = boxed.GetComponent<BoxCollider>();
        Near(Vector3.one, box.center);
        // One unit cube at (1, 1, 1) gives a box of centre one and size one.
        Near(Vector3.one, box.size);
        Assert.False(box.isTrigger);

        destroyer.ColliderSetting = FragmentColliderSetting.NoCollider;
        var bare = Assert.Single(destroyer._DestroyCrystal(g, new Vector3(3, 1, 1), 0.5f));
        Assert.False(bare.meshcollider.enabled);
        Assert.Null(bare.GetComponent<BoxCollider>());
        Assert.Null(bare.GetComponent<SphereCollider>());
        // Without a collider the fragment still gets a Rigidbody.
        Assert.NotNull(bare.GetComponent<Rigidbody>());
    }
}
