using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MILEDEX.DatabaseAdminCe.Tests
{
    /// <summary>
    /// The calling control program's side: the device folders, the start of the database and a
    /// person who answers the dialogs.
    /// </summary>
    public abstract class Device : IDisposable
    {
        protected const string Nand = "/NAND Store/MCU";
        protected const string Sd = "/SDMEM/BACKUP";
        protected const string Db = Nand + "/IscusDB.sdf";
        protected const string Bak = Nand + "/IscusDB.bak";
        protected const string Quarantine = Nand + "/IscusDB.000";
        protected const string Handling = Nand + "/DBBackupHandling.txt";
        protected const string Serial = "no serial assigned";

        protected static IscusDBAdmin Admin
        {
            get { return IscusDBAdmin.GetUniqueInstance(); }
        }

        /// <summary>
        /// What the dialogs said, caption and text, in the order they appeared.
        /// </summary>
        protected readonly List<string> Dialogs = new List<string>();

        protected Device()
        {
            Close();
            foreach (string folder in new[] { Nand, Sd })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private static void Close()
        {
            try
            {
                Admin.TotalCloseConnection(false);
            }
            catch (NullReferenceException)
            {
                // No connection was made yet in this process.
            }
        }

        /// <summary>
        /// InitiateDatabase, with the person choosing the hardware of a new database and
        /// answering each message box with the button that answer gives for its caption and text.
        /// </summary>
        protected bool Start(bool forscus = false, Func<string, string> answer = null)
        {
            bool started = false;
            Answering(() => started = Admin.InitiateDatabase(), form =>
            {
                FormSelectDBType select = form as FormSelectDBType;
                if (select != null)
                {
                    select.rbtnFORSCUS.Checked = forscus;
                    return "OK";
                }
                return answer == null ? "OK" : answer(Describe(form));
            });
            // The start hands the backup copy to a thread of its own; it is done a moment after
            // the quarantine copy has gone.
            if (File.Exists(Quarantine))
            {
                for (int i = 0; i < 100 && File.Exists(Quarantine); i++)
                {
                    Thread.Sleep(50);
                }
                Thread.Sleep(100);
            }
            return started;
        }

        /// <summary>
        /// Runs the call while a timer on this thread looks for open dialogs, notes each and
        /// clicks the button that answer names.
        /// </summary>
        protected void Answering(Action call, Func<Form, string> answer)
        {
            HashSet<Form> handled = new HashSet<Form>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && handled.Add(form))
                        {
                            Dialogs.Add(Describe(form));
                            string button = answer(form);
                            form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                        }
                    }
                };
                timer.Start();
                call();
            }
        }

        /// <summary>
        /// The rows of a reader the library returns, read with the connection open, as its
        /// comments ask.
        /// </summary>
        protected static List<Dictionary<string, object>> Rows(Func<IDataReader> query)
        {
            Admin.OpenConnection();
            try
            {
                using (IDataReader reader = query())
                {
                    List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Read by name, as the control program reads: a name that two
                            // joined tables share gives the first column. Every column is also
                            // there by position, as "#0", "#1" and so on.
                            row[reader.GetName(i)] = reader[reader.GetName(i)];
                            row["#" + i] = reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                    return rows;
                }
            }
            finally
            {
                Admin.CloseConnection();
            }
        }

        /// <summary>
        /// Runs SQL on the database file itself, with the library's connection closed, as a
        /// service tool would.
        /// </summary>
        protected static void OnFile(params string[] statements)
        {
            Admin.TotalCloseConnection(false);
            using (SqlCeConnection connection = new SqlCeConnection(@"Data Source = \NAND Store\MCU\IscusDB.sdf"))
            using (SqlCeCommand command = connection.CreateCommand())
            {
                connection.Open();
                foreach (string sql in statements)
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        protected static List<Dictionary<string, object>> Table(string table)
        {
            return Rows(() => Admin.GetTable(table));
        }

        protected static readonly DateTime T0 = new DateTime(2026, 1, 10, 8, 0, 0);

        /// <summary>
        /// A curve of count points, one every 500 ms, whose value is a fiftieth of its time.
        /// </summary>
        protected static uint[] Times(int count)
        {
            return Enumerable.Range(0, count).Select(i => (uint)(i * 500)).ToArray();
        }

        protected static uint[] Points(int count)
        {
            return Enumerable.Range(0, count).Select(i => (uint)(i * 10)).ToArray();
        }

        protected static List<Dictionary<string, object>> Where(string table, string column, object value)
        {
            return Rows(() => Admin.GetTable(table, column, value is string ? SqlDbType.NVarChar : SqlDbType.Int, 50, value));
        }

        private static string Describe(Form form)
        {
            System.Reflection.FieldInfo text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string message = text != null ? (string)text.GetValue(form) : string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text));
            return form.Text + ": " + message;
        }
    }
}
