namespace IBM.Data.Tools.db2vcxml
{
	public class NameValidator
	{
		/// <summary>
		/// A usable string: not null and not empty.
		/// </summary>
		public static bool IsValid(string value)
		{
			return value != null && value.Length != 0;
		}
	}
}
