// Stand-in for SQL Server Compact: SqlCeDataReader reads a Mono.Data.Sqlite reader and gives each
// value in the type SQL Server Compact gives for the column's declared type.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : IDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            this.command = command;
            this.inner = inner;
        }

        public int FieldCount { get { return inner.FieldCount; } }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public bool IsClosed { get { return inner.IsClosed; } }
        public int Depth { get { return 0; } }
        public int RecordsAffected { get { return inner.RecordsAffected; } }

        public bool Read()
        {
            return SqlCeException.Run(() => inner.Read());
        }

        public void Close()
        {
            if (!inner.IsClosed)
            {
                inner.Close();
                command.Dispose();
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The declared column type, e.g. "int" for "int", "nvarchar" for "nvarchar (50)"; empty for an
        /// expression such as COUNT(*).
        /// </summary>
        private string BaseType(int i)
        {
            return Regex.Match(inner.GetDataTypeName(i) ?? "", @"^\w*").Value.ToLowerInvariant();
        }

        public object GetValue(int i)
        {
            object value = SqlCeException.Run(() => inner.GetValue(i));
            if (value is DBNull)
            {
                return value;
            }
            switch (BaseType(i))
            {
                case "int":
                case "integer":
                    return Convert.ToInt32(value);
                case "bigint":
                    return Convert.ToInt64(value);
                case "":
                    // An integer expression (COUNT(*), an identity) comes back as int when it fits.
                    return value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue ? (object)(int)(long)value : value;
                default:
                    return value;
            }
        }

        public int GetInt32(int i) { return (int)GetValue(i); }
        public string GetString(int i) { return (string)GetValue(i); }
        public bool IsDBNull(int i) { return GetValue(i) is DBNull; }
        /// <summary>
        /// The column's own name: SQLite tells apart columns of the same name from joined tables
        /// as "Name:1", SQL Server Compact names each as its table does.
        /// </summary>
        public string GetName(int i) { return Regex.Replace(inner.GetName(i), @":\d+$", ""); }

        /// <summary>
        /// The first column of that name, whatever its case.
        /// </summary>
        public int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
            {
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public string GetDataTypeName(int i) { return inner.GetDataTypeName(i); }
        /// <summary>
        /// Reads the current row's value, so it needs a row and gives DBNull's type for a null,
        /// unlike SQL Server Compact, which gives the column's declared type.
        /// </summary>
        public Type GetFieldType(int i) { return GetValue(i).GetType(); }
        public bool GetBoolean(int i) { return (bool)GetValue(i); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public DateTime GetDateTime(int i) { return (DateTime)GetValue(i); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return (double)GetValue(i); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return (Guid)GetValue(i); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public bool NextResult() { return false; }
        public IDataReader GetData(int i) { throw new NotSupportedException(); }
        /// <summary>
        /// GetBytes and GetChars throw NotSupportedException in this stub, unlike SQL Server
        /// Compact, which copies a column's bytes or characters into the buffer.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        /// <summary>
        /// ColumnName, ColumnOrdinal, ColumnSize and ProviderType (the SqlDbType) of each column.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            // Has only these four columns, unlike SQL Server Compact's schema table, which also
            // carries others such as AllowDBNull and IsKey.
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("ProviderType", typeof(int));
            for (int i = 0; i < FieldCount; i++)
            {
                Match size = Regex.Match(inner.GetDataTypeName(i) ?? "", @"\(\s*(\d+)\s*\)");
                SqlDbType type;
                int defaultSize;
                switch (BaseType(i))
                {
                    case "bigint": type = SqlDbType.BigInt; defaultSize = 8; break;
                    case "float": type = SqlDbType.Float; defaultSize = 8; break;
                    case "bit": type = SqlDbType.Bit; defaultSize = 1; break;
                    case "datetime": type = SqlDbType.DateTime; defaultSize = 8; break;
                    case "uniqueidentifier": type = SqlDbType.UniqueIdentifier; defaultSize = 16; break;
                    case "nvarchar": type = SqlDbType.NVarChar; defaultSize = 4000; break;
                    case "ntext": type = SqlDbType.NText; defaultSize = 536870911; break;
                    default: type = SqlDbType.Int; defaultSize = 4; break;
                }
                schema.Rows.Add(GetName(i), i, size.Success ? int.Parse(size.Groups[1].Value) : defaultSize, (int)type);
            }
            return schema;
        }
    }
}
