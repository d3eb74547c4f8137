/*
 * Keeps one synced dictionary per progress id and converts the whole set to and from a single
 * server string of the form "id=A&value=X;id=B&value=Y". FromServerString parses each segment,
 * finds or creates the matching entry, refreshes its merge policies from the current profile and
 * hands it the server data. ToServerString writes each entry's merged value back in list order.
 * OnRenamed, OnSendSuccess and HasLocalChanges pass straight through to every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Core;
using ProtoBuf;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
    [ProtoContract]
	[XmlType("Progress")]
	public class XmlProgress
	{
		#region Fields

        // we wrap it in some additional list attribute to avoid class name serialization
		[ProtoMember(1)]
        [XmlArray]
		public List<XmlDictServerSync> Entries = new List<XmlDictServerSync>();

        #endregion

        #region Methods

		/// <summary>
		/// Appends without checking for an existing id, so duplicates are possible; Get then
		/// returns only the first match.
		/// </summary>
		public XmlDictServerSync Add(string id, string nickname, Dictionary<string, XmlDictServerSync.MergePolicy> policies)
		{
			var dict = new XmlDictServerSync(id, nickname, policies);
			Entries.Add(dict);
			return dict;
		}

		public void OnRenamed(string nick)
		{
			foreach(var e in Entries)
			{
				e.OnRenamed(nick);
			}
		}
		
		public XmlDictServerSync Add(XmlDictServerSync other)
		{
			Entries.Add(other);
			return other;
		}
		
		public bool HasLocalChanges()
		{
			return Entries.Any(e => e.HasLocalChanges);
		}

		public void FromServerString(string serverValue, string nickname)
		{
			string[] dicts = serverValue.Split(';');
			for (int i = 0; i < dicts.Length; i++)
			{
				var serversplits = dicts[i].Split('&');
				// A malformed segment stops parsing, and segments before it stay applied; an empty
				// serverValue also lands here, because it splits into one segment with no '&'.
				if (serversplits.Length != 2)
				{
					Globals.ReportError("XmlProgress:FromServerString error reading server value", null);
					return;
				}
				// The offsets assume the fixed prefixes "id=" and "value="; for "id=abc", IndexOf
				// gives 2, so the start is 3 and the length is 6 - 3 = 3, which yields "abc".
				var id = serversplits[0].Substring(serversplits[0].IndexOf('=') + 1, serversplits[0].Length - 3);
				var value = serversplits[1].Substring(serversplits[1].IndexOf('=') + 1, serversplits[1].Length - 6);
				// An empty value skips the id entirely, so no entry is created for it.
				if(!string.IsNullOrEmpty(value))
				{
					var xmlDict = XmlDictionary<int>.Deserialize(value, nickname);
					// Reuses a case-insensitive match when there is one, so a server id that
					// differs only in case updates the existing entry.
					var prog = Get(id) ?? Add(id, nickname, null);
					// Policies come from the current profile on every load, even for entries that
					// already exist.
					prog.SetPolicies(State.EnsureRoot<ProfileManager>().CurrentProfile.GetPolicies(id));
					prog.SetFromServer(xmlDict);
				}
			}
		}

		public XmlDictServerSync Get(string id)
		{
			// The match ignores case under the current culture and takes the first hit.
			var ret = Entries.Find(x => x.Id.Equals(id, StringComparison.CurrentCultureIgnoreCase));
			if(ret != null) 
				return ret;
			return null;
		}

		public void OnSendSuccess()
		{
			foreach(var e in Entries)
			{
				e.OnSendSuccess();
			}
		}

		public string ToServerString()
		{
			var serverEntries = new StringBuilder();
			foreach(var e in Entries)
			{
				// The separator goes only between entries, so an empty list gives an empty string.
				if(serverEntries.Length > 0)
					serverEntries.Append(";");
				serverEntries.Append("id=" + e.Id + "&");
				serverEntries.Append("value=" + e.GetMerged());
			}
			return serverEntries.ToString();
		}

        #endregion
	}
}
