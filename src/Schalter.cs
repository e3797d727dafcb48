using UnityEngine;

/// <summary>
/// An on/off switch.
/// </summary>
public class Schalter : MonoBehaviour
{
    public bool State;

    public void Activate()
    {
        State = true;
    }

    public void Deactivate()
    {
        State = false;
    }
}
