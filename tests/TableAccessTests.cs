/*
 * Covers the generic table helpers and the sending of the whole database as XML. GetTable,
 * UpdateTable, GetSingle and DeleteFromTable are driven on the Patient table with single and
 * multiple column conditions. Transmit gathers every document and progress report from
 * TransmitDatabase into two lists, and can ask for a stop from inside the progress callback. The
 * tests then decode each UTF-16 document after its byte order mark and check its fields, its rows,
 * how large tables are split, and what happens on a stop or a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MILEDEX.Database;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// Generic table access and sending the database as XML.
    /// </summary>
    public class TableAccessTests : Device
    {
        /// <summary>
        /// Filled by the progress callback with one "percent table" entry per report, in call
        /// order.
        /// </summary>
        private readonly List<string> progress = new List<string>();
        /// <summary>
        /// One entry per document handed to the callback: the XML bytes, the table name, and an
        /// error text that is empty when the table went through.
        /// </summary>
        private readonly List<Tuple<byte[], string, string>> documents = new List<Tuple<byte[], string, string>>();

        public TableAccessTests()
        {
            Start();
        }

        private void Transmit(string stopBefore = null)
        {
            // The lists are checked right after this call returns, so both callbacks have run by
            // then.
            Admin.TransmitDatabase("SN-7", (xml, table, error) => documents.Add(Tuple.Create(xml, table, error)), (percent, table) =>
            {
                progress.Add(percent + " " + table);
                // The stop is asked for during the named table's progress report. That table's
                // document still arrives, and the next table comes back as Canceled.
                if (table == stopBefore)
                {
                    Admin.StopTransmitDatabase();
                }
            });
        }

        private static XmlDocument Parse(byte[] xml)
        {
            // UTF-16 little-endian byte order mark; the decode below skips it by starting at byte
            // 2.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, xml.Take(2));
            XmlDocument document = new XmlDocument();
            document.LoadXml(Encoding.Unicode.GetString(xml, 2, xml.Length - 2));
            return document;
        }

        [Fact]
        public void GenericTableAccess()
        {
            foreach (string id in new[] { "P1", "P2", "P3" })
            {
                Admin.AddPatient(id, "First" + id, "Last" + id);
            }
            Assert.Equal("LastP2", Where("Patient", "PatientID", "P2").Single()["LastName"]);
            // The four-argument overload matches one column for equality.
            Assert.Equal("P1", Rows(() => Admin.GetTable("Patient", "FirstName", SqlDbType.NVarChar, "FirstP1")).Single()["PatientID"]);
            // This overload takes an operator and a sort column: IDs greater than P1, sorted by
            // PatientID in descending order when the flag is false.
            Assert.Equal(new object[] { "P3", "P2" }, Rows(() => Admin.GetTable("Patient", "PatientID", SqlDbType.NVarChar, 50, "P1", ">", "PatientID", false)).Select(r => r["PatientID"]));
            // With true the order is ascending, here by LastName.
            Assert.Equal(new object[] { "P1", "P2" }, Rows(() => Admin.GetTable("Patient", "PatientID", SqlDbType.NVarChar, 50, "P3", "<", "LastName", true)).Select(r => r["PatientID"]));
            // The array overload joins its conditions with AND. PatientID <> P1 and LastName <>
            // LastP3 leaves only P2, where OR would have kept every row.
            Assert.Equal(new object[] { "P2" }, Rows(() => Admin.GetTable("Patient", new[] { "PatientID", "LastName" }, new[] { SqlDbType.NVarChar, SqlDbType.NVarChar },
                new[] { 50, 50 }, new object[] { "P1", "LastP3" }, new[] { "<>", "<>" }, "", true)).Select(r => r["PatientID"]));

            // Sets P1's LastName. The two types and sizes belong to the value column and the key
            // column, in that order.
            Admin.UpdateTable("Patient", "LastName", "PatientID", SqlDbType.NVarChar, SqlDbType.NVarChar, 50, 50, "Lind", "P1");
            // A SetColumn list updates several columns of one row. The DateTime column is given no
            // size.
            Admin.UpdateTable("Patient", new[] { new SetColumn { Name = "FirstName", DbType = SqlDbType.NVarChar, Size = 50, Value = "Bo" },
                new SetColumn { Name = "DateOfBirth", DbType = SqlDbType.DateTime, Value = T0 } }, "PatientID", SqlDbType.NVarChar, 50, "P2");
            // This overload names no key column; GetSingle without a condition then reads true.
            Admin.UpdateTable("Patient", "Sex", SqlDbType.Bit, 0, true);
            Assert.Equal("Lind", Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P1"));
            Assert.Equal(new object[] { "Bo", T0 }, new[] { "FirstName", "DateOfBirth" }.Select(c => Where("Patient", "PatientID", "P2").Single()[c]));
            Assert.Equal(true, Admin.GetSingle("Patient", "Sex"));
            // GetSingle returns null both when no row matches and when the table doesn't exist.
            Assert.Null(Admin.GetSingle("Patient", "LastName", "PatientID", SqlDbType.NVarChar, 50, "P9"));
            Assert.Null(Admin.GetSingle("Nothing", "LastName"));

            Admin.DeleteFromTable("Patient", "PatientID", SqlDbType.NVarChar, 50, "P1");
            // The array overload deletes only rows that match every pair. P3's first name is
            // FirstP3, not Bo, so it stays, and so does P2.
            Admin.DeleteFromTable("Patient", new object[] { "PatientID", "FirstName" }, new[] { SqlDbType.NVarChar, SqlDbType.NVarChar }, new[] { 50, 50 }, new object[] { "P3", "Bo" });
            Assert.Equal(new object[] { "P2", "P3" }, Table("Patient").Select(r => r["PatientID"]));
        }

        [Fact]
        public void TablesInUpdateOrderFollowTheParts()
        {
            // For every part, the reference tables come first and the tables in always come last;
            // each part adds its own tables in between.
            string[] references = { "XYZPosition", "Machine", "LinearityInterval" };
            string[] always = { "ReagentCompositeTypeLinData", "ReagentTypeLinearityData", "ServiceCompositeType", "Calibration", "CalibrationInjection",
                "CalibrationInjectionPoint", "CalibratorResponseConstraint", "ControlSample", "ControlSamplePoint", "MDMeasurement", "MDMeasurementPoint",
                "RackTypeReagentCompositeTypeLnk", "VialLocation", "SynthesizedSolution", "BottlePosition", "RackTypeCalibratorTypeLnk" };
            Func<IscusDBAdmin.DataBasePart, IEnumerable<string>> tables = part => Admin.GetTablesInUpdateOrder((uint)part).Cast<string>();
            Assert.Equal(references.Concat(new[] { "Patient", "Admission", "Events", "Recording" }).Concat(always), tables(IscusDBAdmin.DataBasePart.PatientData));
            Assert.Equal(references.Concat(new[] { "Rack" }).Concat(always), tables(IscusDBAdmin.DataBasePart.Calibrations));
            Assert.Equal(references.Concat(new[] { "Unit", "CatheterLocation" }).Concat(always), tables(IscusDBAdmin.DataBasePart.General));
            // Service adds no tables of its own.
            Assert.Equal(references.Concat(always), tables(IscusDBAdmin.DataBasePart.Service));

            // All of them: every table that CreateTables made, as its SQL log lists them.
            string[] created = Regex.Matches(File.ReadAllText(Nand + "/SqlCreateLog.sql"), @"CREATE TABLE (\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            List<string> all = tables(IscusDBAdmin.DataBasePart.All).ToList();
            // Sorting both lists compares only the set of names. The next assertion checks the
            // order that matters: RackType before Rack, and Rack before RackHolder.
            Assert.Equal(created.OrderBy(t => t), all.OrderBy(t => t));
            Assert.True(all.IndexOf("RackType") < all.IndexOf("Rack") && all.IndexOf("Rack") < all.IndexOf("RackHolder"));
        }

        [Fact]
        public void TransmitSendsEveryTableAsXml()
        {
            Admin.AddPatient("P1", "Anna", "Berg");
            Guid uniqueID;
            Admin.AddAdmission(Serial, "P1", T0, out uniqueID, Serial);
            Transmit();

            ArrayList tables = Admin.GetTablesInUpdateOrder((uint)IscusDBAdmin.DataBasePart.All);
            // There is one progress report per table, and its percent is the table's index times
            // 100 divided by the count, using integer division. With 39 tables, for example, the
            // third table reports 200 / 39 = 5.
            Assert.Equal(tables.Cast<string>().Select((t, i) => (i * 100 / tables.Count) + " " + t), progress);
            // Documents arrive in update order, one per table here, and none carries an error.
            Assert.Equal(tables.Cast<string>(), documents.Select(d => d.Item2));
            Assert.All(documents, d => Assert.Equal("", d.Item3));

            XmlDocument admission = Parse(documents.Single(d => d.Item2 == "Admission").Item1);
            XmlNamespaceManager ns = new XmlNamespaceManager(admission.NameTable);
            ns.AddNamespace("m", "http://schemas.example/Iscus/DBSchema/");
            Assert.Equal("SN-7", admission.SelectSingleNode("/m:MachineDB/@Serial", ns).Value);
            Assert.Equal("Admission", admission.SelectSingleNode("/m:MachineDB/m:Table/@TableName", ns).Value);
            XmlNodeList fields = admission.SelectNodes("//m:Fields/m:f", ns);
            // The Fields element lists the columns in table order, one f element each.
            Assert.Equal(new[] { "ID", "Machine", "Patient", "AdmissionDate", "AdmissionMachine", "UniqueID", "Note", "EndDate", "MDDataReduced" }, fields.Cast<XmlElement>().Select(f => f.InnerText));
            Assert.Equal(new[] { "8", "4", "0" }, new[] { "ProviderType", "ColumnSize", "ColumnOrdinal" }.Select(a => ((XmlElement)fields[0]).GetAttribute(a)));
            Assert.Equal("50", ((XmlElement)fields[1]).GetAttribute("ColumnSize"));
            // Row values are written as text: empty for the null Note and EndDate, lowercase false
            // for the bit column, and the unique ID in the form Guid.ToString gives.
            Assert.Equal(new[] { "0", Serial, "P1", "2026-01-10T08:00:00", Serial, uniqueID.ToString(), "", "", "false" },
                admission.SelectNodes("//m:Rows/m:r/m:c", ns).Cast<XmlElement>().Select(c => c.InnerText));
        }

        [Fact]
        public void LargeTablesAreSplitAndEachPartRepeatsTheFields()
        {
            for (int i = 0; i < 600; i++)
            {
                Admin.AddCatheterLocation("L" + i);
            }
            Transmit();
            List<XmlDocument> parts = documents.Where(d => d.Item2 == "CatheterLocation").Select(d => Parse(d.Item1)).ToList();
            // The CatheterLocation rows arrive in two documents, with 501 r elements and then 102.
            // Each document repeats the field list, starting with Name.
            Assert.Equal(new[] { 501, 102 }, parts.Select(p => p.GetElementsByTagName("r").Count));
            Assert.All(parts, p => Assert.Equal("Name", p.GetElementsByTagName("f")[0].InnerText));
            // An empty table still gets a document, with no rows in it.
            Assert.Equal(0, Parse(documents.Single(d => d.Item2 == "Patient").Item1).GetElementsByTagName("r").Count);
        }

        [Fact]
        public void TransmitStopsAtTheNextTableOrOnAFailure()
        {
            // Stopping during the Analyte report lets Analyte's document go out. The next table,
            // CalibratorType, comes back only as a document with null XML marked Canceled, and no
            // progress is reported for it.
            Transmit("Analyte");
            Assert.Equal("Analyte", documents[documents.Count - 2].Item2);
            Assert.Equal(Tuple.Create((byte[])null, "CalibratorType", "Canceled"), documents.Last());
            Assert.EndsWith(" Analyte", progress.Last());

            // A new transmit starts afresh; a table missing from the file ends it with an error.
            OnFile("DROP TABLE Patient");
            // Clearing the list makes its last entry belong to the new transmit. The progress list
            // is not cleared, but it isn't checked again.
            documents.Clear();
            Transmit();
            // The failing table ends the run as the last document: null XML, the table name, and
            // an error text that starts with "Error : " and names the table.
            Assert.Null(documents.Last().Item1);
            Assert.Equal("Patient", documents.Last().Item2);
            Assert.StartsWith("Error : ", documents.Last().Item3);
            Assert.Contains("Patient", documents.Last().Item3);
        }
    }
}
