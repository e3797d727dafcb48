/*
 * Wires a networked chat against a simulated lossy link and drives it with scripted Enter presses,
 * printing its state after each one. Run configures the NetworkManager and simulator first, then
 * builds the server bootstrap and the chat window, launches the server and waits two frames. Each
 * message takes two Enter presses: one before and one after the text is written into the input
 * field. Run then lists the text of every entry under the chat's content container.
 */
using System;
using System.Linq;
using Essentials.UI.UIElements;
using Sollevik.MasterScene;
using TMPro;
using Unity.Multiplayer.Tools.NetworkSimulator.Runtime;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The bootstrap (NetworkManager with a simulated latency) launches the server (ServerScene: ServerManager with
/// a ChatNode); the chat window then sends two messages and a blank one with Enter.</summary>
public static class ChatScene
{
    public static void Run()
    {
        Debug.Echo = true;
        var networkManager = new GameObject("NetworkManager");
        // Keeping the object inactive delays Awake and OnEnable of the added components until the
        // simulator reference, delay and drop rate are all set.
        networkManager.SetActive(false);
        networkManager.AddComponent<NetworkManager>();
        var latency = networkManager.AddComponent<NetworkLatencyTest>();
        latency.Simulator = networkManager.AddComponent<NetworkSimulator>();
        latency.PacketDelayMS = 150;
        latency.PacketDropPercentage = 2;
        networkManager.SetActive(true);
        // The preset is read after activation, so the printed delay, jitter and loss are whatever
        // the simulator holds then, not the 150 ms and 2 % set above.
        var preset = latency.Simulator.ConnectionPreset;
        Console.WriteLine($"network simulator: on {latency.Simulator.enabled}, delay {preset.PacketDelayMs} ms, " +
                          $"jitter {preset.PacketJitterMs} ms, loss {preset.PacketLossPercent} %");
        var bootstrap = Bootstrap();

        // The chat is built before the server launches, so it exists during the two frames the
        // launch is given.
        var chat = BuildChat();
        bootstrap.LaunchServer();
        Engine.RunFrames(2);
        // The null-conditional prints an empty name when no bridge instance exists yet.
        Console.WriteLine($"server started: {NetworkManager.Singleton.IsServer}, chat bridge: {ChatNetworkBridge.Instance?.name}");

        // Three cases: plain text, text with rich-text tags, and whitespace only.
        foreach (var text in new[] { "Hello there", "gg <b>wp</b>", "   " })
        {
            Enter();
            // Alpha exactly 1 on the input area's CanvasGroup counts as open.
            Console.WriteLine($"Enter: chat open {chat.InputArea.GetComponent<CanvasGroup>().alpha == 1}, " +
                              $"window height {chat.ChatWindow.sizeDelta.y}, Player.BlockInputs {Player.BlockInputs}");
            chat.SendMessageField.text = text;
            Enter();
            Engine.RunFrames(2);
            Console.WriteLine($"typed \"{text}\", Enter: chat open {chat.InputArea.GetComponent<CanvasGroup>().alpha == 1}, " +
                              $"Player.BlockInputs {Player.BlockInputs}, field \"{chat.SendMessageField.text}\"");
        }

        Console.WriteLine("chat entries:");
        // Enumerating a Transform visits its direct children; each must carry a ChatEntry, or the
        // MessageField access throws.
        foreach (Transform entry in chat.ChatEntryContainer)
            Console.WriteLine("  " + entry.GetComponent<ChatEntry>().MessageField.text);
    }

    /// <summary>A server bootstrap whose ServerScene holds a ServerManager with a ChatNode.</summary>
    public static InitializeServerBootsstrapScene Bootstrap()
    {
        // Prefabs lie under an inactive holder, as assets outside the scene.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The bridge prefab is a child of the inactive holder, so its NetworkObject and
        // ChatNetworkBridge never wake as scene objects.
        var bridgePrefab = Child(prefabs.transform, "ChatNetworkBridge");
        bridgePrefab.AddComponent<NetworkObject>();
        bridgePrefab.AddComponent<ChatNetworkBridge>();
        // Only registers a builder under this key; the lambda runs when that scene is built, and
        // it hands the ChatNode the inactive template captured here.
        SceneManager.Builders["ServerScene"] = () =>
        {
            var server = new GameObject("ServerManager");
            server.AddComponent<ServerManager>();
            Child(server.transform, "ChatNode").AddComponent<ChatNode>().ChatNetworkBridgePrefab = bridgePrefab.GetComponent<ChatNetworkBridge>();
        };
        var bootstrap = new GameObject("Bootstrap").AddComponent<InitializeServerBootsstrapScene>();
        // The selector's name matches the key registered above, so the bootstrap's server scene
        // resolves to that builder.
        bootstrap.ServerScene = new MasterScene_Selector { SceneName = "ServerScene" };
        return bootstrap;
    }

    public static ChatManager BuildChat()
    {
        // A separate inactive holder, so the entry template stays dormant.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var entryPrefab = Child(prefabs.transform, "ChatEntry").AddComponent<ChatEntry>();
        entryPrefab.MessageField = entryPrefab.gameObject.AddComponent<TextMeshProUGUI>();
        var go = new GameObject("Chat");
        // Inactive while wiring, so ChatManager first wakes at SetActive(true) with every
        // reference already assigned.
        go.SetActive(false);
        var chat = go.AddComponent<ChatManager>();
        // Adding a RectTransform turns the object's Transform into a RectTransform; the children
        // created below are parented to it.
        chat.ChatWindow = go.AddComponent<RectTransform>();
        chat.ScrollRect = go.AddComponent<ScrollRect>();
        chat.ChatBackground = go.AddComponent<Image>();
        chat.ChatEntryContainer = Child(go.transform, "Content").transform;
        var scrollbar = Child(go.transform, "Scrollbar");
        chat.Scrollbar = scrollbar.AddComponent<Scrollbar>();
        chat.Scrollbar_background = scrollbar.AddComponent<Image>();
        var input = Child(go.transform, "InputArea");
        // Run reads the open state from a CanvasGroup on this same InputArea object.
        chat.InputArea = input.AddComponent<AlphaFade>();
        chat.SendMessageField = input.AddComponent<TMP_InputField>();
        chat.SendMessageButton = Child(input.transform, "Send").AddComponent<Button>();
        chat.ChatEntryPrefab = entryPrefab;
        go.SetActive(true);
        return chat;
    }

    public static void Enter()
    {
        // Return is held for exactly one frame, then released, so each call is one press.
        Input.SetKey(KeyCode.Return, true);
        Engine.RunFrames(1);
        Input.SetKey(KeyCode.Return, false);
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }
}
