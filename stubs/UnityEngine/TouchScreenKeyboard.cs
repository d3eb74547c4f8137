// Stand-in for the Unity engine: the touch screen keyboard of a device. There is none here.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }
}
