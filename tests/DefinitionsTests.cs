/*
 * Exercises the library's calls that define and change calibrator and reagent types, response
 * limits and linearity data, as well as racks, holders, bottle positions and solutions. It also
 * covers machine parameters and Z positions, and production test records. Each test runs on a
 * freshly started database and checks results through the library's getters or by reading rows
 * back with Table, Where and Rows, which open and close the connection around each read. Calls
 * that need the connection already open run inside Opened. Several asserts rely on values the
 * start writes, such as the standard control levels, syringe size 500, constraint 1.28 and the
 * catheter locations.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// Calibrator and reagent definitions, racks and bottles, machine settings and
    /// positions, production tests.
    /// </summary>
    public class DefinitionsTests : Device
    {
        public DefinitionsTests()
        {
            Start();
        }

        /// <summary>
        /// Single throws unless exactly one row matches the calibrator, reagent and interval, so
        /// each lookup also checks that the row exists just once.
        /// </summary>
        private static object Constraint(string calibratorType, string reagentType, string interval, string column)
        {
            return Table("CalibratorResponseConstraint").Single(r => (string)r["CalibratorType"] == calibratorType
                && (string)r["ReagentType"] == reagentType && (string)r["LinearityInterval"] == interval)[column];
        }

        /// <summary>
        /// As Constraint, Single makes a missing or doubled calibrator and analyte pair fail the
        /// test.
        /// </summary>
        private static object Concentration(string calibratorType, string analyte)
        {
            return Table("CalibratorAnalyte").Single(r => (string)r["CalibratorType"] == calibratorType && (string)r["Analyte"] == analyte)["Concentration"];
        }

        /// <summary>
        /// Runs calls that use the connection as it is, with the connection open.
        /// </summary>
        private static void Opened(Action calls)
        {
            // The open comes before the try, so a failed open is never followed by a close. The
            // finally closes even when an assert inside calls fails.
            Admin.OpenConnection();
            try
            {
                calls();
            }
            finally
            {
                Admin.CloseConnection();
            }
        }

        [Fact]
        public void CalibratorDefinitionsAndResponseLimits()
        {
            Admin.AddCalibratorType("Calibrator9", 2, TimeSpan.FromDays(3), 900, false, 1000);
            // Adding the same name again does not throw and does not change the row: Single still
            // finds one row, and Life keeps the first call's 3 days, stored as ticks.
            Admin.AddCalibratorType("Calibrator9", 3, TimeSpan.FromDays(4), 800, true, 2000);
            Assert.Equal(TimeSpan.FromDays(3).Ticks, Table("CalibratorType").Single(r => (string)r["CalibratorTypeName"] == "Calibrator9")["Life"]);
            Admin.AddCalibratorAnalyte("Glucose", "Calibrator9", 7.5);
            Assert.Equal(7.5, Concentration("Calibrator9", "Glucose"));
            Admin.AddCalibratorResponseConstraint("Calibrator9", "GlucoseReagent", "Normal", 2.0, 0.5);
            Assert.Equal(0.5, Constraint("Calibrator9", "GlucoseReagent", "Normal", "ResponseLimitMin"));

            // With no file, the built-in levels apply: low glucose 1.3 and high glucose 15.6, as
            // SettingsFileSetsTheControlConcentrations reads back.
            Admin.InitiateCalibratorResponses();
            // The minimum for the low control is level × 0.7, so 1.3 × 0.7 = 0.91. The final 10 is
            // the number of decimal places xUnit compares.
            Assert.Equal(1.3 * 0.7, Admin.GetCalibratorResponseConstraintMin("AutoControlLow", "Glucose", "Normal"), 10);
            Assert.Equal(15.6 * 1.2, Admin.GetCalibratorResponseConstraintMax("AutoControlHigh", "Glucose", "PreClinical"), 10);
            // For AutoControlLow and Urea the getters give 0 and 10000000000.
            Assert.Equal(0, Admin.GetCalibratorResponseConstraintMin("AutoControlLow", "Urea", "PreClinical"));
            Assert.Equal(10000000000, Admin.GetCalibratorResponseConstraintMax("AutoControlLow", "Urea", "PreClinical"));
            Assert.Equal(220.0, Admin.GetNominalControlLevel("AutoControlMedium", "Pyruvate"));
            // Calibrator1 has no nominal control level for Pyruvate, even though CalibratorAnalyte
            // holds a Pyruvate concentration for it below.
            Assert.Equal(0, Admin.GetNominalControlLevel("Calibrator1", "Pyruvate"));

            Admin.UpdateLowControlsConstraints();
            // Writes the low control's lactate PreClinical maximum into the table: 0.8 × 1.3 =
            // 1.04. The cast is needed because Constraint returns object and the precision
            // overload takes doubles.
            Assert.Equal(0.8 * 1.3, (double)Constraint("AutoControlLow", "LactateReagent", "PreClinical", "ResponseLimitMax"), 10);
            // The third argument lands in ResponseLimitMin and the fourth in ResponseLimitMax, on
            // Calibrator1's row.
            Admin.UpdateCalibratorConstraint("GlycerolReagent", "Normal", 0.001, 0.02);
            Assert.Equal(0.02, Constraint("Calibrator1", "GlycerolReagent", "Normal", "ResponseLimitMax"));
            Assert.Equal(0.001, Constraint("Calibrator1", "GlycerolReagent", "Normal", "ResponseLimitMin"));
            Opened(() => Admin.SetLactateCalibratorResponseUpperLimit(1.5));
            Assert.Equal(1.5, Constraint("Calibrator1", "LactateReagent", "Normal", "ResponseLimitMax"));

            // Switching calibrator rewrites the rows named Calibrator1 in place: type 2 gives
            // Pyruvate 100 and glutamate maximum 0.08, and switching back restores 250 and 0.04.
            Assert.True(Admin.UseCalibrator(2));
            Assert.Equal(2u, Admin.GetCalibratorType());
            Assert.Equal(100.0, Concentration("Calibrator1", "Pyruvate"));
            Assert.Equal(0.08, Constraint("Calibrator1", "GlutamateReagent", "Normal", "ResponseLimitMax"));
            Assert.True(Admin.UseCalibrator(1));
            Assert.Equal(1u, Admin.GetCalibratorType());
            Assert.Equal(250.0, Concentration("Calibrator1", "Pyruvate"));
            Assert.Equal(0.04, Constraint("Calibrator1", "GlutamateReagent", "Normal", "ResponseLimitMax"));
        }

        [Fact]
        public void FailedLactateLimitGoesToTheServiceLog()
        {
            // With the connection fully closed, the setter's database call fails.
            Admin.TotalCloseConnection(false);
            // The failure does not throw here. It goes to ServiceLog.txt as a line starting with
            // today's date in yyyy-MM-dd form and containing " Error: ".
            Admin.SetLactateCalibratorResponseUpperLimit(1.5);
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), File.ReadAllText(Nand + "/ServiceLog.txt"));
            Assert.Contains(" Error: ", File.ReadAllText(Nand + "/ServiceLog.txt"));
            // The value the start wrote is left in place.
            Assert.Equal(1.28, Constraint("Calibrator1", "LactateReagent", "Normal", "ResponseLimitMax"));
        }

        [Fact]
        public void SettingsFileSetsTheControlConcentrations()
        {
            string file = Path.Combine(Path.GetTempPath(), "controls.ini");
            // Sections Low, Normal and Elevated feed AutoControlLow, Medium and High. The file
            // uses spaces around '=' and a blank line, which the parser must accept.
            File.WriteAllText(file, "[Low]\nGlucose=2.5\nLactate = 1.5\n\n[Normal]\nGlucose=6\nPyruvate=300.5\n[Elevated]\nUrea=20\n");
            // The file's decimal point is read the same in a culture that writes a comma.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                Admin.InitiateCalibratorResponses(file);
            }
            finally
            {
                // The culture is restored in finally so that later code on this thread formats
                // numbers as before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // 2.5 × 0.7 = 1.75, 1.5 × 1.3 = 1.95, 300.5 × 1.2 = 360.6 and 20 × 0.8 = 16: the
            // file's levels times the same factors as the built-in ones.
            Assert.Equal(2.5 * 0.7, Admin.GetCalibratorResponseConstraintMin("AutoControlLow", "Glucose", "Normal"), 10);
            Assert.Equal(1.5 * 1.3, Admin.GetCalibratorResponseConstraintMax("AutoControlLow", "Lactate", "PreClinical"), 10);
            Assert.Equal(300.5 * 1.2, Admin.GetCalibratorResponseConstraintMax("AutoControlMedium", "Pyruvate", "Normal"), 10);
            Assert.Equal(20 * 0.8, Admin.GetCalibratorResponseConstraintMin("AutoControlHigh", "Urea", "Normal"), 10);
            // A key the file lacks reads as 0.
            Assert.Equal(0, Admin.GetNominalControlLevel("AutoControlHigh", "Glucose"));

            // An empty path falls back to the built-in levels, so low glucose is 1.3 again.
            Admin.InitiateCalibratorResponses("");
            Assert.Equal(1.3, Admin.GetNominalControlLevel("AutoControlLow", "Glucose"));
            // A file that does not exist also falls back, giving high glucose 15.6.
            Admin.InitiateCalibratorResponses(file + ".missing");
            Assert.Equal(15.6, Admin.GetNominalControlLevel("AutoControlHigh", "Glucose"));
            File.Delete(file);
        }

        [Fact]
        public void ReagentDefinitions()
        {
            Admin.AddUnit("nM", true, 1e9);
            Admin.AddLinearityInterval("Wide");
            Admin.AddReagentType("TestReagent", "Glucose", 100, 10, 20, true, TimeSpan.FromHours(6), TimeSpan.FromHours(12), true, false, "Wide");
            Admin.AddReagentTypeLinearityData("Wide", "TestReagent", TimeSpan.FromDays(5), 20, 0.2, 5, 150, -25, 9, 12, 0.1, -0.2, 10, 10);
            Admin.AddReagentCompositeType("TestReagentComposite", "TestReagent", 4700, 205000);
            Admin.AddReagentCompositeTypeLinData("Wide", "TestReagentComposite", 140);
            Admin.AddReagentComposite("TestReagentComposite", 1, 5, new DateTime(2027, 1, 1), 900);
            Admin.AddServiceCompositeType("Water", 0, 3, "H2O", "", "TestReagent", 500);
            // The row just added, read as the table's last, has a null TypeExtra1.
            Assert.Equal(DBNull.Value, Table("ServiceCompositeType").Last()["TypeExtra1"]);

            Admin.UpdateLinearityLimit("TestReagent", "Wide", 25);
            Admin.UpdateDetectionLimit("TestReagent", "Wide", 0.3);
            Assert.Equal(0.3, Admin.GetDetectionLimit("TestReagent", "Wide"));
            // TestReagent has no Narrow row, so the getter gives 0 instead of failing.
            Assert.Equal(0, Admin.GetDetectionLimit("TestReagent", "Narrow"));
            // Each call closes what it opened, so the open count stays in step.
            Admin.OpenConnection();
            // The 1 matches the single OpenConnection just made.
            Assert.Equal(1, Admin.TotalCloseConnection(false));
            Opened(() =>
            {
                Admin.UpdateReagentCapacity("TestReagent", 50);
                Admin.SetGlucoseDelay(99);
                Assert.Equal(99u, Admin.GetGlucoseDelay());
                Admin.UpdateReagentType("TestReagent", true);
                // This overload takes only the reagent name; its effect is not checked here.
                Admin.UpdateInitialBlankMin("TestReagent");
                Admin.UpdateInitialBlankMax("TestReagent", 30);
                Admin.UpdateBlankSlopeMax("TestReagent", 0.5);
                Admin.UpdateBlankSlopeMin("TestReagent", -0.5);
                Admin.UpdateCalibrationInterval("TestReagent", TimeSpan.FromHours(1), TimeSpan.FromHours(2));
                // Without an interval, the volumes reach TestReagent's Wide row, the only
                // linearity row it has.
                Admin.UpdateReagentVolumes("TestReagent", 6, 150);
                Admin.SetReagentLife("TestReagent", 7);
                Admin.SetPyruvatePreclinicalLinearityLimit(12);
                Assert.Equal(new[] { 6, 150 }, Admin.GetSampleReagentVolumes("TestReagent", "Wide"));
                Admin.UpdateInitialAbsorbanceBlankMin("TestReagent", -20);
                // With an interval, only PreClinical changes; Normal keeps the 5 and 145 the start
                // wrote.
                Admin.UpdateReagentVolumes("GlucoseReagent", "PreClinical", 7, 125);
                Assert.Equal(new[] { 7, 125 }, Admin.GetSampleReagentVolumes("GlucoseReagent", "PreClinical"));
                Assert.Equal(new[] { 5, 145 }, Admin.GetSampleReagentVolumes("GlucoseReagent", "Normal"));
                // No Normal row exists for TestReagent, so the result is 0, 0.
                Assert.Equal(new[] { 0, 0 }, Admin.GetSampleReagentVolumes("TestReagent", "Normal"));
                // The text shows stored volumes divided by ten: 5 → 0.5 µL, 145 → 14.5 µL, 7 → 0.7
                // µL, 125 → 12.5 µL. The PreClinical interval is headed "Low linearity interval".
                Assert.Equal("Normal linearity interval:\nGlucose, Sample Volume 0.5 µL, Reagent Volume 14.5 µL \n\nLow linearity interval:\nGlucose, Sample Volume 0.7 µL, Reagent Volume 12.5 µL \n\n",
                    Admin.GetSampleReagentVolumes("GLU").ToString());
                // Without a code, every pair is listed: nine "Sample Volume" lines on this
                // database.
                Assert.Equal(9, Admin.GetSampleReagentVolumes().ToString().Split('\n').Count(line => line.Contains("Sample Volume")));
                // An unknown code gives empty text.
                Assert.Equal("", Admin.GetSampleReagentVolumes("XXX").ToString());
                // Detection limits are shown with two decimals and a µmol/L unit.
                Assert.Equal("Normal linearity interval:\nGlutamate, Detection level 1.00 µmol/L\n\n", Admin.GetDetectionLimits("GLT").ToString());
                Assert.Equal(9, Admin.GetDetectionLimits().ToString().Split('\n').Count(line => line.Contains("Detection level")));
            });
            // Read after Opened has closed the connection again.
            Assert.Equal(12u, Admin.GetPyruvatePreclinicalLinearityLimit());

            var type = Where("ReagentType", "ReagentTypeName", "TestReagent").Single();
            // UseExtremeMax comes from UpdateReagentType, and the interval from
            // UpdateCalibrationInterval's second span, stored as ticks.
            Assert.Equal(true, type["UseExtremeMax"]);
            Assert.Equal(TimeSpan.FromHours(2).Ticks, type["MaxAllowedCalibrationInterval"]);
            var data = Where("ReagentTypeLinearityData", "ReagentTypeName", "TestReagent").Single();
            // SetReagentLife's 7 is stored as seven days in ticks.
            // UpdateInitialAbsorbanceBlankMin's -20 is the value left in
            // InitialAbsorbanceBlankMin.
            Assert.Equal(new object[] { 25.0, 0.3, 30.0, -20.0, 0.5, -0.5, TimeSpan.FromDays(7).Ticks },
                new[] { "LinearityLimit", "DetectionLimit", "InitialAbsorbanceBlankMax", "InitialAbsorbanceBlankMin", "BlankSlopeMax", "BlankSlopeMin", "Life" }.Select(c => data[c]));
            // The composite type's Capacity reads 500 after UpdateReagentCapacity was given 50 for
            // its reagent type.
            Assert.Equal(500, Where("ReagentCompositeType", "ReagentCompositeTypeName", "TestReagentComposite").Single()["Capacity"]);
            Assert.Equal(900, Admin.GetReagentCompositeRemainingVolume(1, 5, new DateTime(2027, 1, 1), "TestReagentComposite"));
        }

        [Fact]
        public void RacksHoldersBottlesAndSolutions()
        {
            DateTime expire = new DateTime(2027, 3, 1);
            Admin.AddRackType("Reagent Set T", false, false, 7);
            Admin.AddRackTypeReagentCompositeTypeLnk(7, "GlucoseReagentComposite", 1, 2, 15);
            Admin.AddRackTypeCalibratorTypeLnk(7, "Calibrator1", 3, 4, 0);
            // The fourth argument is stored as PierceXYZPosition.
            Assert.Equal(2, Where("RackTypeReagentCompositeTypeLnk", "RackType", 7).Single()["PierceXYZPosition"]);
            Assert.Equal("Calibrator1", Where("RackTypeCalibratorTypeLnk", "RackType", 7).Single()["CalibratorType"]);

            Admin.AddRack(7, 11, expire, Serial, T0, false, false);
            // Rack 11 exists and gets the new machine, start and flags. Rack 12 was never added,
            // yet SaveRackStatus leaves a row GetRack finds.
            Admin.SaveRackStatus(7, 11, expire, "SN-2", T0.AddHours(1), true, false);
            Admin.SaveRackStatus(7, 12, expire, Serial, T0.AddHours(2), false, true);
            // GetRack returns a reader, so it goes through Rows for an open connection.
            var rack = Rows(() => Admin.GetRack(7, 11, expire)).Single();
            Assert.Equal(new object[] { "SN-2", T0.AddHours(1), true, false }, new[] { "Machine", "StartUsage", "HasBeenMixed", "HasBeenPierced" }.Select(c => rack[c]));
            Assert.Equal(true, Rows(() => Admin.GetRack(7, 12, expire)).Single()["HasBeenPierced"]);

            Admin.AddRackHolder(9, Serial, 1, true, 500, 1, 2, 3);
            // Without an expiry, RackExpireDate stays null; with one, all three rack columns are
            // set.
            Admin.UpdateRackHolder(9, 7, 11);
            Assert.Equal(DBNull.Value, Where("RackHolder", "Code", 9).Single()["RackExpireDate"]);
            Admin.UpdateRackHolder(9, 7, 12, expire);
            Assert.Equal(new object[] { 7, 12, expire }, new[] { "RackTypeCode", "RackIndividualCode", "RackExpireDate" }.Select(c => Where("RackHolder", "Code", 9).Single()[c]));
            // Passing only the holder code clears all three rack columns.
            Admin.UpdateRackHolder(9);
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value }, new[] { "RackTypeCode", "RackIndividualCode", "RackExpireDate" }.Select(c => Where("RackHolder", "Code", 9).Single()[c]));

            Admin.AddBottlePosition(9, 7, 100, false, 1, 2, 5);
            Admin.UpdateBottlePosition_ReagentComposite(9, T0, "GlucoseReagentComposite", 80);
            var bottle = Where("BottlePosition", "PositionNo", 9).Single();
            // Setting a reagent composite leaves CalibratorType null and the bottle unpierced.
            Assert.Equal(new object[] { T0, "GlucoseReagentComposite", DBNull.Value, 80, false }, new[] { "StartUsage", "CompositeType", "CalibratorType", "RemainingVolume", "HasBeenPierced" }.Select(c => bottle[c]));
            Admin.UpdateBottlePosition_Pierce(9, true);
            Admin.UpdateBottlePosition_RemainingVolume(9, 70);
            bottle = Where("BottlePosition", "PositionNo", 9).Single();
            Assert.Equal(new object[] { true, 70 }, new[] { "HasBeenPierced", "RemainingVolume" }.Select(c => bottle[c]));
            // Switching to a calibrator clears CompositeType and resets HasBeenPierced to false.
            Admin.UpdateBottlePosition_Calibrator(9, T0.AddDays(1), "Calibrator1", 60);
            bottle = Where("BottlePosition", "PositionNo", 9).Single();
            Assert.Equal(new object[] { DBNull.Value, "Calibrator1", 60, false }, new[] { "CompositeType", "CalibratorType", "RemainingVolume", "HasBeenPierced" }.Select(c => bottle[c]));
            // Clearing nulls StartUsage and both types and sets RemainingVolume to 0.
            Admin.UpdateBottlePosition_Clear(9);
            bottle = Where("BottlePosition", "PositionNo", 9).Single();
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value, 0 }, new[] { "StartUsage", "CompositeType", "CalibratorType", "RemainingVolume" }.Select(c => bottle[c]));

            Admin.AddReagentComposite("GlucoseReagentComposite", 7, 11, expire, 950);
            Admin.UpdateReagentCompositeRemainingVolume(7, 11, expire, "GlucoseReagentComposite", 940);
            Assert.Equal(940, Admin.GetReagentCompositeRemainingVolume(7, 11, expire, "GlucoseReagentComposite"));
            // The lookup is keyed by rack type, code, expiry and composite type; a day later
            // expiry finds nothing and gives null.
            Assert.Null(Admin.GetReagentCompositeRemainingVolume(7, 11, expire.AddDays(1), "GlucoseReagentComposite"));

            Admin.AddSynthesizedSolution(7, 11, expire, "Calibrator1", 500);
            Admin.AddSynthesizedSolution(7, 11, expire, "AutoControlLow", 400);
            Admin.UpdateSynthesizedSolutionRemainingVolume(7, 11, expire, "Calibrator1", 450);
            // UpdateCalibratorRemainingVolume changes the same SynthesizedSolution row that its
            // getter reads.
            Admin.UpdateCalibratorRemainingVolume(7, 11, expire, "AutoControlLow", 350);
            Assert.Equal(450, Admin.GetSynthesizedSolutionRemainingVolume(7, 11, expire, "Calibrator1"));
            Assert.Equal(350, Admin.GetSynthesizedSolutionRemainingVolume(7, 11, expire, "AutoControlLow"));
            Assert.Null(Admin.GetSynthesizedSolutionRemainingVolume(7, 12, expire, "Calibrator1"));

            Admin.SetVialType(2, true);
            Admin.SetVialType(4, false);
            // Four vial locations: only the second is a control, and the third keeps its starting
            // false.
            Assert.Equal(new object[] { false, true, false, false }, Table("VialLocation").Select(r => r["IsControl"]));
        }

        [Fact]
        public void MachineSettingsAndPositions()
        {
            // A fresh database carries the placeholder serial.
            Assert.Equal(Serial, Admin.GetMachineSerialNo());
            Admin.SetMachineSerialNo("SN-1");
            Assert.Equal("SN-1", Admin.GetMachineSerialNo());
            // The value is stored in the named column with the given type and read back as text:
            // int 10 gives "10".
            Admin.UpdateMachine("SN-1", "UsageFilter", SqlDbType.Int, 10);
            Admin.UpdateMachine("SN-1", "RMSaveRoot", SqlDbType.NVarChar, @"\SDMEM\BACKUP");
            Assert.Equal("10", Admin.GetMachineParameter("SN-1", "UsageFilter"));
            Assert.Equal(@"\SDMEM\BACKUP", Admin.GetMachineParameter("SN-1", "RMSaveRoot"));
            // A parameter never set gives null; a machine that does not exist gives an empty
            // string.
            Assert.Null(Admin.GetMachineParameter("SN-1", "ShutdownTimestamp"));
            Assert.Equal("", Admin.GetMachineParameter("SN-9", "UsageFilter"));

            Admin.OpenConnection();
            try
            {
                // Each setter returns the value it stored.
                Assert.Equal(600u, Admin.SetSyringeSpeed(600));
                Assert.Equal(300u, Admin.SetSyringeSpeedLow(300));
                Assert.Equal(9000u, Admin.SetSyringeRamp(9000));
                Assert.Equal(4500u, Admin.SetSyringeRampLow(4500));
                Assert.Equal(90u, Admin.SetWastePumpSpeed(90));
                Assert.Equal(500u, Admin.GetSyringeSize());
                Assert.Equal(250u, Admin.SetSyringeSize(250));
                // 250 and 100 return themselves, but 200 returns 0; the size read back at the end
                // is 100.
                Assert.Equal(0u, Admin.SetSyringeSize(200));
                Assert.Equal(100u, Admin.SetSyringeSize(100));
                Admin.UpdateSpecifiedZPosition("Above washbin", 15000);
                Admin.UpdateWashBinZPosition(107000);
                Admin.UpdateReagentZPosition(3, 104000);
            }
            finally
            {
                Admin.CloseConnection();
            }
            Assert.Equal(new uint[] { 600, 300, 9000, 4500, 90, 100 }, new[] { Admin.GetSyringeSpeed(), Admin.GetSyringeSpeedLow(), Admin.GetSyringeRamp(), Admin.GetSyringeRampLow(), Admin.GetWastePumpSpeed(), Admin.GetSyringeSize() });
            // Reagent 2 is expected at 105380 without being set here, so UpdateReagentZPosition
            // changed only position 3.
            Assert.Equal(new object[] { 15000, 107000, 104000, 105380 }, new[] { "Above washbin", "Washbin", "Reagent 3", "Reagent 2" }.Select(name => Where("XYZPosition", "Name", name).Single()["StepsAfterSensor"]));
            // The name resolves to the row's ID.
            Assert.Equal(Where("XYZPosition", "Name", "Washbin").Single()["ID"], Admin.GetXYZPositionFromName("Washbin"));

            Admin.AddCatheterLocation("IV");
            // The start provides I, II and III; the added location comes last.
            Assert.Equal(new object[] { "I", "II", "III", "IV" }, Table("CatheterLocation").Select(r => r["Name"]));

            // With the machine row gone, the serial reads null. Setting a serial then gives a new
            // row whose DBRevision reads "1".
            Admin.DeleteMachineRecords();
            Assert.Null(Admin.GetMachineSerialNo());
            Admin.SetMachineSerialNo("SN-3");
            Assert.Equal("1", Admin.GetMachineParameter("SN-3", "DBRevision"));
        }

        [Fact]
        public void ProductionTests()
        {
            Admin.AddMajorTest("Leak", "The leak test");
            Admin.AddMinorTest("Leak", "Leak 1", "First leak step");
            int test = Admin.AddProductionTest(Serial, T0);
            // Production test IDs are expected to run consecutively.
            Assert.Equal(1, Admin.AddProductionTest("SN-2", T0) - test);
            // The sample values keep their array index as Number, and NaN is skipped: index 0 →
            // 1.0, index 2 → 3.0, with nothing stored for index 1.
            Admin.AddProductionTestCaseAndValues(test, "Leak 1", 1, 1, 0.5, true, new[] { 1.0, double.NaN, 3.0 });
            // The extra two arguments become WaterValue and Offset on this case, the one with
            // Number 2.
            Admin.AddProductionTestCaseAndValues(test, "Leak 1", 1, 2, 0.6, true, new[] { 4.0 }, 30000, 12);
            Admin.AddProductionTestCaseAndValues(test, "Water", 2, 0, 0.7, false, new double[0]);

            // Sets Success false and FailReason on both "Leak 1" cases, while the first case's
            // Comment stays null.
            Admin.UpdateProductionTestCase(test, "Leak 1", 1, false, "Too slow", "");
            // With the number given, only case 2 gets PostAnalysisOK true and its comment.
            Admin.UpdateProductionTestCasePostAnalysis(test, "Leak 1", 1, 2, true, "", "Checked");
            Admin.UpdateProductionTestCasePostAnalysis(test, "Water", 2, false, "Dark", null);

            var samples = Rows(() => Admin.GetProductionTests(Serial));
            Assert.Equal(new object[] { 0, 2, 0 }, samples.Select(r => r["Number"]));
            Assert.Equal(new object[] { 1.0, 3.0, 4.0 }, samples.Select(r => r["SampleValue"]));
            // SN-2's test has no values, so there are no rows.
            Assert.Empty(Rows(() => Admin.GetProductionTests("SN-2")));

            var cases = Rows(() => Admin.GetProductionTestCases(test));
            // Name is the major test: "Leak" as added, and "StrayLight" for "Water", which comes
            // from the start data.
            Assert.Equal(new object[] { "Leak", "Leak", "StrayLight" }, cases.Select(r => r["Name"]));
            // The second column shares its name with another, so it is read by position as "#1".
            Assert.Equal(new object[] { "Leak 1", "Leak 1", "Water" }, cases.Select(r => r["#1"]));
            Assert.Equal(new object[] { false, false, false }, cases.Select(r => r["Success"]));
            Assert.Equal(new object[] { DBNull.Value, true, false }, cases.Select(r => r["PostAnalysisOK"]));
            Assert.Equal(new object[] { "Too slow", "Too slow", "Dark" }, cases.Select(r => r["FailReason"]));
            Assert.Equal(new object[] { DBNull.Value, "Checked", DBNull.Value }, cases.Select(r => r["Comment"]));
            var withWater = Where("ProductionTestCase", "Number", 2).Single();
            Assert.Equal(new object[] { 30000, 12 }, new[] { "WaterValue", "Offset" }.Select(c => withWater[c]));
        }
    }
}
