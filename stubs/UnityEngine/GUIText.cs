// Stand-in for the Unity engine: GUIText, a text drawn in screen space with its font's material.
// Nothing is drawn; the material keeps the colour the game sets (white at first).
namespace UnityEngine
{
    public class GUIText : GUIElement
    {
        private Material m_Material;

        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material { color = Color.white };
                return m_Material;
            }
            set { m_Material = value; }
        }

        public string text { get; set; }
        public int fontSize { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }
}
