/*
 * Holds one recorded race as a list of per-round records, together with the ski settings and game
 * mode, and sums or takes maxima of per-round values for ranking and display. Settings are kept
 * decoded in memory; the protobuf hooks encode them into a string field just before serialization
 * and decode them back just after deserialization. TryLoad parses a string through the base class
 * and, for data below version 2 outside the time-attack minimode, rewrites the first round's
 * checkpoint list with adjustGhost.
 */
using UnityEngine;
using Magic.Game.Common.User;
using System.Collections.Generic;
using RaceControls;
using Records;
using Core;

namespace Appearances {

	[ProtoBuf.ProtoContract]
	public class GhostData : RaceData {
		[ProtoBuf.ProtoMember(1)]
		public System.Collections.Generic.List<SingleRoundData> raceData = new System.Collections.Generic.List<SingleRoundData>();
		[ProtoBuf.ProtoMember(2)]
		public int timestamp;

		/// <summary>
		/// Kept as an int for serialization and cast back to GameMode in GetGameMode.
		/// </summary>
		[ProtoBuf.ProtoMember(3)]
		private readonly int gameModeAsInt;
        [ProtoBuf.ProtoMember(4)]
        private string encodedSettings;

        /// <summary>
        /// Not a serialized member: it is written into encodedSettings before serialization and
        /// rebuilt from it after deserialization.
        /// </summary>
        public SkiSettings decodedSettings;


        
		public GhostData() {}

		public GhostData(RaceData.DataType type, int timestamp, RaceHeader skier, AvatarAppearance skierEventData, SkiSettings settings, Magic.Game.Common.User.GameMode _gameMode) : base(type, timestamp, skier, skierEventData) {
			// SetSettings stores a new SkiSettings built from the argument rather than the
			// caller's object.
			SetSettings(settings);
			this.gameModeAsInt = (int) _gameMode;
		}

		public SingleRoundData FirstRaceData() {
			// Returns null, after an editor trace, when there are no rounds, so callers must check
			// the result.
			if (this.raceData.Count == 0) {
				global::Core.Globals.TraceEditorMessage("no racedata inside the ghostdata", null);
				return null;
			} else {
				return this.raceData[0];
			}
		}

		public GameMode GetGameMode() {
			return (GameMode) gameModeAsInt;
		}

		public SkiSettings GetSettings() {
			return this.decodedSettings;
		}

		public void SetSettings(SkiSettings _decodedSettings) {
			this.decodedSettings = new SkiSettings(_decodedSettings);
		}

		[ProtoBuf.ProtoBeforeSerialization]
		private void EncodeSettings() {
			this.encodedSettings = SkiSettings.Encrypt(this.decodedSettings);
		}

		[ProtoBuf.ProtoAfterDeserialization]
		private void DecodeSettings() {
			this.decodedSettings = SkiSettings.Decrypt(this.encodedSettings);
		}

		public override string Serialize() {
			string str = base.Serialize ();
			// The logged size is the string length divided by 1024, so a 2048-character string
			// logs "2kB".
			global::Core.Globals.TraceCategoryMessage (LogCat.PHYSICS, "RaceGameData size=" + (float)str.Length / 1024f + "kB", null);
			return str;
		}

		public override string ToString() {
			string text = base.ToString ();
			SingleRoundData[] array = raceData.ToArray ();
			foreach (SingleRoundData racedata in array) {
				text += racedata.ToString();
			}
			return text;
		}

