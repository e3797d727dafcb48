// Stand-in of the Unity engine's audio, for building and running the project outside Unity: sources hold their state;
// nothing is heard.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
