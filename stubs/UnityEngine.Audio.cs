// Stand-in of the Unity engine's AudioSource, for building and running the project outside Unity: it holds its pitch
// and whether it plays; no sound is made.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
