// Stand-in for the Unity engine: AudioListener. There is no audio device; the volume is kept.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; }
    }
}
