/*
 * Tests the lobby client on a scene built by LobbyScene. A spawned bridge forwards kill messages
 * into the kill feed and receives a seed. When the arena level loads, it generates that level and
 * records its state in ArenaPlayerStates under the server's client id. The tests cover the order
 * of seed and load, the delay of a second seed until another scene load, and how forwarding stops.
 */
using System.Linq;
using Sollevik.MasterScene;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The PvP lobby client of part 003 on the example's lobby scene.</summary>
public class Part003LobbyTests : SceneTest
{
    /// <summary>
    /// Only the killer varies between calls, so each entry can be identified by the killer's name.
    /// </summary>
    static KillFeedPacket Kill(string killer) => new KillFeedPacket { Killer = killer, Victim = "Bob", KillType = "fire", Damage = 10 };

    /// <summary>
    /// Returns null until the bridge has stored a state for the server client id.
    /// </summary>
    static NetworkWorldState State(LobbyScene.Lobby lobby)
        => lobby.Bridge.ArenaPlayerStates.TryGetValue(NetworkManager.ServerClientId, out var state) ? state : null;

    [Fact]
    public void LobbyClientForwardsKillsAndSendsTheSeededLevelsStateOnceTheLevelIsLoaded()
    {
        var lobby = LobbyScene.Build();
        LobbyScene.SpawnBridge(lobby);
        lobby.Bridge.SendKillMessageClientRpc(Kill("Ann"));
        Assert.Contains("Ann", lobby.Feed.EntryContainer.GetComponentInChildren<KillFeedEntry>().Text.text);

        // A seed alone neither generates nor reports anything, even after 150 frames.
        lobby.Bridge.ProvideSeedClientRpc("mesa");
        Engine.RunFrames(150);
        Assert.Null(State(lobby));
        Assert.True(PVPGameSystemController.Instance == null);

        MasterScene_Manager.LoadLevel(lobby.Arena);
        Engine.RunFrames(180);
        var state = State(lobby);
        Assert.True(state.IsReady);
        Assert.Equal("mesa", lobby.Level.Generator.Seed);
        Assert.True(lobby.Level.Generator.IsFinished);
        // The reported elements must match the voxel pieces by name and position. Both sides are
        // sorted by x because their order can differ.
        var pieces = lobby.Level.VoxelObjects.CreatedObjects.Concat(lobby.Level.VoxelWall.CreatedObjects).ToList();
        Assert.NotEmpty(pieces);
        Assert.Equal(pieces.Select(p => (p.name, p.transform.position)).OrderBy(p => p.position.x),
                     state.Elements.Select(e => (e.Name, e.Position)).OrderBy(p => p.Position.x));
    }

    [Fact]
    public void TheNextSeedWaitsForAFreshLevelLoad()
    {
        var lobby = LobbyScene.Build();
        LobbyScene.SpawnBridge(lobby);
        lobby.Bridge.ProvideSeedClientRpc("mesa");
        MasterScene_Manager.LoadLevel(lobby.Arena);
        Engine.RunFrames(180);
        var first = State(lobby);

        // A seed that arrives while the arena is already loaded is held, leaving the same state
        // object and the old seed.
        lobby.Bridge.ProvideSeedClientRpc("dune");
        Engine.RunFrames(180);
        Assert.Same(first, State(lobby));
        Assert.Equal("mesa", lobby.Level.Generator.Seed);

        // Registers an empty builder so that a "Results" scene can be loaded. After that load the
        // held seed is used and a new ready state replaces the first.
        SceneManager.Builders["Results"] = () => { };
        MasterScene_Manager.LoadLevel(new MasterScene_Selector { SceneName = "Results" });
        Engine.RunFrames(180);
        Assert.NotSame(first, State(lobby));
        Assert.True(State(lobby).IsReady);
        Assert.Equal("dune", lobby.Level.Generator.Seed);
    }

    [Fact]
    public void DespawningTheBridgeOrDisablingTheNodeStopsForwarding()
    {
        var lobby = LobbyScene.Build();
        LobbyScene.SpawnBridge(lobby);
        var first = lobby.Bridge;
        // A despawned bridge is unlinked from the node, so its later kill message must not reach
        // the feed.
        first.GetComponent<NetworkObject>().Despawn();
        Assert.True(lobby.Node.Bridge == null);
        first.SendKillMessageClientRpc(Kill("Ann"));

        LobbyScene.SpawnBridge(lobby);
        Assert.Same(lobby.Bridge, lobby.Node.Bridge);
        lobby.Bridge.SendKillMessageClientRpc(Kill("Cid"));
        // A disabled node stops forwarding, which leaves Cid as the only entry in the feed.
        lobby.Node.enabled = false;
        lobby.Bridge.SendKillMessageClientRpc(Kill("Dan"));

        // Maps each entry's text back to the killer's name it contains.
        Assert.Equal(new[] { "Cid" }, lobby.Feed.EntryContainer.GetComponentsInChildren<KillFeedEntry>()
            .Select(e => e.Text.text).Select(t => new[] { "Ann", "Cid", "Dan" }.First(t.Contains)));
    }
}
