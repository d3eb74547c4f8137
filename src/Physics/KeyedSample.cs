/*
 * Holds an integer key and a double value, serialized as protobuf fields 1 and 2.
 */
using ProtoBuf;

namespace Physics
{
	[ProtoContract]
	public class KeyedSample
	{
		[ProtoMember(1)]
		public int Key;
		[ProtoMember(2)]
		public double Value;
		public KeyedSample(int key, double value)
		{
			Key = key;
			Value = value;
		}
	}
}
