using System;
using System.Data;

namespace MILEDEX.Database
{
    /// <summary>
    /// The database administrator of the control program, as IscusDBAdmin implements it.
    /// </summary>
    public interface IDatabaseAdminCe
    {
    }

    /// <summary>
    /// One column for UpdateTable to set: its name, type, size (for NVarChar) and new value.
    /// </summary>
    public class SetColumn
    {
        public string Name;
        public SqlDbType DbType;
        public int Size;
        public object Value;
    }

    /// <summary>
    /// Receives one XML document of a table, or null data with an error text.
    /// </summary>
    public delegate void OnTableXmlDataDelegateDB(byte[] xmlData, string tableName, string error);

    /// <summary>
    /// Reports how far a transmit has come, before the named table is read.
    /// </summary>
    public delegate void OnDbTransmitProgressDelegateDB(uint percent, string tableName);
}
