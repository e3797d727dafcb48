using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The server's record of its clients. Once the server has started it initializes the
/// ServerNodes beneath it.
/// </summary>
public class ServerManager : MonoBehaviour
{
    public static ServerManager Instance;

    private readonly Dictionary<ulong, ServerClient> clients = new Dictionary<ulong, ServerClient>();

    private void Awake()
    {
        Instance = this;
        NetworkManager.Singleton.OnServerStarted += InitializeNodes;
        NetworkManager.Singleton.OnClientConnectedCallback += AddClient;
    }

    private void OnDestroy()
    {
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.OnServerStarted -= InitializeNodes;
        NetworkManager.Singleton.OnClientConnectedCallback -= AddClient;
    }

    private void InitializeNodes()
    {
        foreach (var node in GetComponentsInChildren<ServerNode>())
        {
            node.InitializeNode();
        }
    }

    private void AddClient(ulong clientId)
    {
        // A client is named after its id until its own user information replaces this.
        clients[clientId] = new ServerClient
        {
            UserInformation = new ServerUserInformation { Username = "Player " + clientId }
        };
    }

    public ServerClient GetClient(ulong clientId)
    {
        return clients[clientId];
    }
}
