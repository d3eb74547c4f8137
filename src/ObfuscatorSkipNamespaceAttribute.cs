/*
 * Declares a class-only attribute carrying one public Recursively flag.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipNamespaceAttribute : ObfuscatorAttribute
{
    public bool Recursively;
}
