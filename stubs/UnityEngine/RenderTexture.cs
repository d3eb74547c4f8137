// Stand-in for the Unity engine: RenderTexture. Nothing is drawn: the texture holds its size.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public void DiscardContents()
        {
        }
    }
}
