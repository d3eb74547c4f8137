/*
 * Protobuf contract for one recorded run: checkpoint times, the recorded key event stream, lane
 * and result figures such as crashes, distance, final time, top speed and longest jump. The
 * ProtoMember numbers fix the wire layout, so they must stay stable for stored runs to read back.
 */
using System.Collections.Generic;
using ProtoBuf;
using Records2;

namespace Appearances
{
	[ProtoBuf.ProtoContract]
	public class SingleRoundData
	{
		[ProtoBuf.ProtoMember(2)]
		public int crashCounter;

		[ProtoBuf.ProtoMember(3)]
		public int distance;

		[ProtoBuf.ProtoMember(4)]
		public int finalTime;

		[ProtoBuf.ProtoMember(6)]
		public int laneIdx;

		[ProtoBuf.ProtoMember(7)]
		public int maxFrameForReplay;

		[ProtoBuf.ProtoMember(8)]
		public int maxJumpDistance;

		[ProtoBuf.ProtoMember(9)]
		public int maxSpeed;

		[ProtoBuf.ProtoMember(1)]
		public List<int> checkPointList = new List<int>();

		[ProtoBuf.ProtoMember(5)]
		public KeyEventStream raceData = new KeyEventStream();

		/// <summary>
		/// A null raceData is reported as zero positions and zero events.
		/// </summary>
		public override string ToString()
		{
			int positionCount = 0;
			int eventCount = 0;
			if (this.raceData != null)
			{
				positionCount = this.raceData.positionCount();
				eventCount = this.raceData.eventCount();
			}
			string text = "RaceGameDataSingleRound:";
			text = text + " PositionCount=" + positionCount;
			text = text + " EventCount=" + eventCount;
			text = text + " LaneIdx=" + this.laneIdx;
			text = text + " CheckPointTimes.Count=" + this.checkPointList.Count;
			text = text + " Distance=" + this.distance;
			text = text + " FinalTime=" + this.finalTime;
			text = text + " TopSpeed=" + this.maxSpeed;
			return text + " MaxJumpDistance=" + this.maxJumpDistance;
		}
	}
}
