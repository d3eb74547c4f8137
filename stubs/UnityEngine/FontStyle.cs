// Stand-in for the Unity engine: FontStyle, the style a GUIStyle draws its text in.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
