/*
 * Envelope for a submitted race record: credit, data type, header, result details and timing,
 * serialized with protobuf-net and carried as base64. Serialize stamps Version 2 before writing,
 * and ParseData rejects anything whose Version is below 1, so records written by Serialize pass
 * that check while a record with no version field, left at 0, does not.
 */
using System;
using System.IO;
using ProtoBuf;
using Core;

namespace Records
{
	[ProtoBuf.ProtoContract]
	public class RaceData
	{
		/// <summary>
		/// Stored in DataType2 as its int value, so DATATYPE_NONE is -1 and DATATYPE_TRAINING is 0.
		/// </summary>
		public enum DataType
		{
			DATATYPE_NONE = -1,
			DATATYPE_TRAINING,
			DATATYPE_QUALIFYING,
			DATATYPE_TOURNAMENT,
			DATATYPE_TOURNAMENT_CLOSED,
			DATATYPE_BROADCAST,
			DATATYPE_CASH,
			DATATYPE_DUEL,
			DATATYPE_QUANTITY
		}

		[global::ProtoBuf.ProtoMember(1)]
		public int credit;

		[global::ProtoBuf.ProtoMember(3)]
		public int OperatingSystem;

		[global::ProtoBuf.ProtoMember(9)]
		public int OverallTime;

		[global::ProtoBuf.ProtoMember(4)]
		public int PhysicsVersion;

		[global::ProtoBuf.ProtoMember(5)]
		public global::Records.IAppearanceData ResultDetails;

		[global::ProtoBuf.ProtoMember(6)]
		public global::Records.RaceHeader Header;

		[global::ProtoBuf.ProtoMember(7)]
		public int DataType2;

		private int version;

		[global::ProtoBuf.ProtoMember(8)]
		public int Version
		{
			get
			{
				return this.version;
			}
			protected set
			{
				this.version = value;
			}
		}

		public RaceData()
		{
		}

		public RaceData(global::Records.RaceData.DataType dataType, int credit, global::Records.RaceHeader header, global::Records.IAppearanceData resultDetails)
		{
			this.DataType2 = (int)dataType;
			this.credit = credit;
			this.Header = header;
			this.ResultDetails = resultDetails;
		}

		public override string ToString()
		{
			string str = "RaceData:";
			str = str + " OperatingSystem=" + this.OperatingSystem;
			str = str + " Credit=" + this.credit;
			str = str + " PhysicsVersion=" + this.PhysicsVersion;
			str = str + " DataType=" + this.DataType2;
			return str + " OverallTime=" + this.OverallTime;
		}

		/// <summary>
		/// Accepts only RaceData or a subclass as T, and only non-empty input. Bad base64, a
		/// protobuf error, a result that isn't a T, or a Version below 1 each log a warning and
		/// return null.
		/// </summary>
		protected static T ParseData<T>(string data) where T : class
		{
			if ((typeof(T) != typeof(global::Records.RaceData) && !typeof(T).IsSubclassOf(typeof(global::Records.RaceData))) || string.IsNullOrEmpty(data))
			{
				return null;
			}
			global::Records.RaceData raceData;
			try
			{
				byte[] buffer = global::System.Convert.FromBase64String(data);
				MemoryStream memoryStream = new MemoryStream(buffer);
				raceData = (global::Records.RaceData)ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(memoryStream, null, typeof(T));
			}
			catch (global::System.Exception ex)
			{
				Globals.WarnMessage(ex.Message, null);
				return null;
			}
			T result = raceData as T;
			if (result == null)
			{
				Globals.WarnMessage("CreateFromString failed.", null);
				return null;
			}
			if (raceData.Version < 1)
			{
				Globals.WarnMessage("CreateFromString wrong version: " + raceData.Version, null);
				return null;
			}
			return result;
		}

		/// <summary>
		/// True only when ParseData returned a record.
		/// </summary>
		public static bool TryParse(string data, out global::Records.RaceData raceData)
		{
			raceData = global::Records.RaceData.ParseData<global::Records.RaceData>(data);
			return raceData != null;
		}

		/// <summary>
		/// Overwrites Version with 2 on every call, whatever value parsing found. On failure the
		/// exception and its inner message are reported and an empty string is returned.
		/// </summary>
		public virtual string Serialize()
		{
			this.Version = 2;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(memoryStream, this);
					return System.Convert.ToBase64String(memoryStream.ToArray());
				}
			}
			catch (global::System.Exception ex)
			{
				Globals.ReportException("RaceData.CreateSerializedString failed:", ex, null);
				Globals.ReportError("InnerException:\n" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty), null);
			}
			return string.Empty;
		}
	}
}
