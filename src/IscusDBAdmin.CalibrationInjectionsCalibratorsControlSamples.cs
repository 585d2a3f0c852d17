/*
 * Builds the SQL Server Compact tables for calibrations, calibration injections, calibrators,
 * catheter locations and control samples, and reads and writes their rows through the shared
 * mainConnection. The SQLCreate methods only return CREATE TABLE text. The Add methods open the
 * connection, run parameterized inserts built by ConstructInsertInto, and close the connection in
 * a finally block. The Get methods neither open nor close the connection, so the caller must open
 * it first and keep it open while reading. Injections and control samples insert a parent row,
 * read its new ID through @@IDENTITY, then write their sample points to a child table, resampling
 * long series to a 1000 ms grid.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using MILEDEX.Database;
using System.Threading;
namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        // Calibration.
        public IDataReader GetCalibration(int rackType, int rackIndividualCode, DateTime expireDate, string reagentType)
        {
            // The connection is neither opened nor closed here, so it must already be open and
            // must stay open until the returned reader is finished.
            SqlCeCommand cmd = mainConnection.CreateCommand();
            // The ? markers are positional, so the four parameters below must be added in the same
            // order as the columns in the WHERE clause. Under SQL equality, rows whose rack type
            // column is NULL never match.
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = ? AND {2} = ? AND {3} = ? AND {4} = ?", "Calibration", Calibration_RackRackType_nullable, "RackIndividualCode", "RackExpireDate", "ReagentType");
            cmd.Parameters.Add("pRackRackType",SqlDbType.Int).Value = rackType;
            cmd.Parameters.Add("pRackIndividualCode", SqlDbType.Int).Value = rackIndividualCode;
            cmd.Parameters.Add("pRackExpireDate", SqlDbType.DateTime).Value = expireDate;
            // The parameter is sized by NVARCHAR_DEFAULT_SIZE, not by the 50 used in the CREATE
            // TABLE scripts.
            cmd.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
            cmd.Prepare();

            // The command is not disposed, and the reader keeps using the connection until the
            // caller closes it.
            return cmd.ExecuteReader();
        }
        /// <summary>
        /// Returns every calibration for the reagent type whose calibration time is at or after
        /// timeLimit. It has the same open-connection requirement as the overload above.
        /// </summary>
        public IDataReader GetCalibration(DateTime timeLimit, string reagentType)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} >= ? AND {2} = ?", "Calibration", Calibration_CalibrationTime, "ReagentType");
            cmd.Parameters.Add("pTimeLimit", SqlDbType.DateTime).Value = timeLimit;
            cmd.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
            cmd.Prepare();
            return cmd.ExecuteReader();
        }
        /// <summary>
        /// The ID identity starts at 0 and steps by 1, so the first injection gets ID 0 and later
        /// rows count up from there. Approved, the four coefficients and the residual sum default
        /// to 0 when an insert leaves them out.
        /// </summary>
        private static string SQLCreateCalibrationInjection()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} int IDENTITY (0,1) NOT NULL," +
                              "   {2} int NOT NULL," +
                              "   {3} bit NOT NULL," +
                              "   {4} datetime NOT NULL," +
                              "   {5} int NOT NULL," +
                              "   {6} int NOT NULL," +
                              "   {7} bit DEFAULT 0 NOT NULL," +
                              "   {8} float DEFAULT 0 NOT NULL," +
                              "   {9} float DEFAULT 0 NOT NULL," +
                              "   {10} float DEFAULT 0 NOT NULL," +
                              "   {11} float DEFAULT 0 NOT NULL," +
                              "   {12} float DEFAULT 0 NOT NULL)",
                              "CalibrationInjection", "ID", "Calibration", CalibrationInjection_Blank, "InjectionTime", "WaterValue", "Offset",
                              CalibrationInjection_Approved, "A", "B", "C", "D", CalibrationInjection_Res2Sum);
        }
        /// <summary>
        /// Reads every injection whose Calibration column equals the given ID. The connection must
        /// already be open, as in GetCalibration.
        /// </summary>
        public IDataReader GetCalibrationInjection(int calibration)
        {
            SqlCeCommand cmd = mainConnection.CreateCommand();
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = ?", "CalibrationInjection", "Calibration");
            cmd.Parameters.Add("pCalibration", SqlDbType.Int).Value = calibration;
            cmd.Prepare();

            return cmd.ExecuteReader();
        }
        /// <summary>
        /// Inserts one injection row and, when thePoints is not null, its sample points, all in one
        /// transaction. theTimes must then be non-null and at least as long as thePoints, or
        /// indexing throws and the whole insert is rolled back. In the default unchecked context, a
        /// waterValue or offset above int.MaxValue wraps to a negative number when cast to int.
        /// </summary>
        public void AddCalibrationInjection(int calibration,
                                    bool blankInjection,
                                    DateTime injectionTime,
                                    uint waterValue,
                                    uint offset,
                                    uint[] thePoints,
                                    uint[] theTimes,
                                    bool approved,
                                    double coeffA, double coeffB, double coeffC, double coeffD, double Res2Sum)
        {
            OpenConnection();
            try
            {
                // The transaction is started inside the outer try, so CloseConnection still runs
                // if BeginTransaction throws.
                SqlCeTransaction transaction = mainConnection.BeginTransaction();

                try
                {
                    using (SqlCeCommand cmd = mainConnection.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        // ID is not listed because the database assigns it. The parameters below
                        // are added in the same order as these columns, which the positional
                        // insert needs.
                        cmd.CommandText = ConstructInsertInto("CalibrationInjection", "Calibration", CalibrationInjection_Blank, "InjectionTime", "WaterValue", "Offset", CalibrationInjection_Approved, "A", "B", "C", "D", CalibrationInjection_Res2Sum);
                        cmd.Parameters.Add("pCalibration", SqlDbType.Int).Value = calibration;
                        cmd.Parameters.Add("pBlank", SqlDbType.Bit).Value = blankInjection;
                        cmd.Parameters.Add("pInjectionTime", SqlDbType.DateTime).Value = injectionTime;
                        cmd.Parameters.Add("pWaterValue", SqlDbType.Int).Value = (int)waterValue;
                        cmd.Parameters.Add("pOffset", SqlDbType.Int).Value = (int)offset;
                        cmd.Parameters.Add("pApproved", SqlDbType.Bit).Value = approved;
                        cmd.Parameters.Add("pA", SqlDbType.Float).Value = coeffA;
                        cmd.Parameters.Add("pB", SqlDbType.Float).Value = coeffB;
                        cmd.Parameters.Add("pC", SqlDbType.Float).Value = coeffC;
                        cmd.Parameters.Add("pD", SqlDbType.Float).Value = coeffD;
                        cmd.Parameters.Add("pRes2Sum", SqlDbType.Float).Value = Res2Sum;

                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        // With null points only the injection row is written. An empty array still
                        // runs the identity lookup but writes no points.
                        if (thePoints != null)
                        {
                            // The identity query takes no parameters, so the insert parameters are
                            // cleared before it runs.
                            cmd.Parameters.Clear();
                            // @@IDENTITY gives the last identity value made on this connection,
                            // which is the injection just inserted inside this transaction. The
                            // value is parsed to an int through its string form.
                            cmd.CommandText = String.Format("SELECT @@IDENTITY FROM {0}", "CalibrationInjection");
                            cmd.Prepare();
                            int calibrationInjectionNo = int.Parse(cmd.ExecuteScalar().ToString());

                                // The same command is reused for the point inserts.
                                // pCalibrationInjection is set once, while pTime and pValue change
                                // for each row.
                                cmd.CommandText = ConstructInsertInto(TABLENAME_CalibrationInjectionPoint, "CalibrationInjection", "TimeInMs", "SampleValue");
                                cmd.Parameters.Add("pCalibrationInjection", SqlDbType.Int).Value = calibrationInjectionNo;

                                SqlCeParameter pTime = cmd.Parameters.Add("pTime", SqlDbType.Int);
                                SqlCeParameter pValue = cmd.Parameters.Add("pValue", SqlDbType.Int);

                                // This placeholder is overwritten before every ExecuteNonQuery in
                                // both branches below, so no point row is written with a null
                                // time.
                                pTime.Value = DBNull.Value;

                                cmd.Prepare();

                                // A series of more than 50 points is resampled to one value per
                                // 1000 ms. Up to 50 points are stored exactly as given.
                                if (thePoints.Length > 50)
                                {

                                    // j is the next grid time in milliseconds to fill.
                                    int j = 1000;
                                    int interpolatedPoint = 0;
                                    double timeDifference = 1, pointDifference = 1, slope = 1;

                                    // The first stored row always pairs the first raw value with
                                    // time 0, whatever theTimes[0] holds.
                                    pValue.Value = thePoints[0];
                                    pTime.Value = 0;
                                    cmd.ExecuteNonQuery();

                                    
                                    // Only one grid time can be written per pair of samples,
                                    // because j advances once per match. When two samples are more
                                    // than 1000 ms apart, the next grid time is therefore taken
                                    // from a later pair.
                                    for (int i = 1; i < thePoints.Length; i++)
                                    {
                                        // This is the first sample at or past the grid time, so
                                        // the grid time lies between samples i-1 and i.
                                        if (theTimes[i] >= j)
                                        {
                                            timeDifference = theTimes[i] - theTimes[i - 1];
                                            // The current value is copied into a double before
                                            // subtracting, so a falling signal gives a negative
                                            // difference and does not wrap around as uint
                                            // arithmetic would.
                                            pointDifference = thePoints[i];
                                            pointDifference = pointDifference - thePoints[i - 1];
                                            slope = pointDifference / timeDifference;
                                            // Linear interpolation between samples i-1 and i. For
                                            // example, with times 800 and 1200, values 200 and
                                            // 300, and j 1000, the slope is 100/400 = 0.25 and the
                                            // stored value is round(0.25*200 + 200) = 250 at 1000
                                            // ms.
                                            interpolatedPoint = (int)Math.Round((slope * (j - theTimes[i - 1])) + thePoints[i - 1]);
                                            pValue.Value = interpolatedPoint;
                                            pTime.Value = j;
                                            cmd.ExecuteNonQuery();
                                            j = j + 1000;
                                            // After writing 28000 ms, j becomes 29000 and the loop
                                            // stops. A resampled series therefore holds at most 29
                                            // rows: 0, 1000, 2000 and so on up to 28000.
                                            if (j > 28500) break;
                                            // Pauses for at least a millisecond after each grid
                                            // insert, while the transaction is still open.
                                            Thread.Sleep(1);

                                        }
                                    }
                                }
                                else
                                for (int i = 0; i < thePoints.Length; i++)
                                    {
                                        // Raw values and times are cast to int and written one row
                                        // per sample.
                                        pValue.Value =(int) thePoints[i];
                                        pTime.Value = (int)theTimes[i];
                                        cmd.ExecuteNonQuery();
                                    }
                        }
                    }

                    // Commit runs only after the injection and all its points are written, so they
                    // become visible together or not at all.
                    transaction.Commit();
                }
                catch
                {
                    // A failure is rolled back here and rethrown, so the caller learns that the
                    // insert failed.
                    transaction.Rollback();
                    throw;
                }
            }
            finally
            {
                // This runs on success, after a rollback, and when BeginTransaction fails.
                CloseConnection();
            }
        }


        /// <summary>
        /// The point table has no key. Rows are tied to their injection only by the
        /// CalibrationInjection ID and are ordered by TimeInMs.
        /// </summary>
        private static string SQLCreateCalibrationInjectionPoint()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} int NOT NULL," +
                              "   {2} int NOT NULL," +
                              "   {3} int NOT NULL )",
                              TABLENAME_CalibrationInjectionPoint, "CalibrationInjection", "TimeInMs", "SampleValue");
        }
        /// <summary>
        /// Each row gives the concentration of one analyte in one calibrator type.
        /// </summary>
        private static string SQLCreateCalibratorAnalyte()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} nvarchar (50) NOT NULL," +
                              "   {2} nvarchar (50) NOT NULL," +
                              "   {3} float NOT NULL)",
                              TABLENAME_CalibratorAnalyte, "CalibratorType", "Analyte", "Concentration");
        }
        /// <summary>
        /// The arguments arrive as analyte first, but the parameters are added calibratorType first
        /// to match the column order of the insert.
        /// </summary>
        public void AddCalibratorAnalyte(string analyte, string calibratorType, double concentration)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {

                    cmd.CommandText = ConstructInsertInto(TABLENAME_CalibratorAnalyte, "CalibratorType", "Analyte", "Concentration");

                    cmd.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorType;
                    cmd.Parameters.Add("pAnalyte", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = analyte;
                    cmd.Parameters.Add("pConcentration", SqlDbType.Float).Value = concentration;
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
        /// Each row holds a maximum and minimum response limit for a calibrator type, reagent type
        /// and linearity interval.
        /// </summary>
        private static string SQLCreateCalibratorResponseConstraint()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} nvarchar (50) NOT NULL," +
                              "   {2} nvarchar (50) NOT NULL," +
                              "   {3} nvarchar (50) NOT NULL," +
                              "   {4} float NOT NULL," +
                              "   {5} float NOT NULL )",
                              TABLENAME_CalibratorResponseConstraint, "CalibratorType", "ReagentType", "LinearityInterval", CalibratorResponseConstraint_ResponseLimitMax, CalibratorResponseConstraint_ResponseLimitMin);
        }
        /// <summary>
        /// The parameters follow the column order of the insert: the three text keys first, then
        /// the maximum and minimum limits.
        /// </summary>
        public void AddCalibratorResponseConstraint(string calibratorType, string reagentType, string linearityInterval, double responseLimitMax, double responseLimitMin)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {

                    cmd.CommandText = ConstructInsertInto(TABLENAME_CalibratorResponseConstraint, "CalibratorType", "ReagentType", "LinearityInterval", CalibratorResponseConstraint_ResponseLimitMax, CalibratorResponseConstraint_ResponseLimitMin);
                    cmd.Parameters.Add("pCalibratorType", SqlDbType.NVarChar,NVARCHAR_DEFAULT_SIZE).Value = calibratorType;
                    cmd.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
                    cmd.Parameters.Add("pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
                    cmd.Parameters.Add("pResponseLimitMax", SqlDbType.Float).Value = responseLimitMax;
                    cmd.Parameters.Add("pResponseLimitMin", SqlDbType.Float).Value = responseLimitMin;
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
        /// Life is a bigint because it holds a TimeSpan as ticks.
        /// </summary>
        private static string SQLCreateCalibratorType()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} nvarchar (50)  NOT NULL," +
                              "   {2} bigint NOT NULL," +
                              "   {3} int NOT NULL," +
                              "   {4} int NOT NULL," +
                              "   {5} bit NOT NULL," +
                              "   {6} int NOT NULL)",
                              "CalibratorType", CalibratorType_CalibratorTypeName, "Life", "Capacity", CalibratorType_NoOfCalibratorInjections, CalibratorType_IsAutoControl, "StepsAfterSensor");
        }
        /// <summary>
        /// Any exception from building or running the insert is caught and discarded. The method
        /// returns normally whether or not the row was written, and the connection is still closed
        /// afterwards.
        /// </summary>
        public void AddCalibratorType(string name, int noOfCalibratorInjections, TimeSpan life, int capacity, bool isAutoControl, int stepsAfterSensor)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    try
                    {
                        cmd.CommandText = ConstructInsertInto("CalibratorType", CalibratorType_CalibratorTypeName, "Life", "Capacity", CalibratorType_NoOfCalibratorInjections, CalibratorType_IsAutoControl, "StepsAfterSensor");
                        cmd.Parameters.Add("pCalibratorTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
                        // A TimeSpan is stored as 100 ns ticks, so a life of one day is saved as
                        // 864,000,000,000.
                        cmd.Parameters.Add("pLife", SqlDbType.BigInt).Value = life.Ticks;
                        cmd.Parameters.Add("pCapacity", SqlDbType.Int).Value = capacity;
                        cmd.Parameters.Add("pNoOfCalibratorInjections", SqlDbType.Int).Value = noOfCalibratorInjections;
                        cmd.Parameters.Add("pIsAutoControl", SqlDbType.Bit).Value = isAutoControl;
                        cmd.Parameters.Add("pStepsAfterSensor", SqlDbType.Int).Value = stepsAfterSensor;
                        cmd.Prepare();

                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        /// <summary>
        /// Single-column table of catheter location names, with no key.
        /// </summary>
        private static string SQLCreateCatheterLocation()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} nvarchar (50)  NOT NULL )",
                              "CatheterLocation", "Name");

        }
        /// <summary>
        /// The name is inserted as given, and nothing here checks for duplicates.
        /// </summary>
        public void AddCatheterLocation(string name)
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    cmd.CommandText = ConstructInsertInto("CatheterLocation", "Name");
                    cmd.Parameters.Add("pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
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
        /// Calibration, CalibratorType and the auto-control result allow NULL. This lets a sample
        /// be stored without those values, as AddControlSample does for the last two. AutoControl
        /// and the coefficients default to 0.
        /// </summary>
        private static string SQLCreateControlSample()
        {
            return
                String.Format("CREATE TABLE {0} (" +
                              "   {1} int IDENTITY( 0, 1) NOT NULL," +
                              "   {2} int NULL," +
                              "   {3} nvarchar (50) NOT NULL," +
                              "   {4} datetime NOT NULL," +
                              "   {5} float NOT NULL," +
                              "   {6} int NOT NULL," +
                              "   {7} int NOT NULL," +
                              "   {8} int NOT NULL," +
                              "   {9} int NOT NULL," +
                              "   {10} bit DEFAULT 0 NOT NULL," +
                              "   {11} nvarchar(50) NULL," +
                              "   {12} int NULL," +
                              "   {13} float DEFAULT 0 NOT NULL," +
                              "   {14} float DEFAULT 0 NOT NULL," +
                              "   {15} float DEFAULT 0 NOT NULL," +
                              "   {16} float DEFAULT 0 NOT NULL )",
                              "ControlSample", "ID", "Calibration", "Analyte", ControlSample_ControlSampleTime, "Concentration", ControlSample_WaterLevel, "Offset", "MeasurementStatus", "Attempt", ControlSample_AutoControl, "CalibratorType", ControlSample_AutoControlResult_nullable, "A", "B", "C", "D");
        }


        private void StorePoints(SqlCeCommand insertCmd, uint[] points, uint[] times)
        {
            insertCmd.Parameters.Clear();
            insertCmd.CommandText = String.Format("SELECT @@IDENTITY FROM {0}", "ControlSample");
            insertCmd.Prepare();
            // The new sample's ID links each point row to it.
            int controlSampleNo = int.Parse(insertCmd.ExecuteScalar().ToString());

            insertCmd.Parameters.Clear();
            insertCmd.CommandText = ConstructInsertInto(TABLENAME_ControlSamplePoint, "ControlSample", "TimeInMs", "SampleValue");
            insertCmd.Parameters.Add("pControlSample", SqlDbType.Int).Value = controlSampleNo;
            
            // pTime is always added, as the insert has a column for it. Every branch below sets it.
            SqlCeParameter pTime = insertCmd.Parameters.Add("pTime", SqlDbType.Int);
            
            SqlCeParameter pValue = insertCmd.Parameters.Add("pValue", SqlDbType.Int);

            insertCmd.Prepare();

            // Uses the same 1000 ms grid, 50-point threshold and 28000 ms cutoff as
            // AddCalibrationInjection, but without the pause between inserts.
            if (points.Length > 50)
            {
                int j = 1000;
                int interpolatedPoint = 0;
                double timeDifference = 1, pointDifference = 1, slope = 1;

                // The first raw value is stored at time 0.
                pValue.Value = points[0];
                pTime.Value = 0;
                insertCmd.ExecuteNonQuery();

                for (int i = 1; i < points.Length; i++)
                {
                    if (times[i] >= j)
                    {
                        timeDifference = times[i] - times[i - 1];
                        pointDifference = points[i];
                        pointDifference = pointDifference - points[i - 1];
                        slope = pointDifference / timeDifference;
                        // The value is interpolated linearly at grid time j between samples i-1
                        // and i, then rounded to an int.
                        interpolatedPoint = (int)Math.Round((slope * (j - times[i - 1])) + points[i - 1]);
                        pValue.Value = interpolatedPoint;
                        if ( times != null)
                        pTime.Value = j;
                        insertCmd.ExecuteNonQuery();
                        j = j + 1000;
                        // The last grid time written is 28000 ms.
                        if (j > 28500) break;

                    }
                    
                }
            }
            else
                for (int i = 0; i < points.Length; i++)
                {
                    // Short series keep their recorded times. times must have at least as many
                    // entries as points.
                    pTime.Value = times[i];
                    pValue.Value = (int)points[i];
                    insertCmd.ExecuteNonQuery();
                }
        }


        /// <summary>
        /// Stores a manual control sample and its points in one transaction. AutoControl is written
        /// as false, and CalibratorType and the auto-control result are left NULL because they are
        /// not in the insert.
        /// </summary>
        public void AddControlSample(int calibrationDbId, string analyte, DateTime controlSampleTime, double concentration, uint waterLevel,
			uint offset, uint attempt, int measurementStatus, double A, double B, double C, double D,
            uint[] points, uint[] times)
        {
            OpenConnection();
            try
            {
                // The transaction is started before the inner try. A failure in BeginTransaction
                // or CreateCommand therefore skips the rollback and goes straight to
                // CloseConnection.
                SqlCeTransaction transaction = mainConnection.BeginTransaction();
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {
                    cmd.Transaction = transaction;

                    try
                    {
                        // The parameters below are added in the same order as these columns.
                        cmd.CommandText = ConstructInsertInto("ControlSample", "Calibration", "Analyte", ControlSample_ControlSampleTime, "Concentration", ControlSample_WaterLevel, "Offset", "MeasurementStatus", "Attempt", ControlSample_AutoControl, "A", "B", "C", "D");

                        cmd.Parameters.Add("pCalibration", SqlDbType.Int).Value = calibrationDbId;
                        cmd.Parameters.Add("pAnalyte", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = analyte;
                        cmd.Parameters.Add("pControlSampleTime", SqlDbType.DateTime).Value = controlSampleTime;
                        cmd.Parameters.Add("pConcentration", SqlDbType.Float).Value = concentration;
                        cmd.Parameters.Add("pWaterLevel", SqlDbType.Int).Value = (int)waterLevel;
                        cmd.Parameters.Add("pOffset", SqlDbType.Int).Value = (int)offset;
						cmd.Parameters.Add("pMeasurementStatus", SqlDbType.Int).Value = measurementStatus;
						cmd.Parameters.Add("pAttempt", SqlDbType.Int).Value = attempt;
                        // false marks the sample as not auto-controlled, which separates these
                        // rows from those written by AddAutoControlSample.
                        cmd.Parameters.Add("pAutoControl", SqlDbType.Bit).Value = false;
                        cmd.Parameters.Add("pA", SqlDbType.Float).Value = A;
                        cmd.Parameters.Add("pB", SqlDbType.Float).Value = B;
                        cmd.Parameters.Add("pC", SqlDbType.Float).Value = C;
                        cmd.Parameters.Add("pD", SqlDbType.Float).Value = D;

                        cmd.Prepare();

                        cmd.ExecuteNonQuery();

                        // Points.
                        if (points != null)
                        {
                            // The command carries the transaction, so the point rows commit or
                            // roll back together with the sample row.
                            StorePoints(cmd, points, times);
                        }

                        // Commit comes only after the sample and all points are written.
                        transaction.Commit();
                    }
                    catch
                    {
                        // The error is rethrown after the rollback, so the caller sees it.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }
        /// <summary>
        /// Stores an auto-control sample, with its calibrator type and result, and its points. No
        /// transaction is used, so each insert stands alone. If storing the points fails, the
        /// sample row and any points already written stay in the table.
        /// </summary>
        public void AddAutoControlSample(int calibrationDbId, string analyte, DateTime controlSampleTime, double concentration, uint waterLevel,
            uint offset, uint attempt, int measurementStatus, double A, double B, double C, double D,
            uint[] points, uint[] times, string calibratorType, int autoControlResult )
        {
            OpenConnection();
            try
            {
                using (SqlCeCommand cmd = mainConnection.CreateCommand())
                {

                    // This matches the manual insert plus the CalibratorType and auto-control
                    // result columns.
                    cmd.CommandText = ConstructInsertInto("ControlSample", "Calibration", "Analyte", ControlSample_ControlSampleTime, "Concentration", ControlSample_WaterLevel, "Offset", "MeasurementStatus", "Attempt", ControlSample_AutoControl, "CalibratorType", ControlSample_AutoControlResult_nullable, "A", "B", "C", "D");

                    cmd.Parameters.Add("pCalibration", SqlDbType.Int).Value = calibrationDbId;
                    cmd.Parameters.Add("pAnalyte", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = analyte;
                    cmd.Parameters.Add("pControlSampleTime", SqlDbType.DateTime).Value = controlSampleTime;
                    cmd.Parameters.Add("pConcentration", SqlDbType.Float).Value = concentration;
                    cmd.Parameters.Add("pWaterLevel", SqlDbType.Int).Value = (int)waterLevel;
                    cmd.Parameters.Add("pOffset", SqlDbType.Int).Value = (int)offset;
                    cmd.Parameters.Add("pMeasurementStatus", SqlDbType.Int).Value = measurementStatus;
                    cmd.Parameters.Add("pAttempt", SqlDbType.Int).Value = attempt;
                    // true marks the row as an auto-control sample.
                    cmd.Parameters.Add("pAutoControl", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorType;
                    cmd.Parameters.Add("pAutoControlResult", SqlDbType.Int).Value = autoControlResult;
                    cmd.Parameters.Add("pA", SqlDbType.Float).Value = A;
                    cmd.Parameters.Add("pB", SqlDbType.Float).Value = B;
                    cmd.Parameters.Add("pC", SqlDbType.Float).Value = C;
                    cmd.Parameters.Add("pD", SqlDbType.Float).Value = D;

                    cmd.Prepare();

                    cmd.ExecuteNonQuery();

                    // Points.
                    if (points != null)
                    {
                        // @@IDENTITY still refers to the sample inserted just above, because no
                        // other insert runs on this connection in between.
                        StorePoints(cmd,points,times);
                    }
                }
            }
            finally
            {
                // This runs whether or not the inserts succeed.
                CloseConnection();
            }
        }

        /// <summary>
        /// The point table has no key. Rows are tied to their control sample by ID, with one row
        /// per stored time in milliseconds.
        /// </summary>
        private static string SQLCreateControlSamplePoint()
        {
            return String.Format("CREATE TABLE {0} (" +
                                 "   {1} int NOT NULL," +
                                 "   {2} int NOT NULL," +
                                 "   {3} int NOT NULL )",
                                 TABLENAME_ControlSamplePoint, "ControlSample", "TimeInMs", "SampleValue");
        }
    }
}
