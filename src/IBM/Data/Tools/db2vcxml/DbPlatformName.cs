/*
 * Numbers a connection's server platforms; aliases share one value, so DB2LUW and IBMDATA_DB2LUW
 * both equal LUW (1).
 */
namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The server platform of a connection.
	/// </summary>
	public enum DbPlatformName
	{
		LUW = 1,
		DB2LUW = LUW,
		IBMDATA_DB2LUW = LUW,
		UDB390 = 2,
		ZOS = UDB390,
		IBMDATA_DB2ZOS = UDB390,
		AS400 = 3,
		AS = AS400,
		ISeries = AS400,
		DB2ZOS = 4,
		IDS = 5,
		INF = 6,
		LUWV9 = 7,
		IBMDATA_ODBCDB2NT = 8,
		IBMDATA_ODBCDB2UNIX = 9,
		IBMDATA_ODBCDB2WIN = 10,
		IBMDATA_OLEDB = 11
	}
}
