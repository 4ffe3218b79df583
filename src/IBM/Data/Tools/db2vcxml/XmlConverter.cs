using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
	public class XmlConverter
	{
		/// <summary>
		/// The inner text of the node at the path, null when there is none.
		/// </summary>
		public static string GetNodeText(XmlDocument document, string path)
		{
			// No document, or a path NameValidator rejects, gives null without running the XPath.
			if (document == null || !NameValidator.IsValid(path))
				return null;
			XmlNode node = document.SelectSingleNode(path);
			return (node != null) ? node.InnerText : null;
		}

		/// <summary>
		/// Parses the text; false when it is no well-formed XML document.
		/// </summary>
		public static bool IsWellFormed(string xml, out XmlDocument document)
		{
			// document stays null on every false return.
			document = null;
			if (!NameValidator.IsValid(xml))
				return false;
			try
			{
				XmlDocument parsed = new XmlDocument();
				parsed.LoadXml(xml);
				document = parsed;
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}
	}
}
