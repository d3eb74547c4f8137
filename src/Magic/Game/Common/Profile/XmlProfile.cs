using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

using UnityEngine;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// A player profile: the player, the avatar settings, the control settings and the progress kept in sync with the server.
	/// </summary>
	[ProtoContract]
	[XmlType( "Profile" )]
	public class XmlProfile
	{
		[ProtoMember( 1 )]
		public XmlPlayer Player = new XmlPlayer();

		[ProtoMember( 2 )]
		public XmlDictionary<string> Settings = new XmlDictionary<string>();

		[ProtoMember( 3 )]
		public XmlDictionary<string> Controls = new XmlDictionary<string>();

		[ProtoMember( 4 )]
		public XmlProgress Progress = new XmlProgress();

		[XmlAttribute]
		[ProtoMember( 5 )]
		public bool IsDefaultProfile;

		/// <summary>
		/// The merge policy of each key of the progress entry <paramref name="id"/>; null merges every key by adding.
		/// </summary>
		public virtual Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies( string id )
		{
			// The base profile gives no policies; a subclass overrides this to set them per entry.
			return null;
		}

		/// <summary>
		/// Reads a colour written by <see cref="ColorToString"/> (hex RRGGBBAA).
		/// </summary>
		public static Color ColorFromString( string value )
		{
			// Parse throws on non-hex input. Eight digits are RRGGBBAA, so "FF000080" is red at
			// alpha 128; fewer fill from the right, so "FF" is opaque black.
			uint rgba = uint.Parse( value, NumberStyles.HexNumber );
			return new Color32( (byte)( rgba >> 24 ), (byte)( rgba >> 16 ), (byte)( rgba >> 8 ), (byte)rgba );
		}

		public static string ColorToString( Color value )
		{
			Color32 c = value;
			return c.r.ToString( "X2" ) + c.g.ToString( "X2" ) + c.b.ToString( "X2" ) + c.a.ToString( "X2" );
		}
	}
}
