using System.Xml;
using System.Xml.Serialization;
using Core;

namespace Scheduling
{
	/// <summary>
	/// A bundle in a version of the client version history: its download URLs, MD5 and size.
	/// </summary>
	[XmlType("Bundle")]
	public class XmlBundle
	{
		/// <summary>
		/// XmlSerializer writes these fields as attributes of a Bundle element and needs the
		/// parameterless constructor below.
		/// </summary>
		[XmlAttribute]
		public string Id;

		[XmlAttribute]
		public string UrlLive;

		[XmlAttribute]
		public string UrlTest;

		[XmlAttribute]
		public string MD5;

		[XmlAttribute]
		public long Size;

		public XmlBundle()
		{
		}

		public XmlBundle(string id, string urlLive, string urlTest, string md5, long size)
		{
			Id = id;
			UrlLive = urlLive;
			UrlTest = urlTest;
			MD5 = md5;
			Size = size;
		}

		public XmlNode CreateNode(XmlDocument document)
		{
			return XmlTools.CreateNode(document, this);
		}
	}
}
