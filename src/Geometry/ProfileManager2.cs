/*
 * Keeps a list of ProfileStats records and one current profile, loaded from and written back to
 * the user config's ProfileStats string list. The constructor loads them at once. SwitchProfile
 * first merges location stats into the outgoing profile, then selects a stored profile by name or
 * creates and appends a new one. SaveProfiles rebuilds the config list from the in-memory list.
 */
using System.Collections.Generic;

using Magic.Game.Common.User;

using Core;

namespace Geometry {

	public class ProfileManager2 {

		protected ProfileStats CurrentProfile;
		protected List<ProfileStats> Profiles = new List<ProfileStats>();

		public ProfileManager2() {
			this.LoadProfiles();
		}

		public void DisposeProfiles() {
			foreach (ProfileStats profile in this.Profiles) {
				profile.Reset();
			}
		}

		public ProfileStats GetCurrentProfile() {
			return this.CurrentProfile;
		}

		/// <summary>
		/// Appends to the existing list rather than replacing it.
		/// </summary>
		public void LoadProfiles() {
			UserConfigManager uConfMgr = State.EnsureRoot<UserConfigManager>();
			foreach (string shelveString in uConfMgr.Config.ProfileStats) {
				ProfileStats profile = ProfileStats.Parse(shelveString);
				// Entries that Parse rejects with null are skipped.
				if (profile != null) {
					this.Profiles.Add(profile);
				}
			}
		}

		public void SaveProfiles() {
			UserConfigManager uConfMgr = State.EnsureRoot<UserConfigManager>();
			// The config list is cleared first, so a profile whose HasStats is false is left out
			// of the saved config.
			uConfMgr.Config.ProfileStats.Clear();
			foreach (ProfileStats profile in this.Profiles) {
				if (this.CurrentProfile == profile) {
					profile.MergeLocationStats();
				}
				if (profile.HasStats()) {
					string profileString = profile.ToCommandStringWithLocations();
					uConfMgr.Config.ProfileStats.Add(profileString);
				}
			}
		}

        public void SwitchProfile(string newProfileName, bool isPersistDefault)
        {
            if (this.CurrentProfile != null)
            {
                this.CurrentProfile.MergeLocationStats();
            }
            AdManagerIga adManagerIga = State.EnsureRoot<AdManagerIga>();
            adManagerIga.CreateEditorProxy();
            // Clearing first means that if no stored name matches, the check below creates and
            // appends a fresh profile.
            this.CurrentProfile = null;
            foreach (ProfileStats profile in this.Profiles)
            {
                if (profile.GetProfileName() == newProfileName)
                {
                    Globals.TraceCategoryMessage(LogCat.DIGA, "switching to profile '" + newProfileName + "'", null);
                    this.CurrentProfile = profile;
                    break;
                }
            }
            if (this.CurrentProfile == null)
            {
                Globals.TraceCategoryMessage(LogCat.DIGA, "creating new profile '" + newProfileName + "'", null);
                this.CurrentProfile = new ProfileStats(newProfileName, isPersistDefault);
                this.Profiles.Add(this.CurrentProfile);
            }
        }
    }
}
