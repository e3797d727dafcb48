/*
 * Relays chat over the network. A client's text goes to the server by ServerRpc, the server passes
 * it to the ChatNode, and the node's broadcast returns to every client by ClientRpc, which raises
 * the static OnChatMessageReceived event. Instance is whichever bridge woke last. chatNode is set
 * only where ChatNode.Initialize runs.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class ChatNetworkBridge : NetworkBehaviour
{
    public static ChatNetworkBridge Instance;
    public ChatNode chatNode;

    public static event Action<string, string> OnChatMessageReceived;

    private void Awake()
    {
        Instance = this;
    }

    public void Initialize(ChatNode node)
    {
        chatNode = node;
    }

    public void SendChatMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return;

        SendChatMessageServerRpc(message);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SendChatMessageServerRpc(string message, ServerRpcParams rpcParams = default)
    {
        var senderId = rpcParams.Receive.SenderClientId;
        if (chatNode == null)
        {
            Debug.LogError("ChatNode missing.");
            return;
        }

        chatNode.ReceiveMessage(senderId, message);
    }

    public void BroadcastMessage(string username, string message)
    {
        BroadcastMessageClientRpc(username, message);
    }

    [ClientRpc]
    private void BroadcastMessageClientRpc(string username, string message)
    {
        Debug.Log("[CHAT] " + message);

        OnChatMessageReceived?.Invoke(username, message);
    }
}
