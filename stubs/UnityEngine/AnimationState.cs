// Stand-in for the Unity engine: AnimationState, the values of one animation of an Animation.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal bool m_Playing;

        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get; set; }
        public AnimationClip clip { get; } = new AnimationClip();
    }
}
