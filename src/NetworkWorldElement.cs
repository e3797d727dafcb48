using UnityEngine;

/// <summary>
/// A level object whose place the server must know: it writes itself into the arena state.
/// </summary>
public class NetworkWorldElement : MonoBehaviour
{
    public void WriteToState(NetworkWorldState state)
    {
        state.Elements.Add(new NetworkWorldState.Element
        {
            Name = name,
            Position = transform.position,
            Rotation = transform.rotation
        });
    }
}
