// Stand-in for the Unity engine: AudioSource and AudioClip. There is no audio device: a source keeps its
// settings and whether it was told to play.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioSource()
        {
            volume = 1f;
            minDistance = 1f;
            maxDistance = 500f;
        }

        public AudioClip clip { get; set; }

        public float volume { get; set; }

        public bool loop { get; set; }

        public float time { get; set; }

        public AudioRolloffMode rolloffMode { get; set; }

        public float minDistance { get; set; }

        public float maxDistance { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Pause()
        {
            isPlaying = false;
        }
    }
}
