/*
 * Server-side node that spawns the networked chat bridge when initialized. It turns each non-blank
 * incoming message into a broadcast labelled with the sender's username.
 */
using Unity.Netcode;
using UnityEngine;

public class ChatNode : ServerNode
{
    public ChatNetworkBridge ChatNetworkBridgePrefab;

    public override void InitializeNode()
    {
        base.InitializeNode();

        var bridgeObj = Instantiate(ChatNetworkBridgePrefab.gameObject);
        var bridge = bridgeObj.GetComponent<ChatNetworkBridge>();
        // The node is assigned before Spawn so the bridge can forward server RPCs as soon as it
        // exists on the network.
        bridge.Initialize(this);
        bridgeObj.GetComponent<NetworkObject>().Spawn();

        Debug.Log("ChatNetworkBridge spawned. Chat system ready.");
    }

    public void ReceiveMessage(ulong senderId, string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return;
        var client = ServerManager.Instance.GetClient(senderId);
        // The username is looked up from the server's client record for the sender id.
        ChatNetworkBridge.Instance.BroadcastMessage(client.UserInformation.Username, message);
    }
}
