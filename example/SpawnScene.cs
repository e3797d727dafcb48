/*
 * Runs three separate demonstrations and resets the engine between them. Swarm builds a spawner
 * entered through its trigger, with two modules of spawn points and one point blocked by a rock,
 * and prints which spawn effects are shown as time advances. TimerSpawner drives an ObjectSpawner
 * with three children, plus an instancer, from a one-second Timer_Spawner and prints their state
 * every 30 frames. ImpactEffects produces five tinted effects from a pool of three, watches them
 * play, then produces one untinted effect to show a pooled instance coming back.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>A swarm spawner entered by the player, a timer spawner over three spawn effects, and impact effects.</summary>
public static class SpawnScene
{
    public static void Run()
    {
        Swarm();
        // The engine is reset between parts so each one starts from a fresh engine state.
        Engine.Reset();
        TimerSpawner();
        Engine.Reset();
        ImpactEffects();
    }

    static void Swarm()
    {
        Console.WriteLine("swarm spawner (waves 0.5 s apart, points 0.25 s apart; point B1 blocked by a rock):");
        var drone = Template("Drone", GameobjectData.ObjectClassifier.Enemy);
        var hive = Template("Hive", GameobjectData.ObjectClassifier.Obstacle);

        var swarm = new GameObject("Swarm");
        // The swarm stays inactive while its collider, spawner and modules are added, so its
        // components are enabled with the modules already in place.
        swarm.SetActive(false);
        swarm.AddComponent<Collider2D>();
        var spawner = swarm.AddComponent<SwarmSpawner>();
        spawner.TimeBetweenSpawnsMin = spawner.TimeBetweenSpawnsMax = 0.5f;
        // The points are flattened in order A0, A1, B0, B1, B2, so points[3] is B1, the point the
        // rock is placed on.
        var points = new[] { Wave(swarm, "Wave A", drone, 0, 2), Wave(swarm, "Wave B", hive, 10, 3) }.SelectMany(p => p).ToArray();
        swarm.SetActive(true);
        new GameObject("Rock").AddComponent<BoxCollider>().transform.position = points[3].transform.position;

        var player = new GameObject("Player").AddComponent<Collider2D>();
        Engine.RunFrames(1);
        // The trigger message is sent by hand with the player's collider, after one frame has
        // already run.
        swarm.SendMessage("OnTriggerEnter2D", player);
        // This takes eight samples 30 frames apart. Each sample lists, for every point, the spawn
        // effects under it with "(Clone)" stripped and whether each is shown.
        for (int step = 0; step < 8; step++)
        {
            Console.WriteLine($"  t={Time.time:0.00}s spawning {spawner.IsSpawning}: " + string.Join(", ", points.Select(p =>
                p.name + "[" + string.Join(" ", p.GetComponentsInChildren<SpawnEffect>().Select(e => e.name.Replace("(Clone)", "") + (e.currentState ? " shown" : " hidden"))) + "]")));
            Engine.RunFrames(30);
        }
        swarm.SendMessage("OnTriggerEnter2D", player);
        // The swarm is entered a second time, and 180 more frames run before the children under
        // all points are counted.
        Engine.RunFrames(180);
        Console.WriteLine("  entered again after the run: " + points.Sum(p => p.transform.childCount) + " objects in all");
    }

    /// <summary>
    /// Builds a spawn template with a GameobjectData of the given kind and a SpawnEffect. Its one
    /// child body is made inactive, so it starts hidden.
    /// </summary>
    static GameobjectData Template(string name, GameobjectData.ObjectClassifier kind)
    {
        var go = new GameObject(name);
        go.AddComponent<GameobjectData>().Classifier = kind;
        go.AddComponent<SpawnEffect>();
        new GameObject(name + " body").transform.SetParent(go.transform);
        go.transform.GetChild(0).gameObject.SetActive(false);
        return go.GetComponent<GameobjectData>();
    }

    /// <summary>
    /// Creates one SpawnModule under the swarm that holds the template, with count points placed 20
    /// units apart along X starting at x. For example, Wave B at x 10 gives B0 at (10,0,3), B1 at
    /// (30,0,3) and B2 at (50,0,3).
    /// </summary>
    static SpawnPoint[] Wave(GameObject swarm, string name, GameobjectData template, float x, int count)
    {
        var module = new GameObject(name).AddComponent<SpawnModule>();
        module.transform.SetParent(swarm.transform);
        module.ObjectsToSpawn.Add(template);
        module.TimeBetweenSpawnsMin = module.TimeBetweenSpawnsMax = 0.25f;
        return Enumerable.Range(0, count).Select(i =>
        {
            // Substring(5) drops the "Wave " prefix, so "Wave A" yields the point names A0 and A1.
            var point = new GameObject(name.Substring(5) + i).AddComponent<SpawnPoint>();
            point.transform.SetParent(module.transform);
            point.transform.position = new Vector3(x + i * 20, 0, 3);
            return point;
        }).ToArray();
    }

    static void TimerSpawner()
    {
        Console.WriteLine("timer spawner (every 1 s) over a fade effect, a particle effect and a plain lamp; its OnTime also drives an instancer (2 copies at most):");
        var lights = new GameObject("Lights");
        // Lights stays inactive while the spawner and its three children are added, so the spawner
        // is enabled only once all of them are in place.
        lights.SetActive(false);
        var spawner = lights.AddComponent<ObjectSpawner>();
        var fade = Child<SpawnEffect_Fade>(lights, "Fade");
        fade.FadeSpeed = 0.1f;
        // The sprite becomes the fade effect's first child, the one Shown reads and whose colour
        // alpha is printed.
        new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(fade.transform);
        var particle = Child<SpawnEffect_Particle>(lights, "Particle");
        particle.WaitTime = 0.2f;
        var burst = particle.gameObject.AddComponent<ParticleSystem>().main;
        burst.duration = 0.4f;
        // Spark becomes the particle effect's first child, which Shown reads.
        new GameObject("Spark").transform.SetParent(particle.transform);
        var lamp = new GameObject("Lamp");
        lamp.transform.SetParent(lights.transform);
        lights.SetActive(true);

        var instancer = new GameObject("Hatchery").AddComponent<SpawnEffect_Instantcer>();
        instancer.WaitTime = 0.2f;
        instancer.MaximumSpawns = 2;
        var hatch = instancer.gameObject.AddComponent<ParticleSystem>().main;
        hatch.duration = 0.2f;
        new GameObject("Egg").transform.SetParent(instancer.transform);
        // The instancer is initialized by hand here, and its spawns come from the second OnTime
        // listener added below.
        instancer._Initialize();

        var timer = new GameObject("Timer").AddComponent<Timer_Spawner>();
        // The timer stays inactive while MinTime, MaxTime, the spawner and the listeners are set,
        // then it is activated.
        timer.gameObject.SetActive(false);
        timer.MinTime = timer.MaxTime = 1f;
        timer.spawner = spawner;
        // The listeners run in the order they were added: the log line first, then the instancer's
        // spawn.
        timer.OnTime.AddListener(state => Console.WriteLine($"  t={Time.time:0.00}s OnTime({state})"));
        timer.OnTime.AddListener(state => instancer._Spawn());
        timer.gameObject.SetActive(true);

        var sprite = fade.GetComponentInChildren<SpriteRenderer>(true);
        for (int step = 0; step < 10; step++)
        {
            Engine.RunFrames(30);
            Console.WriteLine($"  t={Time.time:0.00}s fade {Shown(fade)} alpha {sprite.color.a:0.0}, particle {Shown(particle)} playing {particle.GetComponent<ParticleSystem>().isPlaying}, "
                + $"lamp {(lamp.activeSelf ? "shown" : "hidden")}, eggs beside the hatchery {UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Egg") && t.parent == null)}");
        }
    }

    static T Child<T>(GameObject parent, string name) where T : SpawnEffect
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Shown or hidden is read from the active flag of the effect's first child, so every effect
    /// passed here needs at least one child.
    /// </summary>
    static string Shown(SpawnEffect e) => e.transform.GetChild(0).gameObject.activeSelf ? "shown" : "hidden";

    static void ImpactEffects()
    {
        Console.WriteLine("impact effects (pool of 3, quality lowest at 4 active, 30 fixed steps of life), one produced every 0.1 s, tinted orange:");
        var (manager, container) = ImpactPool();
        var tint = new ImpactEffectOptions { OverrideTint = true, TintColor1 = new Color(1f, 0.5f, 0f), TintColor2 = new Color(1f, 0.5f, 0f) };

        // Effects are named in the order they are first seen. If the pool hands back an instance
        // it produced before, the same name is printed again.
        var names = new System.Collections.Generic.Dictionary<ImpactEffect, string>();
        for (int i = 0; i < 5; i++)
        {
            manager._ProduceImpactEffect(container, new Vector3(i, 0, 0), Quaternion.identity, Vector3.one, 8, tint);
            // The last entry in the active list is read as the effect just produced.
            var shot = container.ActiveEffectsList.Last();
            if (!names.ContainsKey(shot)) names[shot] = "effect " + (names.Count + 1);
            var ps = shot.MainParticleSystem;
            var c = ps.main.startColor;
            Console.WriteLine($"  t={Time.time:0.00}s produced at x={i}: {names[shot]}, rate {ps.emission.rateOverTime.constant:0.0}, burst {ps.emission.GetBurst(0).minCount}, "
                + $"start colours {ColorUtility.ToHtmlStringRGB(c.colorMin)}..{ColorUtility.ToHtmlStringRGB(c.colorMax)}, pitch {shot.GetComponent<AudioSource>().pitch:0.000}; "
                + $"active {container.ActiveImpactEffects}, inactive {container.InactiveEffectsList.Count}");
            Engine.RunFrames(6);
        }
        for (int step = 0; step < 3; step++)
        {
            Engine.RunFrames(12);
            Console.WriteLine($"  t={Time.time:0.00}s playing: " + string.Join(", ", names.Select(n => n.Value + " " + n.Key.MainParticleSystem.isPlaying))
                + $"; active {container.ActiveImpactEffects}, inactive {container.InactiveEffectsList.Count}");
        }
        // This effect is produced with null options, so its rate and colours can be compared with
        // the tinted ones above.
        manager._ProduceImpactEffect(container, Vector3.zero, Quaternion.identity, Vector3.one, 8, null);
        var reused = container.ActiveEffectsList.Last();
        Console.WriteLine($"  t={Time.time:0.00}s produced untinted: {names[reused]} reused, rate {reused.MainParticleSystem.emission.rateOverTime.constant:0.0}, "
            + $"start colours {ColorUtility.ToHtmlStringRGB(reused.MainParticleSystem.main.startColor.colorMin)}..{ColorUtility.ToHtmlStringRGB(reused.MainParticleSystem.main.startColor.colorMax)}; "
            + $"instances under the pool {manager.root.transform.childCount}");
    }

    /// <summary>An impact effect pool manager and the container of a spark effect (rate 40, a burst of 20, start colours
    /// white to yellow, a random pitch): a pool of 3, quality lowest at 4 active, 30 fixed steps of life.</summary>
    public static (ImpactEffectPoolManager manager, ImpactEffectContainer container) ImpactPool()
    {
        var manager = new GameObject("ImpactEffectPoolManager").AddComponent<ImpactEffectPoolManager>();
        manager.root = new GameObject("Pool");

        var prefab = new GameObject("Spark");
        // The prefab stays inactive while its particle system, audio and effect component are set
        // up.
        prefab.SetActive(false);
        var main = prefab.AddComponent<ParticleSystem>();
        var emission = main.emission;
        emission.rateOverTime = 40f;
        // burstCount is set to 1 before SetBurst(0, …), because a burst slot must exist before it
        // can be written.
        emission.burstCount = 1;
        emission.SetBurst(0, new ParticleSystem.Burst(0f, 20));
        var colour = main.main;
        colour.startColor = new ParticleSystem.MinMaxGradient(Color.white, Color.yellow);
        prefab.AddComponent<AudioSource>();
        var effect = prefab.AddComponent<ImpactEffect>();
        effect.ImpactEffectDuration = 30;
        effect.MainParticleSystem = main;
        effect.MainGameObject = prefab;
        effect.MainTransform = prefab.transform;
        // MainAudioSource is given the RandomPitch component added here, not the plain AudioSource
        // added above.
        effect.MainAudioSource = prefab.AddComponent<RandomPitch>();

        var container = ScriptableObject.CreateInstance<ImpactEffectContainer>();
        container.OriginalEffectPrefab = effect;
        // QualityMaxImpacts (4) is set higher than TotalMaximumImpacts (3), the pool size.
        container.QualityMaxImpacts = 4;
        container.TotalMaximumImpacts = 3;
        return (manager, container);
    }
}
