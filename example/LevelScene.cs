/*
 * Wires a level generator and its engines entirely in code, sets up two difficulty modifiers, then
 * generates the same level for two seeds and prints what each element created and what each engine
 * holds. Build makes the engines first, then the modifiers and display, then the elements that
 * refer to those engines. Generate sets the seed before Initialize and plays frames, and Run reads
 * the results. Level is only a set of handles shared between Build and Run, and LobbyScene's arena
 * builder reuses Build.
 */
using System;
using System.Linq;
using Sollevik.Metaball;
using Sollevik.Metaball.Visualisation;
using Sollevik.Utility;
using Sollevik.VoxelGen;
using Sollevik.VoxelGen.Modify;
using UnityEngine;

/// <summary>
/// A level generator with one element of each kind over the shared engines (three metaball generators, three voxel
/// multiblocks): metaball objects into the solid engine, voxel objects into the small one, a voxel wall into the
/// medium and large ones and, inside a blend container, a metaball wall that blends into the first background
/// engine. Two difficulty modifiers are registered; each seed prints the active modifiers, the objects per element,
/// the hull vertices of each metaball engine and the cells stored in each voxel engine (those of earlier seeds stay).
/// </summary>
public static class LevelScene
{
    public class Level
    {
        public ProceduralLevelGenerator Generator;
        public IXRATORLevelEngines Engines;
        public IXRATORLevelElement_MetaObjects MetaObjects;
        public IXRATORLevelElement_MetaWall MetaWall;
        public IXRATORLevelElement_VoxelObjects VoxelObjects;
        public IXRATORLevelElement_VoxelWall VoxelWall;
        public ProceduralLevelElement_BlendContainer Blend;
        public DifficultyModifier_Blending Blending;
        public DifficultyModifier_IncreaseSpawns Spawns;
        public ActiveModifierDisplay Display;
        /// <summary>
        /// These properties build a new array on every read; their order fixes the order in which
        /// Run prints elements and engines.
        /// </summary>
        public IXRATORLevelElement[] Elements => new IXRATORLevelElement[] { MetaObjects, MetaWall, VoxelObjects, VoxelWall };
        public MetaballGenerator[] MetaEngines => new[] { Engines.MetaBallEngine_Solid, Engines.MetaBallEngine_Background1, Engines.MetaBallEngine_Background2 };
        public VoxelGeneratorMultiblock[] VoxelEngines => new[] { Engines.VoxelEngine_Small, Engines.VoxelEngine_Medium, Engines.VoxelEngine_Big };
    }

