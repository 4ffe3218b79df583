using System.Collections;
using System.Text;

namespace IBM.Data.Tools.db2vcmui.nongui.utilities
{
	public class NameFormatter
	{
		/// <summary>
		/// A qualified name split at the dots that stand outside quotes: [schema, name].
		/// </summary>
		public static ArrayList SplitQualifiedName(string qualifiedName)
		{
			ArrayList parts = new ArrayList();
			if (qualifiedName == null)
				return parts;
			StringBuilder part = new StringBuilder();
			bool quoted = false;
			// Each quote flips the quoted state, so a doubled quote flips it twice and leaves it
			// unchanged. For example, "a.b".c gives ["\"a.b\"", "c"]. A name with two unquoted
			// dots gives three parts, and an empty name gives [""].
			foreach (char c in qualifiedName.Trim())
			{
				if (c == '"')
					quoted = !quoted;
				if (c == '.' && !quoted)
				{
					parts.Add(part.ToString().Trim());
					part.Length = 0;
				}
				else
					part.Append(c);
			}
			parts.Add(part.ToString().Trim());
			return parts;
		}

		/// <summary>
		/// A part of a name as it is shown: without its quotes.
		/// </summary>
		public static string RemoveQuotes(string part)
		{
			if (part != null && part.Length > 1 && part[0] == '"' && part[part.Length - 1] == '"')
				return part.Substring(1, part.Length - 2).Replace("\"\"", "\"");
			return part;
		}

		/// <summary>
		/// The name in quotes, its own quotes doubled.
		/// </summary>
		public static string GetSafeDelimited(string name)
		{
			// Quotes are removed first, so an already delimited name is not double-wrapped: a"b
			// and "a""b" both give "a""b". A null name gives "".
			return "\"" + RemoveQuotes(name == null ? "" : name).Replace("\"", "\"\"") + "\"";
		}
	}
}