		/// <summary>
		/// Returns false when parsing yields null; in that case ghostData is left null.
		/// </summary>
		public static bool TryLoad(string data, out GhostData ghostData) {
			ghostData = RaceData.ParseData<GhostData> (data);
			if (ghostData != null) {
				if (ghostData.Version < 2 && ghostData.GetGameMode() != GameMode.MINIMODE_TIMEATTACK) {
					GhostData.adjustGhost(ghostData);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rewrites the first round's checkpoint list in place for five named tracks. It returns
		/// early when there are no rounds or the list already has six or more entries, and it
		/// leaves unlisted tracks and lists below a branch's minimum length unchanged.
		/// </summary>
		public static void adjustGhost(GhostData ghostData){
			global::Core.Globals.LogCategoryTrace(LogCat.GAMEPLAY,"ghostdata version: " + ghostData.Version);
			if (ghostData.raceData.Count == 0) {
				return;
			}
			var raceDataList = ghostData.raceData[0].checkPointList;
			if (raceDataList.Count >= 6){
				return;
			}
			var track = ghostData.GetSettings().track;
			global::Core.Globals.LogCategoryTrace(LogCat.GAMEPLAY,"ghostdata track: " + track);
			// Example [a,b,c,d,e] becomes [a,b,c-9000,c,d,e]: the last entry is appended, entries
			// 2 and 3 move up one slot, and index 2 gets c minus 9000. The Whm and Soc branches do
			// the same with 14000 and 11000.
			if (track.Equals("Bcr") && raceDataList.Count >= 5) {
				raceDataList.Add(raceDataList[4]);
				raceDataList[4] = raceDataList[3];
				raceDataList[3] = raceDataList[2];
				raceDataList[2] = raceDataList[2] - 9000;
				
			}
			else if (track.Equals("Vdi") && raceDataList.Count >= 4) {
				// Example [a,b,c,d] becomes [a-15000,a,b-20000,b,c,d]: c and d are appended first,
				// then the lower slots are rewritten from the entries at 0 and 1.
				raceDataList.Add(raceDataList[2]);
				raceDataList.Add(raceDataList[3]);
				raceDataList[3] = raceDataList[1];
				raceDataList[2] = raceDataList[1] - 20000;
				raceDataList[1] = raceDataList[0];
				raceDataList[0] = raceDataList[0] - 15000;
			}
			else if (track.Equals("Whm") && raceDataList.Count >= 5) {
				raceDataList.Add(raceDataList[4]);
				raceDataList[4] = raceDataList[3];
				raceDataList[3] = raceDataList[2];
				raceDataList[2] = raceDataList[2] - 14000;
			}
			else if (track.Equals("Soc") && raceDataList.Count >= 5) {
				raceDataList.Add(raceDataList[4]);
				raceDataList[4] = raceDataList[3];
				raceDataList[3] = raceDataList[2];
				raceDataList[2] = raceDataList[2] - 11000;
			} 
			else if (track.Equals("Schl") && raceDataList.Count >= 4) {
				// Example [a,b,c,d] becomes [a,b,c-23000,c-11000,c,d]: c and d are appended, then
				// indices 3 and 2 are derived from c, with index 3 written before index 2 is
				// overwritten.
				raceDataList.Add(raceDataList[2]);
				raceDataList.Add(raceDataList[3]);
				raceDataList[3] = raceDataList[2] - 11000;
				raceDataList[2] = raceDataList[2] - 23000;
			}
		}

		/// <summary>
		/// Sums crashCounter over all rounds; gives 0 when there are no rounds.
		/// </summary>
		public int TotalCrashCount() {
			int num = 0;
			SingleRoundData[] array = raceData.ToArray ();
			foreach (SingleRoundData racedata in array) {
				num += racedata.crashCounter;
			}
			return num;
		}

		public int TotalFinalTime() {
			int num = 0;
			SingleRoundData[] array = raceData.ToArray();
			foreach (SingleRoundData racedata in array) {
				num += racedata.finalTime;
			}
			return num;
		}

		public int MaxJumpDistance() {
			int num = 0;
			SingleRoundData[] array = raceData.ToArray();
			foreach (SingleRoundData racedata in array) {
				// Rounds with maxJumpDistance of 300000 or more are skipped, and so are values at
				// or below 0 because num starts at 0; the result is 0 when no round qualifies.
				if ((racedata.maxJumpDistance < 300000) && (num < racedata.maxJumpDistance)) {
					num = racedata.maxJumpDistance;
				}
			}
			return num;
		}

		public int MaxSpeed() {
			int num = 0;
			SingleRoundData[] array = raceData.ToArray();
			foreach (SingleRoundData racedata in array) {
				// Same filter as MaxJumpDistance, with a cap of 84000 on maxSpeed.
				if ((racedata.maxSpeed < 84000) && (num < racedata.maxSpeed)) {
					num = racedata.maxSpeed;
				}
			}
			return num;
		}

		public int TotalDistance() {
			int num = 0;
			SingleRoundData[] array = raceData.ToArray();
			foreach (SingleRoundData racedata in array) {
				num += racedata.distance;
			}
			return num;
		}

		/// <summary>
		/// Returns true for an empty list, and false at the first round whose finalTime is zero or
		/// negative.
		/// </summary>
		public bool AllFinished() {
			SingleRoundData[] array = raceData.ToArray();
			foreach (SingleRoundData racedata in array) {
				if (racedata.finalTime <= 0) {
					return false;
				}
			}
			return true;
		}

		[ObfuscatorSkipType]
		public enum DeviceTypes {
			DEFAULT,
			IPHONE,
			ANDROID
		}
	}
}
