using System.Xml;

namespace SolvoTro.Util.Xml
{
	/// <summary>
	/// Reads values out of configuration and data documents.
	/// </summary>
	public class PathUtils
	{
		/// <summary>
		/// The node's text, untrimmed; null when it is empty, so callers can skip a value-less
		/// element.
		/// </summary>
		public static string GetNodeValue(XmlNode node)
		{
			string strValue = node.InnerText;
			return strValue.Length == 0 ? null : strValue;
		}

		/// <summary>
		/// The value of the node at the path below the element, or the default when there is no
		/// such node or it is empty.
		/// </summary>
		public static string GetElementValue(XmlElement element, string path, string defaultValue)
		{
			XmlNode node = element.SelectSingleNode(path);
			string strValue = node == null ? null : GetNodeValue(node);
			return strValue == null ? defaultValue : strValue;
		}
	}
}
