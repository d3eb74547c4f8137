/*
 * Records and replays a run's input events and positions per frame, serialized with protobuf.
 * Recording appends to eventList and positionList, and playback keeps one cursor into each.
 * readEvent or readPosition consumes an entry only when its frame equals the requested frame. The
 * move methods reposition the cursors when seeking, removeEventsAndPositions cuts the recording at
 * a frame and leaves a type-255 marker that isRewinded looks for, and optimizeGhostData switches
 * the stream to version 3 storage. Every method relies on entries being in ascending frame order.
 */
namespace Records2
{
	using System;
	using System.Collections.Generic;
	using Core;
	using Geometry;
	using ProtoBuf;

	[ProtoContract]
	[global::System.Reflection.DefaultMemberAttribute("Item")]
	public class KeyEventStream
	{
		[ProtoContract]
		public struct Event
		{
			[ProtoMember(1)]
			public int eFrame;
			[ProtoMember(2)]
			public int eNotUsed;
			[ProtoMember(3)]
			public int eType;
			[ProtoMember(4)]
			public int eValue;
			/// <summary>
			/// Read instead of eValue from version 3 on; zigzag encoding keeps small negative
			/// values short.
			/// </summary>
			[ProtoMember(5, DataFormat = ProtoBuf.DataFormat.ZigZag)]
			public int eValueZigZag;
		}

		[ProtoContract]
		public struct Position
		{
			[ProtoMember(1)]
			public int pFrame;
			[ProtoMember(2)]
			public int pNotUsed;
			[ProtoMember(3)]
			public Vector3D pVector;
		}

