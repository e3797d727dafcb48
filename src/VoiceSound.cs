using UnityEngine;

/// <summary>
/// A voice line, such as the kill-streak announcer's, played on the AudioSource beside it.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class VoiceSound : MonoBehaviour
{
    public void PlayVoice()
    {
        GetComponent<AudioSource>().Play();
    }
}
