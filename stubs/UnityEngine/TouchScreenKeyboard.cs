// Stand-in for the Unity engine: the touch screen keyboard of a device. As on a phone, it shows while a text
// field holds the focus on a handheld platform (Android, iPhone); the typed text comes from Input.inputString.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static bool visible
        {
            get { return GUI.TextFieldFocused && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer); }
        }
    }
}
