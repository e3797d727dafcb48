using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A client's snapshot of its generated arena, sent to the server when the client is ready.
/// </summary>
[System.Serializable]
public class NetworkWorldState
{
    public bool IsReady;
    public List<Element> Elements = new List<Element>();

    [System.Serializable]
    public struct Element
    {
        public string Name;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
