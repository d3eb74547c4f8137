// Stand-in for the Unity engine: AndroidJNI, the Java native interface of the device. Off the device, as in Unity,
// attaching succeeds and no Java class is found.
using System;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static IntPtr FindClass(string name)
        {
            return IntPtr.Zero;
        }

        public static void ExceptionClear()
        {
        }
    }
}
