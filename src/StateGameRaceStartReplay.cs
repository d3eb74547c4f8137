/*
 * Transitional state that sets up the race mode to replay ReplayData and then moves on to the
 * racing state. Callers set ReplayData and IsSingleGhostReplay before it activates; deactivation
 * clears them along with RankInfo, so each replay must set them again.
 */
using Appearances;
using Records2;
using Magic.Game.Common.User;
using UnityEngine;

public class StateGameRaceStartReplay : State {
	public int IsSingleGhostReplay;

	public LineRecord RankInfo;

	public GhostData ReplayData;

	public StateGameRaceStartReplay() { }

	public override void OnDeactivate() {
		base.OnDeactivate();
		ReplayData = null;
		RankInfo = null;
		IsSingleGhostReplay = 0;
	}

	public override void OnActivate() {
		base.OnActivate();
		ModeGameRace modeGameRace = EnsureRoot<ModeGameRace>();
		// Without given rank info, one is built from the header key and owner and the total final
		// time over all rounds; ReplayData must be non-null here.
		if (RankInfo == null) {
			RankInfo = new LineRecord();
			RankInfo.Label = ReplayData.Header.Key;
			RankInfo.Count = ReplayData.TotalFinalTime();
			RankInfo.Tag = ReplayData.Header.Owner;
		}
		modeGameRace.SetReplayMode(true);
		modeGameRace.SetRaceData(ReplayData, RankInfo);
		modeGameRace.AddSkier(IsSingleGhostReplay != 0);
		StateGameRaceRacing stateGameRaceRacing = EnsureRoot<StateGameRaceRacing>();
		stateGameRaceRacing.IsSingleGhostReplay = IsSingleGhostReplay;
		OnPreUpdate<StateGameRaceRacing>();
	}
}
