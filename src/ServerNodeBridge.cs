using System;
using System.Collections.Generic;
using Unity.Netcode;

/// <summary>
/// Network half of a node: the server raises its messages on the clients through it, and the
/// clients report back to the server.
/// </summary>
public class ServerNodeBridge : NetworkBehaviour
{
    public event Action<KillFeedPacket> OnKillMessage;
    public event Action<string> OnSeedprovided;

    /// <summary>
    /// Server side: the last arena state each client has provided.
    /// </summary>
    public readonly Dictionary<ulong, NetworkWorldState> ArenaPlayerStates = new Dictionary<ulong, NetworkWorldState>();

    [ClientRpc]
    public void SendKillMessageClientRpc(KillFeedPacket killdata)
    {
        OnKillMessage?.Invoke(killdata);
    }

    [ClientRpc]
    public void ProvideSeedClientRpc(string seed)
    {
        OnSeedprovided?.Invoke(seed);
    }

    [ServerRpc(RequireOwnership = false)]
    public void ProvideArenaPlayerStateServerRpc(NetworkWorldState state, ServerRpcParams rpcParams = default)
    {
        ArenaPlayerStates[rpcParams.Receive.SenderClientId] = state;
    }
}
