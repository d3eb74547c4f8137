/*
 * Builds a tree of tagged elements with attributes and text, and turns it into markup text by
 * recursive serialization. AddChild links a child both ways so that Parent and Children agree.
 */
using System.Collections.Generic;

namespace Markup
{
	public class XmlElement2
	{
		public XmlElement2 Parent;

		public string TagName;

		public List<XmlElement2> Children;

		public string InnerText;

		public Dictionary<string, string> Attributes;

		public XmlElement2(string tagName)
		{
			TagName = tagName;
			Children = new List<XmlElement2>();
			Attributes = new Dictionary<string, string>();
			InnerText = string.Empty;
		}

		/// <summary>
		/// Writes the open tag with attributes in dictionary order, then each child two spaces
		/// deeper, then InnerText, then the close tag. With pretty false there is no padding or
		/// newline, so a child b inside a comes out as &lt;a&gt;&lt;b&gt;&lt;/b&gt;&lt;/a&gt;.
		/// </summary>
		public string Serialize(bool pretty, int indent)
		{
			string newline = string.Empty;
			string padding = string.Empty;
			if (pretty)
			{
				for (int i = 0; i < indent; i++)
				{
					padding += " ";
				}
				newline = "\n";
			}
			string text = padding + "<" + TagName;
			foreach (string key in Attributes.Keys)
			{
				text = text + " " + key + "=\"" + Attributes[key] + "\"";
			}
			text += ">";
			foreach (XmlElement2 child in Children)
			{
				text = text + newline + child.Serialize(pretty, indent + 2);
			}
			if (InnerText != string.Empty)
			{
				text += InnerText;
			}
			text += newline;
			return (text += padding) + "</" + TagName + ">";
		}

		public void AddChild(XmlElement2 child)
		{
			child.Parent = this;
			Children.Add(child);
		}
	}
}
