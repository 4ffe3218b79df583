namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The field a filter item tests.
	/// </summary>
	public enum FilterType
	{
		/// <summary>
		/// Stored and compared as these numbers; keep the values fixed.
		/// </summary>
		Name = 0,
		Schema = 1,
		/// <summary>
		/// Parameter queries drop Language conditions; only list queries apply them.
		/// </summary>
		Language = 2
	}
}
