using System;
using System.Linq;
using Sollevik.MasterScene;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A PvP lobby client: the server spawns the lobby bridge, which the LobbyClientNode takes up; the server sends kill
/// messages, which go to the kill feed, and a seed, after which the arena scene (the level scene's level, its voxel
/// pieces networked world elements, and a PVPGameSystemController) is loaded; the client builds the level from the
/// seed and sends its world state to the server.
/// </summary>
public static class LobbyScene
{
    public class Lobby
    {
        public LobbyClientNode Node;
        public PvpLobbyBridge Bridge;
        public KillFeedManager Feed;
        public LevelScene.Level Level;
        public MasterScene_Selector Arena = new MasterScene_Selector { SceneName = "Arena" };
    }

    /// <summary>The server started, a kill feed and a lobby client node in the scene, the arena scene registered.</summary>
    public static Lobby Build()
    {
        var lobby = new Lobby();
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartServer();

        lobby.Feed = KillFeedScene.Build(1);
        // The level's pieces lie under an inactive holder, as prefabs outside the scene.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        SceneManager.Builders[lobby.Arena.SceneName] = () =>
        {
            var level = lobby.Level = LevelScene.Build();
            foreach (var piece in level.VoxelObjects.Prefabs.Concat(level.VoxelWall.Prefabs))
            {
                piece.gameObject.AddComponent<NetworkWorldElement>();
                piece.transform.SetParent(prefabs.transform);
            }
            new GameObject("PVPGameSystem").AddComponent<PVPGameSystemController>().LevelGenerator = level.Generator;
        };

        lobby.Node = new GameObject("LobbyClientNode").AddComponent<LobbyClientNode>();
        return lobby;
    }

    /// <summary>The server spawns the lobby bridge.</summary>
    public static void SpawnBridge(Lobby lobby)
    {
        var go = new GameObject("PvpLobbyBridge");
        lobby.Bridge = go.AddComponent<PvpLobbyBridge>();
        go.AddComponent<NetworkObject>().Spawn();
    }

    public static void Run()
    {
        var lobby = Build();
        SpawnBridge(lobby);
        Console.WriteLine($"bridge spawned: the node's bridge is {lobby.Node.Bridge?.name}");

        lobby.Bridge.SendKillMessageClientRpc(new KillFeedPacket { Killer = "Alice", Victim = "Bob", KillType = "Fire", Damage = 80, KillStreak = 1 });
        lobby.Bridge.SendKillMessageClientRpc(new KillFeedPacket { Killer = "Bob", Victim = "Carol", KillType = "ice", Damage = 20000 });
        Console.WriteLine("kill feed:");
        foreach (Transform line in lobby.Feed.EntryContainer)
            Console.WriteLine("  " + line.GetComponent<KillFeedEntry>().Text.text);

        lobby.Bridge.ProvideSeedClientRpc("mesa");
        Engine.RunFrames(120);
        Console.WriteLine($"seed \"{lobby.Node.CurrentSeed}\" sent, 2 s later: level loaded {lobby.Node.SceneLoaded}, states on the server {lobby.Bridge.ArenaPlayerStates.Count}");

        MasterScene_Manager.LoadLevel(lobby.Arena);
        Engine.RunFrames(180);
        Console.WriteLine($"arena loaded, 3 s later: level seed \"{lobby.Level.Generator.Seed}\", generated {lobby.Level.Generator.IsFinished}, " +
                          string.Join(", ", lobby.Level.Elements.Select(e => $"{e.name} {e.CreatedObjects.Count} objects")));
        Console.WriteLine($"states on the server {lobby.Bridge.ArenaPlayerStates.Count}, the node waits for a new level load {!lobby.Node.SceneLoaded}");
        foreach (var state in lobby.Bridge.ArenaPlayerStates)
        {
            Console.WriteLine($"client {state.Key}: ready {state.Value.IsReady}, {state.Value.Elements.Count} world elements");
            foreach (var element in state.Value.Elements)
                Console.WriteLine($"  {element.Name} at {element.Position}");
        }

        lobby.Bridge.GetComponent<NetworkObject>().Despawn();
        Console.WriteLine($"bridge despawned: the node's bridge is {(lobby.Node.Bridge == null ? "null" : lobby.Node.Bridge.name)}");
    }
}
