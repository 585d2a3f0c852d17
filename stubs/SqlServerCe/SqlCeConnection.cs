// Stand-in for SQL Server Compact: SqlCeConnection, SqlCeTransaction and SqlCeEngine hand the
// work to SQLite through Mono.Data.Sqlite. Only the members the database layer calls are here.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        DeleteCorruptedRows,
        RecoverCorruptedRows
    }

    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;
        private bool disposed;

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection(string.Format("Data Source={0};FailIfMissing=True;Default Timeout=10", FileName(connectionString)));
        }

        /// <summary>
        /// The file behind "Data Source = path", with the device path's backslashes turned into
        /// this system's separators, so it is the file System.IO reaches under MONO_IOMAP=all.
        /// </summary>
        internal static string FileName(string connectionString)
        {
            string source = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim();
            return source.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void Open()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("SqlCeConnection");
            }
            SqlCeException.Run(() => { Inner.Open(); return 0; });
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
            disposed = true;
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(SqlCeException.Run(() => Inner.BeginTransaction()));
        }
    }

    public sealed class SqlCeTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            SqlCeException.Run(() => { Inner.Commit(); return 0; });
        }

        public void Rollback()
        {
            SqlCeException.Run(() => { Inner.Rollback(); return 0; });
        }
    }

    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string fileName;

        public SqlCeEngine(string connectionString)
        {
            fileName = SqlCeConnection.FileName(connectionString);
        }

        /// <summary>
        /// Makes a new, empty database file; an existing file is an error, as in SQL Server Compact.
        /// </summary>
        public void CreateDatabase()
        {
            if (File.Exists(fileName))
            {
                throw new SqlCeException("The database file already exists: " + fileName, null);
            }
            SqliteConnection.CreateFile(fileName);
        }

        /// <summary>
        /// True when SQLite's integrity check finds the file sound; a file that is no database at
        /// all raises SqlCeException.
        /// </summary>
        public bool Verify()
        {
            return "ok".Equals(Execute("PRAGMA integrity_check", true));
        }

        /// <summary>
        /// Rebuilds every index from its table with SQLite's REINDEX, then the file with VACUUM; a
        /// file SQLite cannot read through raises SqlCeException.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            Execute("REINDEX", false);
            Execute("VACUUM", false);
        }

        public void Shrink()
        {
            Execute("VACUUM", false);
        }

        public void Dispose()
        {
        }

        private object Execute(string sql, bool scalar)
        {
            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + fileName))
            {
                connection.Open();
                using (SqlCeCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
                }
            }
        }
    }
}
