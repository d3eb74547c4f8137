// Stand-in for the Unity engine: the immediate-mode GUI. The renderer is not rebuilt: drawing does nothing;
// the controls answer the mouse and keys that the player and the tests set: a release inside a button clicks
// it, a held button drags a slider, a press focuses a text field that then takes the typed text; a scroll
// view moves what is inside it by its scroll position.
using System.Collections.Generic;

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
        private static string s_NextControlName = string.Empty;
        private static string s_FocusedControl = string.Empty;

        // the frame in which a press focused a text field
        private static int s_FocusFrame = -1;

        // the text field that holds the focus (a device shows its touch screen keyboard for it)
        private static string s_KeyboardField = string.Empty;

        internal static bool TextFieldFocused { get { return s_KeyboardField.Length > 0; } }

        // a new run starts with no control holding the focus
        internal static void Reset()
        {
            s_NextControlName = s_FocusedControl = s_KeyboardField = string.Empty;
            s_FocusFrame = -1;
        }
        private static readonly Stack<KeyValuePair<Rect, Vector2>> s_ScrollViews = new Stack<KeyValuePair<Rect, Vector2>>();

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

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return Clicked(position);
        }

        /// <summary>True while the left mouse button is held inside the rectangle.</summary>
        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
        {
            return enabled && Input.GetMouseButton(0) && MouseInside(position);
        }

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            return Clicked(position) ? !value : value;
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
        }

        /// <summary>While the left mouse button is held inside the track, the value follows the mouse along it.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            // The value moves only while the mouse stays inside the track, whereas Unity keeps
            // dragging a grabbed thumb anywhere.
            if (!enabled || !Input.GetMouseButton(0) || !MouseInside(position)) return value;
            float thumbWidth = thumb != null ? thumb.fixedWidth : 0f;
            bool clipped;
            float t = Mathf.Clamp01((MousePosition(out clipped).x - position.x - thumbWidth * 0.5f) / Mathf.Max(1f, position.width - thumbWidth));
            return leftValue + t * (rightValue - leftValue);
        }

        /// <summary>A press inside the field focuses it (a press elsewhere takes the focus away); the focused field takes
        /// Input.inputString ('\b' deletes) up to maxLength characters (a negative maxLength: no limit, as in Unity).
        /// A device's touch screen keyboard types into its field while it shows, whatever GUI.enabled says; its return closes it.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            string name = s_NextControlName;
            s_NextControlName = string.Empty;
            if (enabled && Input.GetMouseButtonDown(0) && (MouseInside(position) || s_FocusFrame != Time.frameCount))
            {
                // a field drawn after the one that took this press's focus leaves it there
                s_FocusedControl = MouseInside(position) ? name : string.Empty;
                s_FocusFrame = MouseInside(position) ? Time.frameCount : -1;
            }
            s_KeyboardField = name.Length > 0 && name == s_FocusedControl ? name : (s_KeyboardField == name ? string.Empty : s_KeyboardField);
            bool keyboard = name == s_KeyboardField && TouchScreenKeyboard.visible;
            if (!(enabled || keyboard) || name.Length == 0 || name != s_FocusedControl) return text;
            System.Text.StringBuilder result = new System.Text.StringBuilder(text ?? string.Empty);
            foreach (char c in Input.inputString)
            {
                if (keyboard && (c == '\n' || c == '\r'))
                {
                    s_FocusedControl = s_KeyboardField = string.Empty;
                }
                else if (c == '\b')
                {
                    if (result.Length > 0) result.Length--;
                }
                else if (c != '\n' && c != '\r' && (maxLength < 0 || result.Length < maxLength))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        public static void SetNextControlName(string name)
        {
            s_NextControlName = name ?? string.Empty;
        }

        public static void FocusControl(string name)
        {
            s_FocusedControl = name ?? string.Empty;
        }

        /// <summary>Controls drawn until EndScrollView sit in viewRect, shown inside position moved by the scroll position.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            s_ScrollViews.Push(new KeyValuePair<Rect, Vector2>(position, new Vector2(position.x - scrollPosition.x - viewRect.x, position.y - scrollPosition.y - viewRect.y)));
            // The scroll position is returned unchanged, since no scrollbar or wheel scrolls here
            // as they do in Unity.
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            if (s_ScrollViews.Count > 0) s_ScrollViews.Pop();
        }

        /// <summary>A release of the left mouse button this frame, inside the rectangle.</summary>
        private static bool Clicked(Rect position)
        {
            // Any release inside counts as a click, even if the press began elsewhere; Unity
            // clicks only when the press also started on the control.
            return enabled && Input.GetMouseButtonUp(0) && MouseInside(position);
        }

        private static bool MouseInside(Rect position)
        {
            bool clipped;
            Vector2 mouse = MousePosition(out clipped);
            return !clipped && position.Contains(mouse);
        }

        /// <summary>The mouse in the coordinates of the controls drawn now (under GUI.matrix, inside the scroll views).</summary>
        private static Vector2 MousePosition(out bool clipped)
        {
            Vector2 mouse = (Vector2)matrix.inverse.MultiplyPoint3x4(Input.GuiMousePosition());
            clipped = false;
            KeyValuePair<Rect, Vector2>[] views = s_ScrollViews.ToArray();
            for (int i = views.Length - 1; i >= 0; i--)
            {
                clipped |= !views[i].Key.Contains(mouse);
                mouse -= views[i].Value;
            }
            return mouse;
        }
    }
}
