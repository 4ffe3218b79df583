namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The server version of a connection.
	/// </summary>
	public enum DbPlatformVersion
	{
		V7 = 1,
		ZosV7 = 2,
		IBMDATA_V8 = 3,
		IBMDATA_V9 = 4,
		DB2LUW_VERSION_91 = IBMDATA_V9,
		UDB390V8 = 5,
		DB2ZOS_VERSION_8 = UDB390V8
	}
}
