using UnityEngine;

/// <summary>
/// A module of the server. The ServerManager above it initializes it once the server has started.
/// </summary>
public class ServerNode : MonoBehaviour
{
    public virtual void InitializeNode()
    {
    }
}
