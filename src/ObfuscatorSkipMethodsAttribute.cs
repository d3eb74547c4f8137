/*
 * Class-level form of the method attribute, allowed several times per class.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipMethodsAttribute : ObfuscatorSkipMethodAttribute {}
