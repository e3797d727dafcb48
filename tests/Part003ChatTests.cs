using System.Linq;
using Essentials.UI.UIElements;
using Sollevik.MasterScene;
using TMPro;
using Unity.Multiplayer.Tools.NetworkSimulator.Runtime;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Part003ChatTests : SceneTest
{
    // Prefabs lie under an inactive holder, as assets outside the scene.
    static GameObject Prefab(string name)
    {
        var holder = GameObject.Find("Prefabs") ?? new GameObject("Prefabs");
        holder.SetActive(false);
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform);
        return go;
    }

    static GameObject Child(Component parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>A bootstrap with a NetworkManager whose ServerScene holds a ServerManager with a ChatNode.</summary>
    static InitializeServerBootsstrapScene Bootstrap()
    {
        var bridgePrefab = Prefab("Bridge");
        bridgePrefab.AddComponent<NetworkObject>();
        bridgePrefab.AddComponent<ChatNetworkBridge>();
        SceneManager.Builders["ServerScene"] = () =>
        {
            var server = new GameObject("Server").AddComponent<ServerManager>();
            Child(server, "ChatNode").AddComponent<ChatNode>().ChatNetworkBridgePrefab = bridgePrefab.GetComponent<ChatNetworkBridge>();
        };
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        var bootstrap = new GameObject("Bootstrap").AddComponent<InitializeServerBootsstrapScene>();
        bootstrap.ServerScene = new MasterScene_Selector { SceneName = "ServerScene" };
        return bootstrap;
    }

    static ChatManager Chat()
    {
        var entry = Prefab("Entry").AddComponent<ChatEntry>();
        entry.MessageField = entry.gameObject.AddComponent<TextMeshProUGUI>();
        return Spawn<ChatManager>("Chat", c =>
        {
            c.ChatEntryPrefab = entry;
            c.ChatWindow = c.gameObject.AddComponent<RectTransform>();
            c.ScrollRect = c.gameObject.AddComponent<ScrollRect>();
            c.ChatBackground = c.gameObject.AddComponent<Image>();
            c.ChatEntryContainer = Child(c, "Content").transform;
            c.Scrollbar = Child(c, "Scrollbar").AddComponent<Scrollbar>();
            c.Scrollbar_background = c.Scrollbar.gameObject.AddComponent<Image>();
            c.InputArea = Child(c, "Input").AddComponent<AlphaFade>();
            c.SendMessageField = c.InputArea.gameObject.AddComponent<TMP_InputField>();
            c.SendMessageButton = Child(c, "Send").AddComponent<Button>();
        });
    }

    static void Enter()
    {
        Input.SetKey(KeyCode.Return, true);
        Engine.RunFrames(1);
        Input.SetKey(KeyCode.Return, false);
    }

    static string[] Entries(ChatManager chat)
        => chat.ChatEntryContainer.GetComponentsInChildren<ChatEntry>().Select(e => e.MessageField.text).ToArray();

    [Fact]
    public void LaunchServerLoadsServerSceneStartsServerAndInitializesNodes()
    {
        var bootstrap = Bootstrap();
        Assert.True(ServerManager.Instance == null);

        bootstrap.LaunchServer();

        Assert.True(NetworkManager.Singleton.IsServer);
        var node = ServerManager.Instance.GetComponentInChildren<ChatNode>();
        Assert.Same(node, ChatNetworkBridge.Instance.chatNode);
        Assert.True(ChatNetworkBridge.Instance.GetComponent<NetworkObject>().IsSpawned);
        Assert.True(ServerManager.Instance.GetClient(NetworkManager.ServerClientId).IsReady);
    }

    [Fact]
    public void EnterOpensChatAndSendsTypedTextWithTheServersUsername()
    {
        Bootstrap().LaunchServer();
        ServerManager.Instance.GetClient(0).UserInformation.Username = "Alice";
        var chat = Chat();
        Engine.RunFrames(2);
        int blocked = Player.BlockInputs;

        Enter();
        Assert.Equal(blocked + 1, Player.BlockInputs);
        Assert.Equal(1f, chat.InputArea.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(chat.ExpandedHeight, chat.ChatWindow.sizeDelta.y);
        chat.SendMessageField.text = "hi <b>all";
        Enter();
        Engine.RunFrames(2);

        Assert.Equal(blocked, Player.BlockInputs);
        Assert.Equal(0f, chat.InputArea.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(chat.CompactHeight, chat.ChatWindow.sizeDelta.y);
        Assert.Equal("", chat.SendMessageField.text);
        Assert.Equal(new[] { "<b><color=#FFFFFF>Alice</color></b>: <color=#FFFFFF>hi <noparse><</noparse>b>all</color>" }, Entries(chat));
    }

    [Fact]
    public void WhitespaceIsDroppedOnClientAndServer()
    {
        Bootstrap().LaunchServer();
        var node = ServerManager.Instance.GetComponentInChildren<ChatNode>();
        var chat = Chat();
        Engine.RunFrames(2);
        int received = 0;
        System.Action<string, string> count = (u, m) => received++;
        ChatNetworkBridge.OnChatMessageReceived += count;

        Enter();
        chat.SendMessageField.text = " \t ";
        Enter();
        node.ReceiveMessage(0, "   ");
        node.ReceiveMessage(0, "ok");
        Engine.RunFrames(2);
        ChatNetworkBridge.OnChatMessageReceived -= count;

        Assert.Equal(" \t ", chat.SendMessageField.text);
        Assert.Equal(1, received);
        Assert.Equal(new[] { "<b><color=#FFFFFF>Player 0</color></b>: <color=#FFFFFF>ok</color>" }, Entries(chat));
    }

    static KillFeedManager KillFeed()
    {
        var entry = Prefab("Entry");
        entry.AddComponent<CanvasGroup>();
        var entryPrefab = entry.AddComponent<KillFeedEntry>();
        entryPrefab.Text = entry.AddComponent<TextMeshProUGUI>();
        return Spawn<KillFeedManager>("KillFeed", f =>
        {
            f.EntryPrefab = entryPrefab;
            f.EntryContainer = f.transform;
            f.KillSounds = Enumerable.Range(1, 3).Select(i => new GameObject("Voice" + i).AddComponent<VoiceSound>()).ToArray();
        });
    }

    static string Kill(KillFeedManager feed, string killer, string type, float damage, int streak = 0)
    {
        feed.AddMessage(new KillFeedPacket { Killer = killer, Victim = "Bob", KillType = type, Damage = damage, KillStreak = streak });
        return feed.transform.GetChild(feed.transform.childCount - 1).GetComponent<KillFeedEntry>().Text.text;
    }

    [Fact]
    public void KillFeedShowsColouredKillLinePlaysStreakVoiceAndFadesOut()
    {
        var feed = KillFeed();

        Assert.Equal("<b><color=#4CE6FF>Ann</color></b> incinerated <b><color=#FF6666>Bob</color></b>", Kill(feed, "Ann", "Fire", 50, 1));
        Assert.Equal(new[] { false, true, false }, feed.KillSounds.Select(v => v.GetComponent<AudioSource>().isPlaying));

        var group = feed.GetComponentInChildren<CanvasGroup>();
        Engine.RunFrames(225);
        Assert.Equal(0.5f, group.alpha, 2);
        Engine.RunFrames(80);
        Assert.Equal(0, feed.transform.childCount);
    }

    [Fact]
    public void KillLineFollowsDamageBeforeKillTypeAndEmptyKiller()
    {
        var feed = KillFeed();
        Assert.EndsWith(" deleted <b><color=#FF6666>Bob</color></b>", Kill(feed, "Ann", "fire", 1e5f));
        Assert.Contains(" vaporized ", Kill(feed, "Ann", "ice", 5e4f));
        Assert.Contains(" obliterated ", Kill(feed, "Ann", "ice", 1e4f));
        Assert.Contains(" electrocuted ", Kill(feed, "Ann", "LIGHTNING", 9999));
        Assert.Contains(" pwned ", Kill(feed, "Ann", "sword", 10));
        Assert.Equal("<b><color=#FF6666>Bob</color></b> eliminated themselves", Kill(feed, "Ann", "suicide", 10));
        Assert.Equal("<b><color=#FF6666>Bob</color></b> eliminated themselves", Kill(feed, "", "fire", 1e6f));
    }

    [Fact]
    public void KillStreakVoiceIsClampedToTheVoiceLines()
    {
        var feed = KillFeed();
        Kill(feed, "Ann", "fire", 1, 9);
        Assert.Equal(new[] { false, false, true }, feed.KillSounds.Select(v => v.GetComponent<AudioSource>().isPlaying));
        Kill(feed, "Ann", "fire", 1, -4);
        Assert.True(feed.KillSounds[0].GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void LatencyTestAppliesItsSettingsToTheSimulatorInEditMode()
    {
        Engine.IsPlaying = false;
        var simulator = Spawn<NetworkSimulator>("Simulator");
        var latency = Spawn<NetworkLatencyTest>("Latency", l =>
        {
            l.Simulator = simulator;
            l.PacketDelayMS = 250;
            l.PacketJitterMS = 40;
            l.PacketDropPercentage = 3;
        });
        var preset = simulator.ConnectionPreset;
        Assert.True(simulator.enabled);
        Assert.Equal((250, 40, 3, 0), (preset.PacketDelayMs, preset.PacketJitterMs, preset.PacketLossPercent, preset.PacketLossInterval));

        latency.EnableSimulation = false;
        latency.PacketDelayMS = 0;
        Messages.Run(latency, "OnValidate");
        Assert.False(simulator.enabled);
        Assert.Equal(0, simulator.ConnectionPreset.PacketDelayMs);
    }
}
