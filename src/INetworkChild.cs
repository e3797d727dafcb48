using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Interface for any networked child object that can be synchronized
/// over the network.
/// 
/// Implementing classes should handle serialization, deserialization,
/// and provide network-relevant properties like sync rate and transform.
/// </summary>
public interface INetworkChild
{
    /// <summary>
    /// Determines how frequently this object should sync to the network.
    /// </summary>
    NetworkSyncRate SyncRate { get; }

    /// <summary>
    /// Network ID of this object.
    /// </summary>
    string NetworkId { get; }

    /// <summary>
    /// Returns the transform associated with this object for position/rotation sync.
    /// </summary>
    Transform ObjectTransform { get; }

    /// <summary>
    /// Data container for the gameobject's state.
    /// </summary>
    GameobjectData Data { get; }

    /// <summary>
    /// Indicates whether this object requires continuous transform sync.
    /// </summary>
    bool RequiresTransformSync { get; }

    /// <summary>
    /// Returns whether the object is still alive / active in the scene.
    /// </summary>
    bool IsAlive { get; }

    /// <summary>
    /// Returns whether the object is currently valid for network sync.
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Serializes the object's data into a byte[] for network transmission.
    /// </summary>
    byte[] Serialize();

    /// <summary>
    /// Deserializes a byte[] received from network sync and applies it to the object.
    /// </summary>
    void Deserialize(byte[] data); 
}
