// Stand-in for SQL Server Compact: SqlCeException carries the message of the SQLite error that
// Mono.Data.Sqlite raised, as one SqlCeError, the way the database layer's catch blocks read it.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeException : DbException
    {
        private readonly SqlCeErrorCollection errors = new SqlCeErrorCollection();

        internal SqlCeException(string message, SqliteException inner)
            : base(message, inner)
        {
            errors.Add(new SqlCeError(inner == null ? HResult : inner.HResult, message, inner == null ? 0 : (int)inner.ErrorCode));
        }

        public SqlCeErrorCollection Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Runs one call into SQLite and raises its failure as a SqlCeException.
        /// </summary>
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }
    }

    public sealed class SqlCeErrorCollection : IEnumerable
    {
        private readonly ArrayList list = new ArrayList();

        internal void Add(SqlCeError error)
        {
            list.Add(error);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public sealed class SqlCeError
    {
        internal SqlCeError(int hResult, string message, int nativeError)
        {
            HResult = hResult;
            Message = message;
            NativeError = nativeError;
            Source = "SQLite";
            NumericErrorParameters = new int[3];
            ErrorParameters = new string[] { string.Empty, string.Empty, string.Empty };
        }

        public int HResult { get; private set; }
        public string Message { get; private set; }
        public int NativeError { get; private set; }
        public string Source { get; private set; }
        public int[] NumericErrorParameters { get; private set; }
        public string[] ErrorParameters { get; private set; }
    }
}
