// Stand-in for the Unity engine: the Tooltip attribute (the inspector hint of a field; nothing reads it here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
