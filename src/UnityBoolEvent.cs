/*
 * Non-generic subclass so a bool-argument UnityEvent can be serialized and wired in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class UnityBoolEvent : UnityEvent<bool>
{
}
