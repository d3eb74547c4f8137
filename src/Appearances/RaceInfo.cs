/*
 * Holds the skiers taking part in a race, each built from a serialized ghost string. Entries are
 * added, cleared, removed and read by list position, and searchSkierIdx maps a skier's own idx
 * value to that position.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace Appearances
{
	public class RaceInfo
	{
		public List<RaceInfo.SkierData> skierDataList;

		public RaceInfo()
		{
			this.skierDataList = new List<RaceInfo.SkierData>();
		}

		public void addData(RaceInfo.SkierData data)
		{
			this.skierDataList.Add(data);
		}

		public void initData()
		{
			this.skierDataList.Clear();
		}

		public void removeData(int idx)
		{
			this.skierDataList.RemoveAt(idx);
		}

		public RaceInfo.SkierData readData(int idx)
		{
			return this.skierDataList[idx];
		}

		/// <summary>
		/// Linear search for the list position whose skier idx equals the argument; with idx values
		/// [3, 7], searching 7 returns 1. A negative argument or no match logs an error and returns
		/// -1.
		/// </summary>
		public int searchSkierIdx(int idx)
		{
			if (idx >= 0)
			{
				for (int i = 0; i < this.skierDataList.Count; i++)
				{
					if (this.skierDataList[i].idx == idx)
					{
						return i;
					}
				}
			}
			Globals.traceError("RaceInfo: index for skier not found.", null);
			return -1;
		}

		public int getSkierCount()
		{
			return this.skierDataList.Count;
		}

		public class SkierData
		{
			public GhostData data;

			public GhostData eventData;

			public int idx;

			public bool isMain;

			public SkierData(string ghostData, int idx, bool isMain)
			{
				// If the string can't be loaded, the error is logged and construction stops, so
				// idx stays 0 and isMain stays false.
				if (!GhostData.TryLoad(ghostData, out this.data))
				{
					Globals.traceError("invalid ghostdata", null);
					return;
				}
				SingleRoundData roundData = this.data.FirstRaceData();
				if (roundData != null)
				{
					roundData.raceData = new global::Records2.KeyEventStream();
				}
				GhostData.TryLoad(ghostData, out this.eventData);
				this.idx = idx;
				this.isMain = isMain;
			}
		}
	}
}
