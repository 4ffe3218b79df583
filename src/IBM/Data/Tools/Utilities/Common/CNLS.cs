/*
 * Gives the library's message texts by key from the assembly's Messages resource and fills the
 * text's placeholders from arguments.
 */
using System.Resources;

namespace IBM.Data.Tools.Utilities.Common
{
	/// <summary>
	/// The library's message texts, from its Messages resource.
	/// </summary>
	public class CNLS
	{
		private static readonly ResourceManager messages =
			new ResourceManager("IBM.Data.Tools.Utilities.Common.Messages", typeof(CNLS).Assembly);

		public static string loadString(string key)
		{
			string text = messages.GetString(key);
			// A key with no text comes back as the key itself.
			return (text != null) ? text : key;
		}

		public static string loadString(string key, string[] args)
		{
			return string.Format(loadString(key), args);
		}
	}
}
