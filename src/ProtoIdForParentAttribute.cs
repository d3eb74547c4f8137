using System;

/// <summary>
/// The field number under which a [ProtoContract] type is added as a subtype of its [ProtoContract] base when the
/// base has several (see MagicSerializer.InitializeContractTypes): protobuf-net's ProtoContract has no room for it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ProtoIdForParentAttribute : Attribute
{
	/// <summary>
	/// Must differ from every other field number used on the same base.
	/// </summary>
	public int IdForParent;
}