		[ProtoMember(1)]
		public int version;
		[ProtoMember(2)]
		protected List<Event> eventList = new List<Event>();
		[ProtoMember(3)]
		protected int notUsed1;
		[ProtoMember(4)]
		protected int notUsed2;
		[ProtoMember(5)]
		protected List<Position> positionList = new List<Position>();
		/// <summary>
		/// Read cursors; a value equal to the list count means the cursor is past the end.
		/// </summary>
		protected int idxEvent;
		protected int idxPosition;
		public KeyEventStream()
		{
			this.version = 2;
		}
		public int eventCount()
		{
			return this.eventList.Count;
		}
		public int positionCount()
		{
			return this.positionList.Count;
		}
		/// <summary>
		/// Example: event frames 10, 20 and 30 with target 25 remove frame 30 and append a type-255
		/// marker with value 1 at frame 20. LastEventType holds the frame of the newest kept event,
		/// or 0 if none remain. Both cursors are left at the end.
		/// </summary>
		public void removeEventsAndPositions(int targetFrame)
		{
			int PrevEventCount = this.eventList.Count;
			int LastEventType = 0;
			for (int i = this.eventList.Count - 1; i >= 0; i--)
			{
				if (this.eventList[i].eFrame < targetFrame)
				{
					LastEventType = this.eventList[i].eFrame;
					break;
				}
				this.eventList.RemoveAt(i);
			}
			for (int i = this.positionList.Count - 1; i >= 0; i--)
			{
				if (this.positionList[i].pFrame >= targetFrame)
				{
					this.positionList.RemoveAt(i);
				}
				else
				{
					break;
				}
			}
			this.idxPosition = this.positionList.Count;
			if (this.eventList.Count < PrevEventCount)
			{
				this.addEvent(LastEventType, 255, 1);
			}
			this.idxEvent = this.eventList.Count;
		}
		/// <summary>
		/// Moves the cursor at least one step, then on to the first entry at or after targetFrame,
		/// or to the last entry if there is none. Example: frames 0, 5 and 10 from index 0 with
		/// target 7 end at index 2.
		/// </summary>
		public void movePositionForward(int targetFrame)
		{
			if (this.positionList.Count == 0)
			{
				return;
			}
			if (this.idxPosition >= this.positionList.Count)
			{
				this.idxPosition = this.positionList.Count - 1;
			}
			while (true)
			{
				bool flag = true;
				this.idxPosition++;
				if (this.idxPosition >= this.positionList.Count)
				{
					this.idxPosition = this.positionList.Count - 1;
					flag = false;
				}
				else
				{
					Position position = this.positionList[this.idxPosition];
					int num = position.pFrame;
					if (num >= targetFrame)
					{
						flag = false;
					}
				}
				if (!flag)
				{
					break;
				}
			}
		}
		public void moveEventForward(int targetFrame)
		{
			if (this.eventCount() == 0)
			{
				return;
			}
			if (this.idxEvent >= this.eventCount())
			{
				this.idxEvent = this.eventCount() - 1;
			}
			while (true)
			{
				bool flag = true;
				this.idxEvent++;
				if (this.idxEvent >= this.eventCount())
				{
					this.idxEvent = this.eventCount() - 1;
					flag = false;
				}
				else if (this.eventList[this.idxEvent].eFrame >= targetFrame)
				{
					flag = false;
				}
				if (!flag)
				{
					break;
				}
			}
		}
		public void addEvent(int eFrame, int eType, int eValue)
		{
			Event item = default(Event);
			item.eFrame = eFrame;
			item.eType = eType;
			item.eValue = eValue;
			this.eventList.Add(item);
		}
		public void addPosition(int pFrame, Vector3D pVector)
		{
			Position item = default(Position);
			item.pFrame = pFrame;
			item.pVector = pVector;
			this.positionList.Add(item);
		}
		/// <summary>
		/// An event for a later frame stays for a later call. One for an earlier frame was skipped:
		/// it is logged and holds the cursor until it is moved. Versions below 3 swap types 0 and 1
		/// when read, and optimizeGhostData stores that swap in version 3 data, so both versions
		/// yield the same types.
		/// </summary>
		public bool readEvent(int eFrame, out int eType, out int eValue)
		{
			eType = 0;
			eValue = 0;
			if (this.idxEvent >= this.eventCount())
			{
				return false;
			}
			Event @event = this.eventList[this.idxEvent];
			if (@event.eFrame > eFrame)
			{
				return false;
			}
			if (@event.eFrame == eFrame)
			{
				if (this.version < 3)
				{
					eValue = @event.eValue;
					switch (@event.eType)
					{
					case 0:
						eType = 1;
						break;
					case 1:
						eType = 0;
						break;
					default:
						eType = @event.eType;
						break;
					}
				}
				else
				{
					eValue = @event.eValueZigZag;
					eType = @event.eType;
				}
				this.idxEvent++;
				return true;
			}
			if (Globals.isTrace())
			{
				Globals.traceError("KeyEventStream::ReadEvent: missed events, frame=" + eFrame + ", event=" + @event.eFrame, null);
			}
			return false;
		}
		public bool readPosition(int pFrame, out Vector3D pVector)
		{
			pVector = Vector3D.Zero;
			if (this.idxPosition >= this.positionList.Count)
			{
				return false;
			}
			Position position = this.positionList[this.idxPosition];
			if (position.pFrame > pFrame)
			{
				return false;
			}
			if (position.pFrame == pFrame)
			{
				pVector = position.pVector;
				this.idxPosition++;
				return true;
			}
			if (Globals.isTrace())
			{
				Globals.traceError("KeyEventStream::ReadState: missed events, frame=" + pFrame + ", event=" + position.pFrame, null);
			}
			return false;
		}
		/// <summary>
		/// Places the cursor on the first entry at or after targetFrame, or at the end when the
		/// last entry is earlier. Example: frames 0, 5 and 10 with the cursor at the end and target
		/// 7 clamp to 2, step to 1 (frame 5), then return to 2.
		/// </summary>
		public void movePositionBackward(int targetFrame)
		{
			if (this.positionList.Count == 0)
			{
				return;
			}
			if (this.idxPosition >= this.positionList.Count)
			{
				this.idxPosition = this.positionList.Count - 1;
				Position position = this.positionList[this.idxPosition];
				if (position.pFrame < targetFrame)
				{
					this.idxPosition++;
					return;
				}
			}
			while (true)
			{
				bool flag = true;
				this.idxPosition--;
				if (this.idxPosition < 0)
				{
					this.idxPosition = 0;
					flag = false;
				}
				else
				{
					Position position = this.positionList[this.idxPosition];
					int num = position.pFrame;
					if (num < targetFrame)
					{
						this.idxPosition++;
						flag = false;
					}
				}
				if (!flag)
				{
					break;
				}
			}
		}
		public void moveEventBackward(int targetFrame)
		{
			if (this.eventCount() == 0)
			{
				return;
			}
			if (this.idxEvent >= this.eventCount())
			{
				this.idxEvent = this.eventCount() - 1;
				if (this.eventList[this.idxEvent].eFrame < targetFrame)
				{
					this.idxEvent++;
					return;
				}
			}
			while (true)
			{
				bool flag = true;
				this.idxEvent--;
				if (this.idxEvent < 0)
				{
					this.idxEvent = 0;
					flag = false;
				}
				else
				{
					Event @event = this.eventList[this.idxEvent];
					if (@event.eFrame < targetFrame)
					{
						this.idxEvent++;
						flag = false;
					}
				}
				if (!flag)
				{
					break;
				}
			}
		}
		public bool isRewinded()
		{
			for (int i = 0; i < this.eventList.Count; i++)
			{
				if (this.eventList[i].eType == 255)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Walking backwards, only the newest event of types 0, 1 and 4 in each frame is kept, and
		/// earlier ones of the same type and frame are removed. Kept events move their value to
		/// eValueZigZag and swap types 0 and 1. Example: frame 40 with type 0 values 1 then -1
		/// becomes one type 1 event with zigzag value -1.
		/// </summary>
		public void optimizeGhostData()
		{
			this.version = 3;
			int num = -1;
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = false;
			bool flag5;
			int num2 = 0;
			for (int i = this.eventList.Count - 1; i >= 0; i--)
			{
				Event @event = this.eventList[i];
				flag5 = false;
				int num3 = @event.eFrame;
				if (num3 == num)
				{
					switch (@event.eType)
					{
					case 0:
						flag5 = flag2;
						break;
					case 1:
						flag5 = flag3;
						break;
					case 4:
						flag5 = flag4;
						break;
					}
				}
				else
				{
					flag3 = false;
					flag2 = false;
					flag4 = false;
				}
				switch (@event.eType)
				{
				case 0:
					flag2 = true;
					break;
				case 1:
					flag3 = true;
					break;
				case 4:
					flag4 = true;
					break;
				}
				if (flag5)
				{
					this.eventList.RemoveAt(i);
					num2++;
				}
				else
				{
					@event.eValueZigZag = @event.eValue;
					@event.eValue = 0;
					switch (@event.eType)
					{
					case 0:
						@event.eType = 1;
						break;
					case 1:
						@event.eType = 0;
						break;
					}
					// Indexing the list returns a copy of the struct, so the edited event is
					// written back by replacing the entry.
					this.eventList.RemoveAt(i);
					this.eventList.Insert(i, @event);
				}
				num = num3;
			}
			if (Globals.isTrace())
			{
				Globals.trace(LogCat.PHYSICS, "doppelte Events entfernt: " + num2, null);
			}
		}
	}
}
