/*
 * Offline profile that keeps a list of training ghosts, each a stored ghost string with a time,
 * keyed by track, weather and game mode. Lookup, removal and replacement all act on the first
 * entry with the same three values, and SetTrainingGhost updates that entry in place instead of
 * adding a duplicate. GetTrainingGhostForRacing looks for a profile whose nickname matches the
 * current one, falls back to the current profile, and reports through isTrainer when no ghost is
 * found.
 */
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

using Core;

using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

using ProtoBuf;

[XmlType("GameOfflineProfile")]
[ProtoContract(Name = "l")]
[XmlDynamicType]
public class XmlGameOfflineProfile : XmlOfflineProfile {
	[ProtoMember(1)]
	[XmlArray]
	public System.Collections.Generic.List<GhostDataPair> TrainingGhosts = new System.Collections.Generic.List<GhostDataPair>();

	public XmlGameOfflineProfile() { }

	public GhostDataPair GetTrainingGhost(string track, Weather weather, GameMode gameMode) {
		return this.TrainingGhosts.FirstOrDefault((pair) => pair.Track == track && pair.Weather == weather && pair.GameMode == gameMode);
	}

	public static GhostDataPair GetTrainingGhostForRacing(string track, Weather weather, GameMode gameMode, out bool isTrainer) {

		isTrainer = false;
		var ugc = (XmlGameUserConfig) State.EnsureRoot<UserConfigManager>().Config;
		var myOfflineProfile = State.EnsureRoot<OfflineProfileManager>().CurrentProfile;
		var nickname = myOfflineProfile.Nickname;
		// This takes the first listed profile with the current nickname, which may be the current
		// profile itself.
		var opponentOfflineProfile = System.Linq.Enumerable.FirstOrDefault<XmlOfflineProfile>((System.Collections.Generic.IEnumerable<XmlOfflineProfile>) State.EnsureRoot<OfflineProfileManager>().Config.ProfilList, (System.Func<XmlOfflineProfile, bool>) (profile => profile.Nickname.Equals(nickname)));
		// Because && binds tighter than ||, the current profile is used when no match exists, or
		// when the match is a default profile and the current one is not.
		var shouldLoadGhostFromDefaultProfile = opponentOfflineProfile == null || opponentOfflineProfile.IsDefaultProfile && !myOfflineProfile.IsDefaultProfile;
		if (shouldLoadGhostFromDefaultProfile) {
			Globals.LogCategoryTrace(LogCat.GAMEPLAY, "online user wants to load ghost from defaultProfile, use current profile instead");
			opponentOfflineProfile = myOfflineProfile;
		}
		var ghostPair = tryLoadGhostFromProfile(opponentOfflineProfile, track, weather, gameMode);
		// The second lookup runs only when the first profile was a different object from the
		// current one.
		if (ghostPair == null && !ReferenceEquals(myOfflineProfile, opponentOfflineProfile))
			ghostPair = tryLoadGhostFromProfile(myOfflineProfile, track, weather, gameMode);
		if (ghostPair != null) {
			Globals.LogCategoryTrace(LogCat.GAMEPLAY, "returning a training ghost");
			return ghostPair;

		}

		// isTrainer becomes true only when neither profile has a ghost for the key.
		isTrainer = true;
		return null;

	}

	static GhostDataPair tryLoadGhostFromProfile(XmlOfflineProfile profile, string track, Weather weather, GameMode gameMode) {
		if (profile != null) {
			Globals.LogCategoryTrace(LogCat.GAMEPLAY, "try get training ghost in offline profile of user " + profile.Nickname);
			// Profiles that are not of this type yield null.
			var ownGhostOfflineProfile = profile as XmlGameOfflineProfile;
			if (ownGhostOfflineProfile != null) {
				Globals.LogCategoryTrace(LogCat.GAMEPLAY, "ghost profile " + ownGhostOfflineProfile.Nickname + " is valid");
				var ghostPair = ownGhostOfflineProfile.GetTrainingGhost(track,weather, gameMode);
				if (ghostPair != null) {
					Globals.LogCategoryTrace(LogCat.GAMEPLAY, "returning a training ghost");
					return ghostPair;
				}
			}
		}

		return null;
	}

	public void RemoveTrainingGhost(string track, Weather weather, GameMode gameMode){
		var pair = TrainingGhosts.FirstOrDefault((p) => p.Track == track && p.Weather == weather && p.GameMode == gameMode);
		if (pair != null) {
			TrainingGhosts.Remove (pair);
		}
	}

	/// <summary>
	/// An existing entry keeps its object and takes the new Data and Time; otherwise the given pair
	/// itself is added.
	/// </summary>
	public void SetTrainingGhost(GhostDataPair pair){
		var existingPair = TrainingGhosts.FirstOrDefault((p) => p.Track == pair.Track && p.Weather == pair.Weather && p.GameMode == pair.GameMode);
		if (existingPair != null) {
			existingPair.Data = pair.Data;
			existingPair.Time = pair.Time;
		} else {
			TrainingGhosts.Add (pair);
		}
	}

	/// <summary>
	/// The ProtoMember numbers, not the declaration order, fix each field's tag; Time uses tag 5.
	/// </summary>
	[ProtoContract]
	public class GhostDataPair {

		[XmlAttribute]
		[ProtoMember(1)]
		public string Data;
		[XmlAttribute]
		[ProtoMember(2)]
		public GameMode GameMode;
		[XmlAttribute]
		[ProtoMember(5)]
		public int Time;
		[XmlAttribute]
		[ProtoMember(3)]
		public string Track;
		[XmlAttribute]
		[ProtoMember(4)]
		public Weather Weather;
	}
}
