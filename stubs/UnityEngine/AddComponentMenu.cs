// Stand-in for the Unity engine: the AddComponentMenu attribute (an editor menu entry; nothing reads it here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenuAttribute : Attribute
    {
        public AddComponentMenuAttribute(string menuName)
        {
        }
    }
}
