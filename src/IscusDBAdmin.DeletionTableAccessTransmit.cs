/*
 * Manages a SQL Server Compact database through the shared mainConnection: it deletes old
 * calibration data, looks up nominal control concentrations, runs parameterized SELECT, UPDATE and
 * DELETE statements built from table and column names, and streams every table in a fixed order to
 * an XML converter. The methods that change data, and the public GetSingle overloads, open the
 * connection, create and dispose a command, and close the connection in finally blocks. The
 * GetTable and Fetch readers and the private GetSingle instead need the connection already open,
 * and the reader is left to the caller. TransmitDatabase walks GetTablesInUpdateOrder, and
 * StopTransmitDatabase halts it through a shared flag.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.Security.Cryptography;
using MILEDEX.Database;

namespace MILEDEX.DatabaseAdminCe
{
	/// <summary>
	/// Administrate database tasks. 
	/// </summary>
	public partial class IscusDBAdmin : IDatabaseAdminCe
	{
		// Enum to specify if all database parts is supposed to managed
		// or only parts that are defined in the system.
		public enum DataBasePart : uint
		{
			/// <summary>
			/// All has every bit set, so every (parts &amp; flag) &gt; 0 test in
			/// GetTablesInUpdateOrder passes; the other members are single bits that can be OR-ed,
			/// e.g. PatientData | Calibrations = 0x6.
			/// </summary>
			All = 0xFFFFFFFF,
			PatientData = 0x00000002,
			Calibrations = 0x00000004,
			ProductionTests = 0x00000008,
			Service = 0x010,
			Racks_Chemistry_Definitions = 0x20,
			General = 0x0000040
		}

		/// <summary>
		/// Clears the Calibration references in MDMeasurement and ControlSample that point to
		/// calibrations older than timeLimit, then deletes those calibrations; returns only the
		/// number of deleted Calibration rows.
		/// </summary>
		public int DeleteOldCalibrations(DateTime timeLimit)
		{
			int affectedRows;
			
            OpenConnection();
			try
			{
				SqlCeCommand cmd = mainConnection.CreateCommand();
			
				try
				{
                    // Remove the reference in the MDMeasurement
                    GC.Collect();

                    // The two UPDATEs must run before the DELETE, because their subselect finds
                    // the old calibration IDs in the Calibration table; once those rows are gone,
                    // the references could no longer be found.
                    cmd.CommandText = String.Format("UPDATE {0} SET {1} = NULL  WHERE {1} IN ( SELECT {2} FROM {3} WHERE {4} < ?) ", TABLENAME_MDMeasurement, "Calibration", "ID", "Calibration", Calibration_CalibrationTime);
                    // pDate stays in the command's Parameters collection, so each of the three
                    // statements, with one placeholder apiece, reuses this one value.
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();

                    // Remove the reference in the control sample
                    GC.Collect();
                    cmd.CommandText = String.Format("UPDATE {0} SET {1} = NULL  WHERE {1} IN ( SELECT {2} FROM {3} WHERE {4} < ?) ", "ControlSample", "Calibration", "ID", "Calibration", Calibration_CalibrationTime);
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();

                    // Remove the calibrations

                    GC.Collect();
                    // affectedRows is taken from this statement alone, so references cleared by
                    // the UPDATEs are not counted.
                    cmd.CommandText = String.Format("DELETE {0} WHERE {1} < ?", "Calibration", Calibration_CalibrationTime);
                    cmd.Prepare();
                    affectedRows = cmd.ExecuteNonQuery();
				}
				finally
				{
					cmd.Dispose();
				}
			}
			finally
			{
                CloseConnection();
			}

			return affectedRows;
		}
	
		/// <summary>
		/// Deletes only the injection points whose parent CalibrationInjection has an InjectionTime
		/// before timeLimit; the injection rows themselves stay, and the count of deleted points is
		/// returned.
		/// </summary>
		public int DeleteOldCalibrationInjectionPoints(System.DateTime timeLimit)
		{
            int affectedRows;
			
            OpenConnection();
			try
			{
                // Remove the calibration injections
                GC.Collect();
				SqlCeCommand cmd = mainConnection.CreateCommand();			
				try
				{
                    cmd.CommandText = String.Format("DELETE {0} WHERE {0}.{1} IN (SELECT {2}.{3} FROM {2} WHERE {2}.{4} < ?) ", TABLENAME_CalibrationInjectionPoint, "CalibrationInjection", "CalibrationInjection", "ID", "InjectionTime");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    affectedRows = cmd.ExecuteNonQuery();
				}
				finally
				{
					cmd.Dispose();
				}
			}
			finally
			{
                CloseConnection();
			}
			
			return affectedRows;
		}

		/// <summary>
		/// Remove old racks.
		/// </summary>
		/// <param name="timeLimit">Time limit in the past.</param>
		/// <returns>Number of affected rows.</returns>
		public int DeleteOldRacksExpireDate(DateTime timeLimit)
		{
			int affectedRows;
			
            OpenConnection();
			try
			{
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
			
				try
				{
					// A rack older than the limit is kept when some Calibration row has a
					// RackExpireDate equal to the rack's ExpireDate; the match is on the date
					// value, not on a rack ID.
					cmd.CommandText = String.Format("DELETE {0} WHERE ({1} < ?) AND (NOT EXISTS (SELECT ID FROM {2} WHERE ({0}.{1} = {3})))", TABLENAME_Rack, "ExpireDate", "Calibration", "RackExpireDate");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
					cmd.Prepare();
					affectedRows = cmd.ExecuteNonQuery();
				}
				finally
				{
					cmd.Dispose();
				}
			}
			finally
			{
				CloseConnection();
			}
			return affectedRows;
		}

		/// <summary>
		/// Get the nominal concentration for a control sample
		/// </summary>
		public double GetNominalControlLevel(string CalibratorType, string AnalyteCode)
		{
			// Matching is an exact, case-sensitive string switch; an unknown or null calibrator
			// type or analyte code falls through every case and yields 0.
			switch (CalibratorType)
			{
				case "AutoControlLow":
					switch (AnalyteCode)
					{				
						case "Glucose":
                            return CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION;
						case "Lactate":
                            return CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION;
						case "Pyruvate":
                            return CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION;
						case "Glycerol":
                            return CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION;
						case "Glutamate":
                            return CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION;
                        case "Urea":
                            return CONTROLSAMPLE_LOW_UREA_CONCENTRATION;
						default:
							break;
					}
					break;
				case "AutoControlMedium":
					switch (AnalyteCode)
					{				
						case "Glucose":
                            return CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION;
						case "Lactate":
                            return CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION;
						case "Pyruvate":
                            return CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION;
						case "Glycerol":
                            return CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION;
						case "Glutamate":
                            return CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION;
                        case "Urea":
                            return CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION;
						default:
							break;
					}
					break;
				case "AutoControlHigh":
					switch (AnalyteCode)
					{				
						case "Glucose":
                            return CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION;
						case "Lactate":
                            return CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION;
						case "Pyruvate":
                            return CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION;
						case "Glycerol":
                            return CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION;
						case "Glutamate":
                            return CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION;
                        case "Urea":
                            return CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION;
						default:
							break;
					}
					break;
				default:
					break;
			}
			return 0;
		}


		//---------------------------------------------------------
		// Read from table functions

		/// <summary>
		/// Get table names for update/send
		/// </summary>
		/// <returns>A list with table names</returns>
		public ArrayList GetTablesInUpdateOrder(uint dataBaseParts)
		{
			// Reference tables come first, then the groups chosen by bits, then the special,
			// calibration and link tables, which are always added. With All the list holds 39
			// names and grows past its initial capacity of 30; with 0 it holds 19, and with
			// Calibrations alone it holds 20.
			ArrayList ret = new ArrayList(30);
			// First add only the reference tables to be sure that they are always within the package
			ret.Add("XYZPosition");
			ret.Add("Machine");
			ret.Add("LinearityInterval");
             //---------------------------------------------
			// General tables
 			if ((dataBaseParts & (uint)DataBasePart.General) > 0)
			{
				// TABLENAME_Unit and CatheterLocation are added only when the General bit is set.
				ret.Add(TABLENAME_Unit);
                ret.Add("CatheterLocation");
			}
	
			//---------------------------------------------
			// Productiontest tables
			if ((dataBaseParts & (uint)DataBasePart.ProductionTests) > 0)
			{
				ret.Add("ProductionTest");
				ret.Add("MajorTest");
				ret.Add("MinorTest");
				ret.Add("ProductionTestCase");
				ret.Add(TABLENAME_Sample);
			}
			
			//---------------------------------------------
			// Chemistry tables
			if ((dataBaseParts & (uint)DataBasePart.Racks_Chemistry_Definitions) > 0)
			{
				ret.Add("Analyte");
				ret.Add("CalibratorType");
				ret.Add("RackType");
			}
			//---------------------------------------------
			// Chemistry tables
			if ((dataBaseParts & (uint)DataBasePart.Calibrations) > 0)
			{
                 // Rack depends on the Calibrations bit, yet it sits between the two
                 // Racks_Chemistry_Definitions groups, so Analyte, CalibratorType and RackType
                 // come before it and RackHolder and the reagent tables after it.
                 ret.Add(TABLENAME_Rack);
            }
			
			// The Racks_Chemistry_Definitions bit is tested a second time so that these tables
			// follow Rack in the list.
			if ((dataBaseParts & (uint)DataBasePart.Racks_Chemistry_Definitions) > 0)
			{
                ret.Add(TABLENAME_RackHolder);
				ret.Add("ReagentType");
				ret.Add("ReagentCompositeType");
				ret.Add(TABLENAME_CalibratorAnalyte);
				ret.Add(TABLENAME_ReagentComposite);
			}
			
			//---------------------------------------------
			// Patient tables
			if ((dataBaseParts & (uint)DataBasePart.PatientData) > 0)
			{
                 ret.Add("Patient");
				ret.Add("Admission");
				ret.Add(TABLENAME_Events);
				ret.Add("Recording");
			}
			//---------------------------------------------
			// SPECIAL tables

			ret.Add(TABLENAME_ReagentCompositeTypeLinData);
            ret.Add(TABLENAME_ReagentTypeLinearityData);
            ret.Add(TABLENAME_ServiceCompositeType);
	
			//---------------------------------------------
			// Calibration tables
			ret.Add("Calibration");
			ret.Add("CalibrationInjection");
            ret.Add(TABLENAME_CalibrationInjectionPoint);
			ret.Add(TABLENAME_CalibratorResponseConstraint);
			ret.Add("ControlSample");
            ret.Add(TABLENAME_ControlSamplePoint);
            ret.Add(TABLENAME_MDMeasurement);
			ret.Add(TABLENAME_MDMeasurementPoint);

			ret.Add(TABLENAME_RackTypeReagentCompositeTypeLnk);
			ret.Add(TABLENAME_VialLocation);
            ret.Add(TABLENAME_SynthesizedSolution);
			ret.Add("BottlePosition");
            ret.Add(TABLENAME_RackTypeCalibratorTypeLnk);
			return ret;
		}

		
		/// <summary>
		/// Builds a format string with placeholders {1}..{paramCount} for column names and the same
		/// number of ? markers. For paramCount 2 it returns "INSERT INTO {0} ( {1}, {2}) VALUES (?,
		/// ?)"; for 0 it returns "INSERT INTO {0} ( ) VALUES ()".
		/// </summary>
		string InnerConstructInsertInto(int paramCount)
		{
			StringBuilder sb = new StringBuilder("INSERT INTO {0} ( ");
			StringBuilder sbParam = new StringBuilder(") VALUES (");
			
			for (int i=1;i<=paramCount;++i)
			{
				sb.Append( "{" + i + "}");
				sbParam.Append("?");
				
				if (i != paramCount)
				{
					sb.Append( ", ");
					sbParam.Append( ", ");
				}
			}
			
			sbParam.Append( ")");
			sb.Append( sbParam.ToString() );
			return sb.ToString();
		}
		
		string ConstructInsertInto(params string[] args)
		{
			// args[0] is the table name and the rest are columns, so args.Length-1 columns are
			// formatted in; ("T","A","B") gives "INSERT INTO T ( A, B) VALUES (?, ?)".
			return String.Format(InnerConstructInsertInto(args.Length-1), args);
		}

		//======================================
		
		public System.Data.IDataReader GetTable(string tableName)		
		{
			// Does not open the connection, so mainConnection must already be open; the caller
			// owns the returned reader.
			SqlCeCommand cmd = mainConnection.CreateCommand();
            cmd.CommandText = String.Format("SELECT * FROM {0}", tableName);
			return cmd.ExecuteReader();
		}

        public System.Data.IDataReader GetTable(string tableName, string whereColumn, SqlDbType dbType, object theValue)
        {
            // Uses size 0, an equality comparison and no ORDER BY.
            return GetTable(tableName, whereColumn, dbType, 0, theValue, "=", "", false);
        }

        public System.Data.IDataReader GetTable(string tableName, string whereColumn, SqlDbType dbType, int size, object theValue)
        {
            return GetTable(tableName, whereColumn, dbType, size, theValue, "=", "", false);
        }

		public System.Data.IDataReader GetTable(string tableName, string whereColumn, SqlDbType dbType, int size, object theValue, string comparison, string orderByColumn, bool ascendingOrder)		
		{
			SqlCeCommand cmd = mainConnection.CreateCommand();

            // orderByColumn must not be null; an empty string means no ORDER BY, and
            // ascendingOrder is then ignored.
            if (orderByColumn.Length == 0)
            {
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} ?", tableName, whereColumn, comparison);
            }
			else if (ascendingOrder)
			{
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} ? ORDER BY {3} ASC", tableName, whereColumn, comparison, orderByColumn);
            }
			else
			{
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} ? ORDER BY {3} DESC", tableName, whereColumn, comparison, orderByColumn);
            }

			// The size is passed only for NVarChar; every other type is added without a size.
			if (dbType == SqlDbType.NVarChar)
			{
				cmd.Parameters.Add("p",dbType,size).Value  = theValue;
			}
			else
			{
				cmd.Parameters.Add("p",dbType).Value  = theValue;
			}

			cmd.Prepare();
			return cmd.ExecuteReader();
		}

        /// <summary>
        /// whereColumns.Length sets the number of conditions, so dbTypes, sizes, values and
        /// comparison must each have at least that many entries; parameters p0, p1... are added in
        /// the same order as the ? markers.
        /// </summary>
        public System.Data.IDataReader GetTable(string tableName, string[] whereColumns, SqlDbType[] dbTypes, int[] sizes, object[] values, string[] comparison, string orderByColumn, bool ascendingOrder)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();

            if (orderByColumn.Length == 0)
            {
                // For columns {"A","B"} and comparisons {"=", ">"} the WHERE text is " A = ? AND B
                // > ? ".
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1}", tableName, ConstructWhereParamPart(whereColumns, comparison, "AND"));
            }
            else if (ascendingOrder)
            {
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} ORDER BY {2} ASC", tableName, ConstructWhereParamPart(whereColumns, comparison, "AND"), orderByColumn);
            }
            else
            {
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} ORDER BY {2} DESC", tableName, ConstructWhereParamPart(whereColumns, comparison, "AND"), orderByColumn);
            }

            for (int i = 0; i < whereColumns.Length; i++)
            {
                if (dbTypes[i] == SqlDbType.NVarChar)
                {
                    cmd.Parameters.Add("p" + i, dbTypes[i], sizes[i]).Value = values[i];
                }
                else
                {
                    cmd.Parameters.Add("p" + i, dbTypes[i]).Value = values[i];
                }
            }

            cmd.Prepare();
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Sets one column where another column equals a value; pSet is added before pWhere to
        /// match the order of the two ? markers.
        /// </summary>
        public void UpdateTable(string tableName, string setColumn, string whereColumn, SqlDbType setDbType, SqlDbType whereDbType, int setSize, int whereSize, object theSetValue, object theWhereValue)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                try
                {
                    cmd.CommandText = String.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?", tableName, setColumn, whereColumn);

                    if (setDbType == SqlDbType.NVarChar)
                    {
                        cmd.Parameters.Add("pSet", setDbType, setSize).Value = theSetValue;
                    }
                    else
                    {
                        cmd.Parameters.Add("pSet", setDbType).Value = theSetValue;
                    }

                    if (whereDbType == SqlDbType.NVarChar)
                    {
                        cmd.Parameters.Add("pWhere", whereDbType, whereSize).Value = theWhereValue;
                    }
                    else
                    {
                        cmd.Parameters.Add("pWhere", whereDbType).Value = theWhereValue;
                    }

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
            return;
        }

        /// <summary>
        /// The WHERE clause is appended only with the last set column, so at least one column is
        /// expected. Columns X and Y with where column ID give "UPDATE T SET X = ?, Y = ? WHERE ID
        /// = ?".
        /// </summary>
        public void UpdateTable(string tableName, SetColumn[] setColumns, string whereColumn, SqlDbType whereDbType, int whereSize, object theWhereValue)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                try
                {
                    string sqlCommand = String.Format("UPDATE {0} SET ", tableName);

                    for (int i = 0; i < setColumns.Length; i++)
                    {
                        SetColumn setColumn = setColumns[i];
                        if (i == (setColumns.Length - 1))
                        {
                            sqlCommand += String.Format("{0} = ? WHERE {1} = ?", setColumn.Name, whereColumn);
                        }
                        else
                        {
                            sqlCommand += String.Format("{0} = ?, ", setColumn.Name);
                        }

                        if (setColumn.DbType == SqlDbType.NVarChar)
                        {
                            cmd.Parameters.Add("pSet" + i, setColumn.DbType, setColumn.Size).Value = setColumn.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("pSet" + i, setColumn.DbType).Value = setColumn.Value;
                        }

                    }

                    // pWhere is added after every pSet parameter because its ? comes last in the
                    // statement.
                    cmd.CommandText = sqlCommand;
                    if (whereDbType == SqlDbType.NVarChar)
                    {
                        cmd.Parameters.Add("pWhere", whereDbType, whereSize).Value = theWhereValue;
                    }
                    else
                    {
                        cmd.Parameters.Add("pWhere", whereDbType).Value = theWhereValue;
                    }

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
            return;
        }

        /// <summary>
        /// Has no WHERE clause, so every row of the table gets the new value.
        /// </summary>
        public void UpdateTable(string tableName, string setColumn, SqlDbType setDbType, int setSize, object theSetValue)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                try
                {
                    cmd.CommandText = String.Format("UPDATE {0} SET {1} = ?", tableName, setColumn);

                    if (setDbType == SqlDbType.NVarChar)
                    {
                        cmd.Parameters.Add("pSet", setDbType, setSize).Value = theSetValue;
                    }
                    else
                    {
                        cmd.Parameters.Add("pSet", setDbType).Value = theSetValue;
                    }

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }


            return;
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. An empty result or any
        /// exception, which is swallowed, leaves ret null, and the finally block still closes the
        /// connection after the return.
        /// </summary>
        public object GetSingle(string tableName, string columnName)
        {
            object ret = null;
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                try
                {
                    cmd.CommandText = String.Format("SELECT {0} FROM {1}", columnName, tableName);
                    cmd.Prepare();

                    try
                    {
                        ret = cmd.ExecuteScalar();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return ret;
            }
            finally
            {
                CloseConnection();
            }
        }

		/// <summary>
		/// Same as the overload above, with an equality filter on whereColumn; errors again come
		/// back as null.
		/// </summary>
		public object GetSingle(string tableName, string columnName, string whereColumn, SqlDbType dbType, int size, object theValue)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                object ret = null;

                try
                {
                    cmd.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2} = ?", columnName, tableName, whereColumn);

                    if (dbType == SqlDbType.NVarChar)
                    {
                        cmd.Parameters.Add("p", dbType, size).Value = theValue;
                    }
                    else
                    {
                        cmd.Parameters.Add("p", dbType).Value = theValue;
                    }

                    try
                    {
                        ret = cmd.ExecuteScalar();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    cmd.Dispose();
                }

                return ret;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Does not open or close the connection, so the caller must hold it open. Both values are
        /// bound with the same dbType and size, and an error is shown in a message box before null
        /// is returned.
        /// </summary>
        private object GetSingle(string tableName, string columnName, string whereColumn, string andColumn, SqlDbType dbType, int size, object theValue, object andValue)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();

            object ret = null;

            try
            {
                cmd.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2} = ? and {3} = ?", columnName, tableName, whereColumn, andColumn);

                if (dbType == SqlDbType.NVarChar)
                {
                    cmd.Parameters.Add("p", dbType, size).Value = theValue;
                }
                else
                {
                    cmd.Parameters.Add("p", dbType).Value = theValue;
                }

                if (dbType == SqlDbType.NVarChar)
                {
                    cmd.Parameters.Add("p", dbType, size).Value = andValue;
                }
                else
                {
                    cmd.Parameters.Add("p", dbType).Value = andValue;
                }

                try
                {
                    ret = cmd.ExecuteScalar();
                }
                catch (Exception err)
                {
                    System.Windows.Forms.MessageBox.Show("Error: " + err.Message);
                }
            }
            finally
            {
                cmd.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Wraps the single condition in one-element arrays for the multi-column overload.
        /// </summary>
        public void DeleteFromTable(string tableName, object whereColumn, SqlDbType dbType, int size, object theValue)
        {
            DeleteFromTable(tableName, new object[] { whereColumn }, new SqlDbType[] { dbType }, new int[] { size }, new object[] { theValue });            
        }

        /// <summary>
        /// Builds equality conditions only, formatting each object through String.Format; {"A","B"}
        /// with "AND" gives " A = ? AND B = ? ". The spaces around each condition keep the
        /// separator from running into column names.
        /// </summary>
        private string ConstructWhereParamPart(object[] theObjects, string separator)
        {
            StringBuilder ret = new StringBuilder();

            for (int i = 0; i < theObjects.Length; i++)
            {
                object theObject = theObjects[i];
                ret.Append(String.Format(" {0} = ? ", theObject));
                if (i < (theObjects.Length - 1))
                {
                    ret.Append(separator);
                }
            }

            return ret.ToString();
        }

        /// <summary>
        /// Like the overload above, but each column takes its own comparison operator, and
        /// comparison needs at least as many entries as theWhereColumnNames.
        /// </summary>
        private string ConstructWhereParamPart(string[] theWhereColumnNames, string[] comparison, string separator)
        {
            StringBuilder ret = new StringBuilder();

            for (int i = 0; i < theWhereColumnNames.Length; i++)
            {
                ret.Append(String.Format(" {0} {1} ? ", theWhereColumnNames[i], comparison[i]));
                if (i < (theWhereColumnNames.Length - 1))
                {
                    ret.Append(separator);
                }
            }

            return ret.ToString();
        }

        public void DeleteFromTable(string tableName, object[] whereColumns, SqlDbType[] dbTypes, int[] sizes, object[] values)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();

                try
                {
                    // With columns A and B this gives "DELETE T WHERE A = ? AND B = ? ", and
                    // parameters p0, p1 are then bound in that order.
                    cmd.CommandText = String.Format("DELETE {0} WHERE " + ConstructWhereParamPart(whereColumns, "AND"), tableName);
                    for (int i = 0; i < whereColumns.Length; i++)
                    {
                        if (dbTypes[i] == SqlDbType.NVarChar)
                        {
                            cmd.Parameters.Add("p" + i, dbTypes[i], sizes[i]).Value = values[i];
                        }
                        else
                        {
                            cmd.Parameters.Add("p" + i, dbTypes[i]).Value = values[i];
                        }
                    }

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
            return;
        }

        /// <summary>
        /// Streams each table in GetTablesInUpdateOrder(All) to the XML converter, reporting
        /// progress before each table. A cancel or an error is reported through xmlCallback with a
        /// null first argument and ends the run.
        /// </summary>
        public void TransmitDatabase(string machineIdentifier, OnTableXmlDataDelegateDB xmlCallback, OnDbTransmitProgressDelegateDB progressCallback)
        {
            // Reset here so that an earlier StopTransmitDatabase call does not abort this new run.
            this.sendDatabaseToServerCanceled = false;
            MiledexDbToXml xmlConverter = new MiledexDbToXml();
            xmlConverter.OnSendDataToServer += new SendDataToServerDelegate(xmlCallback.Invoke);
            // Declared outside the try so the catch block can name the table that was being read
            // when an error occurred.
            string tableName = "";
            OpenConnection();
            try
            {
                ArrayList theDataBaseTables = GetTablesInUpdateOrder((uint)(DataBasePart.All));
                for (int i = 0; i < theDataBaseTables.Count; i++)
                {
                    tableName = theDataBaseTables[i] as string;
                    // The flag is checked only between tables, so a table already being read is
                    // finished before the cancel takes effect.
                    if (this.sendDatabaseToServerCanceled)
                    {
						xmlCallback.Invoke(null, tableName, "Canceled");
                        return;
                    }

                    // Integer percent of tables started: with 39 tables, i = 20 gives 2000/39 =
                    // 51, and the last table gives 97, so 100 is never reported here.
                    progressCallback.Invoke((UInt32)(i * 100 / theDataBaseTables.Count), tableName);
                    // GetTable needs an open connection, which OpenConnection provides before the
                    // loop and again after each reopen; the reader goes to ReadAndQueue.
                    xmlConverter.ReadAndQueue(machineIdentifier, tableName, this.GetTable(tableName));
                    // The connection is closed and reopened between tables; Thread.Sleep(0) gives
                    // up the rest of this thread's time slice before the next table.
                    CloseConnection();
                    System.Threading.Thread.Sleep(0);
                    OpenConnection();
                }
            }
            catch (System.Exception err)
            {
                xmlCallback.Invoke(null, tableName, string.Format("Error : {0}", err.Message));
                return;
            }
            finally
            {
                CloseConnection();
            }
        }

		/// <summary>
		/// Only sets the flag that TransmitDatabase checks before each table.
		/// </summary>
		public void StopTransmitDatabase()
		{
			this.sendDatabaseToServerCanceled = true;
		}

        /// <summary>
        /// Returns injections whose parent Calibration has the given ReagentType and whose blank
        /// flag matches, newest InjectionTime first; the connection must already be open and the
        /// caller owns the reader.
        /// </summary>
        public System.Data.IDataReader FetchCalibrations(bool blank, string aReagentType)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();    
            cmd.CommandText = String.Format("SELECT {0}.* FROM {0} INNER JOIN {1} ON {0}.{2} = {1}.{3} WHERE {1}.{4} = ? AND {0}.{5} = ? ORDER BY {0}.{6} DESC", "CalibrationInjection", "Calibration", "Calibration", "ID", "ReagentType", CalibrationInjection_Blank, "InjectionTime");
            cmd.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = aReagentType;
            cmd.Parameters.Add("pBlank", SqlDbType.Bit).Value = blank;
            cmd.Prepare();
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Returns MD measurements whose Recording has the given analyte, newest InjectionTime
        /// first; it has the same open-connection and reader ownership rules as FetchCalibrations.
        /// </summary>
        public System.Data.IDataReader FetchMDSamples(string analyteCode)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();    
            cmd.CommandText = String.Format("SELECT {0}.* FROM {0} INNER JOIN {1} ON {0}.{2} = {1}.{3} WHERE {1}.{4} = ? ORDER BY {0}.{5} DESC", TABLENAME_MDMeasurement, "Recording", "Recording", "ID", "Analyte", "InjectionTime");
            cmd.Parameters.Add("pAnalyteCode", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = analyteCode;
            cmd.Prepare();
            return cmd.ExecuteReader();
        }

		/// <summary>
		/// Settles the quarantine backup file: with keepNewCopy it replaces the current backup,
		/// otherwise it is discarded and the backup is left as it was.
		/// </summary>
		private class DbFileProcessing
		{
			private bool _keepNewCopy;

			public DbFileProcessing(bool keepNewCopy)
			{
				this._keepNewCopy = keepNewCopy;
			}

			public void UpdateBackupDB()
			{
				if(File.Exists(DB_BACKUP_FULL_FILENAME_quarantine))
				{
					if(this._keepNewCopy)
					{
						// The old backup is deleted first because File.Move fails when the target
						// file already exists.
						File.Delete(DB_BACKUP_FULL_FILENAME);
						File.Move(DB_BACKUP_FULL_FILENAME_quarantine, DB_BACKUP_FULL_FILENAME);
					}
					// After a move the quarantine file no longer exists, and File.Delete does not
					// throw for a missing file; without keepNewCopy this line discards the
					// quarantine copy.
					File.Delete(DB_BACKUP_FULL_FILENAME_quarantine);
				}
			}
		}
		
		//---------------------------------------------------------
		// Help class to store information about points
		// during recording copy/clear old recordings
		private class PointToDelete
		{
			/// <summary>
			/// Pairs a recording ID with a point ID.
			/// </summary>
			public int Recording, ID;
			
			public PointToDelete (int aRecording, int anID)
			{
				Recording = aRecording;
				ID = anID;
			}
			
		}		
		
		//---------------------------------------------------------
		// Help class to transmit progress information between thread
		private class ProgFeedback
		{
			/// <summary>
			/// Holds a progress delegate with its percent and table name so that the call can be
			/// made later with these stored values.
			/// </summary>
			OnDbTransmitProgressDelegateDB theDelegate;
            uint percent;
            string tableName;

			public ProgFeedback(OnDbTransmitProgressDelegateDB aDelegate
                              , uint aPercent
                              , string aTableName)
			{
				theDelegate = aDelegate;
				percent = aPercent;
				tableName = aTableName;
			}
			
			/// <summary>
			/// The state argument is unused; the single object parameter lets Call be passed where
			/// a one-object callback is expected, and it invokes the stored delegate with the
			/// stored values.
			/// </summary>
			public void Call(object state)
			{
				theDelegate(percent, tableName);
			}
		}
	}
}
