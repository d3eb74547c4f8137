using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// One entry of the progress: counters kept on the device and on the server. Local holds what changed since the
	/// last send, Server what the server last had; a key's value is both, merged by the key's policy.
	/// </summary>
	[ProtoContract]
	[XmlType("DictServerSync")]
	public class XmlDictServerSync
	{
		public enum MergePolicy
		{
			Add,
			Max,
			Replace
		}

		[ProtoMember(1)]
		[XmlAttribute]
		public string Id;

		[ProtoMember(2)]
		public XmlDictionary<int> Local = new XmlDictionary<int>();

		[ProtoMember(3)]
		public XmlDictionary<int> Server = new XmlDictionary<int>();

		/// <summary>
		/// Not serialized: after loading, SetPolicies must be called again or every key merges by
		/// adding.
		/// </summary>
		private Dictionary<string, MergePolicy> policies;

		public XmlDictServerSync() { }

		public XmlDictServerSync(string id, string nickname, Dictionary<string, MergePolicy> policies)
		{
			Id = id;
			Local = new XmlDictionary<int>(nickname);
			Server = new XmlDictionary<int>(nickname);
			this.policies = policies;
		}

		public bool HasLocalChanges
		{
			get { return Local.Dictionary.Count > 0; }
		}

		public void SetPolicies(Dictionary<string, MergePolicy> policies)
		{
			this.policies = policies;
		}

		/// <summary>
		/// Server only gives the server value, Local only the local one, neither gives 0; a key in
		/// both is merged with the server value first.
		/// </summary>
		public int Get(string key)
		{
			int server, local;
			bool hasServer = Server.TryGetValue(key, out server);
			if (!Local.TryGetValue(key, out local)) return server;
			return hasServer ? Merge(key, server, local) : local;
		}

		/// <summary>
		/// Records a value: added to the key's count, or kept when it beats the key's record, or replacing it.
		/// </summary>
		public void Set(string key, int value)
		{
			int local;
			// Repeated sets fold into one pending value: under Add, setting 3 then 2 leaves 5 to
			// send; Max keeps the larger, Replace the last.
			Local[key] = Local.TryGetValue(key, out local) ? Merge(key, local, value) : value;
		}

		public void Clear()
		{
			Local.Dictionary.Clear();
			Server.Dictionary.Clear();
		}

		public void SetFromServer(XmlDictionary<int> values)
		{
			// Keys the server did not send are dropped; pending local values stay.
			Server.Dictionary.Clear();
			foreach (KeyValuePair<string, int> entry in values.Dictionary) Server[entry.Key] = entry.Value;
		}

		/// <summary>
		/// The server has what was sent: the merged values become the server's, nothing is left to send.
		/// </summary>
		public void OnSendSuccess()
		{
			// Get has to run before Local is cleared, or the pending change would be lost from the
			// merged value.
			foreach (string key in Local.Dictionary.Keys.ToList()) Server[key] = Get(key);
			Local.Dictionary.Clear();
		}

		/// <summary>
		/// The merged values as the server stores them (encrypted with the nickname).
		/// </summary>
		public string GetMerged()
		{
			XmlDictionary<int> merged = new XmlDictionary<int>(Server.Nickname);
			foreach (string key in Server.Dictionary.Keys.Union(Local.Dictionary.Keys)) merged[key] = Get(key);
			return merged.ToString();
		}

		public void OnRenamed(string nickname)
		{
			Local.Nickname = nickname;
			Server.Nickname = nickname;
		}

		private int Merge(string key, int value, int other)
		{
			MergePolicy policy;
			if (policies == null || !policies.TryGetValue(key, out policy)) policy = MergePolicy.Add;
			if (policy == MergePolicy.Max) return other > value ? other : value;
			if (policy == MergePolicy.Replace) return other;
			return value + other;
		}
	}
}
