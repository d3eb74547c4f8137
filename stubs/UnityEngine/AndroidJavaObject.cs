// Stand-in for the Unity engine: AndroidJavaObject, a Java object of the device's native side. There is no Java VM
// here: a call reaches nothing and answers the default value.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public void Dispose()
        {
        }
    }
}
