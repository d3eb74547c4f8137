// Stand-in for the Unity engine: the HideInInspector attribute (hides a field in the Unity editor only).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
