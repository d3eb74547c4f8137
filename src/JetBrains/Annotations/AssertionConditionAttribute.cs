/*
 * Attribute whose constructor accepts a D.DI flag and does not store it.
 */
using System;
using JetBrains.Annotations;

namespace JetBrains.Annotations
{
    public sealed class AssertionConditionAttribute : Attribute
    {
        public AssertionConditionAttribute(D.DI flag)
        {
        }
    }
}
