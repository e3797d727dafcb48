// Stand-in of Unity Netcode for GameObjects, for building and running the project outside Unity. The process is host,
// server and client at once: [ServerRpc] and [ClientRpc] methods run where they are called, a ServerRpc's sender is the
// local client (id 0, the host's), and Spawn/Despawn call OnNetworkSpawn/OnNetworkDespawn at once.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;

        private void Awake()
        {
            Singleton = this;
        }

        /// <summary>Starts the server; the local client (this process) connects to it at once.</summary>
        public bool StartServer()
        {
            IsServer = true;
            OnServerStarted?.Invoke();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public void Spawn(bool destroyWithScene = false)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
                throw new InvalidOperationException("Only the server can spawn NetworkObjects.");
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnNetworkDespawn();
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }
}
