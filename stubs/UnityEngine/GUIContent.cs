// Stand-in for the Unity engine: GUIContent, the text and tooltip a GUI control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text) : this(text, string.Empty)
        {
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public string text { get; set; }

        public string tooltip { get; set; }
    }
}
