using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// What the device keeps of a player apart from the profile, found by the player's nickname.
	/// </summary>
	[ProtoContract]
	[XmlType( "OfflineProfile" )]
	public class XmlOfflineProfile
	{
		/// <summary>
		/// Protobuf field numbers must stay as they are, or stored entries no longer read back.
		/// </summary>
		[XmlAttribute]
		[ProtoMember( 1 )]
		public string Nickname;

		[XmlAttribute]
		[ProtoMember( 2 )]
		public bool IsDefaultProfile;

		[XmlAttribute]
		[ProtoMember( 3 )]
		public string Token;
	}
}
