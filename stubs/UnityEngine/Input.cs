// Stand-in for the Unity engine: Input. There is no device: keys, mouse, touches and acceleration are
// state that the player and the tests set between frames; "Down" and "Up" hold for the frame after a change.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysLastFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> s_AxesLastFrame = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static Vector3 acceleration { get; set; }

        public static Touch[] touches { get; set; }

        public static string inputString { get; set; }

        public static DeviceOrientation deviceOrientation { get; set; }

        /// <summary>
        /// Fixed at 0 in this stub, where Unity counts the accelerometer events of the last frame.
        /// </summary>
        public static int accelerationEventCount { get { return 0; } }

        static Input()
        {
            Reset();
        }

        internal static void Reset()
        {
            s_Keys.Clear();
            s_KeysLastFrame.Clear();
            s_Axes.Clear();
            s_AxesLastFrame.Clear();
            mousePosition = Vector3.zero;
            acceleration = new Vector3(0f, 0f, -1f);
            touches = new Touch[0];
            inputString = string.Empty;
            deviceOrientation = DeviceOrientation.LandscapeLeft;
        }

        /// <summary>Presses or releases a key or mouse button (KeyCode.Mouse0...), as the player's device would.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) s_Keys.Add(key);
            else s_Keys.Remove(key);
        }

        /// <summary>Sets a virtual axis, such as "Mouse ScrollWheel" or "Horizontal".</summary>
        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        internal static void EndFrame()
        {
            s_KeysLastFrame.Clear();
            s_KeysLastFrame.UnionWith(s_Keys);
            s_AxesLastFrame.Clear();
            foreach (KeyValuePair<string, float> axis in s_Axes) s_AxesLastFrame[axis.Key] = axis.Value;
            inputString = string.Empty;
        }

        /// <summary>The mouse position in GUI coordinates (origin top left).</summary>
        internal static Vector2 GuiMousePosition()
        {
            return new Vector2(mousePosition.x, Screen.height - mousePosition.y);
        }

        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key) && !s_KeysLastFrame.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_Keys.Contains(key) && s_KeysLastFrame.Contains(key); }

        /// <summary>Keys by name, as Unity names them ("escape", "left shift", "a"...).</summary>
        public static bool GetKey(string name) { return GetKey(KeyByName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyByName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyByName(name)); }

        private static KeyCode KeyByName(string name)
        {
            KeyCode key;
            // A name Unity does not know gives KeyCode.None in this stub, and so false from every
            // key query, while Unity throws an ArgumentException instead.
            return System.Enum.TryParse(name.Replace(" ", string.Empty), true, out key) ? key : KeyCode.None;
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool anyKey { get { return s_Keys.Count > 0; } }
        public static bool anyKeyDown { get { return s_Keys.Any(k => !s_KeysLastFrame.Contains(k)); } }

        public static float GetAxis(string axisName)
        {
            float value;
            // An axis never set reads 0 here, and GetButton on it is false, while Unity throws for
            // an axis or button not defined in its input settings.
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>A virtual button is held while its axis is not zero.</summary>
        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }
        public static bool GetButtonDown(string buttonName) { return GetButton(buttonName) && !WasHeld(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !GetButton(buttonName) && WasHeld(buttonName); }

        private static bool WasHeld(string buttonName)
        {
            float value;
            return s_AxesLastFrame.TryGetValue(buttonName, out value) && value != 0f;
        }

        public static string[] GetJoystickNames() { return new string[0]; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Plus = 43,
        Minus = 45,
        A = 97,
        D = 100,
        Q = 113,
        R = 114,
        S = 115,
        W = 119,
        X = 120,
        Y = 121,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
