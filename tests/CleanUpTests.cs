/*
 * Exercises the library's clean-up calls. Each test adds rows dated at T0 and two days later
 * through the library's add calls, then runs the delete calls against a limit one day after T0. It
 * checks both the count each call returns and what the tables hold afterwards. Within a test, each
 * delete works on what the earlier ones left, so the asserts must run in the order written.
 */
using System;
using System.Linq;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// Clean-up of old data, with data either side of the time limit.
    /// </summary>
    public class CleanUpTests : Device
    {
        /// <summary>
        /// Limit falls between T0 and Later. Rows dated at T0, or minutes or hours after it, come
        /// before Limit; rows dated Later come after it.
        /// </summary>
        private static readonly DateTime Limit = T0.AddDays(1);
        private static readonly DateTime Later = T0.AddDays(2);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets the folders the base
        /// constructor wiped and a database this Start creates afresh.
        /// </summary>
        public CleanUpTests()
        {
            Start();
        }

        /// <summary>
        /// Returns the admission's integer ID; a null end leaves the end date unset, as for an
        /// admission still running.
        /// </summary>
        private static int Admit(string patient, DateTime admitted, DateTime? ended)
        {
            // The end date is set through the GUID from AddAdmission rather than the integer ID
            // that is returned.
            Guid uniqueID;
            int admission = Admin.AddAdmission(Serial, patient, admitted, out uniqueID, Serial);
            if (ended.HasValue)
            {
                Admin.UpdateAdmissionEndDate(uniqueID, ended.Value);
            }
            return admission;
        }

        /// <summary>
        /// Adds one measurement with a three-point curve. The last argument is true exactly when
        /// calibration is negative; the tests pass -1 with real recordings, or a real calibration
        /// ID with recording 0.
        /// </summary>
        private static void Measure(int recording, DateTime injected, int calibration)
        {
            Admin.AddMDMeasurementAndSamples(recording, calibration, injected, injected, 1, null, 1, 0, 0, 0, 0, 0, 0, 0, Points(3), Times(3), calibration < 0);
        }

        [Fact]
        public void PatientsAdmissionsAndEvents()
        {
            foreach (string patient in new[] { "P1", "P2", "P3", "P4" })
            {
                Admin.AddPatient(patient, "A", "B");
            }
            // finished is ended and has nothing attached. running has no end and one old event.
            // withEvent is ended and has one event on each side of Limit. withRecording starts at
            // Later and has a recording but no measurements.
            int finished = Admit("P1", T0, T0.AddHours(1));
            int running = Admit("P1", T0, null);
            int withEvent = Admit("P2", T0, T0.AddHours(1));
            int withRecording = Admit("P3", Later, Later.AddHours(1));
            Admin.AddEvent(withEvent, T0.AddMinutes(10), "Old event");
            Admin.AddEvent(withEvent, Later, "New event");
            Admin.AddEvent(running, T0.AddMinutes(10), "Event of a running admission");
            Admin.AddRecording(withRecording, "Glucose", "I", Later);

            // The recording without measurements goes first, then the finished admissions
            // with neither events nor recordings.
            Assert.Equal(2, Admin.DeleteUnusedAdmissions());
            Assert.Empty(Table("Recording"));
            Assert.Equal(new object[] { running, withEvent }, Table("Admission").Select(r => r["ID"]));
            // P3 lost its only admission and P4 never had one, so two patients go.
            Assert.Equal(2, Admin.DeleteUnusedPatients());
            // Only withEvent's old event goes. Its other event is after Limit, and the running
            // admission's event at the same old time stays.
            Assert.Equal(1, Admin.DeleteEventsWithEmptyAdmission(Limit, 10));
            Assert.Equal(new object[] { "New event", "Event of a running admission" }, Table("Events").Select(r => r["Text"]));
            // withEvent is removed; running, passed as the second argument, stays.
            Assert.Equal(1, Admin.DeleteOldAdmissions(Limit, running));
            Assert.Equal(new object[] { running }, Table("Admission").Select(r => r["ID"]));
            Assert.Equal(2, Admin.DeleteAllPatientData());
            Assert.Empty(Table("Patient"));
        }

        [Fact]
        public void MeasurementsAndTheirPoints()
        {
            // Neither admission has an end date. r0 gets an old and a new measurement and r1 gets
            // one old measurement, each with three points.
            int first = Admit("P1", T0, null);
            int second = Admit("P2", T0, null);
            int r0 = Admin.AddRecording(first, "Glucose", "I", T0);
            int r1 = Admin.AddRecording(second, "Glucose", "I", T0);
            Measure(r0, T0, -1);
            Measure(r1, T0, -1);
            Measure(r0, Later, -1);

            // With 1 as the second argument, only one old measurement loses its points: three
            // points. Its CurveData turns false while the other two stay true.
            Assert.Equal(3, Admin.DeleteOldMDMeasurementPoints(Limit, 1));
            Assert.Equal(new object[] { false, true, true }, Table("MDMeasurement").Select(r => r["CurveData"]));
            // Without a cap, the other old measurement's three points go; the three points at
            // Later remain.
            Assert.Equal(3, Admin.DeleteOldMDMeasurementPoints(Limit));
            Assert.Equal(3, Table("MDMeasurementPoint").Count);

            // One old measurement goes, the one on first's recording, and first's admission is
            // marked MDDataReduced. The next call takes the remaining old one.
            Assert.Equal(1, Admin.DeleteOldMDMeasurements(Limit, 1));
            Assert.Equal(new object[] { true, false }, Table("Admission").Select(r => r["MDDataReduced"]));
            Assert.Equal(1, Admin.DeleteOldMDMeasurements(Limit));
            Assert.Equal(new object[] { Later }, Table("MDMeasurement").Select(r => r["InjectionTime"]));
        }

        [Fact]
        public void CalibrationsControlSamplesProductionTestsAndRacks()
        {
            int old = Admin.AddCalibration(1, 1, T0, "GlucoseReagent", "Normal", T0, 1);
            Admin.AddCalibration(1, 4, T0.AddHours(1), "GlucoseReagent", "Normal", Later, 1);
            Admin.AddCalibrationInjection(old, false, T0, 0, 0, Points(3), Times(3), true, 0, 0, 0, 0, 0);
            // old + 1 is taken as the second calibration's ID, so this relies on consecutive IDs.
            Admin.AddCalibrationInjection(old + 1, false, Later, 0, 0, Points(3), Times(3), true, 0, 0, 0, 0, 0);
            // Recording 0 with calibration old, so the measurement points at the calibration about
            // to be deleted.
            Measure(0, Later, old);
            Admin.AddControlSample(old, "Glucose", T0, 5, 0, 0, 1, 0, 0, 0, 0, 0, Points(3), Times(3));
            Admin.AddControlSample(old, "Glucose", T0, 5, 0, 0, 1, 0, 0, 0, 0, 0, null, null);
            Admin.AddControlSample(old, "Glucose", Later, 5, 0, 0, 1, 0, 0, 0, 0, 0, Points(3), Times(3));

            // Only the old injection's three points go; the injection at Later keeps its curve.
            Assert.Equal(3, Admin.DeleteOldCalibrationInjectionPoints(Limit));
            Assert.Equal(1, Admin.DeleteOldCalibrationInjections(Limit));
            Assert.Equal(1, Admin.DeleteOldCalibrations(Limit));
            // The measurement survives the calibration's deletion with its reference cleared, and
            // so do the control samples.
            Assert.Equal(DBNull.Value, Table("MDMeasurement").Single()["Calibration"]);
            Assert.All(Table("ControlSample"), r => Assert.Equal(DBNull.Value, r["Calibration"]));
            // Of the two old samples, only the first has points, three of them; the second was
            // added with null arrays.
            Assert.Equal(3, Admin.DeleteOldControlSamplePoints(Limit, 10));
            // Both samples at T0 go, the one without points included.
            Assert.Equal(2, Admin.DeleteOldControlSamples(Limit));
            Assert.Equal(new object[] { Later }, Table("ControlSample").Select(r => r["ControlSampleTime"]));

            Admin.AddProductionTest(Serial, T0);
            Admin.AddProductionTest(Serial, Later);
            Assert.Equal(1, Admin.DeleteOldProductionTests(Limit));

            Admin.AddRack(1, 1, T0, Serial, T0, false, false);
            Admin.AddRack(1, 2, T0, Serial, T0, false, false);
            Admin.AddRack(1, 3, Later, Serial, Later, false, false);
            Admin.AddRack(1, 4, T0.AddHours(1), Serial, Later, false, false);
            Admin.UpdateRackHolder(1, 1, 2, T0);
            // Rack 2 is in a holder, so only rack 1 goes by its start of use.
            Assert.Equal(1, Admin.DeleteOldRacksStartUsage(Limit));
            // Rack 4's expiry date is a remaining calibration's, so only rack 2 goes by expiry.
            Assert.Equal(1, Admin.DeleteOldRacksExpireDate(Limit));
            Assert.Equal(new object[] { 3, 4 }, Table("Rack").Select(r => r["IndividualCode"]));
        }

        [Fact]
        public void BatchesStopAtMaxDeleteCount()
        {
            int admission = Admit("P1", T0, T0.AddHours(1));
            for (int i = 0; i < 3; i++)
            {
                Admin.AddEvent(admission, T0.AddMinutes(i), "Event " + i);
                Admin.AddControlSample(0, "Glucose", T0, 5, 0, 0, 1, 0, 0, 0, 0, 0, Points(2), Times(2));
            }
            // The second argument caps each call: three old events go as 2, then 1, then 0.
            Assert.Equal(2, Admin.DeleteEventsWithEmptyAdmission(Limit, 2));
            Assert.Equal(1, Admin.DeleteEventsWithEmptyAdmission(Limit, 2));
            Assert.Equal(0, Admin.DeleteEventsWithEmptyAdmission(Limit, 2));
            // The cap counts samples and the return counts points: cap 1 removes one sample's two
            // points, and cap 5 removes the other two samples' four.
            Assert.Equal(2, Admin.DeleteOldControlSamplePoints(Limit, 1));
            Assert.Equal(4, Admin.DeleteOldControlSamplePoints(Limit, 5));
            // With no measurements at all, the call returns 0.
            Assert.Equal(0, Admin.DeleteOldMDMeasurements(Limit, 5));
        }
    }
}
