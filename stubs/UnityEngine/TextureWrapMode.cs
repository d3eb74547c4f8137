// Stand-in for the Unity engine: TextureWrapMode (how a texture is sampled outside 0..1; kept, not used here).
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }
}
