/*
 * Starts up the main SQL Server Compact database and removes old or unreferenced rows from it, as
 * one part of the IscusDBAdmin class. InitiateDatabase runs at start: it lets the backup logic act
 * first, then either builds a blank database with defaults or maintains and updates the existing
 * one, and records the outcome for the backup logic. The deletion methods all work on the shared
 * mainConnection field. The public ones open it themselves and close it in a finally block, while
 * DeleteUnusedRecordings expects it to be open already. The bounded deletions first read up to
 * maxDeleteCount IDs, then build a positional IN list of question marks with one parameter per ID,
 * and delete or flag those rows.
 */
using System;
using System.Collections;
using MILEDEX.Database;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;
using System.Windows.Forms;
using MILEDEX.Common;

using MILEDEX.IscusDBUpdate;

namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region Methods connected to backup of main DB

        /// <summary>
        /// Called at start. First, if a database is found, backup or restore depending on flags set.
        /// Second, handle database initiation and updates.
        /// </summary>
        /// <returns></returns>
        public bool InitiateDatabase()
        {
            // Runs before the try block, so an exception from the backup or restore step reaches
            // the caller and not the corrupt-database dialogs below.
            BackupOrRestoreDB();

            try
            {
                // CopyBackupIfOneCanBeFound is called only when the main file is missing. If it
                // returns true, the copied file is treated as an existing database and goes
                // through maintenance and the updater instead of being created blank.
                if (!File.Exists(DATABASE_FULL_FILE_NAME) &&
                    !CopyBackupIfOneCanBeFound())
                {
                    // Reached only when neither the main file nor a copyable backup exists. The
                    // hardware choice is read after the dialog closes: a checked FORSCUS radio
                    // button gives FORSCUS, anything else leaves NONE, and AddDefaults fills the
                    // blank database for that target.
                    CreateBlankDatabase();
                    FormSelectDBType form = new FormSelectDBType();
                    form.ShowDialog();
                    ISCUSHardwareVersion targetHW = ISCUSHardwareVersion.NONE;
                    if (form.rbtnFORSCUS.Checked)
                    {
                        targetHW = ISCUSHardwareVersion.FORSCUS;
                    }
                    AddDefaults(targetHW);
                }
                else // database already there
                {
                    // Maintenance runs before the connection is opened, then UpdateIscusDB is
                    // given the open mainConnection. The finally closes the connection even if the
                    // update throws, so the outer catch never leaves it open.
                    DatabaseMaintenance();
                    OpenConnection();
                    try
                    {
                        new MILEDEX.IscusDBUpdate.DBUpdater().UpdateIscusDB(mainConnection);
                    }
                    finally
                    {
                        CloseConnection();
                    }
                }
                // Reached only when every step above succeeded. The catch passes false instead, so
                // the stored status tells the backup logic whether the main database was usable.
                UpdateBackupDB(true);    // update status of main DB
                return true;

            }
            catch (Exception exception)
            {

                // Any exception from creation, maintenance or update ends here. The full exception
                // text is shown first, then the user is offered a restore depending on which
                // backup file exists.
                MessageBox.Show("Exception: " + exception.ToString());

                UpdateBackupDB(false); // update status of main DB
                // tell the user it's corrupt
                if (File.Exists(DB_BACKUP_FULL_FILENAME))
                {
                    // The backup at DB_BACKUP_FULL_FILENAME is checked before the SD-card copy, so
                    // when both exist only this prompt is shown. The default button is the third
                    // one, Cancel, so pressing Enter does not request a restore.
                    DialogResult result = MessageBox.Show(
                        "The database seems to be corrupt.\n" +
                        "This can happen if the machine is not shut down properly.\n" +
                        "If you use the backup of the database you will loose all patient data,\n" +
                        "but will be able to use the machine.\n" +
                        "\n" +
                        "Do you want to use the backup of the database?",
                        "Corrupt Database", MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button3);
                    // Only Yes records a restore request; No and Cancel leave the flags unchanged.
                    // The restore is not performed here, so the method still returns false.
                    if (result == DialogResult.Yes)
                    {
                        // request a restore
                        SetBackupHandlingRequest(DBBackupRequest.restore);
                    }
                }
                else if (File.Exists(DB_BACKUP_FULL_FILENAME_SDMEM))
                {
                    // Same prompt for the SD-card backup path, with the same Cancel default and
                    // the same Yes-only handling.
                    DialogResult result = MessageBox.Show(
                        "The database seems to be corrupt.\n" +
                        "This can happen if the machine is not shut down properly.\n" +
                        "You seem to have a backup of the database on the SD-card. \n" +
                        "If you use the backup of the database you will loose all patient data,\n" +
                        "but will be able to use the machine.\n" +
                        "\n" +
                        "Do you want to use the backup of the database?",
                        "Corrupt Database", MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button3);
                    if (result == DialogResult.Yes)
                    {
                        // request a restore
                        SetBackupHandlingRequest(DBBackupRequest.restore);
                    }
                }
                else
                {
                    // No backup file exists at either path, so the user can only acknowledge the
                    // message and no restore request is recorded.
                    MessageBox.Show(
                        "The database seems to be corrupt.\n" +
                        "This can happen if the machine is not shut down properly.\n" +
                        "The machine needs service.\n",
                        "Corrupt Database", MessageBoxButtons.OK,
                        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                }

                // False tells the caller that the database could not be brought up in this run.
                return false;
            }

        }

        #endregion

        #region Methods to delete old data

        /// <summary>
        /// Delete recordings that are not used by any Admission
        /// </summary>
        /// <returns></returns>
        private int DeleteUnusedRecordings()
        {
            GC.Collect();
            // Uses mainConnection without opening it, so the caller must open it first;
            // DeleteUnusedAdmissions does this before calling.
            SqlCeCommand command = mainConnection.CreateCommand();
            try
            {
                // A Recording row is deleted only when no MDMeasurement row has Recording equal to
                // its ID and it is not linked through its Admission column to an admission whose
                // end date is NULL. Recordings of unfinished admissions are therefore kept even
                // when they are empty.
                command.CommandText = String.Format(
                    "DELETE {0} WHERE (NOT Exists( SELECT * FROM {1} WHERE {1}.{2} = {0}.{3})) " +
                                                 "AND (NOT Exists( (SELECT * FROM {5} WHERE ({5}.{6} = {0}.{4}) AND ({5}.{7} IS NULL))))",                                                 
                        "Recording",
                        TABLENAME_MDMeasurement, "Recording", "ID",
                        "Admission", "Admission", "ID", Admission_AdmissionEndDate_nullable);
                command.Prepare();
                // Returns the number of Recording rows removed.
                return command.ExecuteNonQuery();
            }
            finally
            {
                command.Dispose();
            }
        }

        /// <summary>
        /// Delete Admissions that are not finished and not used
        /// </summary>
        /// <returns></returns>
        public int DeleteUnusedAdmissions()
        {
            OpenConnection();
            try
            {
                // Runs first so that admissions whose only recordings had no measurements lose
                // those recordings and can then pass the Recording check below. Its row count is
                // discarded, so the method returns only the admission count.
                DeleteUnusedRecordings(); // delete recordings that the DB contstraint won't allow us to

                GC.Collect();
                //Events holding reference to Admissions are deleted as well
                SqlCeCommand command = mainConnection.CreateCommand();
                try
                {
                    // An Admission row is deleted only when no Events row and no Recording row
                    // refer to its ID and its end date is set, so open admissions always survive.
                    // For example, a finished admission with one event is kept until that event is
                    // gone.
                    command.CommandText = String.Format(
                        "DELETE {0} WHERE (NOT Exists( SELECT * FROM {1} WHERE {1}.{2} = {0}.{3})) " +
                                        "AND (NOT Exists( SELECT * FROM {4} WHERE {4}.{5} = {0}.{3})) " +
                                        "AND (({0}.{6}) IS NOT NULL)",
                            "Admission",
                            TABLENAME_Events, "Admission", "ID",
                            "Recording", "Admission", Admission_AdmissionEndDate_nullable);
                    command.Prepare();
                    // Returns only the number of Admission rows deleted, not the recordings
                    // removed before.
                    return command.ExecuteNonQuery();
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
        /// Delete all Patient data
        /// </summary>
        /// <returns></returns>
        public int DeleteAllPatientData()
        {
            OpenConnection();
            try
            {
                GC.Collect();
                SqlCeCommand command = mainConnection.CreateCommand();
                try
                {
                    // The statement has no WHERE clause, so every Patient row is targeted. This
                    // method issues no statement against any other table.
                    command.CommandText = String.Format(
                            "DELETE {0} ",
                            "Patient");
                    command.Prepare();
                    // Returns the number of Patient rows deleted, or zero when the table is
                    // already empty.
                    return command.ExecuteNonQuery();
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
        /// Delete Patients without Admissions.
        /// </summary>
        /// <returns></returns>
        public int DeleteUnusedPatients()
        {
            OpenConnection();
            try
            {
                GC.Collect();
                SqlCeCommand command = mainConnection.CreateCommand();
                try
                {
                    // Matches Admission.Patient against the Patient column named by
                    // Patient_PatientID. A patient with at least one admission, in any state, is
                    // kept.
                    command.CommandText = String.Format(
                            "DELETE {0} WHERE NOT Exists( SELECT * FROM {1} WHERE {1}.{2} = {0}.{3}) ",
                            "Patient", "Admission", "Patient", Patient_PatientID);
                    command.Prepare();
                    return command.ExecuteNonQuery();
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
        /// Deletes from @aTableName rows with @aDateColumnName older than @aTimeLimit.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dateColumnName"></param>
        /// <param name="timeLimit"></param>
        /// <returns></returns>
        private int DoDeleteOldies(string tableName, string dateColumnName, DateTime timeLimit)
        {
            OpenConnection();
            try
            {
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // The table and column names are formatted into the text and only the date is
                    // bound as a parameter, so callers pass fixed names, as
                    // DeleteOldControlSamples and DeleteOldProductionTests do.
                    cmd.CommandText = string.Format("DELETE {0} WHERE {1} < ?",
                        tableName, dateColumnName);
                    // The comparison is strict, so a row whose date equals timeLimit is kept.
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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

        }

        /// <summary>
        /// Deletes old admissions.
        /// Unused Admissions should already be deleted.
        /// </summary>
        /// <param name="timeLimit"></param>
        /// <param name="activeAdmission"> don't delete this one</param>
        /// <returns></returns>
        public int DeleteOldAdmissions(DateTime timeLimit, int activeAdmission)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {

                    // Deletes admissions whose admission date is before timeLimit, except the one
                    // whose ID equals activeAdmission, even if that one is older. The ? markers
                    // are positional, so the date parameter must be added before the admission
                    // parameter.
                    cmd.CommandText = String.Format("DELETE {0} WHERE ({1} < ?) AND ({2} <> ?)", "Admission", Admission_AdmissionDate, "ID");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Parameters.Add("pAdm", SqlDbType.Int).Value = activeAdmission;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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
        }


        /// <summary>
        /// Deletes old mdmeasurements.
        /// </summary>
        /// <param name="timeLimit"></param>
        /// <returns></returns>
        public int DeleteOldMDMeasurements(DateTime timeLimit)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {

                    // Unbounded: every measurement with InjectionTime before timeLimit is removed
                    // in one statement. Unlike the bounded overload, no admission is marked as
                    // reduced.
                    cmd.CommandText = String.Format("DELETE {0} WHERE {1} < ?", TABLENAME_MDMeasurement, "InjectionTime");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Builds the parenthesised placeholder list for an IN clause: aCount - 1 markers, each
        /// followed by a comma and a space, then one final marker, so 3 gives "( ?, ?, ?)". For
        /// aCount 0 or 1 the loop does not run and the result is "( ?)". Callers build a list only
        /// after checking that there is at least one ID.
        /// </summary>
        string GetQuestionSet(int aCount)
        {
            string temp = "( ";
            for (int i = 0; i < aCount - 1; i++)
            {
                temp += "?, ";
            }
            temp += "?)";
            return temp;

        }

        /// <summary>
        /// Deletes at most maxDeleteCount measurements older than timeLimit. Before the delete, it
        /// sets the data-reduced flag on every admission that owns one of their recordings. It runs
        /// four commands on one open connection: select the IDs, look up the admissions, update the
        /// admissions, delete the measurements.
        /// </summary>
        public int DeleteOldMDMeasurements(DateTime timeLimit, int maxDeleteCount)
        {
            OpenConnection();
            try
            {
                // first, get the IDs of the old measurements
                ArrayList MDMeasurementsToDelete = new ArrayList();
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // Only ID and Recording are read. No ORDER BY is given, so the query does not
                    // define which matching rows fall inside the limit.
                    cmd.CommandText = String.Format("SELECT {1}, {2} FROM {0} WHERE {3} < ?", TABLENAME_MDMeasurement, "ID", "Recording", "InjectionTime");
                    cmd.Parameters.Add("pTime", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    SqlCeDataReader reader=cmd.ExecuteReader();
                    try
                    {
                        // Stops after maxDeleteCount rows even if more match. With maxDeleteCount
                        // zero or less, nothing is read and the method returns 0.
                        for (int i = 0; (i < maxDeleteCount) && (reader.Read()); i++)
                        {
                            int id = reader.GetInt32(0);
                            int recording = reader.GetInt32(1);
                            MDMeasurementsToDelete.Add(new PointToDelete(recording, id));
                        }
                    }
                    finally
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                // not much to do here
                if (MDMeasurementsToDelete.Count == 0) return 0;

                // second, for each recording to be deleted, only use the first recording with that number
                ArrayList pointsToDelete = new ArrayList();
                // Keeps one PointToDelete per distinct recording, the first one seen, found by a
                // linear scan. For example, (recording 5, ID 10), (5, 11) and (7, 12) give two
                // entries, for recordings 5 and 7, while all three IDs stay in
                // MDMeasurementsToDelete for the final delete.
                foreach (PointToDelete ptd in MDMeasurementsToDelete)
                {
                    bool alreadyUsed = false;
                    foreach (PointToDelete ptdRegistered in pointsToDelete)
                    {
                        if (ptdRegistered.Recording == ptd.Recording)
                        {
                            alreadyUsed = true;
                            break;
                        }
                    }
                    if (!alreadyUsed)
                    {
                        pointsToDelete.Add(ptd);
                    }

                }
                // third, find the admissions that should be updated after the we have retrieved
                GC.Collect();
                cmd = mainConnection.CreateCommand();
                ArrayList admissionsToBeUpdated = new ArrayList();
                try
                {
                    // One placeholder per distinct recording. The deduplication above also keeps
                    // the parameter names p<recording> unique within this command.
                    cmd.CommandText = String.Format("SELECT {1} FROM {0} WHERE {2} IN {3}", "Recording", "Admission", "ID", GetQuestionSet(pointsToDelete.Count));
                    foreach (PointToDelete ptd in pointsToDelete)
                    {
                        cmd.Parameters.Add(String.Format("p{0}", ptd.Recording.ToString()), SqlDbType.Int).Value = ptd.Recording;
                    }
                    cmd.Prepare();
                    SqlCeDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            int admission = reader.GetInt32(0);
                            // Several recordings can share an admission, so each admission ID is
                            // added only once. This also keeps the update's parameter names
                            // unique.
                            if (!admissionsToBeUpdated.Contains(admission))
                            {
                                admissionsToBeUpdated.Add(admission);
                            }
                        }
                    }
                    finally
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                // fourth, update the admissions (if needed)
                if (admissionsToBeUpdated.Count > 0)
                {

                    GC.Collect();
                    cmd = mainConnection.CreateCommand();
                    try
                    {
                        // The first ? is the new flag value, so pNewValue must be added before the
                        // ID parameters. Each listed admission gets the flag set to true.
                        cmd.CommandText = String.Format("UPDATE {0} SET {1} = ? WHERE {2} in {3}", "Admission", Admission_MDDataReduced_nullable, "ID", GetQuestionSet(admissionsToBeUpdated.Count));
                        cmd.Parameters.Add("pNewValue", SqlDbType.Bit).Value = true;
                        foreach (int ID in admissionsToBeUpdated)
                        {
                            cmd.Parameters.Add(String.Format("p{0}", ID.ToString()), SqlDbType.Int).Value = ID;
                        }
                        cmd.Prepare();
                        // The updated row count is not used; the method's return value comes from
                        // the delete below.
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
                // fifth, delete the measurements
                GC.Collect();
                cmd = mainConnection.CreateCommand();
                try
                {
                    // Uses every collected ID, not only the deduplicated ones. In the example
                    // above, the list is "( ?, ?, ?)" for IDs 10, 11 and 12.
                    cmd.CommandText = String.Format("DELETE {0} WHERE {1} in {2}", TABLENAME_MDMeasurement, "ID", GetQuestionSet(MDMeasurementsToDelete.Count));
                    foreach (PointToDelete ptd in MDMeasurementsToDelete)
                    {
                        cmd.Parameters.Add(String.Format("p{0}", ptd.ID.ToString()), SqlDbType.Int).Value = ptd.ID;
                    }
                    cmd.Prepare();
                    // Returns the number of measurement rows deleted.
                    return cmd.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Removes the point rows of up to maxDeleteCount old measurements that still have curve
        /// data, then clears their curve-data flag. The measurement rows themselves are kept.
        /// </summary>
        public int DeleteOldMDMeasurementPoints(DateTime timeLimit, int maxDeleteCount)
        {
            OpenConnection();
            try
            {
                ArrayList mdMeasurementsWithdeletedPoints = new ArrayList();
                int counter = 0;

                // first, get the IDs of the measurements of interest
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // delete Points only, not complete measurement (CurveData==true)
                    cmd.CommandText = String.Format("SELECT {1} FROM {0} WHERE  ({2} < ?) AND ({3} = ?) ", TABLENAME_MDMeasurement, "ID", "InjectionTime", MDMeasurement_HasCurveData);
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Parameters.Add("pFlag", SqlDbType.Bit).Value = true;
                    cmd.Prepare();
                    SqlCeDataReader reader=cmd.ExecuteReader();
                    // Here counter counts the selected measurements; below, it is reused for the
                    // number of deleted point rows.
                    for (; (counter < maxDeleteCount) && (reader.Read()); counter++)
                    {
                        mdMeasurementsWithdeletedPoints.Add(reader.GetInt32(0));
                    }
                    reader.Close();
                }
                finally
                {
                    cmd.Dispose();
                    cmd = null;
                }
                // When no measurement is selected, both statements are skipped and counter, which
                // is then 0, is returned.
                if (mdMeasurementsWithdeletedPoints.Count > 0)
                {
                    // gather the inner of question marks for the IN statement
                    string questionMarkSet = "( ";
                    // Builds the same placeholder list that GetQuestionSet builds. It is shared by
                    // the delete and the update, which use the same IDs.
                    for (int i = 0; i < mdMeasurementsWithdeletedPoints.Count - 1; i++)
                    {
                        questionMarkSet += "?, ";
                    }
                    questionMarkSet += "?)";

                    // then, delete measurement points
                    GC.Collect();
                    cmd = mainConnection.CreateCommand();
                    try
                    {
                        // Points are deleted before the flag is cleared, so if the delete throws,
                        // the measurement is still marked as having curve data.
                        cmd.CommandText = String.Format("DELETE {0} WHERE {1} IN {2} ", TABLENAME_MDMeasurementPoint, MDMeasurementPoint_MDMeasurementID, questionMarkSet);
                        foreach (int id in mdMeasurementsWithdeletedPoints)
                        {
                            cmd.Parameters.Add(String.Format("p{0}", id.ToString()), SqlDbType.Int).Value = id;
                        }
                        cmd.Prepare();
                        // From here counter holds the number of point rows removed, which can
                        // exceed the number of measurements: for example, 2 measurements with 50
                        // points each give 100.
                        counter = cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        cmd.Dispose();
                    }

                    // then, update the curvedata flag
                    GC.Collect();
                    cmd = mainConnection.CreateCommand();
                    try
                    {
                        // pFlag, set to false, is added first to match the first ?, then one ID
                        // per measurement, in the same order as the IN list.
                        cmd.CommandText = String.Format("UPDATE {0} SET {1} = ? WHERE {2} IN {3} ", TABLENAME_MDMeasurement, MDMeasurement_HasCurveData, "ID", questionMarkSet);
                        cmd.Parameters.Add("pFlag", SqlDbType.Bit).Value = false;
                        foreach (int id in mdMeasurementsWithdeletedPoints)
                        {
                            cmd.Parameters.Add(String.Format("p{0}", id.ToString()), SqlDbType.Int).Value = id;
                        }
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
                // Returns the number of point rows deleted, or 0 when nothing was selected.
                return counter;
            }
            finally
            {
                CloseConnection();
            }
        }

        public int DeleteOldMDMeasurementPoints(DateTime timeLimit)
        {
            OpenConnection();
            try
            {
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // Removes every point of every measurement with InjectionTime before timeLimit
                    // through a subquery. Unlike the bounded overload, it leaves the curve-data
                    // flag unchanged.
                    cmd.CommandText = String.Format(
                        "DELETE {0} WHERE {0}.{1} IN (SELECT {2}.{3} FROM {2} WHERE {2}.{4} < ?)",
                        TABLENAME_MDMeasurementPoint, MDMeasurementPoint_MDMeasurementID, TABLENAME_MDMeasurement, "ID", "InjectionTime");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Deletes up to maxDeleteCount events older than timeLimit that belong to finished
        /// admissions, that is, admissions with a non-NULL end date.
        /// </summary>
        public int DeleteEventsWithEmptyAdmission(DateTime timeLimit, int maxDeleteCount)
        {
            // Opened outside any try, so the catch below and the finally after the delete are what
            // close it on each path.
            OpenConnection();
            // first, get the IDs of the Events of interest
            ArrayList EventsToBeDeleted = new ArrayList();  //events of finished admissions with timestamp < limit
            int counter = 0;

            SqlCeCommand cmd = mainConnection.CreateCommand();
            try
            {
                // Joins Admission to Events on Events.Admission = Admission.ID and returns the IDs
                // of events whose event time is before timeLimit.
                cmd.CommandText = String.Format("SELECT {1}.{2} FROM {0} INNER JOIN {1} ON {0}.{4} = {1}.{3} WHERE (({5} < ?)) AND (NOT ({0}.{6} IS NULL))",
                    "Admission", TABLENAME_Events, "ID", "Admission", "ID", Events_EventTime, Admission_AdmissionEndDate_nullable);

                cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                cmd.Prepare();
                SqlCeDataReader reader=cmd.ExecuteReader();

                // counter is both the loop bound and the later check for an empty selection.
                for (; (counter < maxDeleteCount) && (reader.Read()); counter++)
                {
                    EventsToBeDeleted.Add(reader.GetInt32(0));
                }
                reader.Close();
            }
            catch
            {
                // The connection opened above is released here too when the select fails.
                CloseConnection();
                throw;
            }
            finally
            {
                cmd.Dispose();
                cmd = null;
            }
            try
            {
                // When no event is selected, the method returns 0 and the enclosing finally still
                // closes the connection.
                if (counter == 0) return 0;

                // then, delete the events
                GC.Collect();
                cmd = mainConnection.CreateCommand();
                try
                {
                    // The IN list has one placeholder per selected event; the result is the number
                    // of Events rows removed.
                    cmd.CommandText = String.Format("DELETE {0} WHERE {1} in {2}", TABLENAME_Events, "ID", GetQuestionSet(EventsToBeDeleted.Count));
                    foreach (int id in EventsToBeDeleted)
                    {
                        cmd.Parameters.Add(String.Format("p{0}", id.ToString()), SqlDbType.Int).Value = id;
                    }
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();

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
        }

        // Deletes the points of control samples older than the time limit
        public int DeleteOldControlSamplePoints(DateTime timeLimit, int maxDeleteCount)
        {
            OpenConnection();
            try
            {
                // first, get the IDs of the samples of interest
                ArrayList controlSamplesWithdeletedPoints = new ArrayList();
                int counter = 0;
                // first, get the control samples with points
                GC.Collect();
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // Reads every control sample older than timeLimit. Samples without points are
                    // filtered out below by a separate count query.
                    cmd.CommandText = String.Format("SELECT {1} FROM {0} WHERE  ({2} < ?) ",
                        "ControlSample", "ID", ControlSample_ControlSampleTime);
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    SqlCeDataReader reader=cmd.ExecuteReader();
                    // get number of points for control sample
                    SqlCeCommand cntCmd = mainConnection.CreateCommand();
                    // Prepared once and rerun for each sample with only idPar changed, while the
                    // sample reader stays open on the same connection.
                    cntCmd.CommandText = String.Format("SELECT COUNT( * ) FROM {0} WHERE  ({1} = ?) ",
                       TABLENAME_ControlSamplePoint, "ControlSample");
                    SqlCeParameter idPar = cntCmd.Parameters.Add("pID", SqlDbType.Int);
                    cntCmd.Prepare();

                    // counter grows only when a sample has points, so at most maxDeleteCount
                    // samples with points are collected, though any number of samples without
                    // points may be read on the way. For example, with maxDeleteCount 2 and
                    // samples A (0 points), B (4), C (3) and D (5), only B and C are taken.
                    for (; (counter < maxDeleteCount) && (reader.Read()); )
                    {
                        int id = reader.GetInt32(0);
                        idPar.Value=id;
                        if ((int)cntCmd.ExecuteScalar() > 0)
                        {
                            controlSamplesWithdeletedPoints.Add(id);
                            counter++; // count csp:s
                        }
                    }
                    reader.Close();
                    cntCmd.Dispose();
                }
                finally
                {
                    cmd.Dispose();
                    cmd = null;
                }
                GC.Collect();
                // When nothing is collected, the delete is skipped and counter, which is then 0,
                // is returned.
                if (controlSamplesWithdeletedPoints.Count > 0)
                {
                    // gather the inner of question marks for the IN statement
                    string questionMarkSet = "( ";
                    for (int i = 0; i < controlSamplesWithdeletedPoints.Count - 1; i++)
                    {
                        questionMarkSet += "?, ";
                    }
                    questionMarkSet += "?)";

                    // then, delete control samples points
                    cmd = mainConnection.CreateCommand();
                    try
                    {
                        cmd.CommandText = String.Format("DELETE {0} WHERE {1} IN {2} ",
                            TABLENAME_ControlSamplePoint, "ControlSample", questionMarkSet);
                        foreach (int id in controlSamplesWithdeletedPoints)
                        {
                            cmd.Parameters.Add(String.Format("p{0}", id.ToString()), SqlDbType.Int).Value = id;
                        }
                        cmd.Prepare();
                        // counter now holds the number of control sample point rows deleted; in
                        // the example above, 7.
                        counter = cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
                return counter;
            }
            finally
            {
                CloseConnection();
            }
        }



        /// <summary>
        /// Removes ControlSample rows whose ControlSample_ControlSampleTime is before timeLimit. No
        /// statement here touches ControlSamplePoint rows.
        /// </summary>
        public int DeleteOldControlSamples(DateTime timeLimit)
        {
            return DoDeleteOldies("ControlSample", ControlSample_ControlSampleTime, timeLimit);
        }

        /// <summary>
        /// Removes ProductionTest rows whose test start is before timeLimit, through the same
        /// helper.
        /// </summary>
        public int DeleteOldProductionTests(DateTime timeLimit)
        {
            return DoDeleteOldies("ProductionTest", ProductionTest_TestStart, timeLimit);
        }

        /// <summary>
        /// Delete old unused rack start usages
        /// </summary>
        /// <param name="timeLimit"></param>
        /// <returns></returns>
        public int DeleteOldRacksStartUsage(DateTime timeLimit)
        {
            OpenConnection();
            try
            {
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {

                    // A Rack row is deleted when its StartUsage is before timeLimit and no
                    // RackHolder row matches it on all three of type, individual code and expire
                    // date. A holder that matches only some of these does not protect the rack.
                    cmd.CommandText = String.Format(
                        "DELETE {0} WHERE ({1} < ?) AND (NOT EXISTS( SELECT * FROM {2} WHERE ({2}.{3} = {0}.{6}) AND ({2}.{4} = {0}.{7}) AND ({2}.{5} = {0}.{8})))",
                        TABLENAME_Rack, "StartUsage", TABLENAME_RackHolder, "RackTypeCode", "RackIndividualCode", "RackExpireDate", "RackType", "IndividualCode", "ExpireDate");
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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
        }

        public int DeleteOldCalibrationInjections(DateTime timeLimit)
        {
            OpenConnection();
            try
            {
                // calibration injections belonging to old calibrations should be removed
                SqlCeCommand cmd = mainConnection.CreateCommand();
                try
                {
                    // Deletes injections whose Calibration column refers to a calibration older
                    // than timeLimit. The Calibration rows themselves stay, and the count returned
                    // is the number of injections.
                    cmd.CommandText = String.Format(
                        "DELETE {0} WHERE {0}.{1} IN (SELECT {2}.{3} FROM {2} WHERE {2}.{4} < ?) ",
                        "CalibrationInjection", "Calibration", "Calibration", "ID", Calibration_CalibrationTime);
                    cmd.Parameters.Add("pDate", SqlDbType.DateTime).Value = timeLimit;
                    cmd.Prepare();
                    return cmd.ExecuteNonQuery();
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
        }



        #endregion Methods to delete old data
    }
}
