// Stand-in of the Unity engine's audio, for building and running the project outside Unity: a source holds its clip
// and whether it plays; nothing is heard.
namespace UnityEngine
{
    public partial class AudioClip : Object { }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
