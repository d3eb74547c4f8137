/*
 * Keeps a history of numbered versions as an XML document, where each version has mandatory and
 * main-bundle-changed flags, servers and a list of bundles. The history is mirrored in two maps
 * keyed by version Id: _versions holds the objects and _nodes holds their XML nodes. Each mutator
 * updates both maps so the saved XML matches what the queries read. It can be loaded from a file
 * path or bytes, or created empty. The queries work out which bundles or updates a client between
 * two versions needs. Version 1 is forced to be mandatory and main-bundle-changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using Core;

namespace Scheduling
{
	/// <summary>
	/// classes for client md5 version history
	/// </summary>

	public class VersionHistory
	{
		/// <summary>
		/// Set only by the file constructor and SetFilePath. Save, GetFilePath and GetPairedFile
		/// assert that it is not null.
		/// </summary>
		string _pathEncrypted;
		XmlDocument _xmlDoc = null;
		/// <summary>
		/// Parent element that AddVersion appends new Version nodes to.
		/// </summary>
		XmlNode _xmlNodeVersions;
		/// <summary>
		/// Sorted by Id, so enumeration runs from oldest to newest and the last entry is the latest
		/// version.
		/// </summary>
		SortedDictionary<int, XmlVersion> _versions = new SortedDictionary<int, XmlVersion>(); 
		// additional dictionary for node lookup.
		Dictionary<int, XmlNode> _nodes = new Dictionary<int, XmlNode>();

		public VersionHistory(string fileName)
		{
			_pathEncrypted = fileName;

			var stream = BundleFiles.LoadFileStream(fileName);
			Init_FromStream(stream);
		}

		/// <summary>
		/// Leaves the path null, so SetFilePath must be called before Save.
		/// </summary>
		public VersionHistory(byte[] bytes)
		{
			Init_FromStream(new MemoryStream(bytes));
		}

		/// <summary>
		/// create initial version document
		/// </summary>
		public VersionHistory()
		{
			Globals.TraceCategoryMessage (LogCat.STREAMING, "VersionHistory: creating initial version document", null);

			_xmlDoc = new XmlDocument();
			var xmlHistory = _xmlDoc.CreateElement("VersionHistory");
			_xmlNodeVersions = _xmlDoc.CreateElement("Versions");
			xmlHistory.AppendChild(_xmlNodeVersions);

			// create data declaration
			XmlDeclaration dec = _xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
			// No element has been appended yet, so root is null and InsertBefore appends the
			// declaration. The history element then follows it.
			XmlElement root = _xmlDoc.DocumentElement;
			_xmlDoc.InsertBefore(dec, root);
			_xmlDoc.AppendChild(xmlHistory);
		}

		/// <summary>
		/// The version must already exist, or the dictionary indexer throws. The Bundles element is
		/// created on the first bundle and reused after that.
		/// </summary>
		public void AddBundle(int versionId, string bundleId, string urlLive, string urlTest, string md5, long size)
		{
			Globals.TraceCategoryMessage(LogCat.BUILD, "creating new Bundle - id: " + versionId + ", bundleId: " + bundleId + ", urlLive: " + urlLive + ", urlTest: " + urlTest, null);
			var bundle = new XmlBundle(bundleId, urlLive, urlTest, md5, size);
			var nodeBun = bundle.CreateNode(_xmlDoc);

			// save in versions collection
			XmlVersion version = _versions[versionId];
			XmlNode nodeVer = _nodes[versionId];

			version.AddBundle(bundle);

			// create new node when no bundles are present
			var list = nodeVer.SelectNodes("Bundles");
			XmlNode nodeList;
			if (list == null || list.Count <= 0)
			{
				nodeList = _xmlDoc.CreateElement("Bundles");
				nodeVer.AppendChild(nodeList);
			}
			else
			{
				nodeList = list[0];
			}

			nodeList.AppendChild(nodeBun);
		}

		// adds a new version to the history
		public int AddVersion(bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
		{
			// New Ids continue from the latest Id plus one. For example, a history whose newest
			// version is 7 gets version 8.
			int versionId = 1; // minimum default version, in case history is empty, i.e. initial version
			var prev = GetLatestVersion();
			if (prev != null)
				versionId = prev.Id + 1;

			if (versionId == 1)
			{
				mainBundleChanged = true;
				mandatory = true;
			}
			Globals.TraceCategoryMessage(LogCat.BUILD, "creating new version - id: " + versionId + ", mainBundleChanged: " + mainBundleChanged + ", mandatory: " + mandatory, null);

			// save in versions collection
			XmlVersion version = new XmlVersion(versionId, mainBundleChanged, mandatory, servers);
			_versions.Add(version.Id, version);

			// save in nodes collection
			XmlNode node = version.CreateNode(_xmlDoc);
			_nodes.Add(version.Id, node);

			// write new version node
			_xmlNodeVersions.AppendChild(node);

			return versionId;
		}
		
		/// <summary>
		/// Returns the union of bundle Ids in every version up to and including versionId. A bundle
		/// listed in several versions appears once.
		/// </summary>
		public HashSet<string> GetBundleIdsUpTo(int versionId)
		{
			var hash = new HashSet<string>();
			var bundleList = new List<XmlBundle>();

			var versions =
				from v in _versions.Values
				where (v.Id <= versionId)
				select v;

			foreach (var version in versions)
				if (version.BundleList != null)
					bundleList.AddRange(version.BundleList);

			bundleList.ForEach( (n) => hash.Add(n.Id));

			return hash;
		}

		// tries to find the current bundle in the version history, on the given client
		// returns null, if the bundle has never existed for this client
		public XmlBundle FindBundleFromVersion(string bundleId, int maxVersionId, out int version)
		{
			XmlBundle res = null;
			version = maxVersionId;

			for (int i = maxVersionId; i > 0; --i)
			{
				XmlVersion v = null;
				bool ok = _versions.TryGetValue(i, out v);
				if(!ok)
				{
					Globals.WarnMessage("version " + i + " not found in history", null);
					continue;
				}
				var bundle = v.Bundle( bundleId );
				if (bundle != null)
				{
					res = bundle;
					version = v.Id;
					break;
				}
			}

			return res;
		}

		// tries to find the current bundle in the version history, on the given client
		// returns null, if the bundle has never existed for this client
		public XmlBundle FindBundle(string bundleId)
		{
			int version = 0;
			return FindBundleWithVersion(bundleId, out version);
		}


		// tries to find the current bundle in the version history, on the given client
		// returns null, if the bundle has never existed for this client
		public XmlBundle FindBundleWithVersion(string bundleId, out int version)
		{
			XmlBundle res = null;
			version = 1;

			// iterates through all versions of the history of the client (from oldest to latest)
			foreach (var v in _versions)
			{
				var bundle = v.Value.Bundle( bundleId );
				if (bundle != null)
				{
					res = bundle;
					version = v.Key;
				}
			}

			return res;
		}
		
		/// <summary>
		/// get the last client version
		/// </summary>
		/// <returns></returns>
		public XmlVersion GetLatestVersion()
		{
			XmlVersion res = null;

			// ElementAt enumerates the sorted entries up to the highest Id. An empty history gives
			// null.
			if (_versions.Count > 0)
				res = _versions.ElementAt(_versions.Count - 1).Value;

			return res;
		}
		
		public int GetLatestMandatoryId()
		{
			// Max on an empty int sequence throws, so this needs at least one version with the
			// flag; the same holds for GetLatestMainBundleChangedId.
			return _versions.Values.Where( (v) => v.Mandatory ).Select( (v) => v.Id ).Max();
		}

		public int GetLatestMainBundleChangedId()
		{
			return _versions.Values.Where( (v) => v.MainBundleChanged ).Select( (v) => v.Id ).Max();
		}

		/// <summary>
		/// Returns the newest mandatory version if it is later than versionId, or versionId's own
		/// version otherwise. With mandatory versions {1,4}, an input of 3 gives 4 and an input of
		/// 5 gives 5. An Id that is not present throws at the indexer.
		/// </summary>
		public XmlVersion GetMandatoryVersionAfter(int versionId)
		{
			XmlVersion res = _versions[versionId];
			Globals.Assert(res != null);

			// if a later mandatory version exists, it is the version to use
			var idMandatory = _versions.Values.Where( (v) => v.Mandatory ).Select( (v) => v.Id ).Max();
			if( idMandatory > versionId )
				res = _versions[idMandatory];

			Globals.Assert(res != null);
			return res;
		}
		
		public string GetFilePath()
		{
			Globals.Assert(_pathEncrypted != null);
			return _pathEncrypted;
		}

		/// <summary>
		/// Collects the bundle Ids in versions after prev up to latest, then keeps only those that
		/// already existed up to prev. If prev has {a,b} and the later versions list {b,c}, the
		/// result is {b}.
		/// </summary>
		public HashSet<string> GetChangedBundleIds(int prev, int latest)
		{
			var hash = new HashSet<string>();
			
			var bundlesPrev = GetBundleIdsUpTo(prev);
			var bundlesLatest = new HashSet<string>();
			
			_versions.Values
				.Where( (v)=> v.Id > prev)
				.Where( (v) => v.Id <= latest)
				.ToList()
				.ForEach(
				(v) =>
				{
				foreach (var b in v.BundleList)
					bundlesLatest.Add(b.Id);
				}
				);
			
			var diff = bundlesLatest.Where(bundlesPrev.Contains);

			foreach (var b in diff)
				hash.Add(b);

			return hash;
		}

		/// <summary>
		/// True if any version after the client's, up to and including the login version, changed
		/// the main bundle.
		/// </summary>
		public bool HasMainBundleChangeInRange(int clientVersionId, int loginVersionId)
		{
			var update =
				from v in _versions.Values
				where (v.Id > clientVersionId)
				where (v.Id <= loginVersionId)
				where (v.MainBundleChanged == true)
				select v.Id;
			
			return (update.Count() > 0);
		}
		
		/// <summary>
		/// Returns false only when the newest main-bundle change is at or before the newest
		/// mandatory version and is newer than the client. Example: with main 4 and mandatory 5,
		/// client 3 gets false and client 4 gets true. With main 6 and mandatory 5, the result is
		/// true.
		/// </summary>
		public bool CanSkipUpdate(int clientVersionId)
		{
			bool res = true;

			var mandatoryVersions = (
				from v in _versions.Values
				where (v.Mandatory == true)
				select v.Id);
			Globals.Assert(mandatoryVersions != null && mandatoryVersions.Count() > 0);

			var maxMandatory = mandatoryVersions.Max();


			var mainVersions = (
				from v in _versions.Values
				where (v.MainBundleChanged == true)
				select v.Id);
			Globals.Assert(mainVersions != null && mainVersions.Count() > 0);

			var maxMain = mainVersions.Max();

			if(maxMain <= maxMandatory && maxMain > clientVersionId)
				res = false;

			return res;
		}
		
		/// <summary>
		/// The in-memory version must exist. In the XML, RemoveAll clears the Bundles element's
		/// children but keeps the element, so AddBundle reuses it.
		/// </summary>
		public void RemoveAllBundles(int versionId)
		{
			Globals.TraceCategoryMessage(LogCat.BUILD, "removing all bundles in version: " + versionId, null);

			// remove in memory
			var version = _versions[versionId];
			version.RemoveAllBundles();

			// remove in xml
			var list = _xmlDoc.SelectNodes("//Version[@Id='" + versionId + "']/Bundles");
			if (list != null && list.Count > 0)
				list[0].RemoveAll();
		}


		public void SetFilePath(string value)
		{
			_pathEncrypted = value;
		}

		/// <summary>
		/// write current version history to xml file
		/// </summary>
		public void Save()
		{
			// The data is written through SaveEncrypted, which stores UTF-8 plain text at the
			// paired path.
			Globals.Assert (_pathEncrypted != null);

			this.SetFilePath(_pathEncrypted);

			//write the plain txt file
			this.SaveEncrypted ();
		}

		public void SaveEncrypted()
		{
			var path = this.GetPairedFile ();

			var sb = new StringBuilder();
			// A plain StringWriter reports UTF-16, which XmlDocument.Save would put in the
			// declaration. This subclass makes the declaration say UTF-8 to match the bytes
			// written.
			var sw = new Utf8StringWriter(sb);

			_xmlDoc.Save(sw);

			var plainText = sw.ToString();
			var encoding = new System.Text.UTF8Encoding();
			var plainBytes = encoding.GetBytes(plainText);

			Globals.WriteFile2 (path, plainBytes);
		}

		public void UpdateBundleMd5(int versionId, string bundleId, string md5)
		{
			var version = _versions[versionId];
			version.UpdateMd5(bundleId, md5);

			// The in-memory MD5 is updated even when the XML attribute is not found, in which case
			// only a warning is logged. UpdateBundleSize behaves the same way.
			var list = _xmlDoc.SelectNodes("//Version[@Id='" + versionId + "']/Bundles/Bundle[@Id=" + XPathLiteral(bundleId) + "]/@MD5");
			if (list != null && list.Count > 0)
				list[0].Value = md5;
			else
				Globals.WarnMessage("UpdateBundleMD5 - bundle not found, versionId: " + versionId + ", bundleId: " + bundleId, null);
		}

		public void UpdateBundleSize(int versionId, string bundleId, long size)
		{
			var version = _versions[versionId];
			version.UpdateSize(bundleId, size);

			var list = _xmlDoc.SelectNodes("//Version[@Id='" + versionId + "']/Bundles/Bundle[@Id=" + XPathLiteral(bundleId) + "]/@Size");
			if (list != null && list.Count > 0)
				list[0].Value = size.ToString();
			else
				Globals.WarnMessage("UpdateBundleSize - bundle not found, versionId: " + versionId + ", bundleId: " + bundleId, null);
		}

		/// <summary>
		/// Version 1 keeps both flags set whatever is passed in. The XML node is rebuilt and
		/// swapped in, and _nodes is repointed so that later AddBundle calls append to the node
		/// inside the document.
		/// </summary>
		public void UpdateVersion(int versionId, bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
		{
			var version = _versions[versionId];
			version.MainBundleChanged = mainBundleChanged;
			version.Mandatory = mandatory;
			version.Servers = servers;

			if (versionId == 1)
			{
				version.MainBundleChanged = true;
				version.Mandatory = true;
			}

			var list = _xmlDoc.SelectNodes("//Version[@Id='" + versionId + "']");
			if (list != null && list.Count > 0)
			{
				var parent = list[0].ParentNode;
				Globals.Assert(parent != null);
				var node = version.CreateNode(_xmlDoc);
				parent.ReplaceChild(node, list[0]);
				_nodes[versionId] = node;
			}
		}

		private class Utf8StringWriter : StringWriter
		{
			public Utf8StringWriter(StringBuilder sb) : base(sb) {}
			public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
		}

		/// <summary>
		/// XPath 1.0 string literals have no escape sequence. Values with both quote kinds are
		/// built with concat; for example, a'b"c becomes concat('a',"'",'b"c').
		/// </summary>
		static string XPathLiteral(string value)
		{
			if (value == null || !value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Replaces the last four characters with "_plaintext.xml", so "history.bin" becomes
		/// "history_plaintext.xml".
		/// </summary>
		string GetPairedFile()
		{
			Globals.Assert (_pathEncrypted != null);

			var path = _pathEncrypted.Substring (0, _pathEncrypted.Length - 4) + "_plaintext.xml";
			return path;
		}

		void Init_FromStream(Stream stream)
		{
			_xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched during Load.
			_xmlDoc.XmlResolver = null;
			_xmlDoc.Load(stream);

			// Uses the first Versions element anywhere in the document. If there is none, both
			// maps stay empty.
			_xmlNodeVersions = _xmlDoc.GetElementsByTagName("Versions").Item(0);
			if(_xmlNodeVersions != null)
			{
				var nodeEnum = _xmlNodeVersions.ChildNodes.GetEnumerator();
				
				if(nodeEnum != null)
					while (nodeEnum.MoveNext())
					{
						var node = nodeEnum.Current as XmlNode;
						
						// Children that do not load as an XmlVersion are skipped.
						var version = XmlTools.LoadXml(node, null, true, null) as XmlVersion;
						if (version != null)
						{
							// Mandatory and mainbundles flag must be present with version 1 (not obsolete version 0)
							if (version.Id <= 1)
							{
								version.Mandatory = true;
								version.MainBundleChanged = true;
							}

							// A duplicate version Id in the file makes Add throw.
							_versions.Add(version.Id, version);
							_nodes.Add(version.Id, node); // To be able to have node lookup.
						}
					}
			}
		}
	}
}
