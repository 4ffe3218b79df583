using System.Text.RegularExpressions;

namespace IBM.Data.Tools.db2vcxml
{
	public class IdentifierHelper
	{
		/// <summary>
		/// Starts with an upper-case letter, _, #, @ or $; lower-case letters never match.
		/// </summary>
		private static readonly Regex OrdinaryName = new Regex("^[A-Z_#@$][A-Z0-9_#@$]*$");

		/// <summary>
		/// The name as the catalog holds it: a "Quoted" name loses its quotes and keeps
		/// its case, an ordinary name is upper-cased.
		/// </summary>
		public static void Normalize(ref string name)
		{
			// A name NameValidator rejects is left unchanged.
			if (!NameValidator.IsValid(name))
				return;
			if (name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"')
				name = name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
			else
				name = name.ToUpper();
		}

		/// <summary>
		/// The name as it goes into an SQL statement: quoted only where it is not an
		/// ordinary upper-case identifier.
		/// </summary>
		public static void Delimit(ref string name)
		{
			// A name such as abc or O'T fails the pattern and is quoted; inner quotes are doubled.
			if (!NameValidator.IsValid(name) || OrdinaryName.IsMatch(name))
				return;
			name = "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}
}
