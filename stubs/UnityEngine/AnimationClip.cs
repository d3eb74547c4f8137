// Stand-in for the Unity engine: AnimationClip. There is no clip data; only its frame rate is kept.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float frameRate { get; set; } = 30f;
    }
}
