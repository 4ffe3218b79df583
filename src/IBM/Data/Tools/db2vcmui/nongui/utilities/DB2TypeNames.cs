using IBM.Data.DB2;

namespace IBM.Data.Tools.db2vcmui.nongui.utilities
{
	public class DB2TypeNames
	{
		// a type name that is no cast function, and the cast function that stands for it
		public const string LongVarCharType = "LONG VARCHAR";
		public const string LongVarCharCast = "LONG_VARCHAR";

		/// <summary>
		/// The DB2 SQL type name of a parameter type, as a routine call casts its arguments.
		/// </summary>
		public static string GetTypeName(DB2Type type)
		{
			switch (type)
			{
				case DB2Type.SmallInt: return "SMALLINT";
				case DB2Type.Integer: return "INTEGER";
				case DB2Type.BigInt: return "BIGINT";
				case DB2Type.Double: return "DOUBLE";
				// Float and Double both map to DOUBLE, and Numeric maps to DECIMAL, so a name
				// cannot be mapped back to a single DB2Type.
				case DB2Type.Float: return "DOUBLE";
				case DB2Type.Real: return "REAL";
				case DB2Type.Decimal: return "DECIMAL";
				case DB2Type.Numeric: return "DECIMAL";
				case DB2Type.Char: return "CHAR";
				case DB2Type.VarChar: return "VARCHAR";
				case DB2Type.LongVarChar: return LongVarCharType;
				case DB2Type.Clob: return "CLOB";
				case DB2Type.Date: return "DATE";
				case DB2Type.Time: return "TIME";
				case DB2Type.Timestamp: return "TIMESTAMP";
				case DB2Type.Blob: return "BLOB";
				// Any other type falls back to its enum name in upper case; for example,
				// DB2Type.Xml gives "XML".
				default: return type.ToString().ToUpper();
			}
		}
	}
}