    public static Level Build()
    {
        var level = new Level();
        var enginesGo = new GameObject("IXRATORLevelEngines");
        var engines = level.Engines = enginesGo.AddComponent<IXRATORLevelEngines>();
        engines.MetaBallEngine_Solid = MetaEngine("Solid", enginesGo.transform);
        engines.MetaBallEngine_Background1 = MetaEngine("Background1", enginesGo.transform);
        engines.MetaBallEngine_Background2 = MetaEngine("Background2", enginesGo.transform);
        // The three voxel engines differ only in block size: 16, 32 and 64.
        engines.VoxelEngine_Small = VoxelEngine("Small", enginesGo.transform, 16);
        engines.VoxelEngine_Medium = VoxelEngine("Medium", enginesGo.transform, 32);
        engines.VoxelEngine_Big = VoxelEngine("Large", enginesGo.transform, 64);

        var modifiers = new GameObject("ModifierEngine");
        // Both difficulty modifiers become children of this ModifierEngine object.
        modifiers.AddComponent<ModifierEngine>();
        level.Blending = Child<DifficultyModifier_Blending>("Blending", modifiers.transform);
        level.Spawns = Child<DifficultyModifier_IncreaseSpawns>("IncreaseSpawns", modifiers.transform);
        // The text component goes on first, so the display is added to an object that already has
        // the TextMeshProUGUI that Run later reads through GetComponent.
        level.Display = new GameObject("ActiveModifiers").AddComponent<TMPro.TextMeshProUGUI>().gameObject.AddComponent<ActiveModifierDisplay>();

        level.Generator = new GameObject("Level").AddComponent<ProceduralLevelGenerator>();
        var root = level.Generator.transform;

        // Rocks draw into the solid metaball engine, and their two templates are children of the
        // element itself.
        var rocks = level.MetaObjects = Child<IXRATORLevelElement_MetaObjects>("MetaObjects", root);
        rocks.Generator = engines.MetaBallEngine_Solid;
        // With Ball's randomizer the sphere copies get radii from 1.5 to 3 and the box copies from
        // 1 to 2.
        rocks.Prefabs.Add(Ball("Sphere", rocks.transform, MetaType.Sphere, 1.5f));
        rocks.Prefabs.Add(Ball("Box", rocks.transform, MetaType.Box, 1f));
        // Arguments go in pairs, min then max: density 3..6, range -5..5, vertical -2..2.
        Set(rocks, 3, 6, -5, 5, -2, 2);
        rocks.PlacementInfo.RotationMax = new Vector3(0, 0, 90);

        // The voxel elements get no Generator here; each of their templates carries a targeting
        // component naming an engine instead, SmallVoxel for the caves.
        var caves = level.VoxelObjects = Child<IXRATORLevelElement_VoxelObjects>("VoxelObjects", root);
        caves.transform.position = new Vector3(-6, 0, 0);
        caves.Prefabs.Add(Carver("Cave", IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target.SmallVoxel, 6));
        Set(caves, 3, 6, 0, 12, -3, 3);

        var tunnel = level.VoxelWall = Child<IXRATORLevelElement_VoxelWall>("VoxelWall", root);
        tunnel.transform.position = new Vector3(-12, 0, 0);
        // The wall has two templates, one aimed at the medium engine and one at the large one.
        tunnel.Prefabs.Add(Carver("TunnelMedium", IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target.MediumVoxel, 8));
        tunnel.Prefabs.Add(Carver("TunnelLarge", IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target.LargeVoxel, 12));
        Set(tunnel, 4, 8, 16, 24, -2, 2);

        level.Blend = Child<ProceduralLevelElement_BlendContainer>("BlendContainer", root);
        // MetaWall hangs under the blend container rather than directly under the generator; Run
        // prints the container's BlendProbability and BlendFactor for each seed.
        var wall = level.MetaWall = Child<IXRATORLevelElement_MetaWall>("MetaWall", level.Blend.transform);
        wall.transform.position = new Vector3(-6, 0, 0);
        // Generator is Background2 while the targeting component names Background1Metaball; Run's
        // "into" text shows the Generator's name.
        wall.Generator = engines.MetaBallEngine_Background2;
        wall.gameObject.AddComponent<IXRATORLevelEngines_Targeting>().Target = IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target.Background1Metaball;
        wall.Prefabs.Add(Ball("WallSphere", wall.transform, MetaType.Sphere, 1.2f));
        Set(wall, 4, 8, 8, 12, -1, 1);
        return level;
    }

    /// <summary>Sets the seed, generates, and plays frames until the metaball engines have meshed.</summary>
    public static void Generate(Level level, string seed)
    {
        // The seed must be set before Initialize so that this pass uses the new seed.
        level.Generator.Seed = seed;
        level.Generator.Initialize();
        // Twelve frames pass before Run reads the counts and hulls.
        Engine.RunFrames(12);
    }

    public static void Run()
    {
        var level = Build();
        // Difficulty 30 goes to both modifiers once, before the first seed; they are not
        // initialized again between seeds.
        const int difficulty = 30;
        foreach (var modifier in new IModifierLevelElement[] { level.Blending, level.Spawns })
            modifier.Initialize(difficulty);
        Console.WriteLine($"difficulty {difficulty}");

        foreach (var seed in new[] { "mesa", "dune" })
        {
            Generate(level, seed);
            Console.WriteLine($"seed \"{seed}\":");
            // Turning the display off and on makes Unity call its OnDisable and OnEnable again,
            // just before its text is read.
            level.Display.gameObject.SetActive(false);
            level.Display.gameObject.SetActive(true);
            // Replacing each newline indents every line of the display text under the seed
            // heading.
            Console.WriteLine("  " + level.Display.GetComponent<TMPro.TextMeshProUGUI>().text.Replace("\n", "\n  "));
            Console.WriteLine($"  blend container: BlendProbability {level.Blend.BlendProbability:0.###}, BlendFactor {level.Blend.BlendFactor:0.###}");
            foreach (var element in level.Elements)
            {
                var first = element.CreatedObjects.FirstOrDefault();
                // Only the metaball elements expose a Generator; voxel elements get "" and their
                // "into" part is left out.
                string into = element is IXRATORLevelElement_MetaObjects m ? m.Generator.name : element is IXRATORLevelElement_MetaWall w ? w.Generator.name : "";
                Console.WriteLine($"  {element.name}: {element.CreatedObjects.Count} objects (density {element.DensityMin}..{element.DensityMax})"
                    + (into != "" ? " into " + into : "") + (first ? ", first at " + first.transform.position : ""));
            }
            foreach (var engine in level.MetaEngines)
                Console.WriteLine($"  metaball engine {engine.name}: " + (engine.Initialized ? $"{engine.ExtractHull(0).vertexCount} hull vertices" : "not generated"));
            foreach (var engine in level.VoxelEngines)
                Console.WriteLine($"  voxel engine {engine.name}: {engine.Generators.Sum(g => g.Voxels.Count)} cells stored (the cells of earlier seeds stay)");
        }
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        var c = new GameObject(name).AddComponent<T>();
        // SetParent with false keeps local values, so the child starts at the parent's origin;
        // later position assignments are world positions.
        c.transform.SetParent(parent, false);
        return c;
    }

