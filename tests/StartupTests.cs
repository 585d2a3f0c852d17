/*
 * Exercises start-up against the database file and the files beside it. The cases covered are
 * first creation for either hardware, bringing an older revision up to date, creating a blank
 * schema, repairing or restoring a damaged file, carrying out requests written to the handling
 * file, and nesting the shared connection. Tests change the file directly through OnFile or File,
 * call Start again, and check its return value, the dialogs collected so far and what the database
 * then holds. Start returns false when the file can't be used. Dialogs keeps growing across calls
 * within one test, so its count shows how many prompts were raised in total.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// Start-up and the database file, backup handling, the shared connection.
    /// </summary>
    public class StartupTests : Device
    {
        /// <summary>
        /// The prompt raised whenever a new database is made, so counting it in Dialogs tells how
        /// many databases were created.
        /// </summary>
        private const string SelectHardware = "New database: Which hardware is the new database for?";

        /// <summary>
        /// Takes the database file back to revision 7, before the IscusDelta columns.
        /// </summary>
        private static void MakeRevision7()
        {
            // Drops the columns that revision 8 adds and sets DBRevision to 7. The next Start or
            // UpdateDatabaseStructure therefore has to add them back, together with their
            // defaults.
            OnFile("ALTER TABLE ControlSample DROP COLUMN AutoControl", "ALTER TABLE ControlSample DROP COLUMN CalibratorType",
                "ALTER TABLE ControlSample DROP COLUMN AutoControlResult", "ALTER TABLE Machine DROP COLUMN SensorOffsetETH",
                "ALTER TABLE Machine DROP COLUMN SensorOffsetChromacol", "ALTER TABLE Machine DROP COLUMN RemoteDataClientExportProtocol",
                "UPDATE Machine SET DBRevision = 7");
        }

        /// <summary>
        /// Writes a one-line request, such as restore or delete, into the handling file; the next
        /// Start reads it.
        /// </summary>
        private static void Request(string request)
        {
            File.WriteAllText(Handling, request + "\n");
        }

        [Fact]
        public void FirstStartCreatesClassicDefaults()
        {
            // Without forscus, the new database is set up for hardware 1 at revision 8, with its
            // machine defaults, four rack holders and six bottle positions.
            Assert.True(Start());
            Assert.Equal(new[] { SelectHardware }, Dialogs);
            Assert.Equal("1", Admin.GetMachineParameter(Serial, "Hardware"));
            Assert.Equal("8", Admin.GetMachineParameter(Serial, "DBRevision"));
            Assert.Equal("1132500", Admin.GetMachineParameter(Serial, "HatchTriggerPos"));
            Assert.Equal("99999", Admin.GetMachineParameter(Serial, "WasteContainerCapacity"));
            Assert.True(Admin.GetXYZPositionFromName("VialLock") >= 0);
            // Looking up a position name this hardware doesn't have throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Admin.GetXYZPositionFromName("ReagentAnalysis"));
            Assert.Equal(4, Table("RackHolder").Count);
            Assert.Equal(6, Table("BottlePosition").Count);
        }

        [Fact]
        public void FirstStartCreatesForscusDefaults()
        {
            // With forscus the database is made for hardware 2, which adds a FORSCUS vial position
            // and has eight bottle positions instead of six.
            Assert.True(Start(forscus: true));
            Assert.Equal(new[] { SelectHardware }, Dialogs);
            Assert.Equal("2", Admin.GetMachineParameter(Serial, "Hardware"));
            Assert.Equal("8", Admin.GetMachineParameter(Serial, "DBRevision"));
            Assert.True(Admin.GetXYZPositionFromName("Vial 16 FORSCUS") >= 0);
            Assert.Equal(4, Table("RackHolder").Count);
            Assert.Equal(8, Table("BottlePosition").Count);
        }

        [Fact]
        public void LaterStartBringsAnOlderFileUpToDate()
        {
            // The first Start creates the file, so a hardware prompt is expected, but nothing
            // else.
            Start();
            MakeRevision7();
            Assert.True(Start());
            // The upgrade itself raises no dialog.
            Assert.Empty(Dialogs.FindAll(d => d != SelectHardware));
            Assert.Equal("8", Admin.GetMachineParameter(Serial, "DBRevision"));
            // The dropped column is back with its default, and the auto-control columns take a row
            // again.
            Assert.Equal("170000", Admin.GetMachineParameter(Serial, "SensorOffsetETH"));
            Admin.AddAutoControlSample(0, "Glucose", DateTime.Now, 5.2, 1, 2, 1, 0, 0, 0, 0, 0, null, null, "AutoControlMedium", 1);
            Assert.Single(Table("ControlSample"));
        }

        [Fact]
        public void UpdateDatabaseStructureTellsWhetherItChangedTheFile()
        {
            Start();
            // The connection is closed before the file is updated by its path. On a file that is
            // already up to date, the update returns false.
            Admin.TotalCloseConnection(false);
            Assert.False(Admin.UpdateDatabaseStructure(@"\NAND Store\MCU\IscusDB.sdf"));
            MakeRevision7();
            // After the downgrade the update returns true once and then false, since the first
            // call already brought the file to revision 8. The restored column has its default
            // again.
            Assert.True(Admin.UpdateDatabaseStructure(@"\NAND Store\MCU\IscusDB.sdf"));
            Assert.False(Admin.UpdateDatabaseStructure(@"\NAND Store\MCU\IscusDB.sdf"));
            Assert.Equal("150000", Admin.GetMachineParameter(Serial, "SensorOffsetChromacol"));
        }

        [Fact]
        public void CreateBlankDatabaseMakesEveryTableAndTheKeys()
        {
            // A blank database holds every table listed for All, 39 in total, and all of them are
            // empty.
            Admin.CreateBlankDatabase();
            ArrayList tables = Admin.GetTablesInUpdateOrder((uint)IscusDBAdmin.DataBasePart.All);
            Assert.Equal(39, tables.Count);
            foreach (string table in tables)
            {
                Assert.Empty(Table(table));
            }
            Admin.AddLinearityInterval("Normal");
            // The second insert of the same name throws, which shows the unique key on
            // LinearityInterval was created along with the tables.
            Assert.Throws<SqlCeException>(() => Admin.AddLinearityInterval("Normal"));
        }

        [Fact]
        public void DamagedIndexIsRepairedOnce()
        {
            Start();
            Admin.AddPatient("P1", "Anna", "Berg");
            // The index misses P2, added while it was declared on another column.
            const string Index = "UPDATE sqlite_master SET sql = replace(sql, '({0})', '({1})') WHERE name = 'UQ_Patient_PatientID'";
            // Schema editing is switched on first so the index definition can be rewritten. It is
            // pointed at FirstName while P2 is added, then set back to PatientID.
            OnFile("PRAGMA writable_schema = ON", string.Format(Index, "PatientID", "FirstName"));
            Admin.AddPatient("P2", "Bo", "Ek");
            OnFile("PRAGMA writable_schema = ON", string.Format(Index, "FirstName", "PatientID"));

            // The first Start finds the damage and repairs it, and the second finds nothing. That
            // is why the service log has exactly one repair line, and P2 can be read afterwards.
            Assert.True(Start());
            Assert.True(Start());
            Assert.Single(File.ReadAllLines(Nand + "/ServiceLog.txt"), line => line.EndsWith("Database Corrupted. Repairing"));
            Assert.Equal("Ek", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P2"));
        }

        [Fact]
        public void CorruptDatabaseIsReportedAndRestoredFromTheBackup()
        {
            Start();
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.TotalCloseConnection(false);
            // The good file is copied to the backup while the connection is closed, and only then
            // is the main file overwritten with text.
            File.Copy(Db, Bak);
            File.WriteAllText(Db, "this is no database");
            Dialogs.Clear();

            // The callback answers Yes to the corrupt-database question and OK to anything else.
            // Start then fails after two dialogs, the exception and the question, and leaves a
            // restore request in the handling file.
            Assert.False(Start(answer: text => text.StartsWith("Corrupt Database") ? "Yes" : "OK"));
            Assert.Equal(2, Dialogs.Count);
            Assert.StartsWith(": Exception: System.Data.SqlServerCe.SqlCeException", Dialogs[0]);
            Assert.StartsWith("Corrupt Database: The database seems to be corrupt.", Dialogs[1]);
            Assert.Equal("restore", File.ReadAllText(Handling).Trim());

            // The next Start carries out that restore from the backup without any further dialog,
            // so P1 is back.
            Assert.True(Start());
            Assert.Equal(2, Dialogs.Count);
            Assert.Equal("Berg", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P1"));
        }

        [Fact]
        public void CorruptDatabaseWithoutBackupNeedsService()
        {
            File.WriteAllText(Db, "this is no database");
            Admin.AddRequestToBackupDB();
            // The file is corrupt and nothing can replace it, so Start fails and the second dialog
            // says the machine needs service.
            Assert.False(Start());
            Assert.StartsWith("Corrupt Database: The database seems to be corrupt.", Dialogs[1]);
            Assert.Contains("The machine needs service.", Dialogs[1]);
            // A backup is kept only of a main database that opened.
            Assert.False(File.Exists(Bak));
            // The corrupt file is not moved to quarantine either.
            Assert.False(File.Exists(Quarantine));
        }

        [Fact]
        public void BackupRequestIsKeptOnceTheDatabaseOpened()
        {
            Start();
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.TotalCloseConnection(false);
            // The bytes are read while the connection is closed, so the backup can be compared
            // with the file exactly as it stood.
            byte[] database = File.ReadAllBytes(Db);
            Admin.AddRequestToBackupDB();
            // The request is carried out during Start: the backup equals the file byte for byte,
            // nothing goes to quarantine, and the handling file is emptied.
            Assert.True(Start());
            Assert.Equal(database, File.ReadAllBytes(Bak));
            Assert.False(File.Exists(Quarantine));
            Assert.Equal("", File.ReadAllText(Handling));
        }

        [Fact]
        public void RestoreRequestTakesTheBackupElseTheSdCard()
        {
            Start();
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.TotalCloseConnection(false);
            // The SD card gets a copy that holds only P1; P2 is added after the copy was made.
            File.Copy(Db, Sd + "/IscusDB.bak");
            Admin.AddPatient("P2", "Bo", "Ek");
            Admin.TotalCloseConnection(false);

            // No backup was made beside the database, so the restore takes the SD card's copy and
            // P2 is gone.
            Request("restore");
            Assert.True(Start());
            Assert.Null(Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P2"));
            Assert.Equal("Berg", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P1"));
            // The SD card's copy has become the backup beside the database.
            Assert.True(File.Exists(Bak));
            Assert.Equal("", File.ReadAllText(Handling));

            Admin.AddPatient("P3", "Cy", "Al");
            Admin.TotalCloseConnection(false);
            // Now a backup beside the database holds P3 but not P4, and this restore uses it
            // instead of the SD card.
            File.Copy(Db, Bak, true);
            Admin.AddPatient("P4", "Di", "Ox");
            Admin.TotalCloseConnection(false);
            Request("restore");
            Assert.True(Start());
            Assert.Equal("Al", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P3"));
            Assert.Null(Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P4"));

            // A missing database is taken from the backup without a request, and no new one is made.
            Admin.TotalCloseConnection(false);
            File.Delete(Db);
            Assert.True(Start());
            // Dialogs still holds only the prompt from the first Start, so no new database was
            // created.
            Assert.Single(Dialogs);
            Assert.Equal("Al", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P3"));
        }

        [Fact]
        public void DeleteRequestIsActedOnOnce()
        {
            Start();
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.TotalCloseConnection(false);
            Request("delete");
            // The delete request throws the file away and a new one is made for the forscus
            // hardware, which raises a second hardware prompt.
            Assert.True(Start(forscus: true));
            Assert.Equal(new[] { SelectHardware, SelectHardware }, Dialogs);
            Assert.Null(Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P1"));
            Admin.AddPatient("P2", "Bo", "Ek");
            Admin.TotalCloseConnection(false);
            // The request is acted on only once, so this Start keeps P2 and raises no further
            // prompt.
            Assert.True(Start());
            Assert.Equal(2, Dialogs.Count);
            Assert.Equal("Ek", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P2"));
        }

        [Fact]
        public void SharedConnectionNestsLocksAndOpensAgain()
        {
            Start();
            Admin.OpenConnection();
            Admin.OpenConnection();
            // Both nested opens are closed at once, and their count, 2, is returned. After closing
            // with true, the test calls UnlockDatabase before the next write.
            Assert.Equal(2, Admin.TotalCloseConnection(true));
            Admin.UnlockDatabase();
            Admin.AddPatient("P1", "Anna", "Berg");
            // The reader from GetTable needs the connection open. The finally block closes it even
            // when an assertion fails.
            Admin.OpenConnection();
            try
            {
                using (IDataReader patients = Admin.GetTable("Patient"))
                {
                    Assert.True(patients.Read());
                    Assert.Equal("P1", patients["PatientID"]);
                }
            }
            finally
            {
                Admin.CloseConnection();
            }
        }
    }
}
