using System;
using System.Data;
using System.Data.SqlServerCe;

namespace MILEDEX.IscusDBUpdate
{
    /// <summary>
    /// Brings a database of an older revision to the current structure.
    /// </summary>
    public class DBUpdater
    {
        /// <summary>
        /// The revision AddDefaults writes to Machine.DBRevision.
        /// </summary>
        private const int DATABASE_REVISION = 8;

        /// <summary>
        /// The columns marked IscusDelta in IscusDBAdmin: table, column, and the type and default
        /// that its CREATE TABLE gives the column.
        /// </summary>
        private static readonly string[,] DELTA_COLUMNS =
        {
            { "ControlSample", "AutoControl", "bit DEFAULT 0 NOT NULL" },
            { "ControlSample", "CalibratorType", "nvarchar(50) NULL" },
            { "ControlSample", "AutoControlResult", "int NULL" },
            { "Machine", "SensorOffsetETH", "int DEFAULT 170000 NOT NULL" },
            { "Machine", "SensorOffsetChromacol", "int DEFAULT 150000 NOT NULL" },
            { "Machine", "RemoteDataClientExportProtocol", "int DEFAULT 0 NOT NULL" }
        };

        /// <summary>
        /// Updates the database file; true when it was changed, false when it was current.
        /// </summary>
        public bool UpdateIscusDB(string dbFullFileName)
        {
            using (SqlCeConnection connection = new SqlCeConnection("Data Source = " + dbFullFileName))
            {
                connection.Open();
                return UpdateIscusDB(connection);
            }
        }

        /// <summary>
        /// Updates the database on an open connection; true when it was changed, false when its
        /// Machine.DBRevision is current (or it has no machine row to tell).
        /// </summary>
        public bool UpdateIscusDB(SqlCeConnection connection)
        {
            using (SqlCeCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT DBRevision FROM Machine";
                object revision = command.ExecuteScalar();
                if (revision == null || revision is DBNull || (int)revision >= DATABASE_REVISION)
                {
                    return false;
                }

                for (int i = 0; i < DELTA_COLUMNS.GetLength(0); i++)
                {
                    try
                    {
                        command.CommandText = string.Format("SELECT {0} FROM {1} WHERE 1 = 0", DELTA_COLUMNS[i, 1], DELTA_COLUMNS[i, 0]);
                        command.ExecuteScalar();
                    }
                    catch (SqlCeException)
                    {
                        // The file lacks the column.
                        command.CommandText = string.Format("ALTER TABLE {0} ADD {1} {2}", DELTA_COLUMNS[i, 0], DELTA_COLUMNS[i, 1], DELTA_COLUMNS[i, 2]);
                        command.ExecuteNonQuery();
                    }
                }

                command.CommandText = "UPDATE Machine SET DBRevision = ?";
                command.Parameters.Add("pDBRevision", SqlDbType.Int).Value = DATABASE_REVISION;
                command.ExecuteNonQuery();
                return true;
            }
        }
    }
}
