// Stand-in for IBM's DB2 .NET provider type DB2Type, running on PostgreSQL through Npgsql.
namespace IBM.Data.DB2
{
    /// <summary>
    /// The DB2 data type of a parameter. Each value is sent to PostgreSQL as the matching
    /// PostgreSQL type (see DB2Parameter).
    /// </summary>
    public enum DB2Type
    {
        SmallInt = 1,
        Integer = 2,
        BigInt = 3,
        Real = 4,
        Double = 5,
        Float = 6,
        Decimal = 7,
        Numeric = 8,
        Date = 9,
        Time = 10,
        Timestamp = 11,
        Char = 12,
        VarChar = 13,
        LongVarChar = 14,
        Binary = 15,
        VarBinary = 16,
        LongVarBinary = 17,
        Graphic = 18,
        VarGraphic = 19,
        LongVarGraphic = 20,
        Clob = 21,
        Blob = 22,
        DbClob = 23,
        Xml = 24,
        Boolean = 25
    }
}
