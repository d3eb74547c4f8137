/*
 * Property-only variant of the inside-class attribute, inheriting Scope and patterns.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public class ObfuscatorSkipPropertyAttribute : ObfuscatorSkipInsideClassAttribute {}
