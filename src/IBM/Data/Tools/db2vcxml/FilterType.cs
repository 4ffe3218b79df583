namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The field a filter item tests.
	/// </summary>
	public enum FilterType
	{
		Name = 0,
		Column = Name,
		Schema = 1,
		Language = 2
	}
}
