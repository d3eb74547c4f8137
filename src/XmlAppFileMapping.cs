using System.Xml.Serialization;
using Bitwise;
using ProtoBuf;

/// <summary>
/// App file mapping.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute("FileMapping")]
[ProtoContract]
public class XmlAppFileMapping
{

// Enums
#region

public enum FileMappingType
{
    /// <summary>
    /// Protobuf stores enums by numeric value, so inserting or reordering members changes stored
    /// mappings.
    /// </summary>
    COPY_AND_CLEAN,
    OVERWRITE_EXISTING,
    PATCH,
    RAWFILE_COPY_AND_CLEAN
}

#endregion

/// <summary>
/// The source directory
/// </summary>
[XmlAttribute]
[ProtoMember(3)]
public string Source;

/// <summary>
/// The destination directory
/// </summary>
[XmlAttribute]
[ProtoMember(5)]
public string Target;

/// <summary>
/// ProtoMember tags are the wire identity and differ from field order. Keep them when moving or
/// renaming fields.
/// </summary>
[XmlAttribute]
[ProtoMember(6)]
public FileMappingType Type;

[XmlAttribute]
[ProtoMember(2)]
public string Reference;

/// <summary>
/// In XML each target is written as a Platform element inside the array.
/// </summary>
[XmlArray]
[XmlArrayItem("Platform")]
[ProtoMember(1)]
public MagicBuildTarget[] Platforms;

[XmlAttribute]
[ProtoMember(4)]
public FileStage Stage;
}
