// Stand-in for the Unity engine: the SerializeField attribute (marks a private field that a scene stores).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeFieldAttribute : Attribute
    {
    }
}
