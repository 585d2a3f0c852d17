/*
 * Keeps one shared SQL Server Compact connection for the class and builds and runs the SQL for the
 * Admission, Analyte, BottlePosition and Calibration tables. Every data method brackets its work
 * with OpenConnection and CloseConnection. Each OpenConnection takes connectionMutex and adds one
 * to openConnectionCalls, and each CloseConnection subtracts one and releases the mutex, so the
 * mutex stays taken for the whole span between them. The physical connection opens on the first
 * hold and is not closed when the last hold ends; a thread-pool worker waits out an idle period
 * and closes it only if no newer close request or hold has appeared. The explicit SQL strings use
 * ? markers bound by position, so parameters are added in marker order and their names play no
 * part.
 */
using System;
using System.Data;
using System.Threading;
using Microsoft.Win32;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.SqlServerCe;


using MILEDEX.Common;

using MILEDEX.Database;


namespace MILEDEX.DatabaseAdminCe
{
    /// <summary>
    /// Summary description for DatabaseAdmin.
    /// </summary>
    public partial class IscusDBAdmin: IDatabaseAdminCe  //MCU
    {

        /// <summary>
        /// Runs on a thread-pool thread queued by RequestDelayedClose and either gives up early or
        /// closes the connection once the idle period has passed.
        /// </summary>
        private void DoDelayedClose(object target)
        {

            // Each worker bumps the counter on entry. A worker queued later therefore changes it,
            // and every earlier worker still waiting gives up at its next check, so only the
            // newest worker survives the wait.
            latestCloseRequestCount++;

            // Snapshot of the request time and count; any difference at a later check means
            // another close was requested meanwhile.
            DateTime WasLatestCloseRequest = latestCloseRequest;
            int WasLatestCloseRequestCount = latestCloseRequestCount;

            // Loops IDLE_TIME_BEFORE_CLOSE_SECONDS + 1 times at about one second each (1 ms,
            // check, 999 ms). For example, a value of 5 gives six checks over roughly six seconds.
            for (int i = 0; i <= IDLE_TIME_BEFORE_CLOSE_SECONDS; i++)
            {
                Thread.Sleep(1);
                // Abandons the close if a newer request arrived or someone holds the connection.
                // The later CloseConnection that brings the count back to zero queues a fresh
                // worker.
                if (WasLatestCloseRequest != latestCloseRequest || WasLatestCloseRequestCount != latestCloseRequestCount || openConnectionCalls > 0) 
                {
                    return;
                }
                Thread.Sleep(999);
            }


            // Taken so that no OpenConnection can add a hold and use the connection while it is
            // being closed.
            connectionMutex.WaitOne();

            try
            {
                // Rechecked under the mutex because the unlocked checks above can race with an
                // opener. The time test needs the latest request to be older than the whole idle
                // period: with 5 s and a request at time t, closing is allowed only after t + 5 s.
                if (this.dbConnectionIsOpen && this.openConnectionCalls == 0 && latestCloseRequest.AddSeconds(IDLE_TIME_BEFORE_CLOSE_SECONDS) < DateTime.Now)
                {
                    mainConnection.Close();
                    // Cleared so the next first-hold OpenConnection opens the same connection
                    // object again.
                    dbConnectionIsOpen = false;
                }
            }
            finally
            {
                connectionMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Called when the hold count drops to zero. The time is stamped before queueing so that
        /// the worker snapshots this request as the latest one.
        /// </summary>
        private void RequestDelayedClose()
        {
            latestCloseRequest = DateTime.Now;
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoDelayedClose));
        }

        /// <summary>
        /// Performs compacting and validating of the DB
        /// </summary>
        static void DatabaseMaintenance()
        {
            // Works through its own engine on DATABASE_CONNECTION_STRING, separately from
            // mainConnection.
            using (SqlCeEngine engine = new SqlCeEngine(DATABASE_CONNECTION_STRING))
            {
                // Only one branch runs per call: a database that fails verification is repaired
                // but not shrunk, and a sound one is shrunk.
                if (!engine.Verify())
                {
                    LogMaster.AppendServiceLog("Database Corrupted. Repairing");
                    // A null connection string makes Repair use the engine's own string;
                    // RecoverCorruptedRows asks it to keep rows it can still read.
                    engine.Repair(null, RepairOption.RecoverCorruptedRows);
                }
                else
                {

                    engine.Shrink();
                }
            }
        }

