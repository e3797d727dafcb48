using UnityEngine;

/// <summary>
/// The local player. While BlockInputs is above zero a window such as the chat has the keyboard,
/// and the player's own input is ignored.
/// </summary>
public class Player : MonoBehaviour
{
    public static int BlockInputs;
}
