using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>A counter, a code lock and an event sequence that drives them over frames, paused and aborted by the host.</summary>
public static class EventsScene
{
    public static void Run()
    {
        var coins = Make<Counter>("Coins", c => c.TargetValue = 3);
        coins.OnExact.AddListener(() => Log("Coins: exact (" + coins.CurrentValue + ")"));
        coins.OnNotExact.AddListener(() => Log("Coins: not exact (" + coins.CurrentValue + ")"));
        coins.OnBigger.AddListener(() => Log("Coins: bigger"));
        coins.OnLesser.AddListener(() => Log("Coins: lesser"));

        var door = Make<CodeSequence>("Door lock", c => { c.CorrectEntry = new[] { 4, 2, 7 }; c.ignoreOrder = false; });
        door.OnCorrect.AddListener(() => Log("Door lock: correct, door opens"));
        door.OnWrong.AddListener(() => Log("Door lock: wrong code"));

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
                var step = steps[i];
                s.TimedEvents[i] = new TimedEvent { Event = new UnityEvent(), TImeUntilNextEvent = step.delay };
                s.TimedEvents[i].Event.AddListener(() => Log("Script: " + step.what));
                s.TimedEvents[i].Event.AddListener(step.action);
            }
            s.AbortEvents = new[] { new UnityEvent() };
            s.AbortEvents[0].AddListener(() => Log("Script: aborted"));
        });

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
    }

    static T Make<T>(string name, Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    static void Log(string message) => Console.WriteLine($"  t={Time.time:0.00}s {message}");
}
