/*
 * Shows kill messages in a UI list and plays a voice clip picked by kill streak. FormatMessage
 * turns a packet into rich text: it colours names with Highlight and chooses a verb from damage
 * first and kill type second. Each message then becomes a new KillFeedEntry instantiated under
 * EntryContainer. Instance is set in Awake and points to whichever manager woke last.
 */
using UnityEngine;

public class KillFeedManager : MonoBehaviour
{
    /// <summary>
    /// Callers such as LobbyClientNode reach the feed through this field. It stays null until some
    /// manager's Awake has run.
    /// </summary>
    public static KillFeedManager Instance;

    public KillFeedEntry EntryPrefab;
    public Transform EntryContainer;

    [Header("Highlight Colors")]
    public Color PlayerColor = new Color(0.3f, 0.9f, 1f);
    public Color VictimColor = new Color(1f, 0.4f, 0.4f);

    public VoiceSound[] KillSounds;

    void Awake()
    {
        Instance = this;
    }


    public void AddMessage(KillFeedPacket killdata)
    {
        int idx = killdata.KillStreak;
        // The streak is used as an index into KillSounds. With four sounds, a streak of 7 picks
        // index 3 and a negative streak picks index 0.
        idx = Mathf.Clamp(idx, 0, KillSounds.Length - 1);

        KillSounds[idx]?.PlayVoice();

        AddMessage(FormatMessage(killdata.Killer, killdata.Victim, killdata.KillType, killdata.Damage));
    }

    public void AddMessage(string message)
    {
        KillFeedEntry entry = Instantiate(EntryPrefab, EntryContainer);
        entry.Initialize(message);
    }

    private string FormatMessage(string killer, string victim, string killType, float damage)
    {
        victim = Highlight(victim, VictimColor);


        // An empty or null killer means a self-kill. The kill type and damage are then ignored.
        if (string.IsNullOrEmpty(killer))
        {


            return ($"{victim} eliminated themselves");
        }
        else
        {
            killer = Highlight(killer, PlayerColor);

            // The damage thresholds are checked from highest to lowest and take priority over the
            // kill type. 60000 damage gives "vaporized", and 9999 falls through to the type
            // switch.
            if (damage >= 1e5f)
                return ($"{killer} deleted {victim}");
            if (damage >= 5e4f)
                return ($"{killer} vaporized {victim}");
            if (damage >= 1e4f)
                return ($"{killer} obliterated {victim}");

            // The type is matched case-insensitively, so "Fire" and "FIRE" both give
            // "incinerated". Any unlisted type gives "pwned".
            switch (killType.ToLowerInvariant())
            {
                case "fire":
                    return ($"{killer} incinerated {victim}");

                case "ice":
                    return ($"{killer} shattered {victim}");

                case "lightning":
                    return ($"{killer} electrocuted {victim}");

                case "earth":
                    return ($"{killer} crushed {victim}");

                case "wind":
                    return ($"{killer} blew away {victim}");

                case "dark":
                    return ($"{killer} consumed {victim}");

                case "light":
                    return ($"{killer} purified {victim}");

                case "boss":
                    return ($"{killer} annihilated {victim}");
                // A "suicide" type prints the self-kill text even when a killer name is present.
                case "suicide":
                    return ($"{victim} eliminated themselves");
                default:
                    return ($"{killer} pwned {victim}");
            }
        }
    }

    /// <summary>
    /// Wraps a name in bold and colour tags. With VictimColor (1, 0.4, 0.4), "Bob" becomes
    /// "&lt;b&gt;&lt;color=#FF6666&gt;Bob&lt;/color&gt;&lt;/b&gt;".
    /// </summary>
    static string Highlight(string name, Color color)
    {
        string hex = ColorUtility.ToHtmlStringRGB(color);
        return $"<b><color=#{hex}>{name}</color></b>";
    }
}
