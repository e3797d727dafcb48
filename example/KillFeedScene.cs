/*
 * Builds a kill feed whose entry template sits under an inactive holder, then feeds it five kill
 * packets. After each one it prints the text of the newest entry, and afterwards it lists which
 * voice sources are playing. It then advances time in three steps, printing how many entries
 * remain and their alphas each time.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>A kill feed with five voice lines gets five kills; its entries fade out and go.</summary>
public static class KillFeedScene
{
    /// <summary>A kill feed with the given number of voice lines, its entries under itself.</summary>
    public static KillFeedManager Build(int voices)
    {
        // The entry prefab lies under an inactive holder, as an asset outside the scene.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var entry = new GameObject("KillFeedEntry", typeof(CanvasGroup));
        entry.transform.SetParent(prefabs.transform);
        var entryPrefab = entry.AddComponent<KillFeedEntry>();
        entryPrefab.Text = entry.AddComponent<TextMeshProUGUI>();

        var go = new GameObject("KillFeed");
        // The feed stays inactive while its fields are set. Components added to an inactive object
        // get Awake only on activation, so the feed first runs with prefab, container and voice
        // lines already assigned.
        go.SetActive(false);
        var feed = go.AddComponent<KillFeedManager>();
        feed.EntryPrefab = entryPrefab;
        feed.EntryContainer = go.transform;
        // Range(1, voices) names the voices Voice_1 to Voice_n; they are not parented to the feed.
        feed.KillSounds = Enumerable.Range(1, voices).Select(i => new GameObject("Voice_" + i).AddComponent<VoiceSound>()).ToArray();
        go.SetActive(true);
        return feed;
    }

    public static void Run()
    {
        var feed = Build(5);
        var go = feed.gameObject;

        // The packets cover a lowercase kill type, a very large damage, a streak of 7 and an empty
        // killer name.
        var kills = new[]
        {
            new KillFeedPacket { Killer = "Alice", Victim = "Bob", KillType = "Fire", Damage = 120, KillStreak = 0 },
            new KillFeedPacket { Killer = "Alice", Victim = "Carol", KillType = "ice", Damage = 60000, KillStreak = 1 },
            new KillFeedPacket { Killer = "Dave", Victim = "Alice", KillType = "Sword", Damage = 40, KillStreak = 7 },
            new KillFeedPacket { Killer = "Carol", Victim = "Dave", KillType = "boss", Damage = 999, KillStreak = 2 },
            new KillFeedPacket { Killer = "", Victim = "Bob", KillType = "fire", Damage = 10, KillStreak = 0 },
        };
        foreach (var kill in kills)
        {
            feed.AddMessage(kill);
            // Takes the container's last child as the entry just added, so it relies on AddMessage
            // appending new entries at the end.
            Console.WriteLine($"{kill.Killer}/{kill.Victim}/{kill.KillType}/{kill.Damage}/streak {kill.KillStreak}: " +
                              go.transform.GetChild(go.transform.childCount - 1).GetComponent<KillFeedEntry>().Text.text);
        }
        // Lists only the voices whose AudioSource is playing at this moment, after all five
        // messages.
        Console.WriteLine("voice lines played: " + string.Join(", ", feed.KillSounds.Where(v => v.GetComponent<AudioSource>().isPlaying).Select(v => v.name)));

        foreach (var seconds in new[] { 2f, 1.75f, 1.5f })
        {
            // The waits assume 60 frames a second: 120, 105 and 90 frames, ending about 2, 3.75
            // and 5.25 seconds in.
            Engine.RunFrames(Mathf.RoundToInt(seconds * 60));
            Console.WriteLine($"t = {Time.time:F2} s: {go.transform.childCount} entries, alpha " +
                              string.Join(", ", go.GetComponentsInChildren<CanvasGroup>().Select(g => g.alpha.ToString("F2"))));
        }
    }
}
