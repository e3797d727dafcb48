/*
 * Drives small event components from the host. Run wires a coin counter and an ordered code lock,
 * then feeds them through an EventSequence of timed steps. The host starts, pauses, resumes, locks
 * and aborts that sequence between frame runs, and every log line carries Time.time. Components
 * then exercises the branch, string compare, date, distance, slot switch, aspect ratio and
 * vibration components, calling their methods or sending the messages the engine would. Make
 * configures every component on an inactive object before activating it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>A counter, a code lock and an event sequence that drives them over frames, paused and aborted by the host.</summary>
public static class EventsScene
{
    public static void Run()
    {
        // Five coin steps follow below, so the count reaches 1, 2, 3, 4 and 5, meeting the target
        // of 3 on the third.
        var coins = Make<Counter>("Coins", c => c.TargetValue = 3);
        coins.OnExact.AddListener(() => Log("Coins: exact (" + coins.CurrentValue + ")"));
        coins.OnNotExact.AddListener(() => Log("Coins: not exact (" + coins.CurrentValue + ")"));
        coins.OnBigger.AddListener(() => Log("Coins: bigger"));
        coins.OnLesser.AddListener(() => Log("Coins: lesser"));

        // The first entry 4, 2, 9 differs from the code in its last key; the second, 4, 2, 7,
        // matches in order.
        var door = Make<CodeSequence>("Door lock", c => { c.CorrectEntry = new[] { 4, 2, 7 }; c.ignoreOrder = false; });
        door.OnCorrect.AddListener(() => Log("Door lock: correct, door opens"));
        door.OnWrong.AddListener(() => Log("Door lock: wrong code"));

        // Eleven steps whose delays add up to 4.5 s.
        var steps = new (string what, UnityAction action, float delay)[]
        {
            ("coin", () => coins.Add(1), 0.5f), ("coin", () => coins.Add(1), 0.5f),
            ("key 4", () => door.AddValue(4), 0.25f), ("key 2", () => door.AddValue(2), 0.25f), ("key 9", () => door.AddValue(9), 0.5f),
            ("coin", () => coins.Add(1), 0.5f), ("coin", () => coins.Add(1), 0.5f),
            ("key 4", () => door.AddValue(4), 0.25f), ("key 2", () => door.AddValue(2), 0.25f), ("key 7", () => door.AddValue(7), 0.5f),
            ("coin", () => coins.Add(1), 0.5f),
        };
        var script = Make<EventSequence>("Script", s =>
        {
            s.TimedEvents = new TimedEvent[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                // Copying the element into a per-iteration local gives each listener its own step,
                // not a later one.
                var step = steps[i];
                s.TimedEvents[i] = new TimedEvent { Event = new UnityEvent(), TImeUntilNextEvent = step.delay };
                s.TimedEvents[i].Event.AddListener(() => Log("Script: " + step.what));
                s.TimedEvents[i].Event.AddListener(step.action);
            }
            s.AbortEvents = new[] { new UnityEvent() };
            s.AbortEvents[0].AddListener(() => Log("Script: aborted"));
        });

        // One frame runs first, so the new components have their first frame before the sequence
        // starts.
        Engine.RunFrames(1);
        script._Startsequence();
        Engine.RunFrames(60);
        Log("host: pause");
        script._PauseSequence();
        Engine.RunFrames(90);
        Log("host: resume");
        script._ResumeSequence();
        Engine.RunFrames(120);
        Log("host: lock, then abort (refused)");
        script.IsLocked(true);
        script._Abortsequence();
        Engine.RunFrames(30);
        Log("host: unlock, then abort");
        script.IsLocked(false);
        script._Abortsequence();
        Engine.RunFrames(120);
        Log("running " + script.IsRunning + ", coins " + coins.CurrentValue);
        Engine.Reset();
        Components();
    }

    /// <summary>The other small components, each driven by the host as its inspector wiring or the engine would.</summary>
    static void Components()
    {
        Console.WriteLine("small components:");
        var branch = Make<Brachner>("Branch", b => b.Value = 1);
        var branches = new[] { branch.OnValue_0, branch.OnValue_1, branch.OnValue_2, branch.OnValue_3, branch.OnValue_4 };
        // n is copied for the same reason: each listener must keep its own index.
        for (int i = 0; i < branches.Length; i++) { int n = i; branches[i].AddListener(() => Log("Branch: OnValue_" + n)); }
        branch.TriggerIt();
        branch.AddValue(2);
        branch.TriggerIt();
        branch.TriggerLesserEqual();

        var password = Make<StringCompare>("Password", c => c.TargetText = "open sesame");
        password.OnCorrect.AddListener(() => Log("Password: correct"));
        password.OnNotCorrect.AddListener(() => Log("Password: not correct"));
        // Differs from the target only in letter case.
        password.CheckString("Open Sesame");
        password.CheckString("open sesame");

        // Nothing here calls the date check; any output from these listeners arrives during the
        // frames run below.
        var launch = Make<DateBasedEvent>("Launch", d => { d.Year = 2030; d.Month = 1; d.Day = 1; });
        launch.OnBeforeDate.AddListener(() => Log("Launch: before 2030-01-01 (clock " + System.DateTime.Now.ToString("yyyy-MM-dd") + ")"));
        launch.OnAfterDate.AddListener(() => Log("Launch: after 2030-01-01 (clock " + System.DateTime.Now.ToString("yyyy-MM-dd") + ")"));

        var target = new GameObject("Beacon").transform;
        // The probe stays at the origin, so the beacon is √(30² + 40²) = 50 away.
        target.position = new Vector3(30, 40, 0);
        var probe = Make<DistanceMeasurement>("Probe", d => d.targets = new[] { target });
        var measures = new System.Collections.Generic.List<float>();
        // The method group adds each measured value; Last() below throws if no fixed step measured
        // anything.
        probe.OnMeasure.AddListener(measures.Add);

        var slot = Make<Schalter_Slot>("Slot", s => { s.AllowedTag = "Gem"; s.SnapSpeed = 0.5f; });
        var schalter = slot.gameObject.AddComponent<Schalter>();
        var gem = new GameObject("Gem") { tag = "Gem" };
        gem.transform.position = new Vector3(2, 1, 0);
        gem.AddComponent<Rigidbody2D>();
        var gemCollider = gem.AddComponent<Collider2D>();

        var camera = Make<Camera>("Camera", c => { });
        camera.gameObject.AddComponent<KeepAspectRatio>();
        // A 4:3 screen first, then about 2.37:1, to test both sides of the ratio.
        Screen.width = 1600; Screen.height = 1200;
        Engine.RunFrames(2);
        Log($"Probe: {measures.Count} fixed steps measured, closeness to the beacon 50 away {measures.Last():0.00}");
        Log($"Camera: 1600x1200 screen, rect x {camera.rect.x:0.000} y {camera.rect.y:0.000} w {camera.rect.width:0.000} h {camera.rect.height:0.000}");
        Screen.width = 2560; Screen.height = 1080;
        Engine.RunFrames(1);
        Log($"Camera: 2560x1080 screen, rect x {camera.rect.x:0.000} y {camera.rect.y:0.000} w {camera.rect.width:0.000} h {camera.rect.height:0.000}");

        for (int step = 0; step < 6; step++)
        {
            // Six trigger-stay messages, sent as the physics engine would, move the gem step by
            // step toward the slot.
            slot.SendMessage("OnTriggerStay2D", gemCollider);
            Log($"Slot: gem at ({gem.transform.position.x:0.000}, {gem.transform.position.y:0.000}), switch {(schalter.State ? "on" : "off")}");
        }
        slot.SendMessage("OnTriggerExit2D", gemCollider);
        Log("Slot: gem left, switch " + (schalter.State ? "on" : "off"));

        // Saved before the component is made, so its setup reads 0.
        PlayerPrefs.SetInt("AllowVibrations", 0);
        var vibrate = Make<VibrateDevice>("Vibration", v => { });
        Log("Vibration: setting saved as 0, a new device allows vibrations " + !VibrateDevice.DisableVibrations);
        vibrate._AllowVibrations(false);
        // Cleared so the count reflects only what the next _Vibrate logs.
        Debug.Logs.Clear();
        vibrate._Vibrate(0.3f);
        Log("Vibration: off, _Vibrate logged " + Debug.Logs.Count + " lines");
        vibrate._AllowVibrations(true);
        vibrate._Vibrate(0.3f);
        Log("Vibration: on, _Vibrate logged \"" + string.Join("", Debug.Logs.Select(l => l.message)) + "\"");
    }

    static T Make<T>(string name, Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        // While inactive, Awake and OnEnable wait until setup has filled the fields.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    static void Log(string message) => Console.WriteLine($"  t={Time.time:0.00}s {message}");
}
