/*
 * Drives a server bootstrap, the chat UI and the kill feed through built test scenes and checks
 * what reaches the screen. Chat tests launch a server so that a ChatNode exists under
 * ServerManager and is bound to ChatNetworkBridge. They then send through ChatScene.Enter or call
 * ChatNode.ReceiveMessage directly, and read the resulting ChatEntry texts. Kill feed tests post
 * packets and read the newest entry's text, and the last test sets latency values on a
 * NetworkSimulator in edit mode.
 */
using System.Linq;
using Unity.Multiplayer.Tools.NetworkSimulator.Runtime;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class Part003ChatTests : SceneTest
{
    /// <summary>A NetworkManager and a bootstrap whose ServerScene holds a ServerManager with a ChatNode.</summary>
    static InitializeServerBootsstrapScene Bootstrap()
    {
        // The NetworkManager is created before the bootstrap so that NetworkManager.Singleton is
        // set when the server is launched.
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        return ChatScene.Bootstrap();
    }

    static string[] Entries(ChatManager chat)
        => chat.ChatEntryContainer.GetComponentsInChildren<ChatEntry>().Select(e => e.MessageField.text).ToArray();

    [Fact]
    public void LaunchServerLoadsServerSceneStartsServerAndInitializesNodes()
    {
        var bootstrap = Bootstrap();
        // ServerManager has no instance until LaunchServer loads the server scene.
        Assert.True(ServerManager.Instance == null);

        bootstrap.LaunchServer();

        Assert.True(NetworkManager.Singleton.IsServer);
        var node = ServerManager.Instance.GetComponentInChildren<ChatNode>();
        Assert.Same(node, ChatNetworkBridge.Instance.chatNode);
        // The host's own client, ServerClientId, is ready as soon as launching returns, with no
        // frames run.
        Assert.True(ServerManager.Instance.GetClient(NetworkManager.ServerClientId).IsReady);
    }

    [Fact]
    public void EnterOpensChatAndSendsTypedTextWithTheServersUsername()
    {
        Bootstrap().LaunchServer();
        ServerManager.Instance.GetClient(0).UserInformation.Username = "Alice";
        var chat = ChatScene.BuildChat();
        Engine.RunFrames(2);
        // BlockInputs is read after the chat has run two frames, so the checks below compare
        // against that baseline.
        int blocked = Player.BlockInputs;

        // The first Enter opens the input area and adds one input block; the second sends the
        // typed text, closes the area and removes that block.
        ChatScene.Enter();
        Assert.Equal(blocked + 1, Player.BlockInputs);
        Assert.Equal(1f, chat.InputArea.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(chat.ExpandedHeight, chat.ChatWindow.sizeDelta.y);
        chat.SendMessageField.text = "hi <b>all";
        ChatScene.Enter();
        Engine.RunFrames(2);

        Assert.Equal(blocked, Player.BlockInputs);
        Assert.Equal(0f, chat.InputArea.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(chat.CompactHeight, chat.ChatWindow.sizeDelta.y);
        Assert.Equal("", chat.SendMessageField.text);
        // The '<' in the message is wrapped in noparse so it shows as text and does not start a
        // rich text tag; the username comes from the server's record for client 0.
        Assert.Equal(new[] { "<b><color=#FFFFFF>Alice</color></b>: <color=#FFFFFF>hi <noparse><</noparse>b>all</color>" }, Entries(chat));
    }

    [Fact]
    public void WhitespaceIsDroppedOnClientAndServer()
    {
        Bootstrap().LaunchServer();
        var node = ServerManager.Instance.GetComponentInChildren<ChatNode>();
        var chat = ChatScene.BuildChat();
        Engine.RunFrames(2);
        int received = 0;
        System.Action<string, string> count = (u, m) => received++;
        // The handler is removed before the asserts so that this static event does not count
        // messages in later tests.
        ChatNetworkBridge.OnChatMessageReceived += count;

        ChatScene.Enter();
        chat.SendMessageField.text = " \t ";
        ChatScene.Enter();
        node.ReceiveMessage(0, "   ");
        node.ReceiveMessage(0, "ok");
        Engine.RunFrames(2);
        ChatNetworkBridge.OnChatMessageReceived -= count;

        // A blank message leaves the input field as typed, and the server passes on only the
        // non-blank "ok"; an unset username shows as Player 0.
        Assert.Equal(" \t ", chat.SendMessageField.text);
        Assert.Equal(1, received);
        Assert.Equal(new[] { "<b><color=#FFFFFF>Player 0</color></b>: <color=#FFFFFF>ok</color>" }, Entries(chat));
    }

    static string Kill(KillFeedManager feed, string killer, string type, float damage, int streak = 0)
    {
        // Every packet names Bob as the victim, and the newest entry is read as the last child of
        // the feed.
        feed.AddMessage(new KillFeedPacket { Killer = killer, Victim = "Bob", KillType = type, Damage = damage, KillStreak = streak });
        return feed.transform.GetChild(feed.transform.childCount - 1).GetComponent<KillFeedEntry>().Text.text;
    }

    [Fact]
    public void KillFeedShowsColouredKillLinePlaysStreakVoiceAndFadesOut()
    {
        var feed = KillFeedScene.Build(3);

        // Killer and victim get different colours, and kill types are matched without regard to
        // case, as "fire" and "LIGHTNING" show below.
        Assert.Equal("<b><color=#4CE6FF>Ann</color></b> incinerated <b><color=#FF6666>Bob</color></b>", Kill(feed, "Ann", "Fire", 50, 1));
        // Streak 1 plays the second of the three kill voices, and streak 9 plays the third.
        Assert.Equal(new[] { false, true, false }, feed.KillSounds.Select(v => v.GetComponent<AudioSource>().isPlaying));
        Kill(feed, "Ann", "fire", 1, 9);
        Assert.True(feed.KillSounds[2].GetComponent<AudioSource>().isPlaying);

        var group = feed.GetComponentInChildren<CanvasGroup>();
        Engine.RunFrames(225);
        // Alpha is halfway down after 225 frames, and the entry is removed within 80 more.
        Assert.Equal(0.5f, group.alpha, 2);
        Engine.RunFrames(80);
        Assert.Equal(0, feed.transform.childCount);
    }

    [Fact]
    public void KillLineFollowsDamageBeforeKillTypeAndEmptyKiller()
    {
        var feed = KillFeedScene.Build(3);
        // At 1e5 damage, fire gives deleted and not incinerated, so large damage outranks the kill
        // type; 5e4 and 1e4 give vaporized and obliterated, and at 9999 the type decides again.
        Assert.EndsWith(" deleted <b><color=#FF6666>Bob</color></b>", Kill(feed, "Ann", "fire", 1e5f));
        Assert.Contains(" vaporized ", Kill(feed, "Ann", "ice", 5e4f));
        Assert.Contains(" obliterated ", Kill(feed, "Ann", "ice", 1e4f));
        Assert.Contains(" electrocuted ", Kill(feed, "Ann", "LIGHTNING", 9999));
        Assert.Contains(" pwned ", Kill(feed, "Ann", "sword", 10));
        // A suicide type or an empty killer drops the killer and prints the victim alone, even at
        // 1e6 damage.
        Assert.Equal("<b><color=#FF6666>Bob</color></b> eliminated themselves", Kill(feed, "Ann", "suicide", 10));
        Assert.Equal("<b><color=#FF6666>Bob</color></b> eliminated themselves", Kill(feed, "", "fire", 1e6f));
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
        // In edit mode the settings reach the simulator as soon as the component is spawned,
        // without running any frames.
        var preset = simulator.ConnectionPreset;
        Assert.True(simulator.enabled);
        // Delay, jitter and loss percent are copied over, and the loss interval stays 0.
        Assert.Equal((250, 40, 3, 0), (preset.PacketDelayMs, preset.PacketJitterMs, preset.PacketLossPercent, preset.PacketLossInterval));

        latency.EnableSimulation = false;
        latency.PacketDelayMS = 0;
        // OnValidate is called by name to push the changed fields; with simulation off the
        // simulator is disabled, and the delay of 0 is still written.
        Messages.Run(latency, "OnValidate");
        Assert.False(simulator.enabled);
        Assert.Equal(0, simulator.ConnectionPreset.PacketDelayMs);
    }
}
