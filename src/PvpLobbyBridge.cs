/*
 * Network bridge that announces itself through the static OnBridgeAvailable event when it spawns.
 * It announces null before it despawns, so listeners drop it.
 */
using Unity.Netcode;
using UnityEngine;

public class PvpLobbyBridge : ServerNodeBridge
{
    public static event System.Action<PvpLobbyBridge> OnBridgeAvailable;

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        OnBridgeAvailable?.Invoke(this);
    }

    public override void OnNetworkDespawn()
    {
        OnBridgeAvailable?.Invoke(null);
        base.OnNetworkDespawn();
    }
}
