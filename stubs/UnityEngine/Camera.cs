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

        public bool orthographic { get; set; }

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }

        /// <summary>Where a world point falls on the view: (0,0) bottom left, (1,1) top right, z its distance in front.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + local.x / (halfHeight * aspect) * 0.5f, 0.5f + local.y / halfHeight * 0.5f, local.z);
        }

        public void ResetAspect()
        {
            m_Aspect = -1f;
        }
    }
}
