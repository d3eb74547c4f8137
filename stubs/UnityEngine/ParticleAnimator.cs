// Stand-in for the Unity engine: the legacy ParticleAnimator. Nothing is simulated or drawn: it keeps the colours
// its particles fade through (handed out as a copy, as Unity does).
namespace UnityEngine
{
    public class ParticleAnimator : Component
    {
        private Color[] m_ColorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };

        public Color[] colorAnimation
        {
            get { return (Color[])m_ColorAnimation.Clone(); }
            set { m_ColorAnimation = (Color[])value.Clone(); }
        }
    }
}