    static void Set(IXRATORLevelElement element, float densityMin, float densityMax, float rangeMin, float rangeMax, float verticalMin, float verticalMax)
    {
        element.DensityMin = densityMin; element.DensityMax = densityMax;
        element.RangeMin = rangeMin; element.RangeMax = rangeMax;
        element.VerticalMin = verticalMin; element.VerticalMax = verticalMax;
    }

    /// <summary>A metaball generator of 4 x 2 x 2 chunks of 4 units from (-8, -4, -4), meshed by marching cubes.</summary>
    static MetaballGenerator MetaEngine(string name, Transform parent)
    {
        var go = new GameObject(name);
        // The object stays inactive until the chunk template, hull and root are assigned. Unlike
        // MetaballScene.Build, InitializeOnStart is not set here.
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var generator = go.AddComponent<MetaballGenerator>();
        generator.LoadContainerWidth = 8;
        // Chunk indices run -2..1 on x and -1..0 on y and z. At RootSize 4 that is 4 x 2 x 2
        // chunks, with x spanning -2*4 = -8 to (1+1)*4 = 8.
        generator.BoundaryMin = new Vector3Int(-2, -1, -1);
        generator.BoundaryMax = new Vector3Int(1, 0, 0);
        var template = Child<MetaGeneratorChunk>("ChunkTemplate", go.transform);
        template.RootSize = 4;
        var hull = Child<MetaMarchingCubes_CPU_V2>("Hull", template.transform);
        // Hull width 8 and subdivision 2 match MetaballScene.Build.
        hull.width = 8;
        hull.Cell_Subdivision = 2;
        generator.ChunkTemplate = template;
        generator.MetaObjectsRoot = new GameObject("MetaObjects").transform;
        generator.MetaObjectsRoot.SetParent(go.transform, false);
        go.SetActive(true);
        return generator;
    }

    /// <summary>A multiblock of one block of the given size, centred on the origin.</summary>
    static VoxelGeneratorMultiblock VoxelEngine(string name, Transform parent, float size)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var block = Child<VoxelGenerator>("Block", go.transform);
        block.BlockSize = size;
        // The block is shifted back by half its size: for 64 its corner is at (-32, -32, -32), so
        // it spans to (32, 32, 32).
        block.transform.position = -Vector3.one * size / 2;
        // The multiblock is added only after its block child exists.
        return go.AddComponent<VoxelGeneratorMultiblock>();
    }

    /// <summary>A metaball template whose copies get a radius from radius to twice that.</summary>
    static MetaBall_GameObject Ball(string name, Transform parent, MetaType type, float radius)
    {
        var ball = Child<MetaBall_GameObject>(name, parent);
        ball.MetaObjectType = type;
        // TargetDimension 0 and FinalMultiplier 255 match MetaballScene.Shape's defaults.
        ball.TargetDimension = 0;
        ball.FinalMultiplier = 255;
        ball.Radius = radius;
        // The randomized field is keyed "Radius", from the given radius up to twice it.
        ball.gameObject.AddComponent<ProceduralDataRandomizer>().Fields.Add(new ProceduralDataRandomizer.RandomizedField { FieldKey = "Radius", Min = radius, Max = radius * 2 });
        return ball;
    }

    /// <summary>A voxel modifier template with an icosahedron, pointed at an engine by its targeting; its copies get
    /// a ShapeScale from 0.8 to 1.2.</summary>
    static VoxelModifier_V2 Carver(string name, IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target target, float bounds)
    {
        // The template object has no parent, so it sits at the scene root rather than under its
        // element; LobbyScene later moves these under its inactive holder.
        var go = new GameObject(name);
        var modifier = go.AddComponent<VoxelModifier_V2>();
        // Bounds is a cube with side bounds and Radius a third of it: 6 gives 2, 8 gives 8/3, 12
        // gives 4.
        modifier.Shape = new VoxelShape_Icosahedron { Bounds = Vector3.one * bounds, Radius = bounds / 3, ShapeParameter = 5 };
        go.AddComponent<IXRATORLevelEngines_Targeting>().Target = target;
        go.AddComponent<ProceduralDataRandomizer>().Fields.Add(new ProceduralDataRandomizer.RandomizedField { FieldKey = "ShapeScale", Min = 0.8f, Max = 1.2f });
        return modifier;
    }
}
