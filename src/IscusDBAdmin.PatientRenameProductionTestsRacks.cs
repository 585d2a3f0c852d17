/*
 * Provides the SQL Server Compact data access for patients, production tests and their cases,
 * racks, rack holders and rack types. Each public writer opens the shared connection with
 * OpenConnection, builds a command on mainConnection with positional ? markers, executes it,
 * disposes it, and calls CloseConnection in a finally block so the connection is released on every
 * path. The static SQLCreate methods only return CREATE TABLE text and run no SQL. GetRack is the
 * exception to this pattern: it neither opens nor closes the connection and returns a live reader,
 * so its caller must open the connection first and later close the reader, as SaveRackStatus does.
 * UpdatePatient and SaveRackStatus chain other members of the class, such as GetSingle,
 * UpdateTable, DeleteFromTable, GetRack and AddRack, within one open connection.
 */
namespace MILEDEX.DatabaseAdminCe
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;
    using MILEDEX.Database;

    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region table "Patient"

        /// <summary>
        /// Renames a patient, with its admissions, and updates the names. If another patient
        /// already has the new ID, the two records are merged instead of renamed.
        /// </summary>
        public void UpdatePatient(string currentPatientID, string newPatientID, string newFirstName, string newLastName)        
        {
            // The comparison ignores case, so "abc" and "ABC" count as the same ID. In that case
            // only the names are written and the stored spelling of the ID is kept. A null
            // currentPatientID or newPatientID throws a NullReferenceException here.
            if (currentPatientID.ToUpper().Equals(newPatientID.ToUpper()))
            {
                this.UpdatePatient(currentPatientID, newFirstName, newLastName);
            }
            else
            {
                // The connection stays open across the lookup and every later step of either
                // branch. The outer finally closes it, including after the early return in the
                // merge branch.
                this.OpenConnection();
                try
                {
                    // Looks up the Patient row whose ID equals newPatientID and returns its ID
                    // column. A non-null result means the target ID is already taken, so the two
                    // records must be merged rather than renamed.
                    string oldPatientHavingNewPatientID = (string)GetSingle("Patient",
                        Patient_PatientID,
                        Patient_PatientID, SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE, 
                        newPatientID);

                    // Merge branch, traced for renaming P1 to P2 while P2 exists. The admissions
                    // of P1 are moved to P2, the P1 row is deleted, and the P2 row then receives
                    // newFirstName and newLastName. Admissions that P2 already had are left as
                    // they were.
                    if (oldPatientHavingNewPatientID != null)
                    {
                        // Admissions are moved before the delete, so no Admission row still refers
                        // to currentPatientID once that patient row is gone.
                        this.UpdateTable("Admission",
                            "Patient", "Patient",
                            SqlDbType.NVarChar, SqlDbType.NVarChar,
                            NVARCHAR_DEFAULT_SIZE, NVARCHAR_DEFAULT_SIZE,
                            newPatientID, currentPatientID);

                        // Removes the old patient row. Only its admissions survive, now under
                        // newPatientID, and its names are replaced by the next call.
                        this.DeleteFromTable("Patient", 
                            Patient_PatientID, SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE,
                            currentPatientID);

                        // The surviving row is keyed by newPatientID, so the names are applied to
                        // that row rather than to the deleted one.
                        this.UpdatePatient(newPatientID, newFirstName, newLastName);
                        // Skips the plain rename below. The outer finally still closes the
                        // connection.
                        return;
                    }


                    // Reached only when no patient holds newPatientID, so the UPDATE cannot
                    // produce a second row with that ID.
                    SqlCeCommand cmd = this.mainConnection.CreateCommand();
                    try
                    {
                        // Plain rename: the ID and both names change in one statement, matched on
                        // the old ID. The admissions then move to the new ID, as in merge step 1.
                        cmd.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ?, {3} = ? WHERE {4} = ?",
                            "Patient",
                            Patient_PatientID,
                            Patient_FirstName,
                            Patient_LastName,
                            Patient_PatientID);

                        // The ? markers are filled in the order the parameters are added. That
                        // order is new ID, first name and last name for the SET list, then the old
                        // ID for the WHERE clause.
                        cmd.Parameters.Add("pNewPatientID", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newPatientID;
                        cmd.Parameters.Add("pFirstName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newFirstName;
                        cmd.Parameters.Add("pLastName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = newLastName;
                        cmd.Parameters.Add("pOldPatientID", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = currentPatientID;

                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        this.UpdateTable("Admission",
                            "Patient", "Patient",
                            SqlDbType.NVarChar, SqlDbType.NVarChar,
                            NVARCHAR_DEFAULT_SIZE, NVARCHAR_DEFAULT_SIZE,
                            newPatientID, currentPatientID);
                    }
                    finally
                    {
                        // The command is disposed even when ExecuteNonQuery or the admission
                        // update throws.
                        cmd.Dispose();
                    }
                }
                finally
                {
                    this.CloseConnection();
                }
            }
        }

        #endregion
        #region table "ProductionTest" (Iscus)

        // constraint query
        private static string SQLCreateProductionTest()
        {
            // ID is an identity column starting at 0 and stepping by 1, so the first test stored
            // gets ID 0. TestEnd is nullable because AddProductionTest writes only Machine and
            // TestStart, which leaves it NULL.
            return string.Format(
                "CREATE TABLE {0} ("
                + "\t{1} int IDENTITY (0, 1) NOT NULL, "
                + "\t{2} nvarchar (50) NOT NULL, "
                + "\t{3} datetime NOT NULL, "
                + "\t{4} datetime NULL) ",
                "ProductionTest", // 0
                "ID", // 1
                "Machine", // 2
                ProductionTest_TestStart, // 3
                ProductionTest_TestEnd_nullable); // 4
        }

        // other queries

        public int AddProductionTest(string machine, DateTime testStart)
        {
            this.OpenConnection();
            try
            {
                // The insert and the identity read share one transaction and one command. The
                // returned ID therefore belongs to a row that is committed together with that
                // read.
                SqlCeTransaction transaction = this.mainConnection.BeginTransaction();
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                cmd.Transaction = transaction;
                try
                {
                    // Only Machine and TestStart are listed. ID comes from the identity column and
                    // TestEnd stays NULL, and the two parameters below follow the same column
                    // order.
                    cmd.CommandText = this.ConstructInsertInto("ProductionTest", 
                                                "Machine", 
                                                ProductionTest_TestStart);

                    cmd.Parameters.Add("pMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value     = machine;
                    cmd.Parameters.Add("pTestStart", SqlDbType.DateTime).Value  = testStart;

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();

                    // get identity
                    cmd.CommandText = string.Format("SELECT @@IDENTITY FROM {0}", "ProductionTest");
                    cmd.Prepare();
                    // ExecuteScalar returns the first column of the first row. That value is
                    // turned into a string here and parsed to an int after the commit.
                    string result = cmd.ExecuteScalar().ToString();
                    transaction.Commit();
                    return int.Parse(result);
                }
                catch
                {
                    // Any failure in the insert or in the identity read undoes the insert, and the
                    // bare throw rethrows the original exception to the caller.
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        #endregion
        #region table "ProductionTestCase"

        // constraint query
        private static string SQLCreateProductionTestCase()
        {
            // Each case row carries its own identity ID starting at 0. The updates below find
            // cases by ProductionTest, MinorTest, Batch and, in one overload, Number. The outcome
            // columns (Success, PostAnalysisOK, ResultValue, WaterValue, Offset, FailReason,
            // Comment) are nullable so they can be filled in later.
            return string.Format(
                "CREATE TABLE {0} ("
                + "\t{1} int IDENTITY (0, 1) NOT NULL, "
                + "\t{2} int NOT NULL, "
                + "\t{3} nvarchar (50) NOT NULL, "
                + "\t{4} int NOT NULL, "
                + "\t{5} int NOT NULL, "
                + "\t{6} bit NULL, "
                + "\t{7} bit NULL, "
                + "\t{8} float NULL, "
                + "\t{9} int NULL, "
                + "\t{10} int NULL, "
                + "\t{11} nvarchar (50) NULL, "
                + "\t{12} nvarchar (50) NULL)",
                "ProductionTestCase", // 0
                "ID", // 1
                "ProductionTest", // 2
                "MinorTest", // 3
                ProductionTestCase_Batch, // 4
                "Number", // 5
                "Success", // 6
                ProductionTestCase_PostAnalysisOK_nullable, // 7
                ProductionTestCase_ResultValue_nullable, // 8
                "WaterValue", // 9
                "Offset", // 10
                ProductionTestCase_FailReason_nullable, // 11
                ProductionTestCase_Comment_nullable); // 12
        }

        // other queries
        
        public void UpdateProductionTestCase(int productionTest, string minorTest, int batch, bool success, string failReason, string comment)
        {
            this.OpenConnection();
            
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    // The SET list is built up piece by piece because FailReason and Comment are
                    // optional.
                    string sqlCommand = string.Format("UPDATE {0} SET ", "ProductionTestCase");
                    // FailReason is written only when it is non-null and non-empty. Passing null
                    // or "" leaves the stored value untouched, so this method cannot clear it.
                    if ((failReason != null) && (failReason.Length > 0))
                    {
                        // The trailing ", " is always needed because the Success assignment is
                        // always appended after any optional column.
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_FailReason_nullable);
                        cmd.Parameters.Add("pFailReason", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = failReason;
                    }
                    if ((comment != null) && (comment.Length > 0))
                    {
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_Comment_nullable);
                        cmd.Parameters.Add("pComment", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = comment;
                    }

                    // With failReason "x" and comment null, the text becomes "UPDATE
                    // ProductionTestCase SET <FailReason> = ?, Success = ? WHERE ProductionTest =
                    // ? AND MinorTest = ? AND <Batch> = ?". Number is not matched, so every case
                    // row of that test, minor test and batch gets the same values.
                    sqlCommand += string.Format("{0} = ? WHERE {1} = ? AND {2} = ? AND {3} = ?",
                        "Success", "ProductionTest", "MinorTest", ProductionTestCase_Batch);

                    cmd.CommandText = sqlCommand;

                    // The optional parameters were added earlier, in the same order as their
                    // markers. Adding Success and then the three WHERE values now keeps every
                    // value aligned with its ? position.
                    cmd.Parameters.Add("pSuccess", SqlDbType.Bit).Value           = success;
                    cmd.Parameters.Add("pProductionTest", SqlDbType.Int).Value    = productionTest;
                    cmd.Parameters.Add("pMinorTest", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = minorTest;
                    cmd.Parameters.Add("pBatch", SqlDbType.Int).Value             = batch;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Targets a single case by also matching Number, and writes the post-analysis result into
        /// the PostAnalysisOK column rather than Success.
        /// </summary>
        public void UpdateProductionTestCasePostAnalysis(int productionTest, string minorTest, int batch, int number, bool postAnalysisSuccess, string failReason, string comment)
        {
            this.OpenConnection();
            
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    string sqlCommand = string.Format("UPDATE {0} SET ", "ProductionTestCase");
                    // Same optional-column rule as in UpdateProductionTestCase: null or empty text
                    // leaves the stored FailReason or Comment unchanged.
                    if ((failReason != null) && (failReason.Length > 0))
                    {
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_FailReason_nullable);
                        cmd.Parameters.Add("pFailReason", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = failReason;
                    }
                    if ((comment != null) && (comment.Length > 0))
                    {
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_Comment_nullable);
                        cmd.Parameters.Add("pComment", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = comment;
                    }

                    // With no fail reason or comment, the text becomes "UPDATE ProductionTestCase
                    // SET <PostAnalysisOK> = ? WHERE ProductionTest = ? AND MinorTest = ? AND
                    // <Batch> = ? AND Number = ?".
                    sqlCommand += string.Format("{0} = ? WHERE {1} = ? AND {2} = ? AND {3} = ? AND {4} = ?",
                        ProductionTestCase_PostAnalysisOK_nullable,
                        "ProductionTest", 
                        "MinorTest", 
                        ProductionTestCase_Batch, 
                        "Number");

                    cmd.CommandText = sqlCommand;
                    // These five values follow the optional ones in marker order: the
                    // post-analysis flag first, then the four WHERE keys.
                    cmd.Parameters.Add("pPostAnalysis", SqlDbType.Bit).Value = postAnalysisSuccess;
                    cmd.Parameters.Add("pProductionTest", SqlDbType.Int).Value    = productionTest;
                    cmd.Parameters.Add("pMinorTest", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = minorTest;
                    cmd.Parameters.Add("pBatch", SqlDbType.Int).Value             = batch;
                    cmd.Parameters.Add("pNumber", SqlDbType.Int).Value            = number;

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
                this.CloseConnection();
            }
        }
		
        /// <summary>
        /// Without a number, every case row in the given test, minor test and batch receives the
        /// same post-analysis flag, and any fail reason or comment supplied.
        /// </summary>
        public void UpdateProductionTestCasePostAnalysis(int productionTest, string minorTest, int batch, bool postAnalysisSuccess, string failReason, string comment)
        {
            this.OpenConnection();
            
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    string sqlCommand = string.Format("UPDATE {0} SET ", "ProductionTestCase");
                    if ((failReason != null) && (failReason.Length > 0))
                    {
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_FailReason_nullable);
                        cmd.Parameters.Add("pFailReason", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = failReason;
                    }
                    if ((comment != null) && (comment.Length > 0))
                    {
                        sqlCommand += string.Format("{0} = ?, ", ProductionTestCase_Comment_nullable);
                        cmd.Parameters.Add("pComment", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = comment;
                    }

                    sqlCommand += string.Format("{0} = ? WHERE {1} = ? AND {2} = ? AND {3} = ?",
                        ProductionTestCase_PostAnalysisOK_nullable,
                        "ProductionTest", 
                        "MinorTest", 
                        ProductionTestCase_Batch);

                    cmd.CommandText = sqlCommand;
                    cmd.Parameters.Add("pPostAnalysis", SqlDbType.Bit).Value = postAnalysisSuccess;
                    cmd.Parameters.Add("pProductionTest", SqlDbType.Int).Value    = productionTest;
                    cmd.Parameters.Add("pMinorTest", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = minorTest;
                    cmd.Parameters.Add("pBatch", SqlDbType.Int).Value             = batch;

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
                this.CloseConnection();
            }
        }

        #endregion
        #region table "Rack" (Iscus)

        // constraint query

        private static string SQLCreateRack()
        {
            // No key is declared. Racks are found by the combination of RackType, IndividualCode
            // and ExpireDate in GetRack, SaveRackStatus and UpdateCalibratorRemainingVolume. Every
            // column is NOT NULL, so AddRack must supply all seven values.
            return string.Format(
                "CREATE TABLE {0} ("
                + "\t{1} int NOT NULL, "
                + "\t{2} int NOT NULL, "
                + "\t{3} datetime NOT NULL, "
                + "\t{4} nvarchar (50) NOT NULL, "
                + "\t{5} datetime NOT NULL, "
                + "\t{6} bit NOT NULL,"
                + "\t{7} bit NOT NULL)",
                TABLENAME_Rack, // 0
                "RackType", // 1
                "IndividualCode", // 2
                "ExpireDate", // 3
                "Machine", // 4
                "StartUsage", // 5
                Rack_HasBeenMixed, // 6
                "HasBeenPierced"); // 7
        }

        // other queries
        
        public void AddRack(int rackType, int rackIndividualCode, DateTime expireDate, string machineSerialNo, DateTime startUsage, bool hasBeenMixed, bool hasBeenPierced)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    // All seven columns are listed, and the parameters below are added in this
                    // same order.
                    cmd.CommandText = this.ConstructInsertInto(TABLENAME_Rack,
                        "RackType",
                        "IndividualCode",
                        "ExpireDate",
                        "Machine",
                        "StartUsage",
                        Rack_HasBeenMixed,
                        "HasBeenPierced");

                    cmd.Parameters.Add("pRackType", SqlDbType.Int).Value        = rackType;
                    cmd.Parameters.Add("pIndividualCode", SqlDbType.Int).Value = rackIndividualCode;
                    cmd.Parameters.Add("pExpireDate", SqlDbType.DateTime).Value = expireDate;
                    cmd.Parameters.Add("pMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value  = machineSerialNo;
                    cmd.Parameters.Add("pStartUsage", SqlDbType.DateTime).Value = startUsage;
                    cmd.Parameters.Add("pHasBeenMixed", SqlDbType.Bit).Value    = hasBeenMixed;
                    cmd.Parameters.Add("pHasBeenPierced", SqlDbType.Bit).Value  = hasBeenPierced;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Uses mainConnection without opening it, so the caller must have opened the connection.
        /// The caller owns the returned reader and must close and dispose it.
        /// </summary>
        public IDataReader GetRack(int rackType, int rackIndividualCode, DateTime expireDate)
        {
            SqlCeCommand cmd = this.mainConnection.CreateCommand();
            // Matches the rack on its three key columns. ExpireDate is compared as a full
            // DateTime, so a differing time part finds no row.
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = ? AND {2} = ? AND {3} = ?",
                TABLENAME_Rack,
                "RackType",
                "IndividualCode",
                "ExpireDate");

            cmd.Parameters.Add("pRackType", SqlDbType.Int).Value = rackType;
            cmd.Parameters.Add("pIndividualCode", SqlDbType.Int).Value = rackIndividualCode;
            cmd.Parameters.Add("pExpireDate", SqlDbType.DateTime).Value = expireDate;

            cmd.Prepare();
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Inserts the rack if it is missing, then always runs the UPDATE. Afterwards exactly the
        /// passed machine, start usage and flags are stored for that rack, whether it was new or
        /// not.
        /// </summary>
        public void SaveRackStatus(int rackType, int individualCode, DateTime expireDate, string machine, DateTime startUsage, bool hasBeenMixed, bool hasBeenPierced)
        {
            this.OpenConnection();
            try
            {
                IDataReader resultSet = this.GetRack(rackType, individualCode, expireDate);
                try
                {
                    // Read returns false when no row matches, and only then is the rack inserted.
                    // If a row exists, nothing is inserted and it is simply updated below.
                    if (!resultSet.Read())
                    {
                        // AddRack runs while the reader is still open. The finally closes and
                        // disposes the reader only after AddRack returns.
                        this.AddRack(rackType, individualCode, expireDate, machine, startUsage, hasBeenMixed, hasBeenPierced);
                    }
                }
                finally
                {
                    resultSet.Close();
                    resultSet.Dispose();
                }


                // For a rack inserted just above, this writes the same values again. For an
                // existing rack, it overwrites Machine, StartUsage and both flags, while the three
                // key columns stay unchanged.
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ?, {3} = ?, {4} = ?  WHERE {5} = ? AND {6} = ? AND {7} = ?",
                        TABLENAME_Rack,
                        "Machine",
                        "StartUsage",
                        Rack_HasBeenMixed,
                        "HasBeenPierced",
                        "RackType",
                        "IndividualCode",
                        "ExpireDate");
                    // The four SET values are added first, in marker order, followed by the three
                    // WHERE keys.
                    cmd.Parameters.Add("pMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value  = machine;
                    cmd.Parameters.Add("pStartUsage", SqlDbType.DateTime).Value = startUsage;
                    cmd.Parameters.Add("pHasBeemMixed", SqlDbType.Bit).Value    = hasBeenMixed;
                    cmd.Parameters.Add("pHasBeenPierced", SqlDbType.Bit).Value  = hasBeenPierced;

                    cmd.Parameters.Add("pRackType", SqlDbType.Int).Value        = rackType;
                    cmd.Parameters.Add("pIndividualCode", SqlDbType.Int).Value  = individualCode;
                    cmd.Parameters.Add("pExpireDate", SqlDbType.DateTime).Value = expireDate;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Writes to the SynthesizedSolution table, not to Rack. It sets RemainingVolume on the row
        /// for calibratorType that belongs to the rack identified by type, individual code and
        /// expire date. If no row matches, nothing changes and no error is raised.
        /// </summary>
        public void UpdateCalibratorRemainingVolume(int rackType, int rackIndividualCode, DateTime expireDate, string calibratorType, int newRemainingVolume)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ? AND {3} = ? AND {4} = ? AND {5} = ?",
                        TABLENAME_SynthesizedSolution,
                        "RemainingVolume",
                        "RackType",
                        "IndividualCode",
                        "ExpireDate",
                        "CalibratorType");
			    
                    // The new volume fills the single SET marker, and the four WHERE values follow
                    // in the order of the clause.
                    cmd.Parameters.Add("pRemaingVolume", SqlDbType.Int).Value     = newRemainingVolume;
                    cmd.Parameters.Add("pRackType", SqlDbType.Int).Value          = rackType;
                    cmd.Parameters.Add("pIndividualCode", SqlDbType.Int).Value    = rackIndividualCode;
                    cmd.Parameters.Add("pExpireDate", SqlDbType.DateTime).Value   = expireDate;
                    cmd.Parameters.Add("pCalibratorType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorType;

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
                this.CloseConnection();
            }
        }


        #endregion
        #region table "RackHolder" (Iscus)

        // constraint query

        private static string SQLCreateRackHolder()
        {
            // The rack columns RackTypeCode, RackIndividualCode and RackExpireDate are nullable. A
            // holder with NULLs there holds no rack, while its position and speed settings are
            // always required.
            return string.Format(
                "CREATE TABLE {0} ("
                + "\t{1} int NOT NULL, "
                + "\t{2} nvarchar (50) NOT NULL, "
                + "\t{3} int NOT NULL, "
                + "\t{4} int NULL, "
                + "\t{5} int NULL, "
                + "\t{6} datetime NULL, "
                + "\t{7} bit NOT NULL, "
                + "\t{8} int NOT NULL, "
                + "\t{9} int NOT NULL, "
                + "\t{10} int NOT NULL, "
                + "\t{11} int NOT NULL )" ,
                TABLENAME_RackHolder, // 0
                "Code", // 1
                "Machine", // 2
                RackHolder_MotorCode, // 3
                "RackTypeCode", // 4
                "RackIndividualCode", // 5
                "RackExpireDate", // 6
                RackHolder_RackCanBeRemoved, // 7
                RackHolder_Speed, // 8
                RackHolder_LoadPos, // 9
                RackHolder_BackPos, // 10
                RackHolder_NormalPos); // 11
        }

        // other queries

        public void AddRackHolder(int code, string machine, 
            int motorCode, bool rackCanBeRemoved, int speed, 
            int loadPos, int backPos, int normalPos)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    // The three rack columns are left out, so a newly added holder starts empty
                    // with NULLs in them. The eight parameters below follow this column order.
                    cmd.CommandText = this.ConstructInsertInto(TABLENAME_RackHolder,
                        "Code", 
                        "Machine", 
                        RackHolder_MotorCode,				
                        RackHolder_RackCanBeRemoved, 
                        RackHolder_Speed, 
                        RackHolder_LoadPos, 
                        RackHolder_BackPos, 
                        RackHolder_NormalPos);

                    cmd.Parameters.Add("pCode", SqlDbType.Int).Value        = code;
                    cmd.Parameters.Add("pMachine", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value     = machine;
                    cmd.Parameters.Add("pMotorCode", SqlDbType.Int).Value       = motorCode;
                    cmd.Parameters.Add("pRackCanBeRemoved", SqlDbType.Bit).Value= rackCanBeRemoved;
                    cmd.Parameters.Add("pRackSpeed", SqlDbType.Int).Value       = speed;
                    cmd.Parameters.Add("pLoadPos", SqlDbType.Int).Value       = loadPos;
                    cmd.Parameters.Add("pBackPos", SqlDbType.Int).Value         = backPos;
                    cmd.Parameters.Add("pNormalPos", SqlDbType.Int).Value       = normalPos;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Assigns a rack by type and individual code only. RackExpireDate keeps whatever value it
        /// had, which may be NULL or an earlier rack's date.
        /// </summary>
        public void UpdateRackHolder(int code, int rackTypeCode, int rackIndividualCode)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ? WHERE {3} = ?",
                        TABLENAME_RackHolder,
                        "RackTypeCode", 
                        "RackIndividualCode", 
                        "Code");

                    cmd.Parameters.Add("pRackTypeCode", SqlDbType.Int).Value        = rackTypeCode;
                    cmd.Parameters.Add("pRackIndividualCode", SqlDbType.Int).Value  = rackIndividualCode;
                    cmd.Parameters.Add("pCode", SqlDbType.Int).Value                = code;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Assigns a rack together with its expire date, so all three rack columns of the holder
        /// describe the same rack.
        /// </summary>
        public void UpdateRackHolder(int code, int rackTypeCode, int rackIndividualCode, DateTime rackExpireDate)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ?, {3} = ? WHERE {4} = ?",
                        TABLENAME_RackHolder,
                        "RackTypeCode", 
                        "RackIndividualCode", 
                        "RackExpireDate",
                        "Code");
			    
                    cmd.Parameters.Add("pRackTypeCode", SqlDbType.Int).Value        = rackTypeCode;
                    cmd.Parameters.Add("pRackIndividualCode", SqlDbType.Int).Value  = rackIndividualCode;
                    cmd.Parameters.Add("pRackExpireDate", SqlDbType.DateTime).Value = rackExpireDate;
                    cmd.Parameters.Add("pCode", SqlDbType.Int).Value                = code;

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
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Empties a holder: all three rack columns are set to NULL for the holder whose Code
        /// matches. The other settings are left unchanged.
        /// </summary>
        public void UpdateRackHolder(int codeOfRackHolderToClear)
        {
            this.OpenConnection();
            try
            {
                SqlCeCommand cmd = this.mainConnection.CreateCommand();
                try
                {
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ?, {3} = ? WHERE {4} = ?",
                        TABLENAME_RackHolder,
                        "RackTypeCode", 
                        "RackIndividualCode", 
                        "RackExpireDate",
                        "Code");
			    
                    // DBNull.Value writes SQL NULL. The parameter types still match the Int and
                    // DateTime columns, and the schema allows NULL in all three.
                    cmd.Parameters.Add("pRackTypeCode", SqlDbType.Int).Value        = DBNull.Value;
                    cmd.Parameters.Add("pRackIndividualCode", SqlDbType.Int).Value  = DBNull.Value;
                    cmd.Parameters.Add("pRackExpireDate", SqlDbType.DateTime).Value = DBNull.Value;
                    cmd.Parameters.Add("pCode", SqlDbType.Int).Value                = codeOfRackHolderToClear;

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
                this.CloseConnection();
            }
        }

        #endregion
        #region table "RackType" (Iscus)

        // constraint query

        private static string SQLCreateRackType()
        {
            // Code and the two bit flags are required, while the reference column may be NULL.
            return string.Format(
                "CREATE TABLE {0} ("
                + "\t{1} int NOT NULL, "
                + "\t{2} nvarchar (50) NULL, "
                + "\t{3} bit NOT NULL, "
                + "\t{4} bit NOT NULL )", 
                "RackType", // 0
                "Code", // 1
                RackType_MILEDEXReference_nullable, // 2
                RackType_Reusable, // 3
                RackType_ProductionRack // 4
                );
        }

        #endregion
    }
	

}
