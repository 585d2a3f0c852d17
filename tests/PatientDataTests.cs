/*
 * Checks the patient-data side of the administration object: patients and admissions, events on an
 * admission, recordings with their measurements and curve points, calibrations with their
 * injections, and control samples. xUnit makes a new instance for each test, so each test runs
 * after its own Start() in the constructor. Each test then writes rows through Admin, reads them
 * back through Rows, Table and Where, and asserts the stored columns. The tests pin down how IDs
 * are handed out: in every table checked here they count up from 0 in the order rows were added,
 * across all parents. They also pin down curve storage: more than 50 points are reduced to 29 rows
 * one second apart, while shorter curves are stored as given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// Patients and admissions, events, recordings and measurements, calibrations,
    /// control samples.
    /// </summary>
    public class PatientDataTests : Device
    {
        /// <summary>
        /// xUnit builds a fresh instance for every test method, so this Start() call runs once
        /// before each test.
        /// </summary>
        public PatientDataTests()
        {
            Start();
        }

        [Fact]
        public void PatientsAndAdmissions()
        {
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.AddPatient("P2", "Bo", "Ek");
            // The caller supplies this Guid. The second admission below uses the out overload
            // instead, where the Guid is generated and handed back.
            Guid given = Guid.NewGuid();
            // AddAdmission returns the new admission's ID, counting from 0 across all patients.
            // Passing Serial as the last argument stores it as AdmissionMachine; the empty string
            // passed for P2's first admission leaves that column DBNull, as asserted below.
            Assert.Equal(0, Admin.AddAdmission(Serial, "P1", T0, given, Serial));
            Guid handed;
            Assert.Equal(1, Admin.AddAdmission(Serial, "P2", T0.AddHours(1), out handed, ""));
            Assert.Equal(2, Admin.AddAdmission(Serial, "P2", T0.AddHours(2), Guid.NewGuid(), null));

            // Only the admission with the handed Guid gets an end date here. The next call then
            // fills EndDate on every admission that still has none, so P1's admission and P2's
            // second one both end at T0.AddDays(2).
            Admin.UpdateAdmissionEndDate(handed, T0.AddDays(1));
            Admin.UpdateAdmissionEndDateForNulls(T0.AddDays(2));
            var p1 = Rows(() => Admin.GetAdmissions("P1")).Single();
            Assert.Equal(given, p1["UniqueID"]);
            Assert.Equal(T0, p1["AdmissionDate"]);
            Assert.Equal(Serial, p1["AdmissionMachine"]);
            // A new admission starts with MDDataReduced false.
            Assert.Equal(false, p1["MDDataReduced"]);
            Assert.Equal(T0.AddDays(2), p1["EndDate"]);
            var p2 = Rows(() => Admin.GetAdmissions("P2"));
            // P2's admissions come back in the order they were added: first the one closed by
            // Guid, then the one closed by the null-filling update.
            Assert.Equal(new object[] { T0.AddDays(1), T0.AddDays(2) }, p2.Select(r => r["EndDate"]));
            Assert.Equal(DBNull.Value, p2[0]["AdmissionMachine"]);

            // The three-argument overload changes only the names of an existing ID. The
            // four-argument overload also renames the ID from P1 to P3.
            Admin.UpdatePatient("P1", "Anna", "Lind");
            Admin.UpdatePatient("P1", "P3", "Ann", "Lind");
            // No P1 row remains after the rename. Sorting makes the check independent of the order
            // rows come back in.
            Assert.Equal(new[] { "P2", "P3" }, Table("Patient").Select(r => r["PatientID"]).OrderBy(id => id));
            Assert.Equal("Ann", Where("Patient", "PatientID", "P3").Single()["FirstName"]);
            // The admission follows the renamed patient.
            Assert.Empty(Rows(() => Admin.GetAdmissions("P1")));
            // Same Guid as before, so the original admission row was kept and only its patient
            // link moved.
            Assert.Equal(given, Rows(() => Admin.GetAdmissions("P3")).Single()["UniqueID"]);

            // P3 exists already, whatever the case: P2 is merged into it, with its admissions.
            Admin.UpdatePatient("P2", "p3", "Bo", "Lind");
            // The merged row keeps the ID spelled P3 but takes the first name given in the call.
            Assert.Equal("Bo", Where("Patient", "PatientID", "P3").Single()["FirstName"]);
            Assert.Empty(Where("Patient", "PatientID", "P2"));
            // The lowercase lookup finds all three admissions, two from P2 and one from P1, so
            // looking up admissions by PatientID ignores case as well.
            Assert.Equal(3, Rows(() => Admin.GetAdmissions("p3")).Count);
        }

        [Fact]
        public void Events()
        {
            // No patient row is added first; the events below are tied to the returned admission
            // ID alone.
            int admission = Admin.AddAdmission(Serial, "P1", T0, Guid.NewGuid(), Serial);
            Assert.Equal(0, Admin.AddEvent(admission, T0.AddMinutes(1), "Catheter in"));
            Assert.Equal(1, Admin.AddEvent(admission, T0.AddMinutes(2), "Flush"));
            // admission + 1 names an admission that was never added, yet the event is stored and
            // takes the next event ID, 2.
            Assert.Equal(2, Admin.AddEvent(admission + 1, T0.AddMinutes(2), "Flush"));

            // ModifyEvent finds the event by admission, time and text, and returns true when it
            // changed one. The second call returns false because the first already moved that
            // event to minute 3 and "Flushed", so the old time and text no longer match.
            Assert.True(Admin.ModifyEvent(admission, T0.AddMinutes(2), "Flush", T0.AddMinutes(3), "Flushed"));
            Assert.False(Admin.ModifyEvent(admission, T0.AddMinutes(2), "Flush", T0.AddMinutes(4), "Again"));
            // DeleteEvent matches the same way. Once the row is gone, the second delete finds
            // nothing and returns false.
            Assert.True(Admin.DeleteEvent(admission, T0.AddMinutes(1), "Catheter in"));
            Assert.False(Admin.DeleteEvent(admission, T0.AddMinutes(1), "Catheter in"));

            // Only event 1 is left for this admission, carrying the modified time and text.
            var events = Rows(() => Admin.GetEvents(admission)).Single();
            Assert.Equal(1, events["ID"]);
            Assert.Equal(T0.AddMinutes(3), events["EventTime"]);
            Assert.Equal("Flushed", events["Text"]);
            // The event under admission + 1 had the same time and text but was not modified,
            // because the admission is part of the match.
            Assert.Equal("Flush", Rows(() => Admin.GetEvents(admission + 1)).Single()["Text"]);
        }

        [Fact]
        public void RecordingsAndMeasurements()
        {
            Admin.AddPatient("P1", "Anna", "Berg");
            Admin.AddPatient("P2", "Bo", "Ek");
            int a1 = Admin.AddAdmission(Serial, "P1", T0, Guid.NewGuid(), Serial);
            int a2 = Admin.AddAdmission(Serial, "P2", T0, Guid.NewGuid(), Serial);
            // Recording IDs count from 0 across admissions. GetRecordings looks them up by
            // PatientID, so P1 sees 0 and 1 but not P2's recording 2.
            Assert.Equal(0, Admin.AddRecording(a1, "Glucose", "I", T0));
            Assert.Equal(1, Admin.AddRecording(a1, "Lactate", "II", T0));
            Assert.Equal(2, Admin.AddRecording(a2, "Glucose", "I", T0));
            Assert.Equal(new object[] { 0, 1 }, Rows(() => Admin.GetRecordings("P1")).Select(r => r["ID"]));

            // The batch overload takes one array per column, and entry i of each array makes
            // measurement i. The first array holds recording IDs, so measurement 0 goes to the
            // glucose recording 0 and measurement 1 to the lactate recording 1.
            Admin.AddMDMeasurement(new[] { 0, 1 }, new[] { T0.AddHours(1), T0.AddHours(2) }, new[] { T0.AddHours(1), T0.AddHours(2) },
                new uint[] { 1, 1 }, new[] { "V1", "V2" }, new[] { 5.5, 2.1 }, new[] { 0, 0 }, new uint[] { 30000, 30001 }, new uint[] { 12, 13 },
                new[] { 1.0, 1.0 }, new[] { 2.0, 2.0 }, new[] { 3.0, 3.0 }, new[] { 4.0, 4.0 });
            // Measurement 2 belongs to recording 2 and gets 60 curve points. That is more than 50,
            // so they are resampled, as checked at the end.
            Admin.AddMDMeasurementAndSamples(2, 0, T0.AddHours(3), T0.AddHours(3), 1, "V3", 6.1, 0, 30002, 14, 1, 2, 3, 4, Points(60), Times(60), true);
            // Measurement 3 is on recording 0 again, with a null vial ID, and keeps its three
            // points as given.
            Admin.AddMDMeasurementAndSamples(0, 0, T0.AddHours(4), T0.AddHours(4), 1, null, 5.9, 0, 30003, 15, 1, 2, 3, 4, Points(3), Times(3), false);
            // The measurement is picked by recording, time and attempt; the Hidden column below
            // shows measurement 0 was the one matched.
            Admin.SetMDMeasurementHidden(0, T0.AddHours(1), 1, true);
            // Samples without their times can't be stored: the caller is told, and nothing stays.
            Assert.ThrowsAny<Exception>(() => Admin.AddMDMeasurementAndSamples(0, 0, T0.AddHours(5), T0.AddHours(5), 1, null, 5.8, 0, 30004, 16, 1, 2, 3, 4, Points(3), null, false));
            // The count stays at four, so the failed call left no measurement row.
            Assert.Equal(4, Table("MDMeasurement").Count);

            // FetchMDSamples filters by the recording's analyte name. The expected order 3, 2, 0
            // matches both descending time (hours 4, 3 and 1) and descending ID.
            var glucose = Rows(() => Admin.FetchMDSamples("Glucose"));
            Assert.Equal(new object[] { 3, 2, 0 }, glucose.Select(r => r["ID"]));
            Assert.Equal(new object[] { 0, DBNull.Value, DBNull.Value }, glucose.Select(r => r["Calibration"]));
            Assert.Equal(new object[] { false, false, true }, glucose.Select(r => r["Hidden"]));
            Assert.Equal(new object[] { true, true, true }, glucose.Select(r => r["CurveData"]));
            // Index 2 is measurement 0 from the batch, so it carries the batch's first
            // concentration, 5.5.
            Assert.Equal(5.5, glucose[2]["Concentration"]);
            Assert.Equal("V3", glucose[1]["VialID"]);
            // Lactate has only measurement 1, from the batch's second entry.
            Assert.Single(Rows(() => Admin.FetchMDSamples("Lactate")));

            // More than 50 points are resampled to one row a second up to 28 s; fewer are kept.
            var resampled = Where("MDMeasurementPoint", "MDMeasurementID", 2);
            // The 60 points are stored as 29 rows at 0, 1000, … 28000 ms, and the value at second
            // s is s * 20. For example, the last row holds 560 at 28000 ms.
            Assert.Equal(Enumerable.Range(0, 29).Select(s => (object)(s * 1000)), resampled.Select(r => r["TimeInMs"]));
            Assert.Equal(Enumerable.Range(0, 29).Select(s => (object)(s * 20)), resampled.Select(r => r["SampleValue"]));
            var kept = Where("MDMeasurementPoint", "MDMeasurementID", 3);
            // Three points are under the limit and are stored as given, at 0, 500 and 1000 ms,
            // with values 0, 10 and 20.
            Assert.Equal(new object[] { 0, 500, 1000 }, kept.Select(r => r["TimeInMs"]));
            Assert.Equal(new object[] { 0, 10, 20 }, kept.Select(r => r["SampleValue"]));
        }

        [Fact]
        public void MeasurementOfTheSameTimeGetsTheNextAttempt()
        {
            // All three measurements are on recording 0 at the same time. The first two ask for
            // attempt 1; the third asks for 5.
            Admin.AddMDMeasurementAndSamples(0, 0, T0, T0, 1, null, 1, 0, 0, 0, 0, 0, 0, 0, null, null, true);
            Admin.AddMDMeasurementAndSamples(0, 0, T0, T0, 1, null, 2, 0, 0, 0, 0, 0, 0, 0, new uint[0], new uint[0], true);
            Admin.AddMDMeasurementAndSamples(0, 0, T0, T0, 5, null, 3, 0, 0, 0, 0, 0, 0, 0, null, null, true);
            var measurements = Table("MDMeasurement");
            // The second request for attempt 1 is stored as 2, the next attempt free for that
            // time. The request for 5 is kept as 5.
            Assert.Equal(new object[] { 1, 2, 5 }, measurements.Select(r => r["Attempt"]));
            // Null point arrays and empty point arrays both leave CurveData false.
            Assert.Equal(new object[] { false, false, false }, measurements.Select(r => r["CurveData"]));
        }

        [Fact]
        public void Calibrations()
        {
            DateTime expire = new DateTime(2027, 6, 30);
            // This overload identifies the calibration by two numbers, an expiry and the reagent
            // name. Calibration IDs again count from 0 across reagents.
            int first = Admin.AddCalibration(1, 77, expire, "GlucoseReagent", "Normal", T0, 1);
            // This shorter overload takes no such identifiers; it is found below by time instead.
            int second = Admin.AddCalibration("GlucoseReagent", "PreClinical", T0.AddHours(1), 2);
            int third = Admin.AddCalibration(1, 77, expire, "LactateReagent", "Normal", T0.AddHours(2), 1);
            Assert.Equal(new[] { 0, 1, 2 }, new[] { first, second, third });
            // Replaces calibration 1's order value of 2 with 5, as CalibrationOrder shows below.
            Admin.UpdateCalibration(second, 5);

            // The lookup by identifiers and reagent finds only the first calibration, not the
            // lactate one with the same numbers. Success stays DBNull because nothing set it.
            var calibration = Rows(() => Admin.GetCalibration(1, 77, expire, "GlucoseReagent")).Single();
            Assert.Equal(first, calibration["ID"]);
            Assert.Equal(DBNull.Value, calibration["Success"]);
            // A lookup at 30 minutes past T0 returns calibration 1, made an hour after T0, and not
            // calibration 0 made at T0. RackRackType is DBNull for it.
            var later = Rows(() => Admin.GetCalibration(T0.AddMinutes(30), "GlucoseReagent")).Single();
            Assert.Equal(5, later["CalibrationOrder"]);
            Assert.Equal(DBNull.Value, later["RackRackType"]);

            // Injection IDs count from 0. Injection 0 is the blank with 3 points, injection 1 has
            // 80 points that get resampled, and injection 2 has none.
            Admin.AddCalibrationInjection(first, true, T0.AddMinutes(1), 30000, 12, Points(3), Times(3), true, 1, 2, 3, 4, 0.5);
            Admin.AddCalibrationInjection(first, false, T0.AddMinutes(2), 30001, 13, Points(80), Times(80), false, 1, 2, 3, 4, 0.5);
            Admin.AddCalibrationInjection(first, false, T0.AddMinutes(3), 30002, 14, null, null, true, 1, 2, 3, 4, 0.5);
            // Injection 3 belongs to the lactate calibration, so GetCalibrationInjection(first)
            // does not list it.
            Admin.AddCalibrationInjection(third, false, T0.AddMinutes(4), 30003, 15, null, null, true, 1, 2, 3, 4, 0.5);
            // Points without their times fail visibly, and leave no injection behind.
            Assert.ThrowsAny<Exception>(() => Admin.AddCalibrationInjection(first, false, T0.AddMinutes(5), 30004, 16, Points(3), null, true, 1, 2, 3, 4, 0.5));

            var injections = Rows(() => Admin.GetCalibrationInjection(first));
            Assert.Equal(new object[] { 0, 1, 2 }, injections.Select(r => r["ID"]));
            Assert.Equal(new object[] { true, false, false }, injections.Select(r => r["Blank"]));
            // WaterValue comes from the fourth argument and Res2Sum from the last one.
            Assert.Equal(30001, injections[1]["WaterValue"]);
            Assert.Equal(0.5, injections[1]["Res2Sum"]);
            // The IDs listed are injection IDs. false gives the non-blank glucose injections 2 and
            // 1, newest first; true gives the blank injection 0; the lactate reagent gives only
            // injection 3.
            Assert.Equal(new object[] { 2, 1 }, Rows(() => Admin.FetchCalibrations(false, "GlucoseReagent")).Select(r => r["ID"]));
            Assert.Equal(new object[] { 0 }, Rows(() => Admin.FetchCalibrations(true, "GlucoseReagent")).Select(r => r["ID"]));
            Assert.Equal(new object[] { 3 }, Rows(() => Admin.FetchCalibrations(false, "LactateReagent")).Select(r => r["ID"]));

            // Injection 0's three points are kept. Injection 1's 80 points become 29 rows, the
            // last holding 560, which is 28 × 20.
            Assert.Equal(3, Where("CalibrationInjectionPoint", "CalibrationInjection", 0).Count);
            var resampled = Where("CalibrationInjectionPoint", "CalibrationInjection", 1);
            Assert.Equal(29, resampled.Count);
            Assert.Equal(560, resampled.Last()["SampleValue"]);
        }

        [Fact]
        public void ControlSamples()
        {
            // Control sample IDs count from 0. This overload leaves AutoControl false and the
            // auto-control columns DBNull.
            Admin.AddControlSample(0, "Glucose", T0, 5.1, 30000, 12, 1, 0, 1, 2, 3, 4, Points(3), Times(3));
            // The auto overload sets AutoControl true, stores the calibrator type and result, and
            // keeps the attempt value 2 passed as its seventh argument.
            Admin.AddAutoControlSample(0, "Lactate", T0.AddHours(1), 3.1, 30001, 13, 2, 1, 1, 2, 3, 4, Points(70), Times(70), "AutoControlMedium", 1);
            // Sample 2 has no points at all, and that is accepted.
            Admin.AddControlSample(1, "Urea", T0.AddHours(2), 6.1, 30002, 14, 1, 0, 1, 2, 3, 4, null, null);
            // Points without their times fail visibly, and leave no sample behind.
            Assert.ThrowsAny<Exception>(() => Admin.AddControlSample(1, "Urea", T0.AddHours(3), 6.2, 30003, 15, 1, 0, 1, 2, 3, 4, Points(3), null));

            var samples = Table("ControlSample");
            Assert.Equal(new object[] { 0, 1, 2 }, samples.Select(r => r["ID"]));
            Assert.Equal(new object[] { false, true, false }, samples.Select(r => r["AutoControl"]));
            Assert.Equal(new object[] { DBNull.Value, "AutoControlMedium", DBNull.Value }, samples.Select(r => r["CalibratorType"]));
            Assert.Equal(new object[] { DBNull.Value, 1, DBNull.Value }, samples.Select(r => r["AutoControlResult"]));
            Assert.Equal(2, samples[1]["Attempt"]);
            // Sample 0's three points are kept as given, half a second apart.
            Assert.Equal(new object[] { 0, 500, 1000 }, Where("ControlSamplePoint", "ControlSample", 0).Select(r => r["TimeInMs"]));
            var resampled = Where("ControlSamplePoint", "ControlSample", 1);
            // Sample 1's 70 points are resampled to 29 rows, ending at 560 like the other
            // resampled curves.
            Assert.Equal(29, resampled.Count);
            Assert.Equal(560, resampled.Last()["SampleValue"]);
        }
    }
}
