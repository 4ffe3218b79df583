using System;
using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Reads connection XML: one element
	/// &lt;connection name="..." server="host[:port]" database="..." userId="..." password="..."
	/// schema="..." owner="..." options="key=value;" platform="LUW" version="IBMDATA_V9"/&gt;.
	/// Every attribute but server and database may be left out; platform and version take
	/// the names of DbPlatformName and DbPlatformVersion (LUW and IBMDATA_V9 when left out).
	/// </summary>
	public class XmlHelper
	{
		public static CatalogOptions ReadConnection(string xml)
		{
			XmlDocument document;
			if (!XmlConverter.IsWellFormed(xml, out document))
				return null;
			// Only the root element is read; the connection must be the root.
			return ReadConnection(document.DocumentElement);
		}

		public static CatalogOptions ReadConnection(XmlNode node)
		{
			// A whole document is accepted in place of its root element.
			if (node is XmlDocument)
				node = ((XmlDocument)node).DocumentElement;
			// The element name must be exactly "connection", case included; anything else gives
			// null.
			if (node == null || node.Name != "connection" || node.Attributes == null)
				return null;
			try
			{
				DbPlatformName platform = DbPlatformName.LUW;
				DbPlatformVersion version = DbPlatformVersion.IBMDATA_V9;
				// Enum.Parse ignores case; an unknown name throws ArgumentException, which the
				// catch turns into null. A numeric string also parses, even one no member has.
				if (NameValidator.IsValid(Attribute(node, "platform")))
					platform = (DbPlatformName)Enum.Parse(typeof(DbPlatformName), Attribute(node, "platform"), true);
				if (NameValidator.IsValid(Attribute(node, "version")))
					version = (DbPlatformVersion)Enum.Parse(typeof(DbPlatformVersion), Attribute(node, "version"), true);
				return new CatalogOptions(Attribute(node, "name"), Attribute(node, "server"), Attribute(node, "database"),
					Attribute(node, "userId"), Attribute(node, "password"), Attribute(node, "schema"),
					Attribute(node, "owner"), Attribute(node, "options"), platform, version);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// The name of the object kind as the messages show it.
		/// </summary>
		public static string GetObjectTypeName(ObjectType type)
		{
			switch (type)
			{
				case ObjectType.Table: return "Tables";
				case ObjectType.View: return "Views";
				case ObjectType.Trigger: return "Triggers";
				case ObjectType.Index: return "Indexes";
				case ObjectType.Procedure: return "Procedures";
				case ObjectType.Function: return "Functions";
				case ObjectType.Schema: return "Schemas";
				case ObjectType.Tablespace: return "Tablespaces";
				case ObjectType.DATATYPE: return "Data types";
				// Other kinds, such as SPROC and its aliases, show the enum name.
				default: return type.ToString();
			}
		}

		private static string Attribute(XmlNode node, string name)
		{
			// Attribute names match case-sensitively; a missing attribute gives null, not an empty
			// string.
			XmlAttribute attribute = node.Attributes[name];
			return (attribute != null) ? attribute.Value : null;
		}
	}
}
