/*
 * Holds part of the database administration class for a SQL Server Compact file. It covers three
 * jobs: looking up calibrator response limits, creating a blank database with its tables, and
 * handling backup, restore and delete requests through a file. CreateBlankDatabase deletes any
 * existing file, creates an empty one, opens the shared connection and runs CreateTables.
 * CreateTables builds each table in turn and then executes a script resource one statement at a
 * time. Backup handling takes two steps: SetBackupHandlingRequest writes a request word to a
 * handling file, and BackupOrRestoreDB later reads its first line, performs the copy or delete,
 * and clears the file. The limit getters map three string keys onto stored constants and fall back
 * to fixed values for any unknown combination.
 */
using System;
using System.IO;
using System.Data.SqlServerCe;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using MILEDEX.Common;
using MILEDEX.Database;
using System.Xml.Serialization;

namespace MILEDEX.DatabaseAdminCe
{
    /// <summary>
    /// This class have the purpose of serving for methods to allow the creation
    /// of the tables at the Database.
    /// It has methods to delete and create a Database, and methods for
    /// handling errors.
    /// </summary>
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region Patch To Load From Server

        /// <summary>
        /// Returns the lower response limit for a calibrator type, analyte and linearity interval
        /// by walking three nested switches that match exact, case-sensitive strings. Only the
        /// three AutoControl types are known, and Glutamate and Urea have only a Normal entry. Any
        /// combination not listed, including a null argument, leaves the switches and gets 0.
        /// Example: ("AutoControlLow", "Urea", "PreClinical") matches the type and the analyte,
        /// finds no interval case, breaks out twice and returns 0.
        /// </summary>
        public double GetCalibratorResponseConstraintMin(
            string CalibratorType,
            string AnalyteCode,
            string LinearityInterval)
        {
            // The outer switch picks the calibrator level; every inner break leads to the shared
            // fallback at the end, never to another case.
            switch (CalibratorType)
            {
                case "AutoControlHigh":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            // Glucose, Lactate, Pyruvate and Glycerol each accept Normal and
                            // PreClinical; any other interval breaks out to the fallback.
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_PreClinical;
                            }
                            break;
                        // Glutamate has no PreClinical branch, so that interval falls through to
                        // the 0 fallback.
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_High_Urea_Normal;
                            }
                            break;
                    }
                    break;

                case "AutoControlMedium":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_PreClinical;
                            }
                            break;
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Medium_Urea_Normal;
                            }
                            break;
                    }
                    break;

                case "AutoControlLow":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_PreClinical;
                            }
                            break;
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MIN_AutoControl_Low_Urea_Normal;
                            }
                            break;
                    }
                    break;
            }
            // Reached for every unmatched key. Together with the maximum getter's 10000000000
            // fallback, an unknown combination gets the range 0 to 10000000000.
            return 0;
        }

        /// <summary>
        /// Returns the upper limit for the same three keys, using the same nested switches as the
        /// minimum getter, case for case. A combination known to one getter is therefore known to
        /// the other. Unmatched keys fall back to 10000000000.
        /// </summary>
        public double GetCalibratorResponseConstraintMax(
        string CalibratorType,
        string AnalyteCode,
        string LinearityInterval)
        {
            switch (CalibratorType)
            {
                case "AutoControlHigh":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_PreClinical;
                            }
                            break;
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_High_Urea_Normal;
                            }
                            break;
                    }
                    break;

                case "AutoControlMedium":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_PreClinical;
                            }
                            break;
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Medium_Urea_Normal;
                            }
                            break;
                    }
                    break;

                case "AutoControlLow":
                    switch (AnalyteCode)
                    {
                        case "Glucose":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_PreClinical;
                            }
                            break;
                        case "Lactate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_PreClinical;
                            }
                            break;
                        case "Pyruvate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_PreClinical;
                            }
                            break;
                        case "Glycerol":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_Normal;
                                case "PreClinical":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_PreClinical;
                            }
                            break;
                        case "Glutamate":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Glutamate_Normal;
                            }
                            break;
                        case "Urea":
                            switch (LinearityInterval)
                            {
                                case "Normal":
                                    return RESPONSE_LIMIT_MAX_AutoControl_Low_Urea_Normal;
                            }
                            break;
                    }
                    break;
            }
            // Fallback for any unmatched or null key; paired with the minimum's 0, such keys get
            // the range 0 to 10000000000.
            return 10000000000;
        }

        /// <summary>
        /// Applies a calibrator type by updating its constraints and then its concentration. The
        /// result is true whenever both calls return, so a failure shows only as an exception from
        /// one of them.
        /// </summary>
        public bool UseCalibrator(uint calibratorType)
        {
            // Constraints are updated before concentration; if this call throws, the concentration
            // update is skipped.
            UpdateCalibratorConstraints(calibratorType);
            UpdateCalibratorConcentration(calibratorType);
            return true;
        }

        #endregion Patch To Load From Server


        #region ScriptCreationAndManagement

        #region Main Tables
        /// <summary>
        /// Create the tables of the Database.
        /// </summary>
        private void CreateTables()
        {
            // One command object is created from the shared connection and reused for every table
            // and script statement. The connection must already be open, which CreateBlankDatabase
            // ensures.
            SqlCeCommand SQLCommand = mainConnection.CreateCommand();

            try
            {
                // Called with an empty string and false before any statement, whereas every script
                // statement below is passed with true.
                SaveToSQLFile("", false);
                // Tables are created in this fixed order. A SqlCeException from any of them jumps
                // to the catch, so later tables and the whole script are skipped.
                DoCreateTable(SQLCommand, SQLCreateAdmission());
                DoCreateTable(SQLCommand, SQLCreateAnalyte());
                DoCreateTable(SQLCommand, SQLCreateBottlePosition());
                DoCreateTable(SQLCommand, SQLCreateCalibration());
                DoCreateTable(SQLCommand, SQLCreateCalibrationInjection());
                DoCreateTable(SQLCommand, SQLCreateCalibrationInjectionPoint());
                DoCreateTable(SQLCommand, SQLCreateCalibratorResponseConstraint());
                DoCreateTable(SQLCommand, SQLCreateCalibratorType());
                DoCreateTable(SQLCommand, SQLCreateCalibratorAnalyte());
                DoCreateTable(SQLCommand, SQLCreateCatheterLocation());
                DoCreateTable(SQLCommand, SQLCreateControlSample());
                DoCreateTable(SQLCommand, SQLCreateControlSamplePoint());
                DoCreateTable(SQLCommand, SQLCreateEvents());
                DoCreateTable(SQLCommand, SQLCreateLinearityInterval());
                DoCreateTable(SQLCommand, SQLCreateMachine());
                DoCreateTable(SQLCommand, SQLCreateMajorTest());
                DoCreateTable(SQLCommand, SQLCreateMDMeasurement());
                DoCreateTable(SQLCommand, SQLCreateMDMeasurementPoint());
                DoCreateTable(SQLCommand, SQLCreateMinorTest());
                DoCreateTable(SQLCommand, SQLCreatePatient());
                DoCreateTable(SQLCommand, SQLCreateProductionTest());
                DoCreateTable(SQLCommand, SQLCreateProductionTestCase());
                DoCreateTable(SQLCommand, SQLCreateServiceCompositeType());
                DoCreateTable(SQLCommand, SQLCreateRack());
                DoCreateTable(SQLCommand, SQLCreateRackHolder());
                DoCreateTable(SQLCommand, SQLCreateRackType());
                DoCreateTable(SQLCommand, SQLCreateRackTypeCalibratorTypeLnk());
                DoCreateTable(SQLCommand, SQLCreateRackTypeReagentCompositeTypeLnk());
                DoCreateTable(SQLCommand, SQLCreateReagentComposite());
                DoCreateTable(SQLCommand, SQLCreateReagentCompositeType());
                DoCreateTable(SQLCommand, SQLCreateReagentCompositeTypeLinData());
                DoCreateTable(SQLCommand, SQLCreateReagentType());
                DoCreateTable(SQLCommand, SQLCreateReagentTypeLinearityData());
                DoCreateTable(SQLCommand, SQLCreateRecording());
                DoCreateTable(SQLCommand, SQLCreateSample());
                DoCreateTable(SQLCommand, SQLCreateSynthesizedSolution());
                DoCreateTable(SQLCommand, SQLCreateUnit());
                DoCreateTable(SQLCommand, SQLCreateVialLocation());
                DoCreateTable(SQLCommand, SQLCreateXYZPosition());
                // After the tables, a script kept as a resource is run; its statements are
                // separated only by semicolons.
                string scriptLines = LoadFromResource(DatabaseCreateScript);
                // Each match is a run of non-semicolon text plus its closing semicolon. Example:
                // "A;\nB;C" yields "A;" and "\nB;", and the trailing "C", having no semicolon, is
                // never run.
                Regex ScriptLineRex = new Regex(@"[^;]*;");
                foreach (Match scriptLineMatch in ScriptLineRex.Matches(scriptLines))
                {
                    if (scriptLineMatch.Success)
                    {
                        // The statement is written with its semicolon, while the command text
                        // below has it removed before execution.
                        SaveToSQLFile(scriptLineMatch.Value, true);
                        // Regex.Replace strips every semicolon in the match; since the pattern
                        // admits only the final one, this removes just the terminator.
                        SQLCommand.CommandText = Regex.Replace(scriptLineMatch.Value, ";", "");
                        // Each statement runs on its own. A failing one stops the loop, and the
                        // statements already executed stay in the database.
                        SQLCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlCeException e)
            {
                // Only SqlCeException is handled here, and the method then returns normally, so
                // the caller continues with a partly built database. Other exception types pass up
                // after the finally block disposes the command.
                SqlCeErrorCollection errorsSQLCE = e.Errors;
                StringBuilder bldr = new StringBuilder();
                Exception innerException = e.InnerException;
                if (innerException != null)
                {
                    // The inner exception, if any, gets its own dialog before the per-error
                    // details.
                    FormYesNo.InvokeShowDialog("Inner Exception: " + innerException.ToString());
                }
                // One dialog is shown for each error in the collection, each built in the same
                // builder.
                foreach (SqlCeError err in errorsSQLCE)
                {
                    // The HResult is shown in hexadecimal, and the native error is listed as the
                    // minor error.
                    bldr.Append("\n Error Code: " + err.HResult.ToString("X"));
                    bldr.Append("\n Message   : " + err.Message);
                    bldr.Append("\n Minor Err.: " + err.NativeError);
                    bldr.Append("\n Source    : " + err.Source);

                    foreach (int numPar in err.NumericErrorParameters)
                    {
                        // Zero numeric parameters are left out of the message.
                        if (0 != numPar)
                        {
                            bldr.Append("\n Num. Par. : " + numPar);
                        }
                    }

                    foreach (string errPar in err.ErrorParameters)
                    {
                        // Empty string parameters are left out of the message.
                        if (string.Empty != errPar)
                        {
                            bldr.Append("\n Err. Par. : " + errPar);
                        }
                    }

                    FormYesNo.InvokeShowDialog(bldr.ToString());
                    // Clearing the builder keeps each dialog limited to one error's details.
                    bldr.Remove(0, bldr.Length);
                }
            }
            finally
            {
                // Disposed on every path: normal completion, after errors shown above, or when an
                // uncaught exception leaves the method.
                SQLCommand.Dispose();
            }
        }
        #endregion Main Tables
        #endregion ScriptCreationAndManagement 

        /// <summary>
        /// Create only the Database structure.
        /// Drop it previously in case it already exists
        /// and add the connection.
        /// </summary>
        public void CreateBlankDatabase()
        {
            // An existing file is removed first, as SqlCeEngine.CreateDatabase fails when the
            // target file already exists; any data in the old file is lost.
            if (File.Exists(DATABASE_FULL_FILE_NAME))
            {
                File.Delete(DATABASE_FULL_FILE_NAME);
            }
            // The engine only creates the empty file and is disposed right away; tables are added
            // through the shared connection instead.
            using (SqlCeEngine engine = new SqlCeEngine(DATABASE_CONNECTION_STRING))
            {
                engine.CreateDatabase();
            }

            // CreateTables needs the shared connection open; the finally block closes it even when
            // table creation throws.
            OpenConnection();
            try
            {
                CreateTables();
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Updates the database structure if needed.
        /// </summary>
        /// <returns>
        /// True if the database has been altered, false if no changes have been applied.
        /// </returns>
        public bool UpdateDatabaseStructure(string dbFullFileName)
        {
            // The structural update is delegated to the updater for the given file path, and its
            // result is returned unchanged.
            MILEDEX.IscusDBUpdate.DBUpdater updater = new MILEDEX.IscusDBUpdate.DBUpdater();
            return updater.UpdateIscusDB(dbFullFileName);
        }

        /// <summary>
        /// Request kinds for the handling file. None writes no word, leaving an empty file that
        /// BackupOrRestoreDB matches to no action.
        /// </summary>
        private enum DBBackupRequest
        {
            none,
            backup,
            restore,
            delete
        }

        /// <summary>
        /// Overwrites the handling file with at most one request word, so a new request replaces
        /// any earlier one rather than queueing behind it.
        /// </summary>
        private static void SetBackupHandlingRequest(DBBackupRequest nextAction)
        {
            // Passing false for append truncates the file, which is how the none request clears a
            // pending one.
            StreamWriter file = new StreamWriter(DB_BACKUP_HANDLING_PATH, false);
            try
            {
                switch (nextAction)
                {
                    case DBBackupRequest.backup:
                        file.WriteLine(REQUEST_TO_BACKUP);
                        break;
                    case DBBackupRequest.restore:
                        file.WriteLine(REQUEST_TO_RESTORE);
                        break;
                    case DBBackupRequest.delete:
                        file.WriteLine(REQUEST_TO_DELETE);
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                // Closing in finally flushes the word and releases the file even if writing
                // throws.
                file.Close();
            }
        }

        /// <summary>
        /// Only records the request; the copy is made later, when BackupOrRestoreDB reads the file.
        /// </summary>
        public void AddRequestToBackupDB()
        {
            SetBackupHandlingRequest(DBBackupRequest.backup);
        }



        /// <summary>
        /// Restores the database file from a backup, trying DB_BACKUP_FULL_FILENAME first and the
        /// SDMEM file second. The handling file is cleared only after a copy succeeds. If neither
        /// file exists, or any step throws and the exception is swallowed, the method returns false
        /// and leaves the handling file as it was.
        /// </summary>
        private static bool CopyBackupIfOneCanBeFound()
        {
            try
            {
                if (File.Exists(DB_BACKUP_FULL_FILENAME))
                {
                    // Overwrite is enabled, so the current database file is replaced whole.
                    File.Copy(DB_BACKUP_FULL_FILENAME, DATABASE_FULL_FILE_NAME, true);
                    SetBackupHandlingRequest(DBBackupRequest.none);
                    return true;
                }
                else
                {
                    if (File.Exists(DB_BACKUP_FULL_FILENAME_SDMEM))
                    {
                        File.Copy(DB_BACKUP_FULL_FILENAME_SDMEM, DATABASE_FULL_FILE_NAME, true);
                        // After a restore from the SDMEM file, the restored database is also
                        // copied to the quarantine file name; a restore from the first source
                        // skips this step.
                        File.Copy(DATABASE_FULL_FILE_NAME, DB_BACKUP_FULL_FILENAME_quarantine, true);
                        SetBackupHandlingRequest(DBBackupRequest.none);
                        return true;
                    }
                }
            }
            catch
            {
            }
            // Reached when no backup file exists or when a copy or the file write threw.
            return false;
        }

        /// <summary>
        /// Acts on the request word in the first line of the handling file. Backup and delete clear
        /// the request after acting; restore clears it only if CopyBackupIfOneCanBeFound succeeds.
        /// An empty file gives a null line that matches no case. Any exception, such as a missing
        /// handling file or a failed copy, is swallowed, so a request that failed before being
        /// cleared stays for the next call.
        /// </summary>
        private static void BackupOrRestoreDB()
        {
            try
            {
                string handlingRequest;
                using (StreamReader handlingFile = new StreamReader(DB_BACKUP_HANDLING_PATH))
                {
                    // Only the first line is read, and the reader is closed before any copy
                    // touches the files.
                    handlingRequest = handlingFile.ReadLine();
                }
                // Case labels are constants compared exactly, so the line must equal a request
                // word with no extra characters.
                switch (handlingRequest)
                {
                    case REQUEST_TO_BACKUP:
                        // The live database is copied to the quarantine file name, overwriting any
                        // earlier copy; the request is cleared only if this copy succeeds.
                        File.Copy(DATABASE_FULL_FILE_NAME, DB_BACKUP_FULL_FILENAME_quarantine, true);
                        SetBackupHandlingRequest(DBBackupRequest.none);
                        break;
                    case REQUEST_TO_RESTORE:
                        // The false result is not checked; when no backup is found, the restore
                        // request stays in the file.
                        CopyBackupIfOneCanBeFound();
                        break;
                    case REQUEST_TO_DELETE:
                        // The request is cleared once acted on, as backup and restore clear theirs,
                        // so the database created or restored afterwards stays.
                        if (File.Exists(DATABASE_FULL_FILE_NAME))
                        {
                            File.Delete(DATABASE_FULL_FILE_NAME);
                        }
                        SetBackupHandlingRequest(DBBackupRequest.none);
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts a separate thread running DbFileProcessing.UpdateBackupDB with keepNewCopy and
        /// returns without waiting for it.
        /// </summary>
        private void UpdateBackupDB(bool keepNewCopy)
        {
            // The DbFileProcessing instance carries keepNewCopy into the thread. A thread created
            // this way is a foreground thread, so the process does not end until it finishes.
            Thread backupThread = new Thread(new DbFileProcessing(keepNewCopy).UpdateBackupDB);
            backupThread.Start();
        }
    }
}
