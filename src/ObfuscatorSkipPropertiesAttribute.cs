using System;

/// <summary>
/// AllowMultiple lets one class carry this attribute several times.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipPropertiesAttribute : ObfuscatorSkipPropertyAttribute {}
