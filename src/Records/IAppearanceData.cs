using ProtoBuf;

namespace Records
{
	/// <summary>
	/// How a racer looks, as a run keeps it (RaceData.ResultDetails). A contract base class, so that the serializer
	/// adds each kind of appearance (AvatarAppearance) as its subtype (MagicSerializer.InitializeContractTypes).
	/// </summary>
	[ProtoContract]
	public abstract class IAppearanceData
	{
	}
}
