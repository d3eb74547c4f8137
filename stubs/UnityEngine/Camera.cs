// Stand-in for the Unity engine: Camera. Nothing is rendered; the camera keeps the values the game sets.
// Camera.main is the first enabled camera tagged "MainCamera", as in Unity.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public static Camera main
        {
            get { return FrameLoop.Live().OfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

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
