/*
 * Holds a player profile record that both the XML and protobuf serializers can read and write. Its
 * Location getter checks the stored id against the current edition's location list and repairs it
 * when reading. When the repair changes the stored id, it clears OnlineSaved.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[ProtoContract]
	[XmlType( "Player" )]
	public class XmlPlayer
	{
		public const int DEFAULT_LOCATION = 1;

		[XmlElement( "Location" )]
		[ProtoMember( 1, IsRequired = true )]
		public int RawLocation = -1;

		[XmlIgnore]
		public int Location
		{
			get
			{
                XmlAppLocation[] locations = State.EnsureRoot<GameArgumentsBase>().Edition.Locations;
				if ( locations.Length > 0 )
				{
					if ( locations.Any( l => l.Id == RawLocation ) )
						return RawLocation;

					// get random...
					System.Random rnd = new System.Random();
					// Rounding a scaled random double gives an index in 0..Length-1, for example
					// round(0.8 * 2) = 2 with three locations, so the first and last entries are
					// drawn half as often as the middle ones.
					int number = (int)Mathf.Round((float)rnd.NextDouble() * ( locations.Length - 1 ) );
					RawLocation = locations[number].Id;
					OnlineSaved = false;
				}
				else
				{
					// With no locations available, the id falls back to DEFAULT_LOCATION, and
					// OnlineSaved is cleared only if that is a change.
					if ( RawLocation != DEFAULT_LOCATION )
						OnlineSaved = false;
					RawLocation = DEFAULT_LOCATION;
				}

				return RawLocation;
			}
			set
			{
				RawLocation = value;
			}
		}

		[XmlAttribute]
		[ProtoMember( 2 )]
		public string Nickname;

		[XmlAttribute]
		[ProtoMember( 3 )]
		public bool OnlineSaved;

		[XmlAttribute]
		[ProtoMember( 4 )]
		public string Password;

		[XmlAttribute]
		[ProtoMember( 5 )]
		public string SocialId;

		[XmlAttribute]
		[ProtoMember( 6 )]
		public string SocialName;

		[XmlAttribute]
		[ProtoMember( 8 )]
		public bool ShowAgb;
	}
}
