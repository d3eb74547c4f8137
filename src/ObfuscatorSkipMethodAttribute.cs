/*
 * Method-only variant of the inside-class attribute, inheriting Scope and patterns.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class ObfuscatorSkipMethodAttribute : ObfuscatorSkipInsideClassAttribute {}
