// Stand-in for the Unity engine: Camera. Nothing is rendered; the camera keeps the values the game sets.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }

        public void ResetAspect()
        {
            m_Aspect = -1f;
        }
    }
}
