using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The library's settings, read once from db2vdbax.settings beside the library:
	/// one "key = value" a line, '#' starts a comment, an empty value is unset.
	/// </summary>
	public class DbConfig
	{
		public const string FileName = "db2vdbax.settings";

		// the most rows a query hands back; -1 when unset: no limit
		public static void GetMaxRows(out int maxRows)
		{
			maxRows = ReadInt("maxRows", -1);
		}

		// the command timeout in seconds; 30 when unset
		public static void GetCommandTimeout(out int timeoutSeconds)
		{
			timeoutSeconds = ReadInt("commandTimeout", 30);
		}

		// the z/OS build utility; false when unset
		public static bool GetBuildUtility(out string buildUtility)
		{
			buildUtility = Read("buildUtility");
			return NameValidator.IsValid(buildUtility);
		}

		// the script statement separator; empty when unset
		public static void GetStatementSeparator(out string separator)
		{
			separator = Read("statementSeparator");
			if (separator == null)
				separator = "";
		}

		internal static bool IsTraceOn()
		{
			string trace = Read("trace");
			// Trace is on only for "on" or "true" in any case; any other value, or no value,
			// leaves it off.
			return trace != null && (string.Compare(trace, "on", true) == 0 || string.Compare(trace, "true", true) == 0);
		}

		private static int ReadInt(string key, int unset)
		{
			int value;
			string text = Read(key);
			// A value that does not parse falls back to the default; for example, commandTimeout =
			// 30s gives 30.
			if (text == null || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return unset;
			return value;
		}

		private static string Read(string key)
		{
			string value;
			return settings.Value.TryGetValue(key, out value) ? value : null;
		}

		// the settings file, read once: the first value of each key (null when empty), case-insensitive
		private static readonly Lazy<Dictionary<string, string>> settings = new Lazy<Dictionary<string, string>>(delegate()
		{
			Dictionary<string, string> read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string path = Path.Combine(Path.GetDirectoryName(typeof(DbConfig).Assembly.Location), FileName);
			// With no settings file, every key is unset and the defaults apply.
			if (!File.Exists(path))
				return read;
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				int equals = text.IndexOf('=');
				// Only a leading '#' starts a comment. In "maxRows = 5 # note" the value is "5 #
				// note", which does not parse. A line without '=', or with '=' first, is skipped.
				if (text.StartsWith("#") || equals <= 0)
					continue;
				string key = text.Substring(0, equals).Trim();
				string value = text.Substring(equals + 1).Trim();
				// Keys ignore case and the first occurrence wins; later duplicates are ignored,
				// even when the first value was empty.
				if (!read.ContainsKey(key))
					read[key] = (value.Length != 0) ? value : null;
			}
			return read;
		});
	}
}
