// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUISkin and the font settings they hold.
// Only the values are kept: there is no renderer to measure text, so a size is the style's padding around
// fixed-size character cells.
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
            border = new RectOffset();
            padding = new RectOffset();
            overflow = new RectOffset();
        }

        public GUIStyle(GUIStyle other) : this()
        {
            if (other == null) return;
            name = other.name;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
            active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
            alignment = other.alignment;
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            overflow = new RectOffset(other.overflow.left, other.overflow.right, other.overflow.top, other.overflow.bottom);
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
        }

        public string name { get; set; }

        public GUIStyleState normal { get; set; }

        public GUIStyleState hover { get; set; }

        public GUIStyleState active { get; set; }

        public TextAnchor alignment { get; set; }

        public RectOffset border { get; set; }

        public RectOffset padding { get; set; }

        public RectOffset overflow { get; set; }

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public bool wordWrap { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        /// <summary>The size of one character cell: the font size (12 when unset) high, half as wide.</summary>
        private Vector2 CellSize()
        {
            float size = fontSize > 0 ? fontSize : 12f;
            return new Vector2(size * 0.5f, size);
        }

        /// <summary>The content on one line, inside the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            Vector2 cell = CellSize();
            int length = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(length * cell.x + padding.horizontal, cell.y + padding.vertical);
        }

        /// <summary>The height of the content in the given width: wrapped into lines when wordWrap is set.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            Vector2 cell = CellSize();
            int length = content == null || content.text == null ? 0 : content.text.Length;
            // Unlike Unity, which wraps at word breaks using the font's glyph widths, this stub
            // breaks after a fixed count of cells per line. For example, with fontSize 12, no
            // padding and width 100, cells are 6 wide, so 16 fit per line and 40 characters take 3
            // lines, 36 high.
            int perLine = System.Math.Max(1, (int)((width - padding.horizontal) / cell.x));
            int lines = wordWrap ? System.Math.Max(1, (length + perLine - 1) / perLine) : 1;
            return lines * cell.y + padding.vertical;
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle { name = "horizontalscrollbarthumb" };

        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };

        private readonly System.Collections.Generic.Dictionary<string, GUIStyle> m_Styles = new System.Collections.Generic.Dictionary<string, GUIStyle>();

        /// <summary>The skin's style of that name (case does not matter), made on first use.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            string key = styleName.ToLowerInvariant();
            GUIStyle style;
            if (!m_Styles.TryGetValue(key, out style))
            {
                // An unknown name makes and keeps a new empty style in this stub, unlike Unity,
                // whose FindStyle returns null for a style the skin lacks.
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
