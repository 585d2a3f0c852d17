/*
 * Builds the CREATE TABLE statements for the reagent, recording, unit, service composite,
 * synthesized solution and sample tables, and provides the insert, update and lookup calls that
 * work on those tables. Most public methods follow one pattern: call OpenConnection on the shared
 * mainConnection, build one command whose SQL comes from table and column constants, bind typed
 * parameters in column order, prepare and execute it, and call CloseConnection in a finally block
 * even when the command throws. AddRecording also wraps its insert and identity query in a
 * transaction. GetRecordings is the exception: it neither opens nor closes the connection and
 * hands back a live reader. The SQLCreate methods only return text, so the tables they describe
 * must exist before any Add, Update or Get method here can succeed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

using MILEDEX.Database;
using MILEDEX.Common;

namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region Add reagent composite type
        /// <summary>
        /// Returns the DDL for the reagent composite type table as a string and runs nothing
        /// itself. The four placeholders map one to one onto the four column constants, and every
        /// column is NOT NULL, so each insert must supply all four values.
        /// </summary>
        private static string SQLCreateReagentCompositeType()
        {
            // The "\t" pieces only format the SQL text. Each fragment ends with ", " except the
            // last column, because a trailing comma before ")" would make the statement invalid.
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} nvarchar (50) NOT NULL, " +
                    "\t{2} nvarchar (50) NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} int NOT NULL " +
                ")",
                TABLENAME_ReagentCompositeType,
                ReagentCompositeType_Name,
                ReagentCompositeType_ReagentType,
                ReagentCompositeType_Capacity,
                ReagentCompositeType_StepsAfterSensor);
        }

        /// <summary>
        /// Inserts one row into the reagent composite type table. No existence or duplicate check
        /// is made and the CREATE statement above declares no key, so calling it twice with the
        /// same name stores two rows.
        /// </summary>
        public void AddReagentCompositeType(
            string name, string reagentType, int capacity, int stepsAfterSensor)
        {
            // Opening happens before the try so that the finally block only runs CloseConnection
            // once OpenConnection has returned without throwing.
            OpenConnection();
            try
            {
                // The using block disposes the command when the insert finishes or fails. The
                // connection itself belongs to the class and is closed separately in the finally
                // block.
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    // The columns named here and the parameters added below are in the same order.
                    // When a column is added or removed, change its parameter at the same position
                    // so each value still lands in the intended column.
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_ReagentCompositeType,
                        ReagentCompositeType_Name,
                        ReagentCompositeType_ReagentType,
                        ReagentCompositeType_Capacity,
                        ReagentCompositeType_StepsAfterSensor);

                    // The string parameters are sized with NVARCHAR_DEFAULT_SIZE, while the table
                    // declares these columns as nvarchar (50).
                    command.Parameters.Add(
                        "pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = name;
                    command.Parameters.Add(
                        "pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = reagentType;
                    command.Parameters.Add(
                        "pCapacity", SqlDbType.Int)
                        .Value = capacity;
                    command.Parameters.Add(
                        "pStepsAfterSensor", SqlDbType.Int)
                        .Value = stepsAfterSensor;

                    // Prepare is called only after every parameter has been added with its type
                    // and size.
                    command.Prepare();
                    // The affected-row count returned by ExecuteNonQuery is discarded, so the
                    // method reports failure only by throwing.
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        
        #endregion

        #region Add reagent composite type lineardata
        /// <summary>
        /// Returns the DDL for the table that links a reagent composite type name to a linearity
        /// interval and its volume per injection. All three columns are NOT NULL.
        /// </summary>
        private static string SQLCreateReagentCompositeTypeLinData()
        {
            return String.Format(
                "CREATE TABLE {0} ( " +
                    " {1} nvarchar (50) NOT NULL, " +
                    " {2} nvarchar (50) NOT NULL, " +
                    " {3} int NOT NULL" +
                ")",
                TABLENAME_ReagentCompositeTypeLinData,
                ReagentCompositeTypeLinData_ReagentCompositeTypeName,
                ReagentCompositeTypeLinData_LinearityInterval,
                ReagentCompositeTypeLinData_VolumePerInjection);
        }

        /// <summary>
        /// The method's arguments are in a different order from the table columns:
        /// linearityInterval comes first here but is the second column. The parameter block below
        /// reorders them, so a caller passing positional arguments must follow this signature, not
        /// the column order.
        /// </summary>
        public void AddReagentCompositeTypeLinData(
            string linearityInterval,
            string reagentCompositeType,
            int volumePerInjection)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    // The composite type name is the first column, which is why
                    // pReagentCompositeType is bound first below even though it is the second
                    // method argument.
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_ReagentCompositeTypeLinData,
                        ReagentCompositeTypeLinData_ReagentCompositeTypeName,
                        ReagentCompositeTypeLinData_LinearityInterval,
                        ReagentCompositeTypeLinData_VolumePerInjection);

                    // Bound first to match the first column above, not the first argument of the
                    // method.
                    command.Parameters.Add(
                        "pReagentCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = reagentCompositeType;
                    command.Parameters.Add(
                        "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = linearityInterval;
                    command.Parameters.Add(
                        "pVolumePerInjection", SqlDbType.Int)
                        .Value = volumePerInjection;

                    command.Prepare();
                    // A failure here skips straight to the finally block. The connection is still
                    // closed and the exception reaches the caller unchanged.
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        
        #endregion

        #region Add reagent type
        /// <summary>
        /// Returns the DDL for the reagent type table, which has eleven NOT NULL columns. The two
        /// calibration interval columns are bigint because AddReagentType stores TimeSpan values as
        /// tick counts, and the three flag columns are bit to hold bool values.
        /// </summary>
        private static string SQLCreateReagentType()
        {
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} nvarchar (50)  NOT NULL, " +
                    "\t{2} nvarchar (50) NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} int NOT NULL, " +
                    "\t{5} int NOT NULL, " +
                    "\t{6} bit NOT NULL, " +
                    "\t{7} bigint NOT NULL, " +
                    "\t{8} bigint NOT NULL, " +
                    "\t{9} bit NOT NULL, " +
                    "\t{10} bit NOT NULL, " +
                    "\t{11} nvarchar(50) NOT NULL  " +
                ")",
                TABLENAME_ReagentType,
                ReagentType_ReagentTypeName,
                ReagentType_Analyte,
                ReagentType_IntervalInMilliseconds,
                ReagentType_DelayTimeInIntervals,
                ReagentType_NoOfMeasurements,
                ReagentType_WavelengthVIS,
                ReagentType_CalibrationInterval,
                ReagentType_MaxAllowedCalibrationInterval,
                ReagentType_UseBlank,
                ReagentType_UseExtremeMax,
                ReagentType_CurrentLinearityInterval);
        }
        // AddReagentType

        public void AddReagentType(
            string reagentTypeName, 
            string analyte, 
            int intervalInMilliseconds, 
            int delayTimeInIntervals,
            int noOfMeasurements, 
            bool wavelengthVIS, 
            TimeSpan calibrationInterval, 
            TimeSpan maxAllowedCalibrationInterval,
            bool useBlank,
            bool useExtremeMax,
            string linearityInterval)
        {
            // The pattern matches the other Add methods: open, one parameterized insert, and a
            // close in finally. All eleven values are required because every column in the reagent
            // type table is NOT NULL.
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    // The eleven column constants here line up one for one with the eleven
                    // parameters added below, in the same order.
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_ReagentType,
                        ReagentType_ReagentTypeName,
                        ReagentType_Analyte,
                        ReagentType_IntervalInMilliseconds,
                        ReagentType_DelayTimeInIntervals,
                        ReagentType_NoOfMeasurements,
                        ReagentType_WavelengthVIS,
                        ReagentType_CalibrationInterval,
                        ReagentType_MaxAllowedCalibrationInterval,
                        ReagentType_UseBlank,
                        ReagentType_UseExtremeMax,
                        ReagentType_CurrentLinearityInterval);

                    command.Parameters.Add(
                        "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = reagentTypeName;
                    command.Parameters.Add(
                        "pAnalyte", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = analyte;
                    command.Parameters.Add(
                        "pIntervalInMilliseconds", SqlDbType.Int)
                        .Value = intervalInMilliseconds;
                    command.Parameters.Add(
                        "pDelayTimeInIntervals", SqlDbType.Int)
                        .Value = delayTimeInIntervals;
                    command.Parameters.Add(
                        "pNoOfMeasurements", SqlDbType.Int)
                        .Value = noOfMeasurements;
                    // The bool arguments are bound as SqlDbType.Bit, so true is stored as 1 and
                    // false as 0.
                    command.Parameters.Add(
                        "pWavelengthVIS", SqlDbType.Bit)
                        .Value = wavelengthVIS;
                    // A TimeSpan has no direct column type here, so it is stored as its Ticks
                    // count in a bigint column. One tick is 100 ns, so a calibration interval of 1
                    // hour is written as 36,000,000,000. Whatever reads the value back must
                    // rebuild it with TimeSpan.FromTicks or new TimeSpan(ticks).
                    command.Parameters.Add(
                        "pCalibrationInterval", SqlDbType.BigInt)
                        .Value = calibrationInterval.Ticks;
                    // Stored as ticks in the same way as the calibration interval. For example, 1
                    // day becomes 864,000,000,000, which is far beyond the int range and is why
                    // the column is bigint.
                    command.Parameters.Add(
                        "pMaxAllowedCalibrationInterval", SqlDbType.BigInt)
                        .Value = maxAllowedCalibrationInterval.Ticks;
                    command.Parameters.Add(
                        "pUseBlank", SqlDbType.Bit)
                        .Value = useBlank;
                    command.Parameters.Add(
                        "pUseExtremeMax", SqlDbType.Bit)
                        .Value = useExtremeMax;
                    // The argument is named linearityInterval but is written to the
                    // CurrentLinearityInterval column, the last column in the reagent type table.
                    command.Parameters.Add(
                        "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = linearityInterval;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        #endregion

        #region Add reagent type linearity data
        /// <summary>
        /// Returns the DDL for the per-interval linearity data of a reagent type. It has fourteen
        /// NOT NULL columns: two nvarchar keys, Life as bigint ticks, SampleVolume as int, and
        /// every other limit, offset and slope as float.
        /// </summary>
        private static string SQLCreateReagentTypeLinearityData()
        {
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} nvarchar (50) NOT NULL, " +
                    "\t{2} nvarchar (50) NOT NULL, " +
                    "\t{3} bigint NOT NULL, " +
                    "\t{4} float NOT NULL, " +
                    "\t{5} float NOT NULL, " +
                    "\t{6} int NOT NULL, " +
                    "\t{7} float NOT NULL, " +
                    "\t{8} float NOT NULL, " +
                    "\t{9} float NOT NULL, " +
                    "\t{10} float NOT NULL, " +
                    "\t{11} float NOT NULL, " +
                    "\t{12} float NOT NULL, " +
                    "\t{13} float NOT NULL, " +
                    "\t{14} float NOT NULL  " +                       
                ")",
                TABLENAME_ReagentTypeLinearityData,
                ReagentTypeLinearityData_LinearityInterval,
                ReagentTypeLinearityData_ReagentTypeName,
                ReagentTypeLinearityData_Life,
                ReagentTypeLinearityData_LinearityLimit,
                ReagentTypeLinearityData_DetectionLimit,
                ReagentTypeLinearityData_SampleVolume,
                ReagentTypeLinearityData_InitialAbsorbanceBlankMax,
                ReagentTypeLinearityData_InitialAbsorbanceBlankMin,
                ReagentTypeLinearityData_TimeZeroOffset,
                ReagentTypeLinearityData_TimeZeroOffsetDeviationLimit,
                ReagentTypeLinearityData_BlankSlopeMax,
                ReagentTypeLinearityData_BlankSlopeMin,
                ReagentTypeLinearityData_SampleTimeZeroOffset,
                ReagentTypeLinearityData_SampleTimeZeroDeviationLimit);
        }
        // AddReagentTypeLinearityData

        public void AddReagentTypeLinearityData(
            string linearityInterval,
            string reagentTypeName,
            TimeSpan life,
            double linearityLimit,
            double detectionLimit,
            int sampleVolume,
            double initialAbsorbanceBlankMax,
            double initialAbsorbanceBlankMin,
            double TimeZeroOffset,
            double TimeZeroOffsetDeviationLimit,
            double BlankSlopeMax,
            double BlankSlopeMin,
            double SampleTimeZeroOffset,
            double SampleTimeZeroDeviationLimit)
        {
            // Inserts one linearity data row. The order of the fourteen arguments matches the
            // order of the table columns, so each argument maps directly onto the column at the
            // same position.
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_ReagentTypeLinearityData,
                        ReagentTypeLinearityData_LinearityInterval,
                        ReagentTypeLinearityData_ReagentTypeName,
                        ReagentTypeLinearityData_Life,
                        ReagentTypeLinearityData_LinearityLimit,
                        ReagentTypeLinearityData_DetectionLimit,
                        ReagentTypeLinearityData_SampleVolume,
                        ReagentTypeLinearityData_InitialAbsorbanceBlankMax,
                        ReagentTypeLinearityData_InitialAbsorbanceBlankMin,
                        ReagentTypeLinearityData_TimeZeroOffset,
                        ReagentTypeLinearityData_TimeZeroOffsetDeviationLimit,
                        ReagentTypeLinearityData_BlankSlopeMax,
                        ReagentTypeLinearityData_BlankSlopeMin,
                        ReagentTypeLinearityData_SampleTimeZeroOffset,
                        ReagentTypeLinearityData_SampleTimeZeroDeviationLimit
                        );

                    command.Parameters.Add(
                        "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = linearityInterval;
                    command.Parameters.Add(
                        "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = reagentTypeName;
                    // Life is a TimeSpan stored as ticks, in the same way as the calibration
                    // intervals in AddReagentType. For example, 30 days is written as
                    // 25,920,000,000,000.
                    command.Parameters.Add(
                        "pLife", SqlDbType.BigInt)
                        .Value = life.Ticks;
                    // The double arguments are bound as SqlDbType.Float, which holds a full 64-bit
                    // double, so the stored limits keep their full precision.
                    command.Parameters.Add(
                        "pLinearityLimit", SqlDbType.Float)
                        .Value = linearityLimit;
                    command.Parameters.Add(
                        "pDetectionLimit", SqlDbType.Float)
                        .Value = detectionLimit;
                    // SampleVolume is the only int among the measurement values, matching the int
                    // column declared for it.
                    command.Parameters.Add(
                        "pSampleVolume", SqlDbType.Int)
                        .Value = sampleVolume;
                    command.Parameters.Add(
                        "pInitialAbsorbanceBlankMax", SqlDbType.Float)
                        .Value = initialAbsorbanceBlankMax;
                    command.Parameters.Add(
                        "pInitialAbsorbanceBlankMin", SqlDbType.Float)
                        .Value = initialAbsorbanceBlankMin;
                    command.Parameters.Add(
                        "pTimeZeroOffset", SqlDbType.Float)
                        .Value = TimeZeroOffset;
                    command.Parameters.Add(
                        "pTimeZeroOffsetDeviationLimit", SqlDbType.Float)
                        .Value = TimeZeroOffsetDeviationLimit;
                    command.Parameters.Add(
                        "pBlankSlopeMax", SqlDbType.Float)
                        .Value = BlankSlopeMax;
                    command.Parameters.Add(
                        "pBlankSlopeMin", SqlDbType.Float)
                        .Value = BlankSlopeMin;
                    command.Parameters.Add(
                        "pSampleTimeZeroOffset", SqlDbType.Float)
                        .Value = SampleTimeZeroOffset;
                    command.Parameters.Add(
                        "pSampleTimeZeroDeviationLimit", SqlDbType.Float)
                        .Value = SampleTimeZeroDeviationLimit;
                    
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        
        #endregion

        #region Add recording
        /// <summary>
        /// Returns the DDL for the recording table. Its ID column is IDENTITY (0,1), so the
        /// database numbers rows itself: the first row gets 0 and each new row gets one more than
        /// the last.
        /// </summary>
        private static string SQLCreateRecording()
        {
            // Only the ID column is generated. Admission, catheter location, analyte and start
            // time are all NOT NULL, so each must be supplied on insert.
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} int IDENTITY (0,1) NOT NULL, " +
                    "\t{2} int NOT NULL, " +
                    "\t{3} nvarchar (50) NOT NULL, " +
                    "\t{4} nvarchar (50) NOT NULL, " +
                    "\t{5} datetime NOT NULL " +
                ")",
                TABLENAME_Recording,
                Recording_ID,
                Recording_Admission,
                Recording_CatheterLocation,
                Recording_Analyte,
                Recording_Start);
        }
        // AddRecording

        public int AddRecording(
            int admission, string analyte, string catheterLocation, DateTime start)
        {
            OpenConnection();
            try
            {
                // The transaction is started after the connection is open and before the command
                // is created. A failure in either statement is therefore rolled back by the catch
                // below.
                SqlCeTransaction transaction = mainConnection.BeginTransaction();
                try
                {
                    using (SqlCeCommand command = mainConnection.CreateCommand())
                    {
                        // Ties the command to the transaction so that both the INSERT and the
                        // identity SELECT run inside it.
                        command.Transaction = transaction;
                        // The ID column is left out of the insert because the database fills it
                        // from the IDENTITY definition, and supplying a value for it would
                        // conflict with that.
                        command.CommandText = ConstructInsertInto(
                            TABLENAME_Recording,
                            Recording_Admission,
                            Recording_CatheterLocation,
                            Recording_Analyte,
                            Recording_Start);

                        // The parameter order (admission, catheter location, analyte, start)
                        // follows the column order given above, not the method's argument order,
                        // where analyte comes before catheterLocation.
                        command.Parameters.Add(
                            "pAdmission", SqlDbType.Int).Value = admission;
                        command.Parameters.Add(
                            "pCatheterLocation", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = catheterLocation;
                        command.Parameters.Add(
                            "pAnalyte", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = analyte;
                        command.Parameters.Add(
                            "pStart", SqlDbType.DateTime).Value = start;

                        command.Prepare();
                        command.ExecuteNonQuery();

                        // The same command object is reused with new SQL. @@IDENTITY holds the
                        // last identity value generated on this connection. Because the query
                        // selects FROM the recording table, it returns that same value once for
                        // every row in the table.
                        command.CommandText = string.Format(
                            "SELECT @@IDENTITY FROM {0}", TABLENAME_Recording);
                        // ExecuteScalar takes only the first column of the first row. Every row
                        // carries the same @@IDENTITY value, so the table size does not change the
                        // result.
                        string result = command.ExecuteScalar().ToString();

                        // The commit happens before the ID is parsed. If Int32.Parse then throws,
                        // the row is already committed, and the catch would call Rollback on an
                        // already committed transaction.
                        transaction.Commit();
                        // Going through the string form turns whatever numeric type the scalar
                        // comes back as into an int. For example, the third recording in an empty
                        // table gets identity 2, which becomes "2" and then 2.
                        return Int32.Parse(result);
                    }
                }
                catch
                {
                    // Undoes the insert if either statement or the commit fails. The bare throw
                    // then rethrows the original exception with its stack trace, and the outer
                    // finally still closes the connection.
                    transaction.Rollback();
                    throw;
                }
            }
            finally
            {
                CloseConnection();
            }
        }


        /// <summary>
        /// Returns a live reader over every recording whose admission belongs to the given patient.
        /// It does not call OpenConnection or CloseConnection, so mainConnection must already be
        /// open when it is called and must stay open until the caller has finished reading and
        /// disposed the reader.
        /// </summary>
        public IDataReader GetRecordings(string patientID)
        {
            // The command is not in a using block because the reader returned below still needs it
            // after this method returns.
            SqlCeCommand command = mainConnection.CreateCommand();
            // The format arguments are indexed, so only {0}, {1}, {3}, {5} and {6} appear in the
            // SQL. The empty string at {2} and Recording_CatheterLocation are passed but unused.
            // Recordings are matched to a patient through the admission they belong to.
            command.CommandText = string.Format(
                "SELECT {0}.* FROM {0} INNER JOIN {1} ON {0}.{3} = {1}.{5} " +
                "WHERE {1}.{6} = ?",
                TABLENAME_Recording,
                TABLENAME_Admission,
                string.Empty,
                Recording_Admission,
                Recording_CatheterLocation,
                Admission_ID,
                Admission_Patient_nullable);
            // The single ? in the WHERE clause is filled by this one parameter, matched against
            // the admission's patient column.
            command.Parameters.Add(
                "pPatient", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = patientID;
            command.Prepare();

            // The reader holds the connection busy while it is open. The caller owns it and should
            // dispose it before other commands use mainConnection.
            return command.ExecuteReader();
        }

        #endregion

        #region Unit creation code

        /// <summary> 
        /// SQL for creating the unit table 
        /// </summary>
        private static string SQLCreateUnit()
        {
            // Returns the DDL for the unit table: a name, a bit flag for whether the unit is
            // molar, and a float slope, all NOT NULL. No method here inserts into this table.
            return String.Format(
                    "CREATE TABLE {0} (" +
                        "\t{1} nvarchar (50) NOT NULL, " +
                        "\t{2} bit NOT NULL, " +
                        "\t{3} float NOT NULL " +
                    ")",
                    TABLENAME_Unit,
                    Unit_UnitName,
                    Unit_IsMolar,
                    Unit_Slope);
        }
        #endregion

        #region Type creation code
        /// <summary>
        /// Returns the DDL for the service composite type table. The first four columns are NOT
        /// NULL, while the two extra type columns and the capacity column allow NULL.
        /// </summary>
        private static string SQLCreateServiceCompositeType()
        {
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} nvarchar (50) NOT NULL, " +
                    "\t{2} int NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} nvarchar (50)  NOT NULL, " +
                    "\t{5} nvarchar (50)  NULL, " +
                    "\t{6} nvarchar (50)  NULL, " +
                    "\t{7} int NULL " +
                ")",
                TABLENAME_ServiceCompositeType,
                ServiceCompositeType_Name,
                ServiceCompositeType_RackType,
                ServiceCompositeType_XYZPosition,
                ServiceCompositeType_CompositeType,
                ServiceCompositeType_TypeExtra1_nullable,
                ServiceCompositeType_TypeExtra2_nullable,
                ServiceCompositeType_Capacity_nullable);
        }

        /// <summary>
        /// Method to add a new service composite type definition to the database.
        /// </summary>
        /// <param name="name">The name of the new service composite type.</param>
        /// <param name="rackType">The rack type this service composite type belongs to.</param>
        /// <param name="xyzPosition">The position of this service composite type in the rack.</param>
        /// <param name="type">The type of contents in this service composite. E.g. Bead or Reagent.</param>
        /// <param name="typeExtra1">The composite type. (Nullable)</param>
        /// <param name="typeExtra2">The reagent type. (Nullable)</param>
        /// <param name="capacity">The Capacity of this service composite.</param>
        public void AddServiceCompositeType(
            string name,
            int rackType,
            int xyzPosition,
            string type,
            string typeExtra1,
            string typeExtra2,
            int capacity)

        {
            // Opens the connection and inserts one service composite type row. Both extra type
            // columns are written as NULL when their argument is null or empty.
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_ServiceCompositeType,
                        ServiceCompositeType_Name,
                        ServiceCompositeType_RackType,
                        ServiceCompositeType_XYZPosition,
                        ServiceCompositeType_CompositeType,
                        ServiceCompositeType_TypeExtra1_nullable,
                        ServiceCompositeType_TypeExtra2_nullable,
                        ServiceCompositeType_Capacity_nullable);

                    command.Parameters.Add(
                        "pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = name;
                    command.Parameters.Add(
                        "pRackType", SqlDbType.Int)
                        .Value = rackType;
                    command.Parameters.Add(
                        "pXYZPosition", SqlDbType.Int)
                        .Value = xyzPosition;
                    command.Parameters.Add(
                        "pType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = type;
                    // A null or empty typeExtra1 is stored as DBNull, which the nullable column
                    // accepts. This means an empty string is never stored; "" is read back as
                    // NULL.
                    if ((typeExtra1 == null) || (typeExtra1.Length == 0))
                    {
                        command.Parameters.Add(
                            "pTypeExtra1", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = DBNull.Value;
                    }
                    else
                    {
                        command.Parameters.Add(
                            "pTypeExtra1", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = typeExtra1;
                    }
                    // The same rule applies to typeExtra2: null and "" both become NULL in the
                    // database, and any other text is stored as it is.
                    if ((typeExtra2 == null) || (typeExtra2.Length == 0))
                    {
                        command.Parameters.Add(
                            "pTypeExtra2", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = DBNull.Value;
                    }
                    else
                    {
                        command.Parameters.Add(
                            "pTypeExtra2", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                            .Value = typeExtra2;
                    }


                    // Capacity is always written as a value, because the argument is a plain int
                    // that cannot be null. The database column allows NULL, but this method never
                    // stores it.
                    command.Parameters.Add(
                            "pCapacity", SqlDbType.Int)
                            .Value = capacity;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        #endregion

        #region Synthesized solutions
        /// <summary>
        /// Returns the DDL for the synthesized solution table. A row is identified by the
        /// combination of rack type, individual code, expire date and calibrator type, which is the
        /// key the update and lookup methods below filter on. RemainingVolume is the only nullable
        /// column.
        /// </summary>
        private static string SQLCreateSynthesizedSolution()
        {
            return String.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} int NOT NULL, " +
                    "\t{2} int NOT NULL, " +
                    "\t{3} datetime NOT NULL, " +
                    "\t{4} nvarchar (50) NOT NULL, " +
                    "\t{5} int NULL " +
                ")",
                TABLENAME_SynthesizedSolution,
                SynthesizedSolution_RackType,
                SynthesizedSolution_IndividualCode,
                SynthesizedSolution_ExpireDate,
                SynthesizedSolution_CalibratorType,
                SynthesizedSolution_RemainingVolume);
        }

        /// <summary>
        /// Inserts one synthesized solution row with its starting remaining volume. Nothing stops a
        /// second row with the same four identifying values, and such a duplicate would make the
        /// update below change both rows.
        /// </summary>
        public void AddSynthesizedSolution(
            int rackType, 
            int individualCode, 
            DateTime expireDate, 
            string calibratorType, 
            int remainingVolume)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    command.CommandText = ConstructInsertInto(
                        TABLENAME_SynthesizedSolution,
                        SynthesizedSolution_RackType,
                        SynthesizedSolution_IndividualCode,
                        SynthesizedSolution_ExpireDate,
                        SynthesizedSolution_CalibratorType,
                        SynthesizedSolution_RemainingVolume);

                    command.Parameters.Add(
                        "pRackType", SqlDbType.Int)
                        .Value = rackType;
                    command.Parameters.Add(
                        "pIndividualCode", SqlDbType.Int)
                        .Value = individualCode;
                    // The expire date is bound as DateTime. The update and lookup methods compare
                    // it with equality, so later calls must pass exactly the same value, time part
                    // included, to find this row.
                    command.Parameters.Add(
                        "pExpireDate", SqlDbType.DateTime)
                        .Value = expireDate;
                    command.Parameters.Add(
                        "pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = calibratorType;
                    command.Parameters.Add(
                        "pRemainingVolume", SqlDbType.Int)
                        .Value = remainingVolume;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Sets RemainingVolume on every row that matches all four identifying values. If no row
        /// matches, nothing changes and no error is raised, because the affected-row count is
        /// ignored.
        /// </summary>
        public void UpdateSynthesizedSolutionRemainingVolume(
            int rackType, int individualCode, DateTime expireDate, 
            string calibratorType, int remainingVolume)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {
                    
                        // The ? markers are filled by position: first the new volume in SET, then
                        // rack type, individual code, expire date and calibrator type in the WHERE
                        // clause. The parameters below are added in exactly this order.
                        command.CommandText = String.Format(
                        "UPDATE {0} SET {1} = ? WHERE {2} = ? " +
                        "AND {3} = ? AND {4} = ? AND {5} = ?",
                        TABLENAME_SynthesizedSolution,
                        SynthesizedSolution_RemainingVolume,
                        SynthesizedSolution_RackType,
                        SynthesizedSolution_IndividualCode,
                        SynthesizedSolution_ExpireDate,
                        SynthesizedSolution_CalibratorType);
                    // Bound first because it fills the SET clause's ? marker, which comes before
                    // the four WHERE markers.
                    command.Parameters.Add(
                        "pRemaingVolume", SqlDbType.Int)
                        .Value = remainingVolume;
                    command.Parameters.Add(
                        "pRackType", SqlDbType.Int)
                        .Value = rackType;
                    command.Parameters.Add(
                        "pIndividualCode", SqlDbType.Int)
                        .Value = individualCode;
                    command.Parameters.Add(
                        "pExpireDate", SqlDbType.DateTime)
                        .Value = expireDate;
                    command.Parameters.Add(
                        "pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = calibratorType;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Returns the stored remaining volume for one synthesized solution as an object. The
        /// result is null when no row matches and DBNull.Value when the row exists but its
        /// RemainingVolume is NULL, so callers must check for both before converting to int.
        /// </summary>
        public object GetSynthesizedSolutionRemainingVolume(
            int rackType, int individualCode, DateTime expireDate, string calibratorType)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {

                    // The WHERE clause uses the same four columns in the same order as the update
                    // method, so both address the same row for the same arguments.
                    command.CommandText = String.Format(
                    "SELECT {0} FROM {1} WHERE {2} = ? " +
                    "AND {3} = ? AND {4} = ? AND {5} = ?",
                    SynthesizedSolution_RemainingVolume,
                    TABLENAME_SynthesizedSolution,
                    SynthesizedSolution_RackType,
                    SynthesizedSolution_IndividualCode,
                    SynthesizedSolution_ExpireDate,
                    SynthesizedSolution_CalibratorType);

                    command.Parameters.Add(
                        "pRackType", SqlDbType.Int)
                        .Value = rackType;
                    command.Parameters.Add(
                        "pIndividualCode", SqlDbType.Int)
                        .Value = individualCode;
                    command.Parameters.Add(
                        "pExpireDate", SqlDbType.DateTime)
                        .Value = expireDate;
                    command.Parameters.Add(
                        "pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = calibratorType;

                    command.Prepare();
                    // ExecuteScalar returns the first column of the first matching row. If
                    // duplicates exist, only one of their volumes is returned, and which one is
                    // not specified.
                    return command.ExecuteScalar();
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        #endregion

        #region Iscus Reagent creation code

        /// <summary>
        /// Returns the remaining volume of a reagent composite in the same way as the synthesized
        /// solution lookup, with the same null and DBNull results, but it reads from the
        /// ReagentComposite table.
        /// </summary>
        public object GetReagentCompositeRemainingVolume(
            int rackType, int individualCode, DateTime expireDate,
            string reagentCompositeType)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand command = mainConnection.CreateCommand())
                {

                    // Unlike the other queries here, the column names are string literals, not
                    // constants. Renaming a column constant elsewhere will not update this query,
                    // so these literals have to be changed by hand.
                    command.CommandText = String.Format(
                    "SELECT {0} FROM {1} WHERE {2} = ? " +
                    "AND {3} = ? AND {4} = ? AND {5} = ?",
                    "RemainingVolume",
                    TABLENAME_ReagentComposite,
                    "RackTypeCode",
                    "RackIndividualCode",
                    "RackExpireDate",
                    "CompositeType");

                    // The four parameters fill the ? markers in order: rack type code, rack
                    // individual code, rack expire date and composite type.
                    command.Parameters.Add(
                        "pRackType", SqlDbType.Int)
                        .Value = rackType;
                    command.Parameters.Add(
                        "pIndividualCode", SqlDbType.Int)
                        .Value = individualCode;
                    command.Parameters.Add(
                        "pExpireDate", SqlDbType.DateTime)
                        .Value = expireDate;
                    command.Parameters.Add(
                        "pCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE)
                        .Value = reagentCompositeType;

                    command.Prepare();
                    // The object is returned as ExecuteScalar produced it. Conversion and the null
                    // and DBNull checks are left to the caller.
                    return command.ExecuteScalar();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        #endregion

        #region Sample data creation code

        /// <summary> 
        /// SQL for creating the sample table 
        /// </summary>
        private static string SQLCreateSample()
        {
            // Returns the DDL for the sample table: a production test case number, a sample
            // number, an optional time in milliseconds (the only nullable column) and a float
            // sample value.
            return String.Format(
                    "CREATE TABLE {0} (" +
                        "\t{1} int NOT NULL, " +
                        "\t{2} int NOT NULL, " +
                        "\t{3} int NULL, " +
                        "\t{4} float NOT NULL " +
                    ")",
                    TABLENAME_Sample,
                    Sample_ProductionTestCase,
                    Sample_Number,
                    Sample_TimeInMs,
                    Sample_SampleValue);
        }
        #endregion

    }
}
