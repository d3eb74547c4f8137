/*
 * Protobuf header of a race record; key and owner start empty and revision at 1.
 */
using ProtoBuf;
namespace Records
{
	[ProtoBuf.ProtoContract]
	public class RaceHeader
	{
		[ProtoBuf.ProtoMember(1)]
		public string Key = string.Empty;

		[ProtoBuf.ProtoMember(2)]
		public string Owner = string.Empty;

		[ProtoBuf.ProtoMember(3)]
		public int Revision = 1;
	}
}
