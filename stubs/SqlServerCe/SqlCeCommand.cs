// Stand-in for SQL Server Compact: SqlCeCommand runs each statement on SQLite through
// Mono.Data.Sqlite, rewriting only the SQL Server Compact forms that SQLite reads otherwise.
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection connection;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();
        private SqlCeDataReader openReader;

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeTransaction Transaction { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// SQLite prepares each statement when it runs, so there is nothing to do beforehand.
        /// </summary>
        public void Prepare()
        {
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Build())
            {
                int rows = SqlCeException.Run(() => command.ExecuteNonQuery());
                // An identity (0,1) is kept in SQLite's rowid, which counts from 1; a trigger moves
                // each new row down to the seed, as SQL Server Compact numbers it.
                Match identity = Regex.Match(CommandText, @"^\s*CREATE\s+TABLE\s+(\w+)\s*\(\s*(\w+)\s+int\s+IDENTITY\s*\(\s*0\s*,\s*1\s*\)", RegexOptions.IgnoreCase);
                if (identity.Success)
                {
                    command.CommandText = string.Format("CREATE TRIGGER [{0}_identity] AFTER INSERT ON [{0}] BEGIN UPDATE [{0}] SET [{1}] = NEW.[{1}] - 1 WHERE [{1}] = NEW.[{1}]; END", identity.Groups[1].Value, identity.Groups[2].Value);
                    command.Parameters.Clear();
                    SqlCeException.Run(() => command.ExecuteNonQuery());
                }
                return rows;
            }
        }

        public object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand command = Build();
            openReader = new SqlCeDataReader(command, SqlCeException.Run(() => command.ExecuteReader()));
            return openReader;
        }

        /// <summary>
        /// Also ends a reader this command left open, so SQLite's statement is finished.
        /// </summary>
        public void Dispose()
        {
            if (openReader != null)
            {
                openReader.Close();
            }
        }

        private SqliteCommand Build()
        {
            SqliteCommand command = connection.Inner.CreateCommand();
            command.CommandText = Translate(CommandText);
            if (Transaction != null)
            {
                command.Transaction = Transaction.Inner;
            }
            // The ? placeholders bind by position, whatever the parameters are named.
            foreach (SqlCeParameter parameter in parameters)
            {
                command.Parameters.Add(new SqliteParameter { Value = parameter.SqliteValue() });
            }
            return command;
        }

        /// <summary>
        /// Rewrites the SQL Server Compact forms this code issues into SQLite's.
        /// </summary>
        internal static string Translate(string sql)
        {
            // DELETE table WHERE ... needs FROM in SQLite.
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
            // The identity column becomes SQLite's rowid; it never reuses a number.
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*0\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            // The trigger of the identity has moved the new row one below its rowid.
            sql = Regex.Replace(sql, @"@@IDENTITY", "(last_insert_rowid() - 1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bDEFAULT\s+NEWID\s*\(\s*\)", "DEFAULT (randomblob(16))", RegexOptions.IgnoreCase);
            // The text columns that CREATE TABLE and ALTER TABLE make compare without regard to
            // case, as SQL Server Compact's do.
            sql = Regex.Replace(sql, @"\bnvarchar\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
            // UPDATE t SET t.column = ...: SQLite takes no table name in the SET list.
            Match update = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\b(.*?)(\bWHERE\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (update.Success)
            {
                Group set = update.Groups[2];
                string setList = Regex.Replace(set.Value, @"\b" + update.Groups[1].Value + @"\.", "");
                sql = sql.Substring(0, set.Index) + setList + sql.Substring(set.Index + set.Length);
            }
            // EXISTS ((SELECT ...)): SQLite takes the subquery in one pair of parentheses only.
            Match exists;
            while ((exists = Regex.Match(sql, @"\bEXISTS\s*\(\s*(\()\s*SELECT\b", RegexOptions.IgnoreCase)).Success)
            {
                int open = exists.Groups[1].Index;
                int close = MatchingParenthesis(sql, open);
                sql = sql.Substring(0, open) + sql.Substring(open + 1, close - open - 1) + sql.Substring(close + 1);
            }
            return sql;
        }

        private static int MatchingParenthesis(string sql, int open)
        {
            int depth = 0;
            for (int i = open; i < sql.Length; i++)
            {
                if (sql[i] == '(') depth++;
                if (sql[i] == ')' && --depth == 0) return i;
            }
            throw new SqlCeException("Unbalanced parentheses: " + sql, null);
        }
    }

    public sealed class SqlCeParameterCollection : IEnumerable<SqlCeParameter>
    {
        private readonly List<SqlCeParameter> list = new List<SqlCeParameter>();

        public SqlCeParameter Add(string parameterName, SqlDbType dbType)
        {
            return Add(parameterName, dbType, 0);
        }

        public SqlCeParameter Add(string parameterName, SqlDbType dbType, int size)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, dbType);
            list.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            list.Clear();
        }

        public IEnumerator<SqlCeParameter> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public sealed class SqlCeParameter
    {
        private readonly SqlDbType dbType;

        internal SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            this.dbType = dbType;
        }

        public string ParameterName { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// The value in the column type the parameter was declared with, as SQL Server Compact
        /// converts it (a uint for an int column, a SqlGuid for a uniqueidentifier).
        /// </summary>
        internal object SqliteValue()
        {
            if (Value == null || Value is DBNull)
            {
                return DBNull.Value;
            }
            switch (dbType)
            {
                case SqlDbType.Int:
                    return unchecked((int)Convert.ToInt64(Value));
                case SqlDbType.BigInt:
                    return Convert.ToInt64(Value);
                case SqlDbType.Float:
                    return Convert.ToDouble(Value);
                case SqlDbType.Bit:
                    return Convert.ToBoolean(Value);
                case SqlDbType.DateTime:
                    return Convert.ToDateTime(Value);
                case SqlDbType.UniqueIdentifier:
                    return Value is SqlGuid ? ((SqlGuid)Value).Value : (Guid)Value;
                default:
                    return Convert.ToString(Value);
            }
        }
    }
}
