using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Core;

namespace Scheduling
{
	/// <summary>
	/// A version of the client version history: whether it changed the main bundle, whether it is mandatory,
	/// its servers and the bundles it changed.
	/// </summary>
	[XmlType("Version")]
	public class XmlVersion
	{
		[XmlAttribute]
		public int Id;

		[XmlAttribute]
		public bool MainBundleChanged;

		[XmlAttribute]
		public bool Mandatory;

		[XmlArray, XmlArrayItem("Server")]
		public XmlAppServer[] Servers;

		/// <summary>
		/// Initialised here so that AddBundle and Bundle work on a version that was built without
		/// any bundles.
		/// </summary>
		[XmlArray("Bundles"), XmlArrayItem("Bundle")]
		public List<XmlBundle> BundleList = new List<XmlBundle>();

		public XmlVersion()
		{
		}

		/// <summary>
		/// Servers stays null when built through the parameterless constructor unless the XML
		/// supplies it.
		/// </summary>
		public XmlVersion(int id, bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
		{
			Id = id;
			MainBundleChanged = mainBundleChanged;
			Mandatory = mandatory;
			Servers = servers;
		}

		public void AddBundle(XmlBundle bundle)
		{
			BundleList.Add(bundle);
		}

		/// <summary>
		/// The bundle of that id in this version, null if this version did not change it.
		/// </summary>
		public XmlBundle Bundle(string bundleId)
		{
			// Returns the first match when several bundles share an id.
			return BundleList.Find(b => b.Id == bundleId);
		}

		public void RemoveAllBundles()
		{
			BundleList.Clear();
		}

		/// <summary>
		/// Does nothing when this version holds no bundle of that id.
		/// </summary>
		public void UpdateMd5(string bundleId, string md5)
		{
			XmlBundle bundle = Bundle(bundleId);
			if (bundle != null) bundle.MD5 = md5;
		}

		public void UpdateSize(string bundleId, long size)
		{
			XmlBundle bundle = Bundle(bundleId);
			if (bundle != null) bundle.Size = size;
		}

		public XmlNode CreateNode(XmlDocument document)
		{
			return XmlTools.CreateNode(document, this);
		}
	}
}
