/*
 * Field-only variant of the inside-class attribute, inheriting Scope and patterns.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ObfuscatorSkipFieldAttribute : ObfuscatorSkipInsideClassAttribute {}
