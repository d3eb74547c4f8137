// Stand-in for the Unity engine: the immediate-mode GUI. The renderer is not rebuilt: drawing does nothing;
// a button answers the mouse state that the player and the tests set (a release inside it clicks it).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8
    }

    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }

        public Vector2 mousePosition { get; set; }
    }

    public enum ScaleMode
    {
        StretchToFill,
        ScaleAndCrop,
        ScaleToFit
    }

    public static class GUI
    {
        private static GUISkin s_Skin;

        static GUI()
        {
            color = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            tooltip = string.Empty;
        }

        public static GUISkin skin
        {
            get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { s_Skin = value; }
        }

        public static Color color { get; set; }

        public static bool enabled { get; set; }

        public static Matrix4x4 matrix { get; set; }

        public static string tooltip { get; set; }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return Clicked(position);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Clicked(position);
        }

        /// <summary>A release of the left mouse button this frame, inside the rectangle (GUI coordinates, under GUI.matrix).</summary>
        private static bool Clicked(Rect position)
        {
            if (!enabled || !Input.GetMouseButtonUp(0)) return false;
            return position.Contains((Vector2)matrix.inverse.MultiplyPoint3x4(Input.GuiMousePosition()));
        }
    }
}
