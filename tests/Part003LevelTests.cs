/*
 * Tests procedural level generation on a scene that LevelScene builds. Each test adjusts the
 * level's elements, modifiers or blend container, generates from a seed string and then checks the
 * created objects, the metaball hulls, the voxel counts and the modifier text. Fingerprint reduces
 * a generated level to one string, so two runs can be compared for equality. Two nested elements
 * stand in for game parts: one spawner with no content, and one positioning algorithm that refuses
 * slots. The first test calls Engine.Reset before it rebuilds, because it compares a fresh level
 * against the first run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sollevik.Metaball;
using Sollevik.VoxelGen.Modify;
using UnityEngine;
using Xunit;
using Target = IXRATORLevelEngines_Targeting.IXRATORLevelEngine_Target;

/// <summary>Procedural level generation of part 003 on the example's level scene.</summary>
public class Part003LevelTests : SceneTest
{
    /// <summary>A spawn element as the game's spawners would be; it places nothing itself.</summary>
    class SpawnElement : IXRATORLevelElement
    {
        /// <summary>
        /// Filled by the Spawner helper in the difficulty test, which expects only the spawner
        /// whose prefab carries the required classifier to have its densities changed.
        /// </summary>
        public List<GameobjectData> Prefabs = new List<GameobjectData>();
        /// <summary>
        /// The Spawn classifier is what makes the spawn-density modifier consider this element.
        /// </summary>
        public override IProceduralLevelElement.LevelElementClassifier Classifier => IProceduralLevelElement.LevelElementClassifier.Spawn;
        /// <summary>
        /// Ends at once, so generation of this element finishes in its first step and creates no
        /// objects.
        /// </summary>
        protected override IEnumerator GenerateContent(ProceduralLevelGenerator generator) { yield break; }
    }

    /// <summary>Refuses every odd slot of the basic positioning.</summary>
    class EvenSlots : ProceduralPositioningAlgorithm
    {
        /// <summary>
        /// Vector3.negativeInfinity marks a refused slot. With five slots, indices 1 and 3 are
        /// refused and only 0, 2 and 4 get the base position.
        /// </summary>
        public override Vector3 CalculatePosition(IXRATORLevelElement element, int index, int count)
            => index % 2 == 1 ? Vector3.negativeInfinity : base.CalculatePosition(element, index, count);
    }

    /// <summary>A level whose blend container always lets its metaball wall in.</summary>
    static LevelScene.Level Level()
    {
        // A probability of 1 makes the blend chance always come up, and a factor of 1 keeps every
        // piece, as the blend test shows with 400 of 400.
        var level = LevelScene.Build();
        level.Blend.BlendProbability = 1;
        level.Blend.BlendFactor = 1;
        return level;
    }

    /// <summary>
    /// Joins three sections with " | ": every created object's position to three decimals, hull 0's
    /// vertex count for each initialized metaball engine, and each voxel engine's voxel total over
    /// its generators. Equal strings mean the same placement and engine output.
    /// </summary>
    static string Fingerprint(LevelScene.Level level)
        => string.Join(" ", level.Elements.SelectMany(e => e.CreatedObjects).Select(o => o.transform.position.ToString("F3")))
            + " | " + string.Join(" ", level.MetaEngines.Where(e => e.Initialized).Select(e => e.ExtractHull(0).vertexCount))
            + " | " + string.Join(" ", level.VoxelEngines.Select(e => e.Generators.Sum(g => g.Voxels.Count)));

    [Fact]
    public void ASeedGivesTheSameLevelEachTimeAndTheNextSeedReplacesIt()
    {
        var level = Level();
        LevelScene.Generate(level, "mesa");
        var first = Fingerprint(level);

        // Each element stays within its density and ranges and fills its engine.
        var rocks = level.MetaObjects;
        // The count must lie between the densities truncated to int.
        Assert.InRange(rocks.CreatedObjects.Count, (int)rocks.DensityMin, (int)rocks.DensityMax);
        Assert.All(rocks.CreatedObjects, o =>
        {
            // Rock x is checked as an absolute value, and each rock must be parented to the solid
            // engine's MetaObjectsRoot.
            Assert.InRange(o.transform.position.x, rocks.RangeMin, rocks.RangeMax);
            Assert.InRange(o.transform.position.y, rocks.VerticalMin, rocks.VerticalMax);
            Assert.Equal(level.Engines.MetaBallEngine_Solid.MetaObjectsRoot, o.transform.parent);
        });
        var caves = level.VoxelObjects;
        Assert.InRange(caves.CreatedObjects.Count, (int)caves.DensityMin, (int)caves.DensityMax);
        // Unlike rocks, cave x is measured from the element's own position.
        Assert.All(caves.CreatedObjects, o => Assert.InRange(o.transform.position.x - caves.transform.position.x, caves.RangeMin, caves.RangeMax));
        foreach (var wall in new IXRATORLevelElement[] { level.MetaWall, level.VoxelWall })
        {
            // Wall pieces must come in ascending x, with the first piece within one step of the
            // wall's origin. For example, RangeMin 10 and DensityMin 2 give a step of 5.
            var xs = wall.CreatedObjects.Select(o => o.transform.position.x).ToList();
            Assert.NotEmpty(xs);
            Assert.Equal(xs.OrderBy(x => x), xs);
            Assert.InRange(xs.First(), wall.transform.position.x, wall.transform.position.x + wall.RangeMin / wall.DensityMin);
            Assert.All(wall.CreatedObjects, o => Assert.InRange(o.transform.position.y, wall.VerticalMin, wall.VerticalMax));
        }
        Assert.True(level.Engines.MetaBallEngine_Solid.ExtractHull(0).vertexCount > 0);
        Assert.True(level.Engines.MetaBallEngine_Background1.ExtractHull(0).vertexCount > 0);
        Assert.All(level.VoxelEngines, e => Assert.NotEmpty(e.Generators[0].Voxels));

        // The next seed cleans what the last one made.
        var made = level.Elements.SelectMany(e => e.CreatedObjects).ToList();
        LevelScene.Generate(level, "dune");
        Assert.All(made, o => Assert.True(o == null));
        Assert.NotEqual(first, Fingerprint(level));

        // After Engine.Reset and a freshly built level, the same seed must reproduce the first
        // fingerprint exactly.
        Engine.Reset();
        level = Level();
        LevelScene.Generate(level, "mesa");
        Assert.Equal(first, Fingerprint(level));

        // A wall that keeps few of its pieces still ends within its range.
        level.Blend.BlendFactor = 0.2f;
        LevelScene.Generate(level, "a");
        var metaWall = level.MetaWall;
        Assert.NotEmpty(metaWall.CreatedObjects);
        Assert.All(metaWall.CreatedObjects, o => Assert.True(o.transform.position.x <= metaWall.transform.position.x + metaWall.RangeMax + metaWall.RangeMin / metaWall.DensityMin));
    }

    [Fact]
    public void BlendContainerKeepsEachPieceWithTheBlendFactorsProbabilityOnlyWhenItsChanceComesUp()
    {
        // The minimal hierarchy is generator, blend container, element. The density is fixed at
        // 400, so an unblended count is exact.
        var generator = new GameObject("Level").AddComponent<ProceduralLevelGenerator>();
        var blend = new GameObject("Blend").AddComponent<ProceduralLevelElement_BlendContainer>();
        blend.transform.SetParent(generator.transform);
        var element = new GameObject("Pieces").AddComponent<IXRATORLevelElement_VoxelObjects>();
        element.transform.SetParent(blend.transform);
        element.Prefabs.Add(new GameObject("Piece").AddComponent<VoxelModifier_V2>());
        element.DensityMin = element.DensityMax = 400;

        // Sets both blend values, re-initializes the generator, lets it run three frames and
        // returns how many pieces the element made.
        int Pieces(float probability, float factor)
        {
            blend.BlendProbability = probability;
            blend.BlendFactor = factor;
            generator.Initialize();
            Engine.RunFrames(3);
            return element.CreatedObjects.Count;
        }

        // 0.25 × 400 gives an expected 100; the range 65–135 leaves room for random variation.
        Assert.InRange(Pieces(1, 0.25f), 65, 135);
        Assert.Equal(400, Pieces(1, 1));
        // With probability 0 the chance never comes up, and the element then makes no pieces at
        // all rather than all 400.
        Assert.Equal(0, Pieces(0, 1));
    }

    [Fact]
    public void TargetingPointsModifiersAndMetaballsAtTheSharedEngines()
    {
        // With no engines object, nothing is retargeted and no engine is found.
        var lone = new GameObject("Lone").AddComponent<IXRATORLevelEngines_Targeting>();
        new GameObject("Carver").AddComponent<VoxelModifier_V2>().transform.SetParent(lone.transform);
        lone.ApplyToChildren();
        Assert.Null(lone.GetVoxelEngine());
        lone.Target = Target.SolidMetaball;
        Assert.Null(lone.GetMetaballGenerator());

        var level = Level();
        LevelScene.Generate(level, "mesa");
        var engines = level.Engines;

        // Caves must point at the small voxel engine, and wall pieces at the medium engine when
        // named TunnelMedium and at the big engine otherwise.
        Assert.All(level.VoxelObjects.CreatedObjects, o => Assert.Same(engines.VoxelEngine_Small, Multiblock(o)));
        Assert.All(level.VoxelWall.CreatedObjects, o => Assert.Same(o.name.StartsWith("TunnelMedium") ? engines.VoxelEngine_Medium : engines.VoxelEngine_Big, Multiblock(o)));
        // The blended wall was pointed from its own engine at the first background engine.
        Assert.Same(engines.MetaBallEngine_Background1, level.MetaWall.Generator);
        Assert.All(level.MetaWall.CreatedObjects, o => Assert.Same(engines.MetaBallEngine_Background1, o.GetComponent<MetaBall_GameObject>().generator));
        // The generated level uses no content for the second background engine, so it stays
        // uninitialized.
        Assert.False(engines.MetaBallEngine_Background2.Initialized);

        // Apply sets the generator of the MetaBall_GameObject on the same object to the chosen
        // metaball engine.
        var targeting = new GameObject("Ball").AddComponent<IXRATORLevelEngines_Targeting>();
        var ball = targeting.gameObject.AddComponent<MetaBall_GameObject>();
        targeting.Target = Target.Background2Metaball;
        targeting.Apply();
        Assert.Same(engines.MetaBallEngine_Background2, ball.generator);
        Assert.Null(targeting.GetVoxelEngine());
        // Switching to a voxel target and applying leaves the ball's generator as it was. The
        // getters then answer for the new target only.
        targeting.Target = Target.MediumVoxel;
        targeting.Apply();
        Assert.Same(engines.MetaBallEngine_Background2, ball.generator);
        Assert.Null(targeting.GetMetaballGenerator());
        Assert.Same(engines.VoxelEngine_Medium, targeting.GetVoxelEngine());
    }

    /// <summary>
    /// Unwraps the nested targeting modules and returns the multiblock reference for Assert.Same.
    /// The cast throws InvalidCastException if the inner module is of another type.
    /// </summary>
    static object Multiblock(GameObject copy)
        => ((VoxelModifier_TargetMultiblock)copy.GetComponent<VoxelModifier_V2>().TargetingModule.TargetingModule).MultiBlock;

    [Fact]
    public void DifficultyModifiersInTheirRangeAreRolledPerMapAndChangeBlendingAndSpawnDensities()
    {
        var level = Level();
        // Creates a spawner under the generator with one prefab of the given classifier and a
        // fixed density of 2.
        SpawnElement Spawner(GameobjectData.ObjectClassifier kind)
        {
            var spawner = new GameObject(kind + "Spawner").AddComponent<SpawnElement>();
            spawner.transform.SetParent(level.Generator.transform);
            var prefab = new GameObject(kind.ToString()).AddComponent<GameobjectData>();
            prefab.Classifier = kind;
            spawner.Prefabs.Add(prefab);
            spawner.DensityMin = spawner.DensityMax = 2;
            return spawner;
        }
        var enemies = Spawner(GameobjectData.ObjectClassifier.Enemy);
        var pickups = Spawner(GameobjectData.ObjectClassifier.Pickup);
        // Spawn modifiers apply only to Enemy spawners and only at difficulties 1 to 10. A base
        // map probability of 1 makes both modifiers active on every map.
        level.Spawns.RequiredObjectClassifier = GameobjectData.ObjectClassifier.Enemy;
        level.Spawns.RequiredDifficultyMinMax = new Vector2Int(1, 10);
        level.Blending.BaseMapProbability = level.Spawns.BaseMapProbability = 1;
        level.Blending.BlendFactor_IncreaseMin = 4;
        level.Blending.BlendFactor_IncreaseMax = 6;
        // Both modifiers are set up for difficulty 5.
        level.Blending.Initialize(5);
        level.Spawns.Initialize(5);

        LevelScene.Generate(level, "mesa");
        // Probability and factor are rolled for each map, so the test checks ranges, and the
        // description reports the same ranges as percentages.
        Assert.InRange(level.Blend.BlendProbability, 0.05f, 0.15f);
        Assert.InRange(level.Blend.BlendFactor, 0.2f, 0.3f);
        Assert.Equal("Dimension has 5.00% to 15.00% chance to contain content from other dimensions.\n"
            + "Dimensions will mix with a factor between 20.00% to 30.00%", level.Blending.Description);
        // Enemy densities change from 2 and 2 to 7 and 17, while the pickup spawner keeps 2 and 2.
        Assert.Equal((7f, 17f), (enemies.DensityMin, enemies.DensityMax));
        Assert.Equal((2f, 2f), (pickups.DensityMin, pickups.DensityMax));
        Assert.Equal((3f, 6f), (level.MetaObjects.DensityMin, level.MetaObjects.DensityMax));
        // Toggling the display off and on rebuilds its text: "Modifiers:" followed by each active
        // description, separated by newlines.
        level.Display.gameObject.SetActive(false);
        level.Display.gameObject.SetActive(true);
        Assert.Equal("Modifiers: \n\n" + level.Blending.Description + "\n" + level.Spawns.Description, level.Display.GetComponent<TMPro.TextMeshProUGUI>().text);

        // Out of its range a modifier is taken off the maps; with no chance none is active.
        level.Spawns.Initialize(20);
        LevelScene.Generate(level, "mesa");
        Assert.Equal(new IModifierObjectElement[] { level.Blending }, ModifierEngine.Instance.activeObjectModifiers);
        Assert.Equal((7f, 17f), (enemies.DensityMin, enemies.DensityMax));
        // With zero base chance and zero per-difficulty increase, no modifier can be active, and
        // the display shows the empty message.
        level.Blending.BaseMapProbability = level.Blending.MapProbabilityIncreasePerDifficulty = 0;
        level.Blending.Initialize(5);
        LevelScene.Generate(level, "mesa");
        level.Display.gameObject.SetActive(false);
        level.Display.gameObject.SetActive(true);
        Assert.Equal("No active modifiers.", level.Display.GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    [Fact]
    public void MetaballObjectsSkipTheSlotsTheirPositioningAlgorithmRefuses()
    {
        var level = Level();
        var rocks = level.MetaObjects;
        // Five slots with every odd one refused leave three rocks, at x −5, 0 and 5.
        rocks.DensityMin = rocks.DensityMax = 5;
        rocks.PositioningAlgorithm = rocks.gameObject.AddComponent<EvenSlots>();
        LevelScene.Generate(level, "mesa");
        Assert.Equal(new[] { -5f, 0, 5 }, rocks.CreatedObjects.Select(o => o.transform.position.x));
    }
}
