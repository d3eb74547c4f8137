using ProtoBuf;

namespace Records
{
	/// <summary>
	/// What a race record keeps of how its skier looked; the avatar appearance is the one kind there is.
	/// </summary>
	[ProtoContract]
	[ProtoInclude( 1, typeof( Appearances.AvatarAppearance ) )]
	public interface IAppearanceData
	{
	}
}
