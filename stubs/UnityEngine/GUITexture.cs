// Stand-in for the Unity engine: GUITexture, a texture drawn in screen space at its transform's
// viewport position, offset by pixelInset. Nothing is drawn; it keeps its colour, inset and texture.
namespace UnityEngine
{
    public class GUITexture : GUIElement
    {
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public Rect pixelInset;

        public Texture texture;
    }
}
