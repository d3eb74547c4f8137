/*
 * Reads and writes run and duel statistics under fixed string keys in the Stats of the current
 * profile, fetched from the ProfileManager root at construction or on Reload. If that profile is
 * not an XmlGameProfile, the field is null and every getter and setter throws. Call Reload after
 * the current profile changes.
 */
using Magic.Game.Common.User;

namespace Profiles {
	public class ProfileStats {
		public const string MaxJumpKey = "maxjump";
		public const string TopSpeedKey = "topSpd";

		private XmlGameProfile profile;

		public ProfileStats() {
			LoadProfile();
		}

		public int GetCrashes() {
			return profile.Stats.Get("crashes");
		}

		public int GetDistance() {
			return profile.Stats.Get("dist");
		}

		public int GetDuelsLost() {
			return profile.Stats.Get("duelsLost");
		}

		public int GetDuelsWon() {
			return profile.Stats.Get("duelsWon");
		}

		public int GetCompetitions() {
			return profile.Stats.Get("comp");
		}

		public int GetIceCompetitions() {
			return profile.Stats.Get("compIce");
		}

		public int GetSnowCompetitions() {
			return profile.Stats.Get("compSnow");
		}

		public int GetSunCompetitions() {
			return profile.Stats.Get("compSun");
		}

		public int GetMaxJumps() {
			return profile.Stats.Get(MaxJumpKey);
		}

		public int GetTime() {
			return profile.Stats.Get("time");
		}

		public int GetStarts() {
			return profile.Stats.Get("starts");
		}

		public int GetTopSpeed() {
			return profile.Stats.Get(TopSpeedKey);
		}

		/// <summary>
		/// Does nothing for a null run. Time is multiplied by 0.001 and truncated, so 65432 becomes
		/// 65. Finishes go to "comp" and to the key for the run's weather, while the other two
		/// weather keys get 0. For example, an ICE run with 3 finishes writes compIce 3, compSun 0
		/// and compSnow 0.
		/// </summary>
		public void setStats(Geometry.ProfileStats.PlayerStats run) {
			if (run == null) return;

			Weather weather = (Weather)run.Weather;

			int time = (int)(run.Time * 0.001f);
			int distTraveled = run.Meters;
			int surfaceRegionsCompletedResets = run.Finishes;
			int runCompSun = weather != Weather.SUN ? 0 : run.Finishes;
			int runCompIce = weather != Weather.ICE ? 0 : run.Finishes;
			int runCompSnow = weather != Weather.SNOW ? 0 : run.Finishes;
			int runCrashes = run.Crashes;
			int runStarts = run.Starts;
			int runMaxJump = run.MaxJumpDistance;
			int topSpd = run.TopSpeed;

			profile.Stats.Set("time", time);
			profile.Stats.Set("dist", distTraveled);
			profile.Stats.Set("comp", surfaceRegionsCompletedResets);
			profile.Stats.Set("compSun", runCompSun);
			profile.Stats.Set("compSnow", runCompSnow);
			profile.Stats.Set("compIce", runCompIce);
			profile.Stats.Set(MaxJumpKey, runMaxJump);
			profile.Stats.Set("crashes", runCrashes);
			profile.Stats.Set("starts", runStarts);
			profile.Stats.Set(TopSpeedKey, topSpd);
		}

		public void RecordDuelLost() {
			profile.Stats.Set("duelsLost", 1);
		}

		public void RecordDuelWon() {
			profile.Stats.Set("duelsWon", 1);
		}

		/// <summary>
		/// Clears the statistics and saves them at once through ProfileManager.
		/// </summary>
		public void ResetStats() {
			profile.Stats.Clear();
			State.EnsureRoot<ProfileManager>().save();
		}

		/// <summary>
		/// Zero losses count as one to avoid dividing by zero. For example, 6 wins and 0 losses
		/// give 6, and 6 wins and 4 losses give 1.5.
		/// </summary>
		public float GetWinRate() {
			int denominator = GetDuelsLost() != 0 ? GetDuelsLost() : 1;
			return GetDuelsWon() / (float)denominator;
		}

		public void Reload() {
			LoadProfile();
		}

		private void LoadProfile() {
			profile = State.EnsureRoot<ProfileManager>().CurrentProfile as XmlGameProfile;
		}
	}
}
