// Stand-in for IBM's DB2 .NET provider type DB2Parameter, running on PostgreSQL through Npgsql.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace IBM.Data.DB2
{
    /// <summary>
    /// A parameter of a DB2Command. As with DB2, the value is sent as the type given by
    /// DB2Type: a string "8080" of an Integer parameter arrives as the integer 8080.
    /// Character types are sent as untyped text, so the server casts them to what the
    /// statement needs, as DB2 does with character host variables.
    /// </summary>
    public sealed class DB2Parameter : DbParameter
    {
        private string parameterName = "";
        private DB2Type db2Type = DB2Type.VarChar;
        private bool db2TypeSet;
        private ParameterDirection direction = ParameterDirection.Input;
        private bool isNullable;
        private int size;
        private byte precision;
        private byte scale;
        private string sourceColumn = "";
        private bool sourceColumnNullMapping;
        private DataRowVersion sourceVersion = DataRowVersion.Current;
        private object value;

        public DB2Parameter()
        {
        }

        public DB2Parameter(string parameterName, DB2Type dbType)
        {
            ParameterName = parameterName;
            DB2Type = dbType;
        }

        public DB2Parameter(string parameterName, DB2Type dbType, int size)
            : this(parameterName, dbType)
        {
            this.size = size;
        }

        public DB2Parameter(string parameterName, DB2Type dbType, int size, ParameterDirection direction,
            bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
            : this(parameterName, dbType, size)
        {
            Direction = direction;
            this.isNullable = isNullable;
            this.precision = precision;
            this.scale = scale;
            SourceColumn = sourceColumn;
            this.sourceVersion = sourceVersion;
            this.value = value;
        }

        /// <summary>
        /// The DB2 type of the parameter; when never set, the type that suits the value.
        /// </summary>
        public DB2Type DB2Type
        {
            get { return db2TypeSet ? db2Type : TypeOfValue(value); }
            set
            {
                db2Type = value;
                db2TypeSet = true;
            }
        }

        public override DbType DbType
        {
            get { return ToDbType(DB2Type); }
            set { DB2Type = FromDbType(value); }
        }

        public override ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public override bool IsNullable
        {
            get { return isNullable; }
            set { isNullable = value; }
        }

        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? ""; }
        }

        public override int Size
        {
            get { return size; }
            set { size = value; }
        }

        public override byte Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public override byte Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public override string SourceColumn
        {
            get { return sourceColumn; }
            set { sourceColumn = value ?? ""; }
        }

        public override bool SourceColumnNullMapping
        {
            get { return sourceColumnNullMapping; }
            set { sourceColumnNullMapping = value; }
        }

        public override DataRowVersion SourceVersion
        {
            get { return sourceVersion; }
            set { sourceVersion = value; }
        }

        public override object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override void ResetDbType()
        {
            db2Type = DB2Type.VarChar;
            db2TypeSet = false;
        }

        /// <summary>
        /// The Npgsql parameter that carries this one's value (NULL when asNull), converted to
        /// the type of DB2Type. Unnamed, so it binds positionally to $n.
        /// </summary>
        internal NpgsqlParameter ToNpgsqlParameter(bool asNull)
        {
            DB2Type type = DB2Type;
            NpgsqlParameter parameter = new NpgsqlParameter();
            parameter.NpgsqlDbType = ToNpgsqlDbType(type);
            if (asNull || value == null || value == DBNull.Value)
            {
                parameter.Value = DBNull.Value;
                return parameter;
            }
            try
            {
                parameter.Value = ConvertValue(value, type);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                string name = parameterName.Length != 0 ? parameterName : "?";
                throw new DB2Exception(e is OverflowException ? "22003" : "22018", -1,
                    "The value of parameter " + name + " is not valid for type " + type + ": " + e.Message, e);
            }
            return parameter;
        }

        /// <summary>
        /// Stores a value returned by the server (an OUT parameter of a CALL), as the .NET type
        /// of DB2Type when it converts.
        /// </summary>
        internal void SetValueFromServer(object serverValue)
        {
            if (serverValue == null || serverValue == DBNull.Value)
            {
                value = DBNull.Value;
                return;
            }
            try
            {
                value = ConvertValue(serverValue, DB2Type);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                value = serverValue;
            }
        }

        /// <summary>
        /// Maps each DB2Type to the PostgreSQL type that Npgsql sends, whereas IBM's provider binds
        /// DB2 types at a DB2 server. Here Double and Float both become double precision, Decimal
        /// and Numeric both become numeric, and all four binary types become bytea.
        /// </summary>
        internal static NpgsqlDbType ToNpgsqlDbType(DB2Type type)
        {
            switch (type)
            {
                case DB2Type.SmallInt:
                    return NpgsqlDbType.Smallint;
                case DB2Type.Integer:
                    return NpgsqlDbType.Integer;
                case DB2Type.BigInt:
                    return NpgsqlDbType.Bigint;
                case DB2Type.Real:
                    return NpgsqlDbType.Real;
                case DB2Type.Double:
                case DB2Type.Float:
                    return NpgsqlDbType.Double;
                case DB2Type.Decimal:
                case DB2Type.Numeric:
                    return NpgsqlDbType.Numeric;
                case DB2Type.Date:
                    return NpgsqlDbType.Date;
                case DB2Type.Time:
                    return NpgsqlDbType.Time;
                case DB2Type.Timestamp:
                    return NpgsqlDbType.Timestamp;
                case DB2Type.Binary:
                case DB2Type.VarBinary:
                case DB2Type.LongVarBinary:
                case DB2Type.Blob:
                    return NpgsqlDbType.Bytea;
                case DB2Type.Xml:
                    return NpgsqlDbType.Xml;
                case DB2Type.Boolean:
                    return NpgsqlDbType.Boolean;
                default:
                    // Char, VarChar, LongVarChar, Graphic, VarGraphic, LongVarGraphic, Clob, DbClob
                    return NpgsqlDbType.Unknown;
            }
        }

        private static DbType ToDbType(DB2Type type)
        {
            switch (type)
            {
                case DB2Type.SmallInt:
                    return DbType.Int16;
                case DB2Type.Integer:
                    return DbType.Int32;
                case DB2Type.BigInt:
                    return DbType.Int64;
                case DB2Type.Real:
                    return DbType.Single;
                case DB2Type.Double:
                case DB2Type.Float:
                    return DbType.Double;
                case DB2Type.Decimal:
                case DB2Type.Numeric:
                    return DbType.Decimal;
                case DB2Type.Date:
                    return DbType.Date;
                case DB2Type.Time:
                    return DbType.Time;
                case DB2Type.Timestamp:
                    return DbType.DateTime;
                case DB2Type.Char:
                case DB2Type.Graphic:
                    return DbType.StringFixedLength;
                case DB2Type.Binary:
                case DB2Type.VarBinary:
                case DB2Type.LongVarBinary:
                case DB2Type.Blob:
                    return DbType.Binary;
                case DB2Type.Xml:
                    return DbType.Xml;
                case DB2Type.Boolean:
                    return DbType.Boolean;
                default:
                    return DbType.String;
            }
        }

        private static DB2Type FromDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Byte:
                case DbType.SByte:
                case DbType.Int16:
                    return DB2Type.SmallInt;
                case DbType.UInt16:
                case DbType.Int32:
                    return DB2Type.Integer;
                case DbType.UInt32:
                case DbType.Int64:
                    return DB2Type.BigInt;
                case DbType.Single:
                    return DB2Type.Real;
                case DbType.Double:
                    return DB2Type.Double;
                case DbType.UInt64:
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric:
                    return DB2Type.Decimal;
                case DbType.Date:
                    return DB2Type.Date;
                case DbType.Time:
                    return DB2Type.Time;
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return DB2Type.Timestamp;
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    return DB2Type.Char;
                case DbType.Binary:
                    return DB2Type.Blob;
                case DbType.Boolean:
                    return DB2Type.Boolean;
                case DbType.Xml:
                    return DB2Type.Xml;
                default:
                    return DB2Type.VarChar;
            }
        }

        private static DB2Type TypeOfValue(object value)
        {
            if (value is short || value is byte || value is sbyte)
            {
                return DB2Type.SmallInt;
            }
            if (value is int || value is ushort)
            {
                return DB2Type.Integer;
            }
            if (value is long || value is uint)
            {
                return DB2Type.BigInt;
            }
            if (value is float)
            {
                return DB2Type.Real;
            }
            if (value is double)
            {
                return DB2Type.Double;
            }
            if (value is decimal || value is ulong)
            {
                return DB2Type.Decimal;
            }
            if (value is DateTime)
            {
                return DB2Type.Timestamp;
            }
            if (value is TimeSpan)
            {
                return DB2Type.Time;
            }
            if (value is byte[])
            {
                return DB2Type.Blob;
            }
            if (value is bool)
            {
                return DB2Type.Boolean;
            }
            return DB2Type.VarChar;
        }

        /// <summary>Converts a value to the .NET type that stands for the DB2 type.</summary>
        private static object ConvertValue(object value, DB2Type type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case DB2Type.SmallInt:
                    return ToWholeNumber(value, typeof(short));
                case DB2Type.Integer:
                    return ToWholeNumber(value, typeof(int));
                case DB2Type.BigInt:
                    return ToWholeNumber(value, typeof(long));
                case DB2Type.Real:
                    return Convert.ToSingle(value, invariant);
                case DB2Type.Double:
                case DB2Type.Float:
                    return Convert.ToDouble(value, invariant);
                case DB2Type.Decimal:
                case DB2Type.Numeric:
                    return Convert.ToDecimal(value, invariant);
                case DB2Type.Date:
                    return ToDateTime(value).Date;
                case DB2Type.Time:
                    return ToTime(value);
                case DB2Type.Timestamp:
                    return DateTime.SpecifyKind(ToDateTime(value), DateTimeKind.Unspecified);
                case DB2Type.Binary:
                case DB2Type.VarBinary:
                case DB2Type.LongVarBinary:
                case DB2Type.Blob:
                    if (value is string)
                    {
                        return Encoding.UTF8.GetBytes((string)value);
                    }
                    return (byte[])value;
                case DB2Type.Boolean:
                    return ToBoolean(value);
                default:
                    if (value is byte[])
                    {
                        return Encoding.UTF8.GetString((byte[])value);
                    }
                    return Convert.ToString(value, invariant);
            }
        }

        private static object ToWholeNumber(object value, Type target)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            string text = value as string;
            if (text != null)
            {
                long whole;
                if (!long.TryParse(text.Trim(), NumberStyles.Integer, invariant, out whole))
                {
                    // "12.0" and "1E3" as DB2 accepts them for an integer
                    decimal number = decimal.Parse(text.Trim(), NumberStyles.Float, invariant);
                    if (number != decimal.Truncate(number))
                    {
                        throw new FormatException("'" + text + "' is not a whole number.");
                    }
                    whole = decimal.ToInt64(number);
                }
                return Convert.ChangeType(whole, target, invariant);
            }
            return Convert.ChangeType(value, target, invariant);
        }

        private static readonly string[] Db2DateTimeFormats =
        {
            "yyyy-MM-dd-HH.mm.ss.FFFFFFF",
            "yyyy-MM-dd-HH.mm.ss",
            "yyyy-MM-dd HH.mm.ss.FFFFFFF",
            "yyyy-MM-dd HH.mm.ss"
        };

        private static DateTime ToDateTime(object value)
        {
            string text = value as string;
            if (text != null)
            {
                DateTime parsed;
                text = text.Trim();
                if (DateTime.TryParseExact(text, Db2DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    return parsed;
                }
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).DateTime;
            }
            if (value is DateOnly)
            {
                return ((DateOnly)value).ToDateTime(TimeOnly.MinValue);
            }
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        private static TimeSpan ToTime(object value)
        {
            if (value is TimeSpan)
            {
                return (TimeSpan)value;
            }
            if (value is TimeOnly)
            {
                return ((TimeOnly)value).ToTimeSpan();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).TimeOfDay;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            // DB2's ISO time form is hh.mm.ss
            if (text.Length == 8 && text[2] == '.' && text[5] == '.')
            {
                text = text.Replace('.', ':');
            }
            return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
        }

        private static bool ToBoolean(object value)
        {
            string text = value as string;
            if (text != null)
            {
                switch (text.Trim().ToUpperInvariant())
                {
                    case "1":
                    case "Y":
                    case "YES":
                    case "T":
                    case "TRUE":
                        return true;
                    case "0":
                    case "N":
                    case "NO":
                    case "F":
                    case "FALSE":
                        return false;
                }
            }
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
