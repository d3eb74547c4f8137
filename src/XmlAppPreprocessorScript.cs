using System;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A script that the build runs before it packs the files.
/// </summary>
[ProtoContract]
[XmlType("Script")]
public class XmlAppPreprocessorScript
{
    /// <summary>
    /// A script is known only by its name.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute] public String Name;
}
