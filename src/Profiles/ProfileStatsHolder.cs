/*
 * Holds one ProfileStats created with the holder. Its instance method Instance hides
 * SingletonBase's static Instance and returns that object.
 */
using Singletons;

namespace Profiles {
	public class ProfileStatsHolder : SingletonBase {
		private ProfileStats _stats;

		public ProfileStatsHolder() {
			this.SetStats(new ProfileStats());
		}

		public new ProfileStats Instance() {
			return _stats;
		}

		private void SetStats(ProfileStats stats) {
			_stats = stats;
		}
	}
}
