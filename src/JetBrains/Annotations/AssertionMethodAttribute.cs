using System;

namespace JetBrains.Annotations
{
    /// <summary>
    /// Marks a method that ends the control flow when the condition of its AssertionCondition argument fails
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AssertionMethodAttribute : Attribute
    {
    }
}
