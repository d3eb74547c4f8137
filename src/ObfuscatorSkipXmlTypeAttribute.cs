/*
 * Class-only attribute carrying just the base Comment, RegEx and Wild fields.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipXmlTypeAttribute : ObfuscatorAttribute {}
