using System;

/// <summary>
/// Marks a type that may stand in the XML where one of its base types is declared (written with xsi:type).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class XmlDynamicTypeAttribute : Attribute
{
}
