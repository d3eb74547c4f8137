// Stand-in for the Unity engine: the ExecuteInEditMode attribute (there is no editor here; nothing reads it).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditModeAttribute : Attribute
    {
    }
}
