using System;

/// <summary>
/// This can be used on classes only, and at most once per class.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipTypeNameAttribute : ObfuscatorAttribute {}
