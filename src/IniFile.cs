using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace MILEDEX.OSAccess
{
    /// <summary>
    /// An INI file of [Section] lines and key=value lines, read whole when it is constructed.
    /// </summary>
    public class IniFile
    {
        private Hashtable values = new Hashtable();

        public IniFile(StreamReader reader)
        {
            string section = "";
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    values[section + "=" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The key's number in the section, written with a '.' decimal point; 0 where the key is
        /// absent.
        /// </summary>
        public double GetDouble(string section, string key)
        {
            string value = values[section + "=" + key] as string;
            return value == null ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
