/*
 * Static helpers that build XML elements and attributes through a node's OwnerDocument, so each
 * new item is created by the same document it is attached to.
 */
using System.Xml;

namespace RemoteExtensions
{
	class XmlHelper
	{
		/// <summary>
		/// The node must sit inside a document: an XmlDocument's own OwnerDocument is null.
		/// </summary>
		public static XmlNode AddChildNode(XmlNode node, string name)
		{
			XmlDocument doc = node.OwnerDocument;
			XmlNode childNode = doc.CreateElement(name);
			node.AppendChild(childNode);

			return childNode;
		}

		public static XmlNode AddChildNode(XmlNode node, string name, string text)
		{
			XmlDocument doc = node.OwnerDocument;
			XmlNode childNode = doc.CreateElement(name);
			childNode.InnerText = text;
			node.AppendChild(childNode);

			return childNode;
		}

		public static void AddAttribute(XmlNode node, string name, string value)
		{
			XmlDocument doc = node.OwnerDocument;
			XmlAttribute attribute = doc.CreateAttribute(name);
			attribute.Value = value;

			// SetNamedItem replaces any existing attribute with the same name rather than adding a
			// duplicate.
			node.Attributes.SetNamedItem(attribute);
		}
	}
}
