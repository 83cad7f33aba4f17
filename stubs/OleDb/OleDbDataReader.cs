// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: reads SQLite rows back with the .NET types Jet gives.
namespace System.Data.OleDb
{
    using System.Globalization;
    using Mono.Data.Sqlite;

    /// <summary>
    /// Values come back by the column's declared type: INTEGER (also COUNTER) as Int32, SINGLE as
    /// Single, DATETIME/DATE as DateTime (stored text 'yyyy-MM-dd HH:mm:ss', or a number read as an
    /// OLE date, so a stored 0 is 1899-12-30), VARCHAR/TEXT as String. Computed columns keep their
    /// SQLite value (integers that fit as Int32, e.g. @@IDENTITY). NULL is DBNull.
    /// </summary>
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SqliteCommand _cmd;
        private readonly SqliteDataReader _reader;
        private readonly int[] _ordinal;        // visible column -> SQLite column (placeholder hidden)
        private readonly string[] _names;
        private readonly Type[] _types;

        internal OleDbDataReader(SqliteCommand cmd, SqliteDataReader reader)
        {
            _cmd = cmd;
            _reader = reader;
            int count = 0;
            for (int i = 0; i < reader.FieldCount; i++)
                if (reader.GetName(i) != JetSql.Placeholder) count++;
            _ordinal = new int[count];
            _names = new string[count];
            _types = new Type[count];
            for (int i = 0, k = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i) == JetSql.Placeholder) continue;
                _ordinal[k] = i;
                _names[k] = reader.GetName(i);
                _types[k] = AccessType(reader.GetDataTypeName(i));
                k++;
            }
        }

        internal int FieldCount
        {
            get { return _names.Length; }
        }

        public bool Read()
        {
            try
            {
                return _reader.Read();
            }
            catch (SqliteException e)
            {
                throw OleDbException.FromSqlite(e);
            }
        }

        /// <summary>Column by name, case-insensitive as in Jet.</summary>
        public object this[string name]
        {
            get
            {
                for (int k = 0; k < _names.Length; k++)
                    if (string.Equals(_names[k], name, StringComparison.OrdinalIgnoreCase))
                        return GetValue(k);
                throw new IndexOutOfRangeException(name);
            }
        }

        /// <summary>One row per column with ColumnName, ColumnOrdinal and DataType.</summary>
        public DataTable GetSchemaTable()
        {
            DataTable table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            for (int k = 0; k < _names.Length; k++)
                table.Rows.Add(_names[k], k, _types[k] ?? typeof(object));
            return table;
        }

        public void Dispose()
        {
            _reader.Dispose();
            _cmd.Dispose();
        }

        internal object GetValue(int k)
        {
            int i = _ordinal[k];
            Type type = _types[k];
            if (_reader.IsDBNull(i))
                return DBNull.Value;
            object raw = Raw(i, type);
            IFormatProvider inv = CultureInfo.InvariantCulture;

            if (type == typeof(DateTime))
            {
                if (raw is string)
                {
                    DateTime d;
                    string[] formats = { JetSql.DateFormat, "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };
                    return DateTime.TryParseExact((string)raw, formats, inv, DateTimeStyles.None, out d) ? (object)d : raw;
                }
                return DateTime.FromOADate(Convert.ToDouble(raw, inv));
            }
            if (type == typeof(string))
                return Convert.ToString(raw, inv);
            if (raw is string)
                return raw;
            if (type == typeof(int) || type == null)
            {
                if (raw is long)
                {
                    long l = (long)raw;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : raw;
                }
                return type == null ? raw : (object)Convert.ToInt32(raw, inv);
            }
            if (type == typeof(float))
                return Convert.ToSingle(raw, inv);
            return raw;
        }

        /// <summary>
        /// The stored value by its SQLite storage class (long, double, string, else Mono's value),
        /// trying first the getter that the declared type makes most likely.
        /// </summary>
        private object Raw(int i, Type type)
        {
            int first = type == typeof(string) || type == typeof(DateTime) ? 2 : type == typeof(float) ? 1 : 0;
            for (int n = 0; n < 3; n++)
            {
                try
                {
                    switch ((first + n) % 3)
                    {
                        case 0: return _reader.GetInt64(i);
                        case 1: return _reader.GetDouble(i);
                        default: return _reader.GetString(i);
                    }
                }
                catch (InvalidCastException)
                {
                }
            }
            return _reader.GetValue(i);
        }

        /// <summary>.NET type Jet gives for a declared column type; null for computed columns and others.</summary>
        private static Type AccessType(string declared)
        {
            string t = (declared ?? "").ToUpperInvariant();
            int cut = t.IndexOfAny(new char[] { '(', ' ' });
            if (cut >= 0) t = t.Substring(0, cut);
            switch (t)
            {
                case "INTEGER":
                case "INT":
                case "LONG":
                case "COUNTER":
                    return typeof(int);
                case "SINGLE":
                    return typeof(float);
                case "DATETIME":
                case "DATE":
                    return typeof(DateTime);
                case "VARCHAR":
                case "TEXT":
                case "STRING":
                    return typeof(string);
                default:
                    return null;
            }
        }
    }
}
