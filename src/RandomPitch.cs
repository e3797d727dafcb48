using UnityEngine;

/// <summary>
/// Plays its AudioSource at a random pitch between MinPitch and MaxPitch, so repeated sounds vary.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RandomPitch : MonoBehaviour
{
    public float MinPitch = 0.9f;
    public float MaxPitch = 1.1f;

    public void Play()
    {
        var source = GetComponent<AudioSource>();
        source.pitch = Random.Range(MinPitch, MaxPitch);
        source.Play();
    }
}