        public void OpenConnection()
        {
            // Created lazily on the first call and reused afterwards; closing never disposes it.
            if (mainConnection == null)
            {
                mainConnection = new SqlCeConnection(DATABASE_CONNECTION_STRING);
            }

            // Polls every 100 ms while TotalCloseConnection(true) has locked the database. The
            // check comes before WaitOne, so a blocked opener does not hold the mutex while
            // waiting.
            while (dbConnectionIsLocked)
            {
                Thread.Sleep (100);
            }

            // Held from here until the matching CloseConnection releases it.
            connectionMutex.WaitOne();

            // Counts nested holds; each successful call must be matched by exactly one
            // CloseConnection.
            openConnectionCalls++;

            // Only the first hold may open the connection, and only if a pending delayed close has
            // not already shut it. Otherwise the still-open connection is reused, which is the
            // point of delaying the close.
            if (openConnectionCalls == 1 && !dbConnectionIsOpen)
            {
                try
                {
                    mainConnection.Open();
                    // Set only after Open succeeds, so a failed open leaves the flag false.
                    dbConnectionIsOpen = true;
                }
                catch 
                {
                    // If the open fails, the count and the mutex are both restored, so the caller
                    // must not call CloseConnection. Setting the count to zero rather than
                    // decrementing assumes no other holders, which the held mutex ensures at count
                    // 1; it is reset before the mutex goes to a waiting opener.
                    openConnectionCalls = 0;
                    connectionMutex.ReleaseMutex();
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends one hold taken by a successful OpenConnection.
        /// </summary>
        public void CloseConnection()
        {
            // Any exception is swallowed, so CloseConnection never throws out of the finally
            // blocks that call it and cannot replace an exception already in flight.
            try
            {
                openConnectionCalls--;

                // At zero the connection stays open and a delayed close is queued, so a quick
                // reopen finds it still open.
                if (openConnectionCalls == 0)
                {
                    RequestDelayedClose();
                }

                connectionMutex.ReleaseMutex();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Unwinds every outstanding open hold and closes the physical connection at once. It
        /// returns how many holds were released. With lockIt true, later OpenConnection
        /// calls block until UnlockDatabase is called.
        /// </summary>
        public int TotalCloseConnection(bool lockIt)
        {
            // Taken before touching the count so no opener can add a hold while the holds are
            // unwound.
            connectionMutex.WaitOne();
            try
            {
                // Set under the mutex; openers arriving after this wait in OpenConnection's
                // polling loop until UnlockDatabase clears it.
                dbConnectionIsLocked = lockIt;

                int count = 0;
                // Each CloseConnection drops one hold and releases one mutex acquisition; for
                // example, two outstanding holds give a count of 2. The last call also queues a
                // delayed close, which does nothing unless the connection has been reopened by
                // then.
                while (openConnectionCalls > 0)
                {
                    count++;
                    CloseConnection();
                }
                // The connection is closed, not disposed, so the next OpenConnection opens the
                // same object again.
                mainConnection.Close();
                // Cleared so a later OpenConnection opens the connection again.
                dbConnectionIsOpen = false;
                return count;
            }
            finally
            {
                // Releases the acquisition taken at the top of this method, apart from the ones
                // released inside CloseConnection.
                connectionMutex.ReleaseMutex();
            }
        }

        public void UnlockDatabase()
        {
            // Cleared without the mutex; callers waiting in OpenConnection's polling loop proceed
            // within about 100 ms.
            dbConnectionIsLocked = false;
        }


        #region ADMISSION

        /// <summary>
        /// Constructs the SQL create command for the admission table.
        /// </summary>
        private static string SQLCreateAdmission()
        {
            // IDENTITY (0,1) numbers admissions from 0 upward in steps of 1, so the first row gets
            // ID 0. The unique ID column defaults to NEWID(), but AddAdmission always supplies
            // one.
            return string.Format("CREATE TABLE {0} ({1} int IDENTITY (0,1) NOT NULL , {2} nvarchar (50)  NOT NULL , {3} nvarchar (50) NULL , {4} datetime NOT NULL, {5} nvarchar (50) NULL, {6} uniqueidentifier NOT NULL DEFAULT NEWID(), {7} nvarchar (50) NULL, {8} datetime NULL, {9} bit NULL )",
            // 0
            "Admission",
            // 1
            "ID",
            //2
            "Machine",
            //3
            "Patient",
            //4
            Admission_AdmissionDate,
            //5
            Admission_AdmissionMachine_nullable,
            //6
            Admission_UniqueID,
            //7
            Admission_Note_nullable,
            //8
            Admission_AdmissionEndDate_nullable,
            //9
            Admission_MDDataReduced_nullable
            );
        }//SQLCreateAdmission()


        /// <summary>
        /// Adds an new uniquely admission ID. The admission table will be updated.
        /// </summary>
        /// <param name="patientID">An identification of the admitted patient.</param>
        /// <returns>The unique admission number stored in the admission table.</returns>
        public int AddAdmission(string machineSerialNo, string patientID, DateTime admissionTime, Guid uniqueID, string admissionMachineSerialNo)
        {
            OpenConnection();
            try
            {

                // In GC.Collect() all resources are released. (In distructor for example) Force it a litle bit.
                GC.Collect();

                // The insert and the identity read share this transaction on the shared
                // connection.
                SqlCeTransaction transaction = mainConnection.BeginTransaction();

                try
                {
                    SqlCeCommand command;

                    command = mainConnection.CreateCommand();
                    try
                    {
                        // Add the actual admission information for the patient.
                        command.Transaction = transaction;
                        // Columns are listed in the same order as the parameters added below. The
                        // note and end-date columns are left NULL.
                        command.CommandText = ConstructInsertInto("Admission",
                            "Machine", "Patient", Admission_AdmissionDate, Admission_AdmissionMachine_nullable, Admission_UniqueID, Admission_MDDataReduced_nullable);

                        command.Parameters.Add("pMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = machineSerialNo;

                        // A null or empty patient ID is stored as NULL, which the Patient column
                        // allows.
                        if (patientID != null && patientID.Length > 0)
                        {
                            command.Parameters.Add("pPatient", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = patientID;
                        }
                        else
                        {
                            command.Parameters.Add("pPatient", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                        }

                        command.Parameters.Add("pAdmissionDate", SqlDbType.DateTime).Value = admissionTime;

                        // A null or empty admitting machine is stored as NULL, like the patient
                        // ID.
                        if (admissionMachineSerialNo != null && admissionMachineSerialNo != "")
                        {
                            command.Parameters.Add("pAdmissionMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = admissionMachineSerialNo;
                        }
                        else
                        {
                            command.Parameters.Add("pAdmissionMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                        }

                        command.Parameters.Add("pUniqueID", SqlDbType.UniqueIdentifier).Value = new SqlGuid(uniqueID);

                        // New admissions always start with the data-reduced flag false.
                        command.Parameters.Add("pMDDataReduced", SqlDbType.Bit).Value = false;

                        command.Prepare();
                        command.ExecuteNonQuery();

                        // Retrieve the latest autonumber value from the auto field.
                        command.CommandText = string.Format("SELECT @@IDENTITY FROM {0}", "Admission");
                        command.Prepare();
                        string newID = command.ExecuteScalar().ToString();

                        // Commit the transaction.
                        transaction.Commit();

                        // The value is read back as text through ToString and parsed to int.
                        return int.Parse(newID);
                    }
                    finally
                    {
                        command.Dispose();
                    }
                }
                catch
                {
                    // Something has gone wrong, so rollback the transaction.
                    transaction.Rollback();
                    // Rethrows after rollback so the caller sees the original error;
                    // CloseConnection in the outer finally still ends the hold.
                    throw;
                }
            }
            finally
            {
                CloseConnection();
            }
        }//AddAdmission()

        public int AddAdmission(string machineSerialNo, String patientID, DateTime admissionTime, out Guid uniqueID, string admissionMachineSerialNo)
        {
            // uniqueID is an out parameter assigned before the insert runs, so the caller's
            // variable holds the new GUID even if the insert throws.
            uniqueID = MILEDEX.CompactGuid.CompactGuid.NewGuid();
            return AddAdmission(machineSerialNo, patientID, admissionTime, uniqueID, admissionMachineSerialNo);
        }

        /// <summary>
        /// Fetch all admissions for a given patient ID.
        /// </summary>
        /// <param name="patientID">The patient ID given.</param>
        /// <returns>A reader containing all matched records.</returns>
        public IDataReader GetAdmissions(string patientID)
        {
            // Uses mainConnection as it is, without OpenConnection, so the caller must hold an
            // open connection until the reader is finished. The command is not disposed here.
            SqlCeCommand command = mainConnection.CreateCommand();

            command.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = ?",
            // 0
            "Admission",
            // 1
            "Patient");

            // Exact equality match; rows whose Patient is NULL never match.
            command.Parameters.Add("pPatient", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = patientID;
            command.Prepare();

            return (command.ExecuteReader());
        }//GetAdmissions ()

        public void UpdateAdmissionEndDate(Guid uniqueID, DateTime endDate)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // Two markers: the end date first, then the unique ID, matching the order of
                    // the parameters added below.
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?",
                    // 0
                    "Admission",
                    // 1
                    Admission_AdmissionEndDate_nullable,
                    // 2
                    Admission_UniqueID
                    );

                    // Named pAdmissionDate, but it fills the end-date marker because binding is by
                    // position.
                    command.Parameters.Add("pAdmissionDate", SqlDbType.DateTime).Value = endDate;
                    command.Parameters.Add("pUniqueID", SqlDbType.UniqueIdentifier).Value = new SqlGuid(uniqueID);
                    command.Prepare();

                    // If no row has the unique ID, the table is left unchanged without an error.
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        public void UpdateAdmissionEndDateForNulls(DateTime endDate)
        {

            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // {1} appears twice, so the WHERE clause needs no marker and the command takes
                    // a single parameter.
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {1} IS NULL",
                    // 0
                    "Admission",
                    // 1
                    Admission_AdmissionEndDate_nullable
                    );

                    command.Parameters.Add("pAdmissionDate", SqlDbType.DateTime).Value = endDate;
                    command.Prepare();

                    // Gives every admission whose end date is NULL the same end date; admissions
                    // that already have one keep it.
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        #endregion ADMISSION

        #region ANALYTE

        private static string SQLCreateAnalyte()
        {


            // UsageFilter defaults to 0 and the analysis injections column to 1.
            return string.Format("CREATE TABLE {0} ({1} nvarchar (50)  NOT NULL , {2} nvarchar (50)  NOT NULL , {3} nvarchar (50)  NOT NULL , {4} float NOT NULL, {5} int DEFAULT 0 NOT NULL, {6} int DEFAULT 1 NOT NULL )",
            // 0
            "Analyte",
            // 1
            Analyte_AnalyteName,
            // 2
            Analyte_StorageUnit,
            // 3
            Analyte_PresentationUnit,
            // 4
            Analyte_MolarWeight,
            // 5
            "UsageFilter",
            // 6
            Analyte_AnalysisInjections
            );



        }//SQLCreateAnalyte ()

        /// <summary>
        /// Add an analyte register to the database.
        /// &gt; The record should be primary keyed by analyteName
        /// </summary>
        /// <param name="analyteName"></param>
        /// <param name="molarWeight"></param>
        /// <param name="storageUnit"></param>
        /// <param name="presentationUnit"></param>
        private void AddAnalyte(string analyteName, double molarWeight, string storageUnit, string presentationUnit, int usageFilter)
        {
            OpenConnection();
            try
            {


                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // The analysis injections column is omitted, so new analytes get its default
                    // of 1. The table declares no key, so adding the same name twice stores two
                    // rows.
                    command.CommandText = ConstructInsertInto("Analyte",
                    // 0
                    Analyte_AnalyteName,
                    // 1
                    Analyte_StorageUnit,
                    // 2
                    Analyte_PresentationUnit,
                    // 3
                    Analyte_MolarWeight,
                    // 4
                    "UsageFilter"
                    );

                    command.Parameters.Add("pAnalyteName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = analyteName;
                    command.Parameters.Add("pStorageUnit", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = storageUnit;
                    command.Parameters.Add("pPresentationUnit", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = presentationUnit;
                    command.Parameters.Add("pMolarWeight", SqlDbType.Float).Value = molarWeight;
                    command.Parameters.Add("pUsageFilter", SqlDbType.Int).Value = usageFilter;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
        } // AddAnalyte ()


        #endregion ANALYTE

        #region BOTTLEPOSITION

        /// <summary>
        /// Chooses which of the composite and calibrator type columns DoUpdateBottlePosition fills;
        /// ptuClear empties both and the start time.
        /// </summary>
        private enum PositionToUpdate { ptuClear, ptuCalibrator, ptuReagent };



        private static string SQLCreateBottlePosition()
        {


            // StartUsage, both type columns and Priority may be NULL; HasBeenPierced defaults to
            // 0.
            return string.Format(
                "CREATE TABLE {0} (" +
                "\t{1} int NOT NULL, " +
                "\t{2} int NOT NULL, " +
                "\t{3} datetime NULL, " +
                "\t{4} nvarchar (50) NULL, " +
                "\t{5} nvarchar (50) NULL, " +
                "\t{6} int NOT NULL, " +
                "\t{7} bit NOT NULL, " +
                "\t{8} int NOT NULL, " +
                "\t{9} int NOT NULL, " +
                "\t{10} int NULL, " +
                "\t{11} bit DEFAULT 0 NOT NULL " +
                ")",
                "BottlePosition",			//	{0}
                BottlePosition_PositionNo,	//	{1}
                "RackType", //	{2}
                "StartUsage", //	{3}
                "CompositeType", //	{4}
                "CalibratorType", //	{5}
                "RemainingVolume", //	{6}
                BottlePosition_BlockedByReagentSet,			//	{7}
                "XYZPosition", //	{8}
                "PierceXYZPosition", //	{9}
                "Priority",//{10}
                "HasBeenPierced"//{11}
                );
        }

        public void AddBottlePosition(int positionNo, int rackTypeCode, int remainingVolume, bool blockedByReagentSet, int xyzPosition, int piercePosition, int priority)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // StartUsage, CompositeType and CalibratorType are left NULL and
                    // HasBeenPierced takes its default of 0, so a new position starts empty and
                    // unpierced.
                    command.CommandText = ConstructInsertInto(
                        "BottlePosition",
                        BottlePosition_PositionNo,
                        "RackType",
                        "RemainingVolume",
                        BottlePosition_BlockedByReagentSet,
                        "XYZPosition",
                        "PierceXYZPosition",
                        "Priority"
                        );

                    command.Parameters.Add("pPositionNo", SqlDbType.Int).Value = positionNo;
                    command.Parameters.Add("pRackTypeCode", SqlDbType.Int).Value = rackTypeCode;
                    command.Parameters.Add("pRemainingVolume", SqlDbType.Int).Value = remainingVolume;
                    command.Parameters.Add("pBlockedByReagentSet", SqlDbType.Bit).Value = blockedByReagentSet;
                    command.Parameters.Add("pXYZPosition", SqlDbType.Int).Value = xyzPosition;
                    command.Parameters.Add("pPiercePosition", SqlDbType.Int).Value = piercePosition;
                    command.Parameters.Add("pPriority", SqlDbType.Int).Value = priority;

                    command.Prepare();
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Rewrites five columns of one position in a single UPDATE; updateKind decides which of
        /// the first three receive values.
        /// </summary>
        private void DoUpdateBottlePosition(int positionNo, PositionToUpdate updateKind, DateTime startUsage, string calibratorOrReagentTypeValue, int remainingVolume, bool hasBeenPierced)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // Markers 1 to 3 are bound inside the switch and markers 4 to 6 after it, in
                    // the same order as they appear here.
                    command.CommandText = string.Format(
                        "UPDATE {0} SET {1} = ?, {2} = ? , {3} = ? , {4} = ? , {5} = ? WHERE {6} = ?",
                        "BottlePosition",                    // 0
                        "StartUsage",                        // 1
                        "CompositeType",                     // 2
                        "CalibratorType",                    // 3
                        "RemainingVolume",                     // 4
                        "HasBeenPierced",                     // 5
                        BottlePosition_PositionNo           // 6
                        );

                    // Calibrator and reagent exclude each other: setting one type writes NULL to
                    // the other, so a position never holds both.
                    switch (updateKind)
                    {
                        case PositionToUpdate.ptuCalibrator:
                            {
                                command.Parameters.Add("pStartUsage", SqlDbType.DateTime).Value = startUsage;
                                command.Parameters.Add("pCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                                command.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorOrReagentTypeValue;
                            }
                            break;
                        case PositionToUpdate.ptuReagent:
                            {
                                command.Parameters.Add("pStartUsage", SqlDbType.DateTime).Value = startUsage;
                                command.Parameters.Add("pCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorOrReagentTypeValue;
                                command.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                            }
                            break;
                        // ptuClear and any other value land here: startUsage and
                        // calibratorOrReagentTypeValue are ignored, and all three columns become
                        // NULL.
                        default:
                            {
                                command.Parameters.Add("pStartUsage", SqlDbType.DateTime).Value = DBNull.Value;
                                command.Parameters.Add("pCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                                command.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;
                            }
                            break;
                    }
                    command.Parameters.Add("pRemainingVolume", SqlDbType.Int).Value = remainingVolume;
                    // Always written, so every call through the wrappers below, which pass false,
                    // resets the pierced flag.
                    command.Parameters.Add("pHasBeenPierced", SqlDbType.Bit).Value = hasBeenPierced;
                    command.Parameters.Add("pPositionNo", SqlDbType.Int).Value = positionNo;

                    command.Prepare();

                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }

        }



        public void UpdateBottlePosition_ReagentComposite(int positionNo, DateTime startUsage, string compositeType, int remainingVolume)
        {
            // Loading a reagent composite also resets the pierced flag to false.
            DoUpdateBottlePosition(positionNo, PositionToUpdate.ptuReagent, startUsage, compositeType, remainingVolume, false);
        }


        public void UpdateBottlePosition_Calibrator(int positionNo, DateTime startUsage, string calibratorType, int remainingVolume)
        {
            // Loading a calibrator also resets the pierced flag to false.
            DoUpdateBottlePosition(positionNo, PositionToUpdate.ptuCalibrator, startUsage, calibratorType, remainingVolume, false);
        }



        public void UpdateBottlePosition_Clear(int positionNo)
        {
            // The ptuClear branch never reads DateTime.MinValue or the empty string; the volume
            // becomes 0 and the pierced flag false.
            DoUpdateBottlePosition(positionNo, PositionToUpdate.ptuClear, DateTime.MinValue, "", 0, false);
        }


        /// <summary>
        /// Changes only the volume, leaving type, start time and pierced flag as they are; an
        /// unknown positionNo updates no row.
        /// </summary>
        public void UpdateBottlePosition_RemainingVolume(int positionNo, int remainingVolume)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    command.CommandText = string.Format(
                        "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                        "BottlePosition",                    // 0
                        "RemainingVolume",                     // 1
                        BottlePosition_PositionNo           // 2
                        );

                    command.Parameters.Add("pRemainingVolume", SqlDbType.Int).Value = remainingVolume;
                    command.Parameters.Add("pPositionNo", SqlDbType.Int).Value = positionNo;

                    command.Prepare();

                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }

        }


        /// <summary>
        /// Changes only the pierced flag; unlike the wrappers above, this method can set it to
        /// true.
        /// </summary>
        public void UpdateBottlePosition_Pierce(int positionNo, bool hasBeenPierced)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    command.CommandText = string.Format(
                        "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                        "BottlePosition",                    // 0
                        "HasBeenPierced",                     // 1
                        BottlePosition_PositionNo           // 2
                        );

                    command.Parameters.Add("pHasBeenPierced", SqlDbType.Bit).Value = hasBeenPierced;
                    command.Parameters.Add("pPositionNo", SqlDbType.Int).Value = positionNo;

                    command.Prepare();

                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }

        }


        #endregion BOTTLEPOSITION

        #region CALIBRATION

        private static string SQLCreateCalibration()
        {
            // ID numbers from 0. Calibrations added without rack data leave the rack columns NULL,
            // and neither insert here sets Success, so it stays NULL.
            return string.Format(
                "CREATE TABLE {0} (" +
                "\t{1} int IDENTITY (0,1) NOT NULL, " +
                "\t{2} nvarchar (50) NOT NULL, " +
                "\t{3} nvarchar (50) NOT NULL, " +
                "\t{4} int NULL, " +
                "\t{5} int NULL, " +
                "\t{6} datetime NULL, " +
                "\t{7} datetime NOT NULL, " +
                "\t{8} int NOT NULL, " +
                "\t{9} bit NULL " +
                ")",
                "Calibration",				// {0}
                "ID",						// {1}
                "ReagentType",				// {2}
                "LinearityInterval",		// {3}
                Calibration_RackRackType_nullable,// {4}
                "RackIndividualCode",		// {5}
                "RackExpireDate",			// {6}
                Calibration_CalibrationTime,		// {7}
                Calibration_CalibrationOrder,		// {8}
                "Success"					// {9}
                );
        }



        /// <summary>
        /// Changes only the CalibrationOrder of the row whose ID equals identityInDB; an unknown ID
        /// updates no row.
        /// </summary>
        public void UpdateCalibration(int identityInDB, int calibrationOrder)
        // for updating the old Update-command
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?",
                        "Calibration",
                        Calibration_CalibrationOrder,
                        "ID");

                    command.Parameters.Add("pCalibrationOrder", SqlDbType.Int).Value = calibrationOrder;
                    command.Parameters.Add("pIdentityInDB", SqlDbType.Int).Value = identityInDB;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }

            }

            finally
            {
                CloseConnection();
            }
        }//END UpdateCalibration()


        public int AddCalibration(int rackType, int rackIndividualCode, DateTime expireDate, string reagentType, string linearityInterval, DateTime calibrationTime, int calibrationOrder)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // The insert and the lookup are separate statements without a transaction;
                    // Success is left NULL.
                    command.CommandText = ConstructInsertInto(
                        "Calibration",
                        "ReagentType",
                        "LinearityInterval",
                        Calibration_RackRackType_nullable,
                        "RackIndividualCode",
                        "RackExpireDate",
                        Calibration_CalibrationTime,
                        Calibration_CalibrationOrder
                        );

                    command.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
                    command.Parameters.Add("pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
                    command.Parameters.Add("pRackRackType", SqlDbType.Int).Value = rackType;
                    command.Parameters.Add("pRackIndividualCode", SqlDbType.Int).Value = rackIndividualCode;
                    command.Parameters.Add("pRackExpireDate", SqlDbType.DateTime).Value = expireDate;
                    command.Parameters.Add("pCalibrationTime", SqlDbType.DateTime).Value = calibrationTime;
                    command.Parameters.Add("pCalibrationOrder", SqlDbType.Int).Value = calibrationOrder;

                    command.Prepare();
                    command.ExecuteNonQuery();

                    // The same command is reused, so its seven parameters stay attached and
                    // already sit in marker order. The lookup therefore matches on exactly the
                    // values just inserted.
                    command.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = ? AND {3} = ? AND {4} = ? AND {5} = ? AND {6} = ? AND {7} = ? AND {8} = ?",
                        //0
                        "ID",
                        //1
                        "Calibration",
                        //2
                        "ReagentType", 
                        //3
                        "LinearityInterval", 
                        //4 
                        Calibration_RackRackType_nullable, 
                        //5 
                        "RackIndividualCode", 
                        //6
                        "RackExpireDate", 
                        //7
                        Calibration_CalibrationTime, 
                        //8
                        Calibration_CalibrationOrder
                        );

                    command.Prepare();

                    // ExecuteScalar returns the ID of the first matching row. If an earlier row
                    // has the same seven values, which row comes first is not fixed, because there
                    // is no ORDER BY.
                    return (int)command.ExecuteScalar();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }


        }//END AddCalibration()


        public int AddCalibration(string reagentType, string linearityInterval, DateTime calibrationTime, int calibrationOrder)
        {
            OpenConnection();
            try
            {
                SqlCeCommand command = mainConnection.CreateCommand();

                try
                {
                    // Rack type, rack code and rack expiry are left NULL.
                    command.CommandText = ConstructInsertInto(
                        "Calibration",
                        "ReagentType",
                        "LinearityInterval",
                        Calibration_CalibrationTime,
                        Calibration_CalibrationOrder
                        );

                    command.Parameters.Add("pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
                    command.Parameters.Add("pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
                    command.Parameters.Add("pCalibrationTime", SqlDbType.DateTime).Value = calibrationTime;
                    command.Parameters.Add("pCalibrationOrder", SqlDbType.Int).Value = calibrationOrder;

                    command.Prepare();
                    command.ExecuteNonQuery();

                    // The lookup ignores the rack columns, so it can also match a calibration with
                    // the same four values that the other overload added with rack data.
                    command.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = ? AND {3} = ? AND {4} = ? AND {5} = ?",
                        //0
                        "ID",
                        //1
                        "Calibration",
                        //2
                        "ReagentType", 
                        //3
                        "LinearityInterval", 
                        //4 
                        Calibration_CalibrationTime,
                        //5
                        Calibration_CalibrationOrder
                        );

                    command.Prepare();

                    // Same first-row rule as the other overload: duplicate rows make the returned
                    // ID depend on row order.
                    return (int)command.ExecuteScalar();
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                CloseConnection();
            }


        }//END AddCalibration()

        #endregion
    }





}
