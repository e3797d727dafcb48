/*
 * Checks the event components by spawning each through Spawn with its fields set, wiring listeners
 * that append to a local list, then calling trigger methods or stepping Engine.RunFrames and
 * comparing what was recorded, in order. Collision callbacks are reached by SendMessage, with no
 * physics step. Timing checks count frames, so each expected count rests on how many frames a
 * delay spans. The aspect-ratio test changes Screen and puts it back in a finally block, and the
 * vibration test writes PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Part003EventsTests : SceneTest
{
    [Fact]
    public void BrachnerFiresTheBranchItsValueSelects()
    {
        var fired = new List<int>();
        // Value starts at 2, so the first TriggerIt is expected to record 2.
        var b = Spawn<Brachner>("branch", x => x.Value = 2);
        var events = new[] { b.OnValue_0, b.OnValue_1, b.OnValue_2, b.OnValue_3, b.OnValue_4 };
        // Copying i into n gives each lambda its own index. Capturing the loop variable itself
        // would make every listener record 5, the value i holds once the loop ends.
        for (int i = 0; i < events.Length; i++) { int n = i; events[i].AddListener(() => fired.Add(n)); }
        b.TriggerIt();
        // The assertion below shows that firing branch 4 directly leaves Value at 2.
        b.TriggerBranch(4);
        Assert.Equal(2, b.Value);
        // The expected list has five entries: 2 and 4 from above, then 0, 1 and 3 from the calls
        // below. SetValue(7) points past the five wired events, which run from index 0 to 4.
        b.TriggerLesserEqual();
        b.AddValue(1);
        b.TriggerIt();
        b.SetValue(7);
        b.TriggerIt();
        Assert.Equal(new[] { 2, 4, 0, 1, 3 }, fired);
    }

    [Fact]
    public void CounterFiresExactBiggerAndLesser()
    {
        var fired = new List<string>();
        var c = Spawn<Counter>("counter", x => { x.InitialValue = 1; x.TargetValue = 3; });
        c.OnExact.AddListener(() => fired.Add("exact"));
        c.OnNotExact.AddListener(() => fired.Add("not"));
        c.OnBigger.AddListener(() => fired.Add("bigger"));
        c.OnLesser.AddListener(() => fired.Add("lesser"));
        // One frame runs the start-up comparison. With 1 against a target of 3, it gives the first
        // two entries.
        Engine.RunFrames(1);
        c.Add(2);
        c.Add(1);
        c.Subtract(3);
        c.SetValue(3);
        c.ChangeTargetValue(2);
        // Trace: start 1 vs 3 gives not, lesser; Add(2) reaches 3, exact; Add(1) gives 4, not,
        // bigger; Subtract(3) gives 1, not, lesser; SetValue(3) gives exact; a target of 2 leaves
        // 3 above it, not, bigger. OnNotExact is expected before the bigger or lesser event each
        // time.
        Assert.Equal(new[] { "not", "lesser", "exact", "not", "bigger", "not", "lesser", "exact", "not", "bigger" }, fired);
    }

    [Fact]
    public void CodeSequenceFiresCorrectOrWrongForAFullCode()
    {
        var fired = new List<string>();
        // By default order is ignored, as the first entry below shows.
        var code = Spawn<CodeSequence>("lock", x => x.CorrectEntry = new[] { 3, 1, 2 });
        code.OnCorrect.AddListener(() => fired.Add("correct"));
        code.OnWrong.AddListener(() => fired.Add("wrong"));
        // With two of three values entered there is no verdict yet: an entry is judged only at
        // full length.
        foreach (var v in new[] { 2, 1 }) code.AddValue(v);
        Assert.Empty(fired);
        // The third value completes 2, 1, 3, which holds the code's values in another order. It
        // counts as correct while order is ignored.
        code.AddValue(3);
        // In order: a full wrong entry clears; the next entry starts over.
        code.ignoreOrder = false;
        // 1, 3, 2 is out of order and gives wrong. The following 3, 1, 2 is judged afresh and
        // gives correct.
        foreach (var v in new[] { 1, 3, 2, 3, 1, 2 }) code.AddValue(v);
        // Unique values only: a repeated digit is dropped.
        code.UniqueValuesOnly = true;
        // The second 3 is dropped, leaving 3, 1, 2, which is correct.
        foreach (var v in new[] { 3, 3, 1, 2 }) code.AddValue(v);
        Assert.Equal(new[] { "correct", "wrong", "correct", "correct" }, fired);
    }

    [Fact]
    public void DistanceMeasurementSendsClosenessOfTheNearestTargetEachFixedStep()
    {
        var sent = new List<float>();
        var near = new GameObject("near").transform;
        near.position = new Vector3(0, 25, 0);
        var far = new GameObject("far").transform;
        far.position = new Vector3(60, 0, 0);
        // The nearest target is 25 units away (far is 60). With multiplier 2 and additor 1 this is
        // expected to send 2.5. The null entry among the targets must not stop the sends.
        var m = Spawn<DistanceMeasurement>("probe", x => { x.targets = new[] { far, null, near }; x.Distance_Multiplier = 2; x.Distance_Additor = 1; });
        m.OnMeasure.AddListener(sent.Add);
        // Six frames yield five sends, so the first frame sends nothing and each later frame sends
        // once.
        Engine.RunFrames(6);
        Assert.Equal(5, sent.Count);
        Assert.All(sent, v => Assert.Equal(2.5f, v, 4));
        // Both moves leave the nearest target 200 away, and the expected value falls to 1.
        near.position = new Vector3(0, 500, 0);
        far.position = new Vector3(0, 0, 200);
        Engine.RunFrames(3);
        Assert.Equal(1f, sent.Last(), 4);
    }

    [Fact]
    public void SchalterSlotPullsATaggedBodyInAndSwitches()
    {
        // SnapSpeed 0.5 halves the accepted body's distance to the slot on each stay call.
        var slot = Spawn<Schalter_Slot>("slot", x => { x.AllowedTag = "Gem"; x.SnapSpeed = 0.5f; });
        var schalter = slot.gameObject.AddComponent<Schalter>();
        Engine.RunFrames(1);
        // Returns a tagged body at x = 1 with a Rigidbody2D and a Collider2D, the argument the
        // slot's trigger callbacks take.
        Collider2D Body(string tag)
        {
            var go = new GameObject(tag) { tag = tag };
            go.transform.position = new Vector3(1, 0, 0);
            go.AddComponent<Rigidbody2D>();
            return go.AddComponent<Collider2D>();
        }
        var stone = Body("Stone");
        var gem = Body("Gem");
        // The stone's tag differs from AllowedTag, so the slot leaves it at x = 1.
        slot.SendMessage("OnTriggerStay2D", stone);
        Assert.Equal(1f, stone.transform.position.x);
        var steps = new List<bool>();
        for (int i = 0; i < 4; i++)
        {
            slot.SendMessage("OnTriggerStay2D", gem);
            steps.Add(schalter.State);
        }
        // Four stay calls halve 1 to 0.5, 0.25, 0.125 and 0.0625. The switch turns on only at the
        // fourth.
        Assert.Equal(0.0625f, gem.transform.position.x, 4);
        Assert.Equal(new[] { false, false, false, true }, steps);
        // The stone never switched it, so its exit leaves the state on. Only the gem's exit turns
        // it off.
        slot.SendMessage("OnTriggerExit2D", stone);
        Assert.True(schalter.State);
        slot.SendMessage("OnTriggerExit2D", gem);
        Assert.False(schalter.State);
    }

    [Fact]
    public void DateBasedEventFiresBeforeOrAfterItsDateAtStart()
    {
        var fired = new List<string>();
        // One date lies well in the past and the other a year ahead, so the two land on opposite
        // sides of today.
        var past = Spawn<DateBasedEvent>("past", d => { d.Year = 2001; d.Month = 1; d.Day = 1; });
        var future = Spawn<DateBasedEvent>("future", d => d.Year = System.DateTime.Now.Year + 1);
        foreach (var d in new[] { past, future })
        {
            d.OnBeforeDate.AddListener(() => fired.Add(d.name + " before"));
            d.OnAfterDate.AddListener(() => fired.Add(d.name + " after"));
        }
        // Nothing fires at spawn; the date check waits until frames run.
        Assert.Empty(fired);
        Engine.RunFrames(3);
        // Each fires once: past gives after, future gives before.
        Assert.Equal(new[] { "past after", "future before" }, fired);
    }

    [Fact]
    public void EventSequenceRunsTimedEventsWithPauseAbortAndLock()
    {
        var fired = new List<string>();
        var seq = Spawn<EventSequence>("seq", s =>
        {
            s.TimedEvents = new[] { "A", "B", "C" }.Select(n =>
            {
                var e = new TimedEvent { Event = new UnityEngine.Events.UnityEvent(), TImeUntilNextEvent = 0.5f };
                e.Event.AddListener(() => fired.Add(n));
                return e;
            }).ToArray();
            s.AbortEvents = new[] { new UnityEngine.Events.UnityEvent() };
            s.AbortEvents[0].AddListener(() => fired.Add("abort"));
        });

        // Starting fires A at once, before any frame runs.
        seq._Startsequence();
        Assert.Equal(new[] { "A" }, fired);
        Assert.True(seq.IsRunning);
        // Twenty frames fall short of the 0.5 wait, so B has not fired.
        Engine.RunFrames(20);
        Assert.Equal(new[] { "A" }, fired);
        // A pause holds the sequence after the next event has fired.
        seq._PauseSequence();
        // The 120 frames cover the wait: B fires, then the pause holds C back.
        Engine.RunFrames(120);
        Assert.Equal(new[] { "A", "B" }, fired);
        seq._ResumeSequence();
        // After resuming, C fires within 60 frames, and 30 more end the sequence.
        Engine.RunFrames(60);
        Assert.Equal(new[] { "A", "B", "C" }, fired);
        Engine.RunFrames(30);
        Assert.False(seq.IsRunning);

        // Locked: no start and no abort.
        fired.Clear();
        seq.IsLocked(true);
        seq._Startsequence();
        seq._Abortsequence();
        Assert.Empty(fired);
        seq.IsLocked(false);
        // Unlocked, start fires A and the abort fires its event. B and C never appear in the next
        // 120 frames.
        seq._Startsequence();
        seq._Abortsequence();
        Engine.RunFrames(120);
        Assert.Equal(new[] { "A", "abort" }, fired);
        Assert.False(seq.IsRunning);

        // A second start begins the sequence anew; the abort stops it.
        fired.Clear();
        seq._Startsequence();
        // The second start fires A again rather than being ignored.
        seq._Startsequence();
        seq._Abortsequence();
        Engine.RunFrames(120);
        Assert.Equal(new[] { "A", "A", "abort" }, fired);
    }

    [Fact]
    public void StringCompareMatchesExactText()
    {
        var fired = new List<string>();
        var check = Spawn<StringCompare>("check", s => s.TargetText = "Sesame");
        check.OnCorrect.AddListener(() => fired.Add("correct"));
        check.OnNotCorrect.AddListener(() => fired.Add("wrong"));
        check.CheckString("Sesame");
        // The match is case-sensitive, so the lower-case text counts as wrong.
        check.CheckString("sesame");
        Assert.Equal(new[] { "correct", "wrong" }, fired);
    }

    [Fact]
    public void TimerFiresAlternatingBoolAndWaitsForItsTrigger()
    {
        var values = new List<bool>();
        // Each interval is drawn between MinTime 0.5 and MaxTime 1.
        var timer = Spawn<Timer>("timer", t => { t.MinTime = 0.5f; t.MaxTime = 1f; });
        timer.OnTime.AddListener(values.Add);
        // Twenty-nine frames stay short of the shortest interval, so nothing has fired.
        Engine.RunFrames(29);
        Assert.Empty(values);
        Engine.RunFrames(300);
        // The 5 to 10 range holds over 300 frames whatever intervals are drawn between the bounds.
        Assert.InRange(values.Count, 5, 10);
        // The values alternate starting with false: index 0 false, 1 true, 2 false and so on.
        Assert.Equal(values.Select((v, i) => i % 2 == 1), values);

        // Only while something stays in its 2D trigger.
        values.Clear();
        // MustBeColliding makes the timer wait on its trigger, so 200 frames with nothing inside
        // give no value.
        timer.MustBeColliding = true;
        Engine.RunFrames(200);
        Assert.Empty(values);
        var other = new GameObject("other").AddComponent<Collider2D>();
        // A single stay message counts as inside until the exit message arrives, and at least two
        // values come within 200 frames.
        timer.SendMessage("OnTriggerStay2D", other);
        Engine.RunFrames(200);
        int whileInside = values.Count;
        Assert.True(whileInside >= 2);
        // After the exit the count stays where it was.
        timer.SendMessage("OnTriggerExit2D", other);
        Engine.RunFrames(200);
        Assert.Equal(whileInside, values.Count);
    }

    [Fact]
    public void TimerSpawnerShowsTheSpawnersChildrenInTurn()
    {
        var spawner = Spawn<ObjectSpawner>("spawner");
        var children = Enumerable.Range(0, 3).Select(i => new GameObject("child" + i)).ToArray();
        foreach (var c in children) c.transform.SetParent(spawner.transform);
        // MinTime and MaxTime are both 1, so the ticks are evenly spaced. The listener records
        // which children are active at each tick.
        var timer = Spawn<Timer_Spawner>("timer", t => { t.MinTime = t.MaxTime = 1f; t.spawner = spawner; });
        var shown = new List<string>();
        timer.OnTime.AddListener(_ => shown.Add(string.Join(",", children.Where(c => c.activeSelf).Select(c => c.name))));
        Engine.RunFrames(241);
        // 241 frames give four ticks, and the fourth wraps back to child0. Each tick shows exactly
        // one child.
        Assert.Equal(new[] { "child0", "child1", "child2", "child0" }, shown);
    }

    [Fact]
    public void SwarmSpawnerRunsItsModulesInTurnAtClearPoints()
    {
        var template = new GameObject("Drone").AddComponent<GameobjectData>();
        template.gameObject.AddComponent<SpawnEffect>();
        // An inactive SpawnPoint under the template is the hardpoint that later receives the
        // owner.
        var ownable = new GameObject("hardpoint").AddComponent<SpawnPoint>();
        ownable.transform.SetParent(template.transform);
        ownable.gameObject.SetActive(false);
        var swarm = Spawn<SwarmSpawner>("swarm", s => s.TimeBetweenSpawnsMin = s.TimeBetweenSpawnsMax = 1f);
        var points = new List<SpawnPoint>();
        for (int m = 0; m < 2; m++)
        {
            var module = new GameObject("module" + m).AddComponent<SpawnModule>();
            module.transform.SetParent(swarm.transform);
            module.ObjectsToSpawn.Add(template);
            for (int p = 0; p < 2; p++)
            {
                var point = new GameObject("point" + m + p).AddComponent<SpawnPoint>();
                point.transform.SetParent(module.transform);
                // The points sit at x 0, 20, 100 and 120, all at z 7. Module 0 holds the first
                // two.
                point.transform.position = new Vector3(m * 100 + p * 20, 0, 7);
                points.Add(point);
            }
        }
        var owner = new GameObject("owner").AddComponent<GameobjectData>();
        // Only the first point has an owner, and the object spawned there is expected to carry it.
        points[0].Owner = owner;
        // A box collider 4 units beside the last point. That point is expected to stay empty to
        // the end.
        new GameObject("rock").AddComponent<BoxCollider>().transform.position = points[3].transform.position + Vector3.right * 4;
        Engine.RunFrames(1);
        // One frame after start the template is hidden, so only spawned copies show.
        Assert.False(template.gameObject.activeSelf);

        swarm.SendMessage("OnTriggerEnter2D", new GameObject("player").AddComponent<Collider2D>());
        Assert.True(swarm.IsSpawning);
        // An entering collider starts spawning, and the first point receives its drone at once.
        Assert.Equal(new[] { 1, 0, 0, 0 }, points.Select(p => p.transform.childCount));
        var drone = points[0].transform.GetChild(0);
        Assert.True(drone.gameObject.activeSelf);
        // The point sat at z 7 but the drone lands at the origin: z ends at 0 while x and y match
        // the point.
        Assert.Equal(new Vector3(0, 0, 0), drone.position);
        Engine.RunFrames(30);
        // A second entry while spawning neither restarts the run nor adds a drone.
        swarm.SendMessage("OnTriggerEnter2D", new GameObject("second").AddComponent<Collider2D>());
        Assert.Equal(new[] { 1, 0, 0, 0 }, points.Select(p => p.transform.childCount));
        Engine.RunFrames(45);
        // About 75 frames in, the second point of module 0 fills.
        Assert.Equal(new[] { 1, 1, 0, 0 }, points.Select(p => p.transform.childCount));
        // The next module starts after the module's last delay and the pause between modules.
        Engine.RunFrames(60);
        Assert.Equal(new[] { 1, 1, 0, 0 }, points.Select(p => p.transform.childCount));
        Engine.RunFrames(60);
        // After 120 more frames module 1's first point fills. Its second point never does, and
        // spawning ends.
        Assert.Equal(new[] { 1, 1, 1, 0 }, points.Select(p => p.transform.childCount));
        Engine.RunFrames(240);
        Assert.Equal(new[] { 1, 1, 1, 0 }, points.Select(p => p.transform.childCount));
        Assert.False(swarm.IsSpawning);
        // The spawned object's own effect ran, and it carries the point's owner.
        Assert.True(drone.GetComponent<SpawnEffect>().currentState);
        Assert.Same(owner, drone.GetComponentInChildren<SpawnPoint>(true).Owner);
    }

    /// <summary>
    /// Setup runs before the child sprite and particle system are added and before _Initialize, so
    /// initialisation sees the settings. The fade variant gets no particle system.
    /// </summary>
    static T Effect<T>(string name, System.Action<T> setup = null) where T : SpawnEffect
    {
        var effect = new GameObject(name).AddComponent<T>();
        setup?.Invoke(effect);
        new GameObject(name + " child").AddComponent<SpriteRenderer>().transform.SetParent(effect.transform);
        if (!(effect is SpawnEffect_Fade)) effect.gameObject.AddComponent<ParticleSystem>();
        effect._Initialize();
        return effect;
    }

    [Fact]
    public void SpawnEffectsShowFadeBurstAndCloneAfterTheirDelays()
    {
        var plain = Effect<SpawnEffect>("plain", e => e.LimitChanges = true);
        var fade = Effect<SpawnEffect_Fade>("fade", e => e.FadeSpeed = 0.25f);
        var particle = Effect<SpawnEffect_Particle>("particle", e => e.WaitTime = 0.5f);
        var clones = Effect<SpawnEffect_Instantcer>("clones", e => { e.WaitTime = 0.5f; e.MaximumSpawns = 2; });
        var sprite = fade.GetComponentInChildren<SpriteRenderer>(true);
        var ps = particle.GetComponent<ParticleSystem>();
        var main = ps.main;
        main.duration = 1f;
        var clonesMain = clones.GetComponent<ParticleSystem>().main;
        clonesMain.duration = 1f;
        bool Shown(SpawnEffect e) => e.transform.GetChild(0).gameObject.activeSelf;
        // All four effects start with their child hidden.
        Assert.False(Shown(plain) || Shown(fade) || Shown(particle) || Shown(clones));

        foreach (var e in new SpawnEffect[] { plain, fade, particle, clones }) e._Spawn();
        // The fade shows its children at once and raises their alpha from 0 by FadeSpeed each fixed step.
        Assert.True(Shown(fade));
        // Alpha goes 0.25 at spawn, 0.75 three steps later, and reaches 1 after thirty more, where
        // it stays.
        Assert.Equal(0.25f, sprite.color.a, 3);
        Engine.RunFrames(3);
        Assert.Equal(0.75f, sprite.color.a, 3);
        Engine.RunFrames(30);
        Assert.Equal(1f, sprite.color.a, 3);
        // The particle effect plays its system while its child is still hidden.
        Assert.True(ps.isPlaying);
        Assert.False(Shown(plain) || Shown(particle));
        Engine.RunFrames(40);
        // Plain and particle show only after more than 33 frames but within 73.
        Assert.True(Shown(plain) && Shown(particle));

        // One change allowed: the plain effect stays shown.
        plain._DeSpawn();
        fade._DeSpawn();
        Engine.RunFrames(90);
        Assert.True(Shown(plain));
        // The fade's despawn hides its child and sets its alpha back to 0.
        Assert.False(Shown(fade));
        Assert.Equal(0f, sprite.color.a, 3);

        // The instancer keeps its template hidden and at most MaximumSpawns clones beside it.
        var copies = GameObject.FindObjectsOfType<SpriteRenderer>().Where(r => r.transform.parent == null).ToList();
        Assert.Single(copies);
        Assert.False(Shown(clones));
        for (int i = 0; i < 2; i++)
        {
            clones._Spawn();
            Engine.RunFrames(60);
        }
        Assert.Equal(2, GameObject.FindObjectsOfType<SpriteRenderer>().Count(r => r.transform.parent == null));
        // After two more spawns the count stays at MaximumSpawns, 2, and the first clone is gone.
        Assert.False(copies[0]);
    }

    [Fact]
    public void KeepAspectRatioLetterboxesTheCamera()
    {
        var cam = Spawn<Camera>("camera");
        cam.gameObject.AddComponent<KeepAspectRatio>();
        // The finally block puts the screen back to 1920 by 1080 even when an assertion fails, so
        // later tests see the same screen.
        try
        {
            Screen.width = 1600; Screen.height = 1200;
            Engine.RunFrames(1);
            // At 1600 by 1200, a 16:9 picture takes 900 of the 1200 rows, height 0.75, leaving
            // 0.125 above and below.
            Assert.Equal(new[] { 0f, 0.125f, 1f, 0.75f }, new[] { cam.rect.x, cam.rect.y, cam.rect.width, cam.rect.height });
            Screen.width = 2560; Screen.height = 1080;
            Engine.RunFrames(1);
            // At 2560 by 1080, 16:9 is 1920 wide, 0.75 of the width, leaving 0.125 on each side.
            Assert.Equal(0.75f, cam.rect.width, 4);
            Assert.Equal(0.125f, cam.rect.x, 4);
            Assert.Equal(new[] { 0f, 1f }, new[] { cam.rect.y, cam.rect.height });
        }
        finally { Screen.width = 1920; Screen.height = 1080; }
    }

    [Fact]
    public void VibrateDeviceKeepsItsSettingAndIsQuietWhileOff()
    {
        var first = Spawn<VibrateDevice>("first");
        // The first device stores the setting as off. The second reads it on spawn and turns its
        // toggle off, though the toggle was on.
        first._AllowVibrations(false);
        var toggle = Spawn<Toggle>("toggle", t => t.isOn = true);
        var second = Spawn<VibrateDevice>("second", v => v.VibrateToggle = toggle);
        Assert.False(toggle.isOn);
        // While off, vibrating writes no log entry.
        second._Vibrate(0.5f);
        Assert.Empty(Debug.Logs);

        second._AllowVibrations(true);
        // Allowing vibration stores 1 under AllowVibrations.
        Assert.Equal(1, PlayerPrefs.GetInt("AllowVibrations", 0));
        second._Vibrate(0.5f);
        Assert.Single(Debug.Logs);
    }

    [Fact]
    public void ImpactEffectPoolReusesRecyclesScalesTintsAndExpires()
    {
        var (manager, container) = SpawnScene.ImpactPool();
        container.OriginalEffectPrefab.ImpactEffectDuration = 10;

        var gradient = new Gradient();
        var options = new ImpactEffectOptions { OverrideColor = true, ParticleGradient = gradient };
        var tint = new ImpactEffectOptions { OverrideTint = true, TintColor1 = new Color(0.5f, 0f, 0f), TintColor2 = new Color(0.5f, 0f, 0f) };
        ImpactEffect Produce(ImpactEffectOptions o)
        {
            manager._ProduceImpactEffect(container, new Vector3(1, 2, 3), Quaternion.identity, Vector3.one * 2, 9, o);
            return container.ActiveEffectsList.Last();
        }
        var first = Produce(tint);
        var second = Produce(options);
        var third = Produce(null);
        // Three effects fill the pool's root. The fourth request recycles instead of adding a
        // child.
        Assert.Equal(3, manager.root.transform.childCount);
        Assert.True(first.MainParticleSystem.isPlaying);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
        Assert.Equal(9, first.gameObject.layer);
        // Fewer particles the more effects are active: 1/4, 2/4 and 3/4 of the way to 1 %.
        Assert.Equal(new short[] { 15, 10, 5 }, new[] { first, second, third }.Select(e => e.MainParticleSystem.emission.GetBurst(0).maxCount));
        Assert.Equal(30.1f, first.MainParticleSystem.emission.rateOverTime.constant, 3);
        Assert.Equal(new Color(0.5f, 0f, 0f), first.MainParticleSystem.main.startColor.colorMin);
        Assert.Same(gradient, second.MainParticleSystem.main.startColor.gradient);
        // With no options the start colour is white.
        Assert.Equal(Color.white, third.MainParticleSystem.main.startColor.colorMin);

        // Full pool: the oldest active effect is recycled, with its full life again.
        Engine.RunFrames(3);
        // After three frames the oldest, first, is recycled: its tint is gone and it starts a new
        // life.
        var recycled = Produce(null);
        Assert.Same(first, recycled);
        Assert.Equal(Color.white, recycled.MainParticleSystem.main.startColor.colorMin);
        Assert.Equal(3, manager.root.transform.childCount);
        Engine.RunFrames(9);
        // Second and third have now lived 12 frames against a duration of 10. The recycled one has
        // lived 9 and is still playing.
        Assert.False(second.MainParticleSystem.isPlaying || third.MainParticleSystem.isPlaying);
        Assert.True(recycled.MainParticleSystem.isPlaying);
        Engine.RunFrames(3);
        Assert.False(recycled.MainParticleSystem.isPlaying);
        // Three frames later it too has lived 12 and stops. All three expired effects sit in the
        // inactive list.
        Assert.Equal(3, container.InactiveEffectsList.Count);

        // Inactive effects are reused before anything new is made.
        var reused = Produce(null);
        Assert.Contains(reused, new[] { first, second, third });
        Assert.Equal(3, manager.root.transform.childCount);
        Assert.Equal(1, container.ActiveImpactEffects);
        // With one effect active the burst is 15 again, the first step of the scale.
        Assert.Equal(15, reused.MainParticleSystem.emission.GetBurst(0).minCount);
    }
}
