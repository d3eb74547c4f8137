// Stand-in for the Unity engine: Font. There are no font files here: a font is only a named asset.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
