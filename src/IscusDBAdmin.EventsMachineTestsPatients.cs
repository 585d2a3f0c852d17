/*
 * Builds the CREATE TABLE statements and the insert, update, delete and query calls for the event
 * log, linearity interval, machine, major and minor test, measurement and patient tables of the
 * Iscus database. The private static SQLCreate methods only return DDL text, with table and column
 * names filled in by string.Format. Each public method except GetEvents opens the shared
 * mainConnection, runs one or more commands, and closes it again in a finally block, so a failed
 * command still releases the connection. Values go in as "?" parameters, which SQL Server Compact
 * binds by position, so every Parameters.Add sequence must follow the order of the placeholders or
 * column names.
 */
using System;
using System.Text;
using MILEDEX.Database;
using System.Data.SqlServerCe;
using System.Data;

namespace MILEDEX.DatabaseAdminCe
{
	// Holds the database administration methods for the Iscus Application database
	public partial class IscusDBAdmin : IDatabaseAdminCe
	{
		#region Events
		// Events (eventLog)
		private static string SQLCreateEvents()
		{
			// ID is an identity column starting at 0 and rising by 1, so the first event ever
			// stored gets ID 0; AddEvent relies on this column to hand back the new row's key.
			return
				string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} int IDENTITY (0,1) NOT NULL, " +
				"	{2} int NOT NULL, " +
				"	{3} datetime NOT NULL, " +
				"	{4} nvarchar (50)  NOT NULL " +
				")", TABLENAME_Events, "ID", "Admission", Events_EventTime, Events_Text);
		}

        /// <summary>
        /// Adds an event to the eventlog table
        /// </summary>
        /// <param name="admission"></param>
        /// <param name="timestamp"></param>
        /// <param name="text"></param>
        /// <returns>The ID of the new event</returns>
		public int AddEvent(int admission, DateTime timestamp, string text)
		{
			// OpenConnection sits outside the try, so if opening fails, neither Rollback nor
			// CloseConnection runs.
			OpenConnection();
            
            try
            {
                // The insert and the identity query share this transaction, so the ID read back
                // belongs to the row this call has just inserted and not yet committed.
                SqlCeTransaction trans = mainConnection.BeginTransaction();
                try
                {
                    using (SqlCeCommand cmd = mainConnection.CreateCommand())
                    {
                        cmd.Transaction = trans;            // All operations of this method issued on the same transaction (not important here, but good habit)
                        
                        // The three parameters below are added in the same order as the three
                        // column names given here, because positional binding pairs them by order.
                        cmd.CommandText = ConstructInsertInto(
											TABLENAME_Events, 
											"Admission",
											Events_EventTime,
											Events_Text);
                        
                        cmd.Parameters.Add("pAdmission", SqlDbType.Int).Value = admission;
                        cmd.Parameters.Add("pEventTime", SqlDbType.DateTime).Value = timestamp;
                        cmd.Parameters.Add("pEventText", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = text;

                        // Prepare is called before the insert runs; the identity query that
                        // follows reuses the same command with new text.
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        // Get ID of inserted row
                        cmd.CommandText = string.Format("SELECT @@IDENTITY FROM {0}", TABLENAME_Events);                        
                        // ExecuteScalar returns the first column of the first row; the table has
                        // just gained a row, so at least one row comes back, and converting to a
                        // string first lets int.Parse accept the value whatever numeric type the
                        // provider returns.
                        string id = cmd.ExecuteScalar().ToString();

                        // Commit the insert operation to the database
                        trans.Commit();

                        // The commit runs before the return, so the ID handed back is for a row
                        // that is already stored.
                        return int.Parse(id);
                    }
                }
                catch
                {
                    // Any failure in the insert, the identity query or the parse undoes the
                    // insert, and the exception is rethrown unchanged to the caller.
                    trans.Rollback();
                    throw;
                }
            }
            finally
            {
                // Runs after the commit or the rollback, so the connection is closed on both
                // paths.
                CloseConnection();
            }
		}

		/// <summary>
		/// Deletes the specified row in the eventlog table.
		/// </summary>
		/// <param name="admission">Admission id defining the event</param>
		/// <param name="timestamp">Timestamp defining the event</param>
		/// <param name="text">Text defining the event</param>
		/// <returns>False if no rows exists with the specified arguments.</returns>
		public bool DeleteEvent(int admission, DateTime timestamp, string text)
		{
			// Stays false when no row matches, which the caller can use to tell a missing event
			// from a deleted one.
			bool changed = false;
			OpenConnection();
			try
			{
				SqlCeCommand cmd = mainConnection.CreateCommand();
				// The event is matched by all three of admission, time and text, since the ID is
				// not used; index {1} goes unused and {2} to {4} name the columns. Every row
				// matching all three is deleted, so two identical events both go.
				cmd.CommandText = string.Format("DELETE {0} WHERE {0}.{2} = ? AND {0}.{3} = ? AND {0}.{4} = ?",
					TABLENAME_Events,
                    "Admission",
					"Admission", Events_EventTime, Events_Text);
				// Added in the order admission, time, text to match the three "?" in the WHERE
				// clause.
				cmd.Parameters.Add("pAdmission", SqlDbType.Int).Value = admission;
				cmd.Parameters.Add("pEventTime", SqlDbType.DateTime).Value = timestamp;
				cmd.Parameters.Add("pEventText", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = text;
				cmd.Prepare();
				// ExecuteNonQuery returns the number of rows deleted.
				int n = cmd.ExecuteNonQuery();

				if (n > 0)
				{
					changed = true;
				}
			}
			finally
			{
				CloseConnection();
			}
			// Exceptions are not caught here; they pass to the caller after the finally block has
			// closed the connection.
			return changed;
		}

		/// <summary>
		/// Modifies the timestamp and/or text of a row in the eventlog table
		/// </summary>
		/// <param name="admission">The identification number of the admission to modify</param>
		/// <param name="timestamp">The old timestamp of the event</param>
		/// <param name="text">The old text of the event.</param>
		/// <param name="newTimestamp">The new timestamp of the event</param>
		/// <param name="newText">The new text of the event.</param>
		/// <returns>False if no row exists in the databse with the specified arguments</returns>
		public bool ModifyEvent(int admission, DateTime timestamp, string text, DateTime newTimestamp, string newText)
		{
			bool changed = false;
			OpenConnection();
			try
			{
				// The SET clause's two placeholders come before the WHERE clause's three, so the
				// new values must be added first.
				SqlCeCommand cmd = mainConnection.CreateCommand();
				cmd.CommandText = string.Format(
					"UPDATE {0} SET {0}.{3} = ?, {0}.{4} = ?" +
					"WHERE {0}.{2} = ? AND {0}.{3} = ? AND {0}.{4} = ? ",
					TABLENAME_Events,
                    "Admission",
					"Admission", Events_EventTime, Events_Text);
				// Positional order: new time, new text, then admission, old time and old text for
				// the row lookup. For example, moving an event from 10:00 to 10:05 passes 10:05
				// first and 10:00 fourth.
				cmd.Parameters.Add("pNewEventTime", SqlDbType.DateTime).Value = newTimestamp;
				cmd.Parameters.Add("pNewEventText", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newText;
				cmd.Parameters.Add("pAdmission", SqlDbType.Int).Value = admission;
				cmd.Parameters.Add("pEventTime", SqlDbType.DateTime).Value = timestamp;
				cmd.Parameters.Add("pEventText", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = text;
				cmd.Prepare();
				// Every row equal to the old admission, time and text is rewritten, so duplicate
				// events all take the new values.
				int n = cmd.ExecuteNonQuery();

				if (n > 0)
				{
					changed = true;
				}
			}
			finally
			{
				CloseConnection();
			}
			return changed;
		}

        /// <summary>
        /// Gets all the events that has the specified admissionID
        /// </summary>
        /// <param name="admission"></param>
        /// <returns></returns>
		public IDataReader GetEvents(int admission)
		{
			// Unlike the other methods, this does not open or close the connection; mainConnection
			// must already be open and stay open while the caller reads the returned reader, and
			// the caller owns that reader.
			SqlCeCommand cmd = mainConnection.CreateCommand();
			
			// Returns every column of each event row for the admission, in whatever order the
			// engine yields; no ORDER BY is applied.
			cmd.CommandText = string.Format("SELECT {0}.* FROM {0} WHERE {0}.{1} = ?",
				TABLENAME_Events,
                "Admission");
			
			cmd.Parameters.Add("pAdmission", SqlDbType.Int).Value = admission;
			cmd.Prepare();
			// Any admission with no events gives a reader that returns no rows, not null.
			return cmd.ExecuteReader();
		}


		#endregion

		#region LinearityInterval
		// Linearitydata interval
		private static string SQLCreateLinearityInterval()
		{
			// The table and its single column share the name LinearityInterval; the table has no
			// key, so the same interval can be stored more than once.
			return
				string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} nvarchar (50) NOT NULL " +
				")", "LinearityInterval", "LinearityInterval");
		}

        /// <summary>
        /// Adds the specified linearityinterval to the database
        /// </summary>
        /// <param name="linearityInterval"></param>
		public void AddLinearityInterval(string linearityInterval)
		{
			// Inserts one row with no check for an existing equal value.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					cmd.CommandText = ConstructInsertInto(
						"LinearityInterval",
						"LinearityInterval");
					cmd.Parameters.Add("pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}
		#endregion

		#region Machine
		// Machine table
		private static string SQLCreateMachine()
		{
			// The placeholders run from {0} for the table name to {70}; each index needs an
			// argument at the same position in the list below, or string.Format throws a
			// FormatException. Columns declared with DEFAULT get that value on any insert that
			// leaves them out, and the nullable ones get NULL.
			return string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} nvarchar (50) DEFAULT 'No serial number assigned' NOT NULL ," +
				"	{2} int DEFAULT 1 NOT NULL, " +
				"	{3} int DEFAULT 1 NOT NULL, " +
				"	{4} int DEFAULT 0 NOT NULL, " +
				"	{5} int DEFAULT 0 NOT NULL, " +
				"	{6} bit DEFAULT 0 NOT NULL, " +
				"	{7} bigint NULL, " +
				"	{8} bigint NULL, " +
				"	{9} int DEFAULT 0 NOT NULL, " +
				"	{10} float DEFAULT 0 NOT NULL, " +
				"	{11} float DEFAULT 0 NOT NULL, " +
				"	{12} int DEFAULT 0 NOT NULL, " +
				"	{13} int DEFAULT 0 NOT NULL, " +
				"	{14} int DEFAULT 0 NOT NULL, " +
				"	{15} int DEFAULT 0 NOT NULL, " +
				"	{16} int DEFAULT 0 NOT NULL, " +
				"	{17} int DEFAULT 0 NOT NULL, " +
				"	{18} int DEFAULT 0 NOT NULL, " +
				"	{19} int DEFAULT 0 NOT NULL, " +
				"	{20} int DEFAULT 0 NOT NULL, " +
				"	{21} int DEFAULT 0 NOT NULL, " +
				"	{22} int DEFAULT 0 NOT NULL, " +
				"	{23} int DEFAULT 0 NOT NULL, " +
				"	{24} int DEFAULT 0 NOT NULL, " +
				"	{25} int DEFAULT 0 NOT NULL, " +
				"	{26} int DEFAULT 0 NOT NULL, " +
				"	{27} int DEFAULT 0 NOT NULL, " +
				"	{28} int DEFAULT 0 NOT NULL, " +
				"	{29} int DEFAULT 0 NOT NULL, " +
				"	{30} int DEFAULT 0 NOT NULL, " +
				"	{31} int DEFAULT 0 NOT NULL, " +
				"	{32} int DEFAULT 0 NOT NULL, " +
				"	{33} int DEFAULT 0 NOT NULL, " +
				"	{34} int DEFAULT 0 NOT NULL, " +
				"	{35} int DEFAULT 0 NOT NULL, " +
				"	{36} int DEFAULT 0 NOT NULL, " +
				"	{37} datetime NULL, " +
				"	{38} datetime NULL, " +
				"	{39} datetime NULL, " +
				"	{40} bigint NULL, " +
				"	{41} bigint NULL, " +
				"	{42} int NULL, " +
				"	{43} int NULL, " +
				"	{44} int DEFAULT 0 NOT NULL, " +
				"	{45} int DEFAULT 0 NOT NULL, " +
				"	{46} int DEFAULT 0 NOT NULL, " +
				"	{47} bigint NULL, " +
				"	{48} int NULL, " +
				"	{49} int NULL, " +
				"	{50} int NULL, " +
				"	{51} int DEFAULT 0 NOT NULL, " +
				"	{52} int DEFAULT 0 NOT NULL, " +
				"	{53} int DEFAULT 0 NOT NULL," +
				"	{54} int DEFAULT 0 NOT NULL, " +
				"	{55} int DEFAULT 0 NOT NULL," +
				"	{56} int DEFAULT 0 NOT NULL, " +
				"	{57} int DEFAULT 0 NOT NULL, " +
				"	{58} int DEFAULT 0 NOT NULL, " +
				"	{59} int DEFAULT 0 NOT NULL, " +
				"	{60} int DEFAULT 0 NOT NULL, " +
				"	{61} int NULL, " +
				"	{62} nvarchar (50) NULL, " +
				"	{63} nvarchar (50) NULL, " +
				"	{64} int NULL, " +
				"	{65} int DEFAULT 0 NOT NULL, " +
				"	{66} int DEFAULT 0 NOT NULL, " +
				"	{67} datetime NULL, " +
				"	{68} int DEFAULT 170000 NOT NULL, " +
				"	{69} int DEFAULT 150000 NOT NULL, " +
				"	{70} int DEFAULT 0 NOT NULL " +
				")",
				"Machine",
				Machine_SerialNo,
				Machine_DatabaseRevision,
				Machine_Hardware,
				"UsageFilter",
				Machine_GuiCode,
				Machine_SimulatorAdapter,
				Machine_DataReductionTime_nullable,
				Machine_AutoDeleteTime_nullable,
				Machine_WarmupDelayInSeconds,
				Machine_Factor_Pipettor_deciul_To_uStep,
				Machine_Factor_Wash_deciul_To_uStep,
				Machine_FlushVolume,
				Machine_CenterVolume,
				Machine_AirGapVolume,
				Machine_ZSensorEmptyPos,
				Machine_HatchTriggerPosition,
				Machine_Speed_X,
				Machine_Speed_Rea,
				Machine_Speed_Z,
				Machine_Speed_Pipetting_Aspirate,
				Machine_Speed_Pipetting_Dispense,
				Machine_Speed_Pipetting_Low,
				Machine_Speed_Pipetting_Very_Slow,
				Machine_Speed_Wash_Aspirate,
				Machine_Speed_Wash_Dispense,
				Machine_Speed_ReturnPump,
				Machine_Ramp_X,
				Machine_Ramp_Rea,
				Machine_Ramp_Z,
				Machine_Ramp_Pipetting_Aspirate,
				Machine_Ramp_Pipetting_Dispense,
				Machine_Ramp_Pipetting_Low,
				Machine_Ramp_Pipetting_Very_Slow,
				Machine_Ramp_Wash_Aspirate,
				Machine_Ramp_Wash_Dispense,
				Machine_Ramp_ReturnPump,
				Machine_ManufactureDate_nullable,
				Machine_ShipmentDate_nullable,
				Machine_ServiceLastService_nullable,
				Machine_ServiceWarningTime_nullable,
				Machine_ServiceIntervalTime_nullable,
				Machine_ServiceWarningUse_nullable,
				Machine_ServiceIntervalUse_nullable,
				Machine_UptimeAnalysisCycles,
				Machine_UptimeRinseCycles,
				Machine_UptimeCleaningRacks,
				Machine_TotalUptime_nullable,
				Machine_TotalStartups_nullable,
				Machine_WashbinPosition_nullable,
				Machine_AboveWashbinPosition_nullable,
				Machine_WasteContainerCapacity,
				Machine_WasteContainerRemainingVolume,
				Machine_WasteCyclesAfterSensor,
				Machine_WashContainerCapacity,
				Machine_WashContainerRemainingVolume,
				Machine_WashCyclesAfterSensor,
				Machine_OffsetX,
				Machine_OffsetVIS,
				Machine_OffsetUV,
				Machine_ZSensorOffset,
				Machine_RemoteDataClientPort,
				Machine_RemoteDataClient,
				Machine_RemovableMediaSaveRoot_nullable,
				Machine_Serial_BaudRate_nullable,
				Machine_Speed_Hatch,
				Machine_Ramp_Hatch,
				Machine_ShutdownTimestamp_nullable,
				Machine_SensorOffset_PreclinicalVials_ETH,
				Machine_SensorOffset_PreclinicalVials_Chromacol,
				Machine_RemoteDataClientExportProtocol
				);
		}

		/// <summary>
        /// Updates the SerialNo of a row in the machine database. If no row exist, one is added
		/// </summary>
		/// <param name="newSerialNo"></param>
        public void SetMachineSerialNo(string newSerialNo)
        {
            // The table is treated as holding a single row: only the first row the reader returns
            // is examined.
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    // Try to see if the machine table has a row
                    cmd.CommandText = string.Format("SELECT {0} FROM {1}", Machine_SerialNo, "Machine");
                    using (SqlCeDataReader dr = cmd.ExecuteReader())
                    {
                        // Read returns false for an empty table, which leads to the insert branch.
                        if (dr.Read())
                        {
                            // The serial column is declared NOT NULL, so GetString does not meet a
                            // DBNull here.
                            string serialNo = dr.GetString(0);
                            // The comparison ignores case, so stored "abc123" and new "ABC123"
                            // count as equal and nothing is written. A null newSerialNo throws a
                            // NullReferenceException here when a row exists.
                            if (!serialNo.ToUpper().Equals(newSerialNo.ToUpper()))
                            {
                                // Update the existing row waith the specified serial no
                                using (SqlCeCommand cmdUpdate = mainConnection.CreateCommand())
                                {
                                    // Matches on the old serial, so every row carrying that serial
                                    // is updated, not only the first one read.
                                    cmdUpdate.CommandText = string.Format(
                                        "UPDATE {0} SET {1} = ? WHERE {1} = ?",
                                        "Machine",
                                        Machine_SerialNo);

                                    // The new value comes first because its "?" is in the SET
                                    // clause, before the WHERE clause's "?".
                                    cmdUpdate.Parameters.Add("pNewSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newSerialNo;
                                    cmdUpdate.Parameters.Add("pOldSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = serialNo;
                                    cmdUpdate.Prepare();
                                    // This update runs on the same connection while the outer
                                    // reader is still open.
                                    cmdUpdate.ExecuteNonQuery();
                                }
                            }
                        }
                        else
                        {
                            // No row exist, insert one.
                            using (SqlCeCommand cmdInsert = mainConnection.CreateCommand())
                            {
                                // Only the serial is supplied, so the other machine columns start
                                // at their DEFAULT values or NULL from the table definition.
                                cmdInsert.CommandText = ConstructInsertInto("Machine", Machine_SerialNo);
                                cmdInsert.Parameters.Add("pSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newSerialNo;
                                cmdInsert.Prepare();
                                cmdInsert.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }


		/// <summary>
		/// Writes one column of the machine row whose serial equals serialNo; when no row matches,
		/// nothing changes and no error is raised.
		/// </summary>
		public void UpdateMachine(string serialNo, string columnName, SqlDbType dbType, object theValue)
		{
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{   // Update the existing row waith the specified serial no
					// The column name is wrapped in square brackets with any "]" doubled, so "a]b"
					// becomes "[a]]b]" and is read as a single identifier; a null name turns into
					// "[]".
					cmd.CommandText = string.Format(
						"UPDATE {0} SET {1} = ? WHERE {2} = ?",
						"Machine", "[" + (columnName ?? string.Empty).Replace("]", "]]") + "]", Machine_SerialNo);
					// Only NVarChar parameters are given the size limit; other types are added
					// without a size.
					if (dbType == SqlDbType.NVarChar)
					{
						cmd.Parameters.Add("p", dbType, NVARCHAR_DEFAULT_SIZE).Value = theValue;
					}
					else
					{
						cmd.Parameters.Add("p", dbType).Value = theValue;
					}
					// The serial parameter is added after the value to match the WHERE
					// placeholder, which follows the SET placeholder.
					cmd.Parameters.Add("pSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = serialNo;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}

        /// <summary>
        /// Returns the serial from the first row of the machine table.
        /// </summary>
        public string GetMachineSerialNo()
        {
            // Opening happens outside the try, so a failure to open propagates rather than
            // reaching the catch below.
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT {0} FROM {1}", Machine_SerialNo, "Machine");
                    // On an empty table ExecuteScalar returns null and the cast yields null as
                    // well.
                    return (string)cmd.ExecuteScalar();
                }
            }
            catch
            {
                // Any failure while querying is turned into null, so callers cannot tell an error
                // from an empty table.
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }

		/// <summary>
		/// Reads one column of the machine row with the given serial and returns it as text.
		/// </summary>
		public string GetMachineParameter(string serialNo, string columnName)
		{
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					// The column name is bracketed and escaped the same way as in UpdateMachine.
					cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = ?",
						"[" + (columnName ?? string.Empty).Replace("]", "]]") + "]", "Machine", Machine_SerialNo);
					cmd.Parameters.Add("pSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = serialNo;
					// ExecuteScalar returns null when no row has the serial and DBNull when the
					// row exists but the column is NULL.
					object val = cmd.ExecuteScalar();
					// A NULL column gives null; when no row matches, the value is null, not
					// DBNull, and Convert.ToString turns it into an empty string, so the two cases
					// come back differently.
					if (val == System.DBNull.Value)
					{
						return null;
					}
					else
					{
						// Convert.ToString uses the current culture, so a float column holding 0.5
						// may come back as "0,5" on some systems.
						return Convert.ToString(val);
					}
				}
			}
			finally
			{
				CloseConnection();
			}
		}

        /// <summary>
        /// Deletes all the rows in the machine table
        /// </summary>
        public void DeleteMachineRecords()
        {
            // After this runs, the next SetMachineSerialNo call inserts a fresh row with default
            // values.
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    // No WHERE clause, so every row in the machine table is removed.
                    cmd.CommandText = string.Format("DELETE {0}", "Machine");
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
		#endregion

		#region Major Test
		// Major Test
		private static string SQLCreateMajorTest()
		{
			// Both columns are required, and there is no key, so duplicate test names are not
			// rejected by the table.
			return
				string.Format(
				"	CREATE TABLE {0} " +
				"(" +
				"	{1} nvarchar (50) NOT NULL, " +
				"	{2} nvarchar (50) NOT NULL" +
				")", "MajorTest", "Name", "Description");
		}

        /// <summary>
        /// Adds a major assay definition to the database
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
		public void AddMajorTest(string name, string description)
		{
			// Name and description go in the same order as the column names given to
			// ConstructInsertInto.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					cmd.CommandText = ConstructInsertInto(
						"MajorTest",
						"Name",
						"Description");

					cmd.Parameters.Add("pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
					cmd.Parameters.Add("pDescription", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = description;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}
		#endregion

		#region MD Measurement
		// Measurement
		private static string SQLCreateMDMeasurement()
		{
			// ID is an identity column from 0 in steps of 1; Calibration is nullable, and
			// HasCurveData defaults to true and Hidden to false for rows that leave them out.
			return string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} int IDENTITY (0,1) NOT NULL, " +
				"	{2} int NOT NULL, " +
				"	{3} int NULL, " + 
				"	{4} datetime NOT NULL, " +
				"	{5} int NOT NULL, " +
				"	{6} float NOT NULL , " +
				"	{7} int NOT NULL, " +
				"	{8} int NOT NULL, " +
				"	{9} int NOT NULL, " +
				"	{10} bit DEFAULT 1 NOT NULL, " +
				"	{11} bit DEFAULT 0 NOT NULL, " +
				"	{12} nvarchar (50) NULL, " +
				"	{13} datetime NOT NULL, " +
				"	{14} float DEFAULT 0 NOT NULL, " +
				"	{15} float DEFAULT 0 NOT NULL, " +
				"	{16} float DEFAULT 0 NOT NULL, " +
				"	{17} float DEFAULT 0 NOT NULL " +
				")",
				TABLENAME_MDMeasurement,                // 0
				"ID",                                   // 1
				"Recording",                            // 2
				"Calibration",                          // 3      
				MDMeasurement_MeasurementTimestamp,     // 4
				"Attempt",                              // 5
				"Concentration",                        // 6
				"MeasurementStatus",                    // 7
				"WaterValue",                           // 8
				"Offset",                               // 9
				MDMeasurement_HasCurveData,             // 10
				MDMeasurement_Hidden,                   //11
				MDMeasurement_VialID_nullable,          //12
				"InjectionTime",                        //13
				"A",                                    //14
				"B",                                    //15
				"C",                                    //16
				"D"
				);
				
		}

        /// <summary>
        /// Hides or unhides a measurement
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="measurementTime"></param>
        /// <param name="attempt"></param>
        /// <param name="hidden"></param>
		public void SetMDMeasurementHidden
		(
			int recording,
			DateTime measurementTime,
			uint attempt,
			bool hidden
		)
		{
			// Rows are chosen by recording, measurement time and attempt together; when nothing
			// matches, the update changes no rows and raises no error.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					// The Hidden placeholder in SET comes first, followed by the three WHERE
					// placeholders in column order.
					cmd.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?  AND {3} = ? AND {4} = ?",
						TABLENAME_MDMeasurement,
						MDMeasurement_Hidden,
						"Recording",
						MDMeasurement_MeasurementTimestamp,
						"Attempt"
						);
					// The bool is stored as a bit column value, so true sets 1 and false sets 0.
					cmd.Parameters.Add("pHidden", SqlDbType.Bit).Value = hidden;
					cmd.Parameters.Add("pRecording", SqlDbType.Int).Value = recording;
                    cmd.Parameters.Add("pMeasurementTimestamp", SqlDbType.DateTime).Value = measurementTime;
					// The unsigned attempt is passed to an Int parameter because the Attempt
					// column is declared int.
					cmd.Parameters.Add("pAttempt", SqlDbType.Int).Value = attempt;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}


		// Measurement
		private static string SQLCreateMDMeasurementPoint()
		{
			// All three columns are required int values, and the table has no identity or key, so
			// nothing in this definition rejects duplicate points.
			return string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} int NOT NULL, " +
				"	{2} int NOT NULL , " +
				"	{3} int NOT NULL" +
				")", 
				TABLENAME_MDMeasurementPoint,                // 0
				MDMeasurementPoint_MDMeasurementID,          // 1
				"TimeInMs",                                  // 2
				"SampleValue"                                // 3 
				);
						
		}
		#endregion

		#region Minor Test
		// Minor Test
		private static string SQLCreateMinorTest()
		{
			// MajorTest is stored as a plain nvarchar value; this definition declares no link to
			// the MajorTest table, so any string is accepted.
			return
				string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} nvarchar (50) NOT NULL, " +
				"	{2} nvarchar (50) NOT NULL, " +
				"	{3} nvarchar (50) NOT NULL" +
				")",
				"MinorTest", "Name", "MajorTest", "Description");
		}

        /// <summary>
        /// Adds a minor assay definition
        /// </summary>
        /// <param name="majorTest"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
		public void AddMinorTest(string majorTest, string name, string description)
		{
			// The method takes majorTest before name, but the insert lists Name first, so the
			// parameters follow the column order, not the argument order.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					cmd.CommandText = ConstructInsertInto(                       
						"MinorTest",
						"Name", 
						"MajorTest", 
						"Description");
					cmd.Parameters.Add("pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
					cmd.Parameters.Add("pMajorTest", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = majorTest;
					cmd.Parameters.Add("pDescription", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = description;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}
		#endregion

		#region Patient
		// Patient
		private static string SQLCreatePatient()
		{
			// Only the ID and the two names are required; sex is a nullable bit and date of birth
			// a nullable datetime.
			return string.Format(
				"CREATE TABLE {0} " +
				"(" +
				"	{1} nvarchar (50)  NOT NULL, " +
				"	{2} nvarchar (50)  NOT NULL, " +
				"	{3} nvarchar (50)  NOT NULL, " +
				"	{4} bit NULL, " +
                "	{5} datetime NULL " +
				")",
                "Patient",
                Patient_PatientID,
                Patient_FirstName,
                Patient_LastName,
                Patient_Sex_nullable,
                Patient_DateOfBirth_nullable);
																													
        }

        /// <summary>
        /// Adds a new patient
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        public void AddPatient(
			string patientID,
			string firstName,
			string lastName)
		{
			// Sex and date of birth are not supplied, so new patients start with NULL in both.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					// The three parameters below are added in the same order as these column
					// names.
					cmd.CommandText = ConstructInsertInto(
						"Patient",
						Patient_PatientID,
						Patient_FirstName,
						Patient_LastName);

					cmd.Parameters.Add("pPatientID", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = patientID;
					cmd.Parameters.Add("pFirstName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = firstName;
					cmd.Parameters.Add("pLastName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = lastName;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}

        /// <summary>
        /// Updates the name of the specified patient
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
		public void UpdatePatient(
			string patientID,
			string firstName,
			string lastName)
		{
			// Overwrites both names for every row with the given patient ID; an unknown ID changes
			// no rows and raises no error.
			OpenConnection();
			try
			{
				using (SqlCeCommand cmd = mainConnection.CreateCommand())
				{
					// The two SET placeholders come before the WHERE placeholder, so the ID
					// parameter is added last.
					cmd.CommandText = string.Format(
						"UPDATE {0} SET {1} = ?, {2} = ? WHERE {3} = ?",
						"Patient",
						Patient_FirstName,
						Patient_LastName,
						Patient_PatientID);
					cmd.Parameters.Add("pFirstName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = firstName;
					cmd.Parameters.Add("pLastName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = lastName;
					cmd.Parameters.Add("pPatientID", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = patientID;
					cmd.Prepare();
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				CloseConnection();
			}
		}
		#endregion
	}
}
