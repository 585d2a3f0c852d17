using System;
using System.Data;
using System.IO;
using MILEDEX.DatabaseAdminCe;

/// <summary>
/// Does what the control program does with the database: start it, add a patient with an
/// admission and an event, read them back and send the database as XML into a folder.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: Example <folder for the XML documents>");
            return 2;
        }
        Directory.CreateDirectory(@"\NAND Store\MCU");
        Directory.CreateDirectory(@"\SDMEM\BACKUP");
        Directory.CreateDirectory(args[0]);

        IscusDBAdmin db = IscusDBAdmin.GetUniqueInstance();
        // The control limits that a first start writes into the factory defaults.
        db.InitiateCalibratorResponses();
        // On a first start this asks for the hardware of the new database.
        if (!db.InitiateDatabase())
        {
            Console.WriteLine("The database could not be started.");
            return 1;
        }

        string serial = db.GetMachineSerialNo();
        string patient = "EX" + DateTime.Now.ToString("yyyyMMddHHmmss");
        db.AddPatient(patient, "Anna", "Berg");
        Guid uniqueID;
        int admission = db.AddAdmission(serial, patient, DateTime.Now, out uniqueID, serial);
        db.AddEvent(admission, DateTime.Now, "Example event");

        db.OpenConnection();
        try
        {
            using (IDataReader admissions = db.GetAdmissions(patient))
            {
                while (admissions.Read())
                {
                    Console.WriteLine("Admission {0} of patient {1}, admitted {2}", admissions["ID"], admissions["Patient"], admissions["AdmissionDate"]);
                }
            }
            using (IDataReader events = db.GetEvents(admission))
            {
                while (events.Read())
                {
                    Console.WriteLine("Event {0} at {1}: {2}", events["ID"], events["EventTime"], events["Text"]);
                }
            }
        }
        finally
        {
            db.CloseConnection();
        }

        int documents = 0;
        db.TransmitDatabase(serial, delegate(byte[] xml, string table, string error)
        {
            if (xml == null)
            {
                Console.WriteLine("{0}: {1}", table, error);
                return;
            }
            documents++;
            File.WriteAllBytes(Path.Combine(args[0], string.Format("{0:000}-{1}.xml", documents, table)), xml);
        }, delegate(uint percent, string table) { });
        Console.WriteLine("{0} XML documents written to {1}", documents, args[0]);

        db.TotalCloseConnection(false);
        return 0;
    }
}
