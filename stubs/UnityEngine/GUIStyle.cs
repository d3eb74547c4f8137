// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUISkin, GUIContent and the font settings they hold.
// Only the values are kept: there is no renderer to measure text, so a size is the style's padding around
// a fixed-size character cell.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            name = string.Empty;
        }

        public GUIStyle(GUIStyle other) : this()
        {
            if (other == null) return;
            name = other.name;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
            active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
            alignment = other.alignment;
        }

        public string name { get; set; }

        public GUIStyleState normal { get; set; }

        public GUIStyleState hover { get; set; }

        public GUIStyleState active { get; set; }

        public TextAnchor alignment { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        private readonly System.Collections.Generic.Dictionary<string, GUIStyle> m_Styles = new System.Collections.Generic.Dictionary<string, GUIStyle>();

        /// <summary>The skin's style of that name (case does not matter), made on first use.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            string key = styleName.ToLowerInvariant();
            GUIStyle style;
            if (!m_Styles.TryGetValue(key, out style))
            {
                style = new GUIStyle { name = styleName };
                m_Styles[key] = style;
            }
            return style;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}
