using System;
using System.IO;

namespace MILEDEX.Common
{
    public static class LogMaster
    {
        /// <summary>
        /// The service log is kept in the same folder as the database file.
        /// </summary>
        private const string SERVICE_LOG_FILE_NAME = @"\NAND Store\MCU\ServiceLog.txt";

        /// <summary>
        /// Appends one line, headed by the current time, to the service log.
        /// </summary>
        public static void AppendServiceLog(string text)
        {
            using (StreamWriter log = new StreamWriter(SERVICE_LOG_FILE_NAME, true))
            {
                log.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, text);
            }
        }
    }
}
