/*
 * Gives the game profile a stats entry in its progress store, with merge rules for it. Stats
 * fetches the entry under "stats", creates it with the player's nickname if it is missing, and
 * attaches the rules from GetPolicies. For "stats", GetPolicies builds a new dictionary holding
 * only the max-jump and top-speed keys, both set to Max, so no base rules apply to stats. Every
 * other id goes to the base class.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Magic.Game.Common.Profile;

using ProtoBuf;

[XmlType("GameProfile")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameProfile : XmlProfile {
	public const string StatsId = "stats";

	/// <summary>
	/// The player's run figures, one progress entry: counters add up, records keep the highest value.
	/// </summary>
	[XmlIgnore]
	public XmlDictServerSync Stats {
		get {
			XmlDictServerSync stats = this.Progress.Get(StatsId) ?? this.Progress.Add(StatsId, this.Player.Nickname, null);
			// Runs on every read, not only on creation, so an entry that already existed gets the
			// policies too.
			stats.SetPolicies(this.GetPolicies(StatsId));
			return stats;
		}
	}

	public override Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id) {
		if (id != StatsId) return base.GetPolicies(id);
		Dictionary<string, XmlDictServerSync.MergePolicy> policies = new Dictionary<string, XmlDictServerSync.MergePolicy>();
		policies[Profiles.ProfileStats.MaxJumpKey] = XmlDictServerSync.MergePolicy.Max;
		policies[Profiles.ProfileStats.TopSpeedKey] = XmlDictServerSync.MergePolicy.Max;
		return policies;
	}
}
