namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The kinds of database object the tasks work on; names that mean one thing share a value.
	/// </summary>
	public enum ObjectType
	{
		Table = 1,
		View = 2,
		Trigger = 3,
		Index = 4,
		Procedure = 5,
		Function = 6,
		Schema = 7,
		Tablespace = 8,
		DATATYPE = 9,
		Query = 10,
		ROUTINE = 11,
		SPROC = 12,
		/// <summary>
		/// These aliases equal SPROC, so ToString may give any one of these names.
		/// </summary>
		ExecuteRoutine = SPROC,
		DB2DADXWebService = SPROC,
		DeployADXWebService = SPROC,
		spUpdatePassword = SPROC,
		TUDF = 13,
		TableFunction = TUDF,
		SUDF = 14,
		ScalarFunction = SUDF
	}
}
