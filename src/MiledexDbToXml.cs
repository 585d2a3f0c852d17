/*
 * Reads a table through an IDataReader and serialises it in memory as UTF-16 XML documents,
 * raising OnSendDataToServer once per finished document with its bytes and the table name.
 * ReadAndQueue drives the loop, calling StartupDocument to write the header and open the Rows
 * element, writing one row element per record, and calling CloseDocAndAddToQueue to finish and
 * send a document. After more than 500 rows it sends the current document and starts a fresh
 * stream and writer, so a large table arrives as several self-contained documents that each repeat
 * the serial, table name and field list.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;




namespace MILEDEX.DatabaseAdminCe
{
    /// <summary>
    /// Functionality to read a machines DB into xml format.
    /// </summary>
    public class MiledexDbToXml
    {
        /// <summary>
        /// The element names written per cell, row and field are one letter long, which keeps the
        /// repeated markup in each document short.
        /// </summary>
        internal const string MILEDEX_NAMESPACE = "http://schemas.example/Iscus/DBSchema/";
        internal const string XMLCONVERT_TOSTRING_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";
        internal const string SCHEMA_TABLE_COLUMN_NAME_ProviderType = "ProviderType";
        internal const string SCHEMA_TABLE_COLUMN_NAME_ColumnName = "ColumnName";
        internal const string SCHEMA_TABLE_COLUMN_NAME_ColumnSize = "ColumnSize";
        internal const string SCHEMA_TABLE_COLUMN_NAME_ColumnOrdinal = "ColumnOrdinal";
        internal const string TABLE_FIELD_AddedByMachine = "AddedByMachine";

        internal const string ELEMENT_MachineDB = "MachineDB";
        internal const string ELEMENT_Rows = "Rows";
        internal const string ELEMENT_Row = "r";
        internal const string ELEMENT_Column = "c";
        internal const string ELEMENT_Fields = "Fields";
        internal const string ELEMENT_Field = "f";
        internal const string ELEMENT_Table = "Table";

        internal const string ATTRIBUTE_Serial = "Serial";
        internal const string ATTRIBUTE_TableName = "TableName";
        internal const string ATTRIBUTE_ProviderType = "ProviderType";
        internal const string ATTRIBUTE_ColumnSize = "ColumnSize";
        internal const string ATTRIBUTE_ColumnOrdinal = "ColumnOrdinal";
        /// <summary>
        /// Raised when new data has been read. Parameters are data (byte arracy) and table name (use to establish new connection).
        /// </summary>
        public event SendDataToServerDelegate OnSendDataToServer;

        /// <summary>
        /// Writes everything before the first row and leaves the MachineDB, Table and Rows elements
        /// open, so CloseDocAndAddToQueue must run afterwards to finish the document.
        /// </summary>
        private void StartupDocument(XmlTextWriter theWriter, string tableName, string machineSerial, IDataReader rdr)
        {
            // Start documenet.
            theWriter.WriteStartDocument();
            // Start root node.
            theWriter.WriteStartElement("",ELEMENT_MachineDB,MILEDEX_NAMESPACE);
                theWriter.WriteStartAttribute("", ATTRIBUTE_Serial, "");
                theWriter.WriteString(machineSerial);
                theWriter.WriteEndAttribute();
            // Element describing the table.
            theWriter.WriteStartElement(ELEMENT_Table);
                theWriter.WriteStartAttribute("", ATTRIBUTE_TableName, "");
                theWriter.WriteString(tableName);
                theWriter.WriteEndAttribute();
            // Add fields
            theWriter.WriteStartElement(ELEMENT_Fields);
            // The schema is read again for every document, so each document carries its own field
            // list.
            DataTable schema = rdr.GetSchemaTable();
            foreach (DataRow row in schema.Rows)
            {
                // Each field element has ProviderType, ColumnSize and ColumnOrdinal attributes,
                // and the column name as its text.
                theWriter.WriteStartElement(ELEMENT_Field);
                theWriter.WriteStartAttribute("", ATTRIBUTE_ProviderType, "");
                theWriter.WriteString(row[SCHEMA_TABLE_COLUMN_NAME_ProviderType].ToString());
                theWriter.WriteEndAttribute();
                theWriter.WriteStartAttribute("", ATTRIBUTE_ColumnSize, "");
                theWriter.WriteString(row[SCHEMA_TABLE_COLUMN_NAME_ColumnSize].ToString());
                theWriter.WriteEndAttribute();
                theWriter.WriteStartAttribute("", ATTRIBUTE_ColumnOrdinal, "");
                theWriter.WriteString(row[SCHEMA_TABLE_COLUMN_NAME_ColumnOrdinal].ToString());
                theWriter.WriteEndAttribute();
                theWriter.WriteString(row[SCHEMA_TABLE_COLUMN_NAME_ColumnName].ToString());
                theWriter.WriteEndElement();
            }
            theWriter.WriteEndElement();
            // Open rows
            theWriter.WriteStartElement(ELEMENT_Rows);
        }

        /// <summary>
        /// Expects a writer set up by StartupDocument; an event handler must be attached, because
        /// the event is invoked without a null check.
        /// </summary>
        private void CloseDocAndAddToQueue(MemoryStream memStream, XmlTextWriter theWriter, string tableName)
        {
            theWriter.WriteEndElement();
            theWriter.WriteEndElement();
            // WriteEndDocument closes any elements still open, including the remaining outer one.
            theWriter.WriteEndDocument();
            // Closing the writer also closes the memory stream, but ToArray still returns its
            // contents after that.
            theWriter.Close();
            byte[] newData = memStream.ToArray();
            // Add data to connection queue.
            this.OnSendDataToServer(newData, tableName, "");
        }

        /// <summary>
        /// Create an xml file
        /// </summary>
        /// <param name="machineSerial">Machines serial number</param>
        /// <param name="tableName">Table in database that is active.</param>
        /// <param name="rdr">IDataReader to use to read the table.</param>
        public void ReadAndQueue(string machineSerial, string tableName, IDataReader rdr)
        {
            // 1024 is only the starting capacity; the stream grows as rows are written.
            MemoryStream memStream=new MemoryStream(1024);
            XmlTextWriter theWriter = new XmlTextWriter(memStream, Encoding.Unicode);

            StartupDocument(theWriter, tableName, machineSerial, rdr);
            // The column count is read once, and each row writes exactly that many c elements in
            // reader order, matching the fields' ordinals.
            int iColCount = rdr.FieldCount;
            int iNewPackCounter = 0;
            while (rdr.Read())
            {
                // The counter is raised before the check below, so a split happens after 501 rows
                // have been written.
                iNewPackCounter++;
                theWriter.WriteStartElement(ELEMENT_Row);
                for (int i = 0; i < iColCount; i++)
                {
                    object oCell = rdr.GetValue(i);
                    theWriter.WriteStartElement(ELEMENT_Column);
                    // A DBNull cell still gets its c element, but with no text, so the column
                    // positions stay aligned.
                    if (!(oCell is DBNull))
                    {
                        string newValue;
                        // The switch uses the runtime type's short name, so only these exact types
                        // get XmlConvert formatting.
                        switch (oCell.GetType().Name)
                        {
                            case "Int32":
                                newValue = XmlConvert.ToString((Int32)oCell);
                                break;
                            case "Int64":
                                newValue = XmlConvert.ToString((Int64)oCell);
                                break;
                            case "String":
                                newValue = oCell.ToString();
                                break;
                            case "DateTime":
                                // This format keeps whole seconds only, so fractional seconds and
                                // any time-zone information are dropped.
                                newValue = XmlConvert.ToString((DateTime)oCell, XMLCONVERT_TOSTRING_DATE_FORMAT);
                                break;
                            case "Double":
                                newValue = XmlConvert.ToString((Double)oCell);
                                break;
                            case "Boolean":
                                newValue= XmlConvert.ToString((bool)oCell);
                                break;
                            case "Guid":
                                newValue = XmlConvert.ToString((Guid)oCell);
                                break;
                            default:
                                // Any other type is written with the invariant culture, as the
                                // XmlConvert cases above are.
                                newValue = Convert.ToString(oCell, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                        }
                        theWriter.WriteString(newValue);
                    }
                    theWriter.WriteEndElement();
                }
                theWriter.WriteEndElement();

                // Example: 1200 rows give documents of 501, 501 and 198 rows. With exactly 501
                // rows, the last document is sent with an empty Rows element.
                if (iNewPackCounter>500)
                {
                    // Close document, save memory stream and start another instance.
                    CloseDocAndAddToQueue(memStream, theWriter, tableName);
                    iNewPackCounter = 0;

                    // Create new instance.
                    memStream = new MemoryStream(1024);
                    theWriter = new XmlTextWriter(memStream, Encoding.Unicode);
                    StartupDocument(theWriter, tableName, machineSerial, rdr);
                }
            }
            // This call runs even when the reader returned no rows, so an empty table still sends
            // one document with its field list and no rows.
            CloseDocAndAddToQueue(memStream, theWriter, tableName);
        }
    }
}
