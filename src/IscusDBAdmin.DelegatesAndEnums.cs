/*
 * Declares two callback delegate types that take a byte array, and a nested enum that numbers
 * machine bottle positions for the admin class.
 */
using System.Data.SqlServerCe;
using System.Windows.Forms;
using MILEDEX.Database;
using System.Data.Common;

namespace MILEDEX.DatabaseAdminCe
{
    public delegate void SendDataToServerDelegate(byte[] xmlDoc, string tableName, string error);
    public delegate void TestDelegate(byte[] xmlDoc);


    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region Local enums

        internal enum MachineBottlePositions
        {
            /// <summary>
            /// Starting at 1 makes positions 1 to 8 rather than 0 to 7, so position 7 has value 7.
            /// </summary>
            mbpPOSITION_1_ReagentSet = 1,
            mbpPOSITION_2_ReagentSet,
            mbpPOSITION_3_ReagentSet,
            mbpPOSITION_4_ReagentSet,
            mbpPOSITION_5_ReagentSet,
            mbpPOSITION_6_ReagentSet,
            mbpPOSITION_7_Extra,
            mbpPOSITION_8_Extra
        }
        #endregion Local enums
    }
}
