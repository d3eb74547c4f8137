/*
 * Serializable preprocessing section holding arrays of file mappings and of scripts, the latter as
 * "Scripts"/"Script" XML elements.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using Object = UnityEngine.Object;

[ProtoContract]
[XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
    [ProtoMember(1)]
    [XmlArray] public XmlAppFileMapping[] FileMappings;
    [XmlArray("Scripts")] [XmlArrayItem("Script")] [ProtoMember(2)] public XmlAppPreprocessorScript[] Scripts;
}
