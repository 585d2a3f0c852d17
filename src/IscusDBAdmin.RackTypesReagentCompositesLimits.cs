/*
 * Writes and reads rack-type, reagent-composite, calibrator and detection-limit rows in a SQL
 * Server Compact database through the shared mainConnection of IscusDBAdmin. Insert methods build
 * their statement with ConstructInsertInto and add one typed parameter per column in the same
 * order as the column names. Update methods build UPDATE text with string.Format and bind values
 * to '?' markers by position. Most methods open the connection and close it in a finally block,
 * but UpdateReagentType, GetDetectionLimits and AskForDetectionLimit use mainConnection as it
 * stands, so it must already be open. The SQLCreate methods only return CREATE TABLE text and
 * nothing here executes it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Text;



using MILEDEX.Database;

namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        #region Public methods

        /// <summary>
        /// Inserts one RackType row. The columns are Code, the MILEDEX reference, Reusable and
        /// ProductionRack, and the parameters are added in that same order, which differs from the
        /// argument order (productionRack comes before reusable). Keep the two lists aligned when
        /// adding a column. Any database error reaches the caller after the connection has been
        /// closed.
        /// </summary>
        public void AddRackType(string miledexRef, bool productionRack, bool reusable, int typeCode)
        {
            // Opened before the try, so if OpenConnection itself throws, the finally block is not
            // entered and CloseConnection is not called.
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = this.ConstructInsertInto("RackType", "Code", RackType_MILEDEXReference_nullable,
                                                                   RackType_Reusable, RackType_ProductionRack);
                    // Added first to line up with the first column name, Code; the remaining Add
                    // calls follow the column list passed to ConstructInsertInto.
                    command.Parameters.Add("pTypeCode", System.Data.SqlDbType.Int).Value = typeCode;
                    command.Parameters.Add("pMILEDEXReference", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value =
                        miledexRef;
                    command.Parameters.Add("pReusable", System.Data.SqlDbType.Bit).Value = reusable;
                    command.Parameters.Add("pProductionRack", System.Data.SqlDbType.Bit).Value = productionRack;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs whether the insert succeeded or threw, so this method never leaves the
                // shared connection open.
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Returns DDL for the rack-type/calibrator-type link table: RackType int, CalibratorType
        /// nvarchar(50), XYZPosition int, PierceXYZPosition int and Priority int defaulting to 100.
        /// Every column is NOT NULL, so an insert that omits Priority gets 100, while omitting any
        /// other column fails.
        /// </summary>
        private static string SQLCreateRackTypeCalibratorTypeLnk()
        {
            return string.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} int NOT NULL, " +
                    "\t{2} nvarchar (50) NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} int NOT NULL,   " +
                    "{5} int DEFAULT 100 NOT NULL)",
                TABLENAME_RackTypeCalibratorTypeLnk,
                "RackType",
                "CalibratorType",
                "XYZPosition",
                "PierceXYZPosition",
                "Priority"
                );
        }

        /// <summary>
        /// Inserts one link row that ties a rack type code to a calibrator type, with its two
        /// position values and a priority. Priority is always supplied here, so the table default
        /// of 100 never applies to rows written by this method.
        /// </summary>
        public void AddRackTypeCalibratorTypeLnk( int     rackType,
                                                 String  calibratorType,
                                                 int     xyzPosition,
                                                 int     pierceXyzPosition,
                                                 int     priority )
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = this.ConstructInsertInto(TABLENAME_RackTypeCalibratorTypeLnk,
                                                                   "RackType",
                                                                   "CalibratorType",
                                                                   "XYZPosition",
                                                                   "PierceXYZPosition",
                                                                   "Priority");
                    command.Parameters.Add("pRackType", System.Data.SqlDbType.Int).Value = rackType;
                    command.Parameters.Add("pCalibratorType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = calibratorType;
                    command.Parameters.Add("pXYZPosition", System.Data.SqlDbType.Int).Value = xyzPosition;
                    command.Parameters.Add("pPierceXYZPosition", System.Data.SqlDbType.Int).Value = pierceXyzPosition;
                    command.Parameters.Add("pPriority", System.Data.SqlDbType.Int).Value = priority;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Same layout as the calibrator link table, except that the string column is named
        /// ReagentCompositeType. The two builders are independent, so a column added to one is not
        /// picked up by the other.
        /// </summary>
        private static string SQLCreateRackTypeReagentCompositeTypeLnk()
        {
            return string.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} int NOT NULL, " +
                    "\t{2} nvarchar (50) NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} int NOT NULL,   " +
                    "{5} int DEFAULT 100 NOT NULL)",
                TABLENAME_RackTypeReagentCompositeTypeLnk,
                "RackType",
                "ReagentCompositeType",
                "XYZPosition",
                "PierceXYZPosition",
                "Priority"
                );
        }

        /// <summary>
        /// Inserts one reagent-composite link row. It has the same shape as
        /// AddRackTypeCalibratorTypeLnk apart from the table and the name of the second column, and
        /// its parameters follow the column order given to ConstructInsertInto.
        /// </summary>
        public void AddRackTypeReagentCompositeTypeLnk( int     rackType,
                                                       String  reagentCompositeType,
                                                       int     xyzPosition,
                                                       int     pierceXyzPosition,
                                                       int     priority )
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = this.ConstructInsertInto(TABLENAME_RackTypeReagentCompositeTypeLnk,
                                                                   "RackType",
                                                                   "ReagentCompositeType",
                                                                   "XYZPosition",
                                                                   "PierceXYZPosition",
                                                                   "Priority");
                    command.Parameters.Add("pRackType", System.Data.SqlDbType.Int).Value = rackType;
                    command.Parameters.Add("pReagentCompositeType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentCompositeType;
                    command.Parameters.Add("pXYZPosition", System.Data.SqlDbType.Int).Value = xyzPosition;
                    command.Parameters.Add("pPierceXYZPosition", System.Data.SqlDbType.Int).Value = pierceXyzPosition;
                    command.Parameters.Add("pPriority", System.Data.SqlDbType.Int).Value = priority;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Returns DDL for the ReagentComposite table: a composite type string, rack type and
        /// individual codes, an expiry datetime and a remaining volume. Every column is NOT NULL
        /// and none has a default, so each insert must supply all five values.
        /// </summary>
        private static string SQLCreateReagentComposite()
        {
            return string.Format(
                "CREATE TABLE {0} (" +
                    "\t{1} nvarchar (50) NOT NULL, " +
                    "\t{2} int NOT NULL, " +
                    "\t{3} int NOT NULL, " +
                    "\t{4} datetime NOT NULL, " +
                    "\t{5} int NOT NULL )",
                TABLENAME_ReagentComposite,
                "CompositeType",
                "RackTypeCode",
                "RackIndividualCode",
                "RackExpireDate",
                "RemainingVolume"
                );
        }

        /// <summary>
        /// Inserts one ReagentComposite row. The five parameters are added in the column order
        /// listed in the ConstructInsertInto call, and each one is required because the table has
        /// no defaults.
        /// </summary>
        public void AddReagentComposite(String    compositeType,
                                        int       rackTypeCode,
                                        int       rackIndividualCode,
                                        DateTime  rackExpireDate,
                                        int       remainingVolume
                                        )
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = this.ConstructInsertInto(TABLENAME_ReagentComposite, "CompositeType", "RackTypeCode", "RackIndividualCode", "RackExpireDate", "RemainingVolume");
                    command.Parameters.Add("pCompositeType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = compositeType;
                    command.Parameters.Add("pRackTypeCode", System.Data.SqlDbType.Int).Value = rackTypeCode;
                    command.Parameters.Add("pRackIndividualCode", System.Data.SqlDbType.Int).Value = rackIndividualCode;
                    command.Parameters.Add("pRackExpireDate", System.Data.SqlDbType.DateTime).Value = rackExpireDate;
                    command.Parameters.Add("pRemainingVolume", System.Data.SqlDbType.Int).Value = remainingVolume;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Sets UseExtremeMax on the ReagentType row whose name matches. Unlike the other writers
        /// it neither opens nor closes the connection, so the caller must have mainConnection open
        /// and remains responsible for closing it. If no row has that name, nothing changes and no
        /// error is raised, because the affected-row count is ignored.
        /// </summary>
        public void UpdateReagentType(String reagentTypeName, bool useExtremeMax)
        {
            using (SqlCeCommand command = this.mainConnection.CreateCommand())
            {
                command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?",
                                                    "ReagentType",
                                                    ReagentType_UseExtremeMax,
                                                    "ReagentTypeName");
                // Parameters bind to the '?' markers by position: the SET value comes first, then
                // the WHERE name. Swapping these two Add calls would send the bool to the name
                // comparison.
                command.Parameters.Add("pUseExtremeMax", System.Data.SqlDbType.Bit).Value = useExtremeMax;
                command.Parameters.Add("pReagentTypeName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentTypeName;
                command.Prepare();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes new response limits to the CalibratorResponseConstraint row that has calibrator
        /// type AutoControlLow and the given reagent type and linearity interval. If no row
        /// matches, the update does nothing and no error is raised.
        /// </summary>
        internal void UpdateLowControlConstraint(String reagentType, String linearityInterval, double responseLimitMax, double responseLimitMin)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ? WHERE ({3} = ?) AND ({4} = ?) AND ({5} = ?)",
                                                        TABLENAME_CalibratorResponseConstraint,
                                                        CalibratorResponseConstraint_ResponseLimitMax,
                                                        CalibratorResponseConstraint_ResponseLimitMin,
                                                        "CalibratorType",
                                                        "ReagentType",
                                                        "LinearityInterval"
                                                        );
                    // Order matters here: the two SET values come first, then CalibratorType,
                    // ReagentType and LinearityInterval, matching the five '?' markers from left
                    // to right.
                    command.Parameters.Add("pResponseLimitMax", System.Data.SqlDbType.Float).Value = responseLimitMax;
                    command.Parameters.Add("pResponseLimitMin", System.Data.SqlDbType.Float).Value = responseLimitMin;
                    // The calibrator type is fixed, so this method can only change AutoControlLow
                    // rows; Calibrator1 rows go through UpdateCalibratorConstraints instead.
                    command.Parameters.Add("pCalibratorType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = "AutoControlLow";
                    command.Parameters.Add("pReagentType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
                    command.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }
        
        /// <summary>
        /// Applies the class's AutoControlLow limit constants to ten reagent/interval pairs with
        /// one UpdateLowControlConstraint call each, so the connection is opened and closed ten
        /// times. Glucose, Lactate, Pyruvate and Glycerol get both Normal and PreClinical;
        /// Glutamate and Urea get Normal only. If a call throws, the remaining calls are skipped
        /// and nothing here undoes the earlier ones.
        /// </summary>
        public void UpdateLowControlsConstraints()
        {
            UpdateLowControlConstraint(@"GlucoseReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_Normal);
            UpdateLowControlConstraint(@"GlucoseReagent", @"PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_PreClinical);
            UpdateLowControlConstraint(@"LactateReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_Normal);
            UpdateLowControlConstraint(@"LactateReagent", @"PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_PreClinical);
            UpdateLowControlConstraint(@"PyruvateReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_Normal);
            UpdateLowControlConstraint(@"PyruvateReagent", @"PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_PreClinical);
            UpdateLowControlConstraint(@"GlycerolReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_Normal);
            UpdateLowControlConstraint(@"GlycerolReagent", @"PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_PreClinical);
            UpdateLowControlConstraint(@"GlutamateReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glutamate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glutamate_Normal);
            UpdateLowControlConstraint(@"UreaReagent", @"Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Urea_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Urea_Normal);
        }

        /// <summary>
        /// Public entry point that takes min before max and swaps them when calling
        /// UpdateCalibratorConstraints, whose signature is max then min. For example, min 1.5 and
        /// max 4.0 become responseLimitMax 4.0 and responseLimitMin 1.5 in the Calibrator1 row.
        /// </summary>
        public void UpdateCalibratorConstraint(String reagentTypeName, String linearityInterval, double min, double max)
        {
            this.UpdateCalibratorConstraints(reagentTypeName, linearityInterval, max, min);
        }

        
        /// <summary>
        /// Sets LinearityLimit in ReagentTypeLinearityData for the row that matches both the
        /// reagent type name and the interval li, for example GlucoseReagent with Normal. If
        /// nothing matches, nothing is updated.
        /// </summary>
        public void UpdateLinearityLimit(string reagentTypeName, string li, double value)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE ({2} = ?) AND ({3} = ?)",
                                                        TABLENAME_ReagentTypeLinearityData,
                                                        ReagentTypeLinearityData_LinearityLimit,
                                                        "ReagentTypeName",
                                                        "LinearityInterval"
                                                        );
                    // The value comes first, then the name and the interval, to match the order of
                    // the '?' markers in the statement.
                    command.Parameters.Add("pLinearityLimit", System.Data.SqlDbType.Float).Value = value;
                    command.Parameters.Add("pReagentTypeName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentTypeName;
                    command.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = li;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Follows the same pattern as UpdateLinearityLimit but writes DetectionLimit, the column
        /// that GetDetectionLimit and AskForDetectionLimit read back.
        /// </summary>
        public void UpdateDetectionLimit(string reagentTypeName, string li, double value)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE ({2} = ?) AND ({3} = ?)",
                                                        TABLENAME_ReagentTypeLinearityData,
                                                        ReagentTypeLinearityData_DetectionLimit,
                                                        "ReagentTypeName",
                                                        "LinearityInterval"
                                                        );
                    command.Parameters.Add("pDetectionLimit", System.Data.SqlDbType.Float).Value = value;
                    command.Parameters.Add("pReagentTypeName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentTypeName;
                    command.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = li;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Returns 0 when no row matches, because ExecuteScalar gives null and the cast throws. It
        /// also returns 0 when the stored value is not a double or the query fails. A real
        /// detection limit of 0 is therefore indistinguishable from a missing one. The connection
        /// is opened here and closed on exit.
        /// </summary>
        public double GetDetectionLimit(string reagentTypeName, string li)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    object value = null;
                    // ExecuteScalar returns the first column of the first row, so if several rows
                    // share the name and interval, only one of their detection limits is seen.
                    command.CommandText = string.Format("SELECT {0} FROM {1} WHERE ({2} = ?) AND ({3} = ?)",
                                                        ReagentTypeLinearityData_DetectionLimit,
                                                        TABLENAME_ReagentTypeLinearityData,
                                                        "ReagentTypeName",
                                                        "LinearityInterval"
                                                        );
                    command.Parameters.Add("pReagentTypeName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentTypeName;
                    command.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = li;
                    command.Prepare();
                    try
                    {
                        value = command.ExecuteScalar();
                        return (double)value;
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Looks up the detection limit for one analyte and interval. If it is found, the method
        /// appends a line such as "Glucose, Detection level 2.50 mmol/L" plus a newline to sb. It
        /// changes and returns the same builder, and the callers ignore the return value and rely
        /// on the change. The readCmd passed in is shared across calls and must be on an open
        /// connection.
        /// </summary>
        private StringBuilder AskForDetectionLimit(String analyteName, String linearityinterval, SqlCeCommand readCmd, StringBuilder sb, String aUnit)
        {
            // Without this, the previous call's two parameters would stay attached and the next
            // query would carry four parameters for two markers.
            readCmd.Parameters.Clear();
            object result = null;
            readCmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE (ReagentTypeName = ?) AND (LinearityInterval = ?)",
                            ReagentTypeLinearityData_DetectionLimit, TABLENAME_ReagentTypeLinearityData
                            );
            // The analyte name gets a Reagent suffix, so "Pyruvate" is queried as
            // "PyruvateReagent", the same form that UpdateLowControlsConstraints passes.
            readCmd.Parameters.Add("pReagentTypeName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = String.Format("{0}Reagent", analyteName);
            readCmd.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = (object)linearityinterval ?? DBNull.Value;
            readCmd.Prepare();
            try
            {
                double lowDetectionLimit = 0;
                result = readCmd.ExecuteScalar();
                // The cast throws when no row matches (result is null) or when the column holds
                // something other than a double, and control then goes to the catch.
                lowDetectionLimit = (double)result;
                // {1:F2} rounds to two decimals using the current culture, so 0.1 prints as 0.10
                // and the decimal separator may be a comma.
                sb.Append(string.Format("{0}, Detection level {1:F2} {2}\n", analyteName, lowDetectionLimit, aUnit));
                return sb;
            }
            catch
            {
                // Any failure, including a missing row or a database error, leaves sb unchanged,
                // so that analyte's line is simply absent from the report.
                return sb;
            }
        }

        /// <summary>
        /// Builds a detection-limit report for one selector. NRM lists the Normal interval for five
        /// analytes, and PRE lists the PreClinical interval for four, without Glutamate. GLU, LAC,
        /// PYR and GLY list one analyte under both headings, and GLT gives only its Normal value.
        /// Matching is exact and case-sensitive, so any other string, or null, returns an empty
        /// builder. The caller must already have mainConnection open.
        /// </summary>
        public StringBuilder GetDetectionLimits(string linearityIntervalOrAnalyte)
        {
            StringBuilder sb = new StringBuilder();

            // One command is shared by every AskForDetectionLimit call in the chosen case and is
            // disposed once the report is built.
            using (SqlCeCommand readCmd = this.mainConnection.CreateCommand())
            {
                switch (linearityIntervalOrAnalyte)
                {
                    case "NRM":
                        sb.Append("Normal linearity interval:\n");
                        // Units are fixed per analyte in code, not read from the database: mmol/L
                        // for Glucose and Lactate, and µmol/L for Pyruvate, Glycerol and
                        // Glutamate.
                        AskForDetectionLimit(@"Glucose", @"Normal", readCmd, sb, "mmol/L");
                        AskForDetectionLimit(@"Lactate", @"Normal", readCmd, sb, "mmol/L");
                        AskForDetectionLimit(@"Pyruvate", @"Normal", readCmd, sb, "µmol/L");
                        AskForDetectionLimit(@"Glycerol", @"Normal", readCmd, sb, "µmol/L");
                        AskForDetectionLimit(@"Glutamate", @"Normal", readCmd, sb, "µmol/L");
                        // A blank line closes each section, and headings are printed even when no
                        // analyte line follows them because every lookup failed.
                        sb.Append("\n");
                        break;

                    case "PRE":
                        sb.Append("Low linearity interval:\n");
                        AskForDetectionLimit(@"Glucose", @"PreClinical", readCmd, sb, "mmol/L");
                        AskForDetectionLimit(@"Lactate", @"PreClinical", readCmd, sb, "mmol/L");
                        AskForDetectionLimit(@"Pyruvate", @"PreClinical", readCmd, sb, "µmol/L");
                        AskForDetectionLimit(@"Glycerol", @"PreClinical", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        break;

                    case "GLU":
                        sb.Append("Normal linearity interval:\n");
                        AskForDetectionLimit(@"Glucose", @"Normal", readCmd, sb, "mmol/L");
                        sb.Append("\n");
                        sb.Append("Low linearity interval:\n");
                        AskForDetectionLimit(@"Glucose", @"PreClinical", readCmd, sb, "mmol/L");
                        sb.Append("\n");
                        break;

                    case "LAC":
                        sb.Append("Normal linearity interval:\n");
                        AskForDetectionLimit(@"Lactate", @"Normal", readCmd, sb, "mmol/L");
                        sb.Append("\n");
                        sb.Append("Low linearity interval:\n");
                        AskForDetectionLimit(@"Lactate", @"PreClinical", readCmd, sb, "mmol/L");
                        sb.Append("\n");
                        break;

                    case "PYR":
                        sb.Append("Normal linearity interval:\n");
                        AskForDetectionLimit(@"Pyruvate", @"Normal", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        sb.Append("Low linearity interval:\n");
                        AskForDetectionLimit(@"Pyruvate", @"PreClinical", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        break;

                    case "GLY":
                        sb.Append("Normal linearity interval:\n");
                        AskForDetectionLimit(@"Glycerol", @"Normal", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        sb.Append("Low linearity interval:\n");
                        AskForDetectionLimit(@"Glycerol", @"PreClinical", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        break;

                    case "GLT":
                        sb.Append("Normal linearity interval:\n");
                        AskForDetectionLimit(@"Glutamate", @"Normal", readCmd, sb, "µmol/L");
                        sb.Append("\n");
                        break;
                }
            }
            return sb;
        }
     
        /// <summary>
        /// Builds the full report: the same text as GetDetectionLimits("NRM") followed by
        /// GetDetectionLimits("PRE"). It also expects mainConnection to be open already.
        /// </summary>
        public StringBuilder GetDetectionLimits()
        {
            StringBuilder sb = new StringBuilder();

            using (SqlCeCommand readCmd = this.mainConnection.CreateCommand())
            {
                sb.Append("Normal linearity interval:\n");
                AskForDetectionLimit(@"Glucose", @"Normal", readCmd, sb, "mmol/L");
                AskForDetectionLimit(@"Lactate", @"Normal", readCmd, sb, "mmol/L");
                AskForDetectionLimit(@"Pyruvate", @"Normal", readCmd, sb, "µmol/L");
                AskForDetectionLimit(@"Glycerol", @"Normal", readCmd, sb, "µmol/L");
                AskForDetectionLimit(@"Glutamate", @"Normal", readCmd, sb, "µmol/L");
                sb.Append("\n");
                sb.Append("Low linearity interval:\n");
                AskForDetectionLimit(@"Glucose", @"PreClinical", readCmd, sb, "mmol/L");
                AskForDetectionLimit(@"Lactate", @"PreClinical", readCmd, sb, "mmol/L");
                AskForDetectionLimit(@"Pyruvate", @"PreClinical", readCmd, sb, "µmol/L");
                AskForDetectionLimit(@"Glycerol", @"PreClinical", readCmd, sb, "µmol/L");
                sb.Append("\n");
            }
            return sb;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Private counterpart of UpdateLowControlConstraint with the same statement and parameter
        /// order, but with CalibratorType fixed to Calibrator1. It is reached from the public
        /// UpdateCalibratorConstraint, which passes max before min.
        /// </summary>
        private void UpdateCalibratorConstraints(String reagentType, String linearityInterval, double responseLimitMax, double responseLimitMin)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ?, {2} = ? WHERE ({3} = ?) AND ({4} = ?) AND ({5} = ?)",
                                                        
                                                        TABLENAME_CalibratorResponseConstraint,
                                                        CalibratorResponseConstraint_ResponseLimitMax,
                                                        CalibratorResponseConstraint_ResponseLimitMin,
                                                        "CalibratorType",
                                                        "ReagentType",
                                                        "LinearityInterval"
                                                        );
                    command.Parameters.Add("pResponseLimitMax", System.Data.SqlDbType.Float).Value = responseLimitMax;
                    command.Parameters.Add("pResponseLimitMin", System.Data.SqlDbType.Float).Value = responseLimitMin;
                    command.Parameters.Add("pCalibratorType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = "Calibrator1";
                    command.Parameters.Add("pReagentType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = reagentType;
                    command.Parameters.Add("pLinearityInterval", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = linearityInterval;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Sets Concentration in the CalibratorAnalyte table for the Calibrator1 row of one
        /// analyte, opening and closing the connection for this single statement. Analytes are
        /// passed as plain names such as Glucose, without the Reagent suffix used for
        /// ReagentTypeLinearityData.
        /// </summary>
        private void UpdateCalibratorConcentration(String analyteCode, double concentration)
        {
            this.OpenConnection();
            try
            {
                using (SqlCeCommand command = this.mainConnection.CreateCommand())
                {
                    command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE ({2} = ?) AND ({3} = ?)",
                        TABLENAME_CalibratorAnalyte, "Concentration", "CalibratorType", "Analyte");
                    // Bound in marker order: the concentration, then the fixed calibrator type,
                    // then the analyte.
                    command.Parameters.Add("pConcentration", System.Data.SqlDbType.Float).Value = concentration;
                    command.Parameters.Add("pCalibratorType", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = "Calibrator1";
                    command.Parameters.Add("pAnalyte", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = analyteCode;
                    command.Prepare();
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Writes six analyte concentrations (Glucose, Lactate, Pyruvate, Glycerol, Glutamate and
        /// Urea) from the constants selected by calibratorType, with one update and one connection
        /// open/close each. Values that match neither CalibratorType.One nor CalibratorType.Two
        /// fall to default and change nothing.
        /// </summary>
        private void UpdateCalibratorConcentration(uint calibratorType)
        {
            switch (calibratorType)
            {
                case (uint)CalibratorType.One:                    
                    UpdateCalibratorConcentration(@"Glucose", CALIBRATOR_GLUCOSE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Lactate", CALIBRATOR_LACTATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Pyruvate", CALIBRATOR_PYRUVATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Glycerol", CALIBRATOR_GLYCEROL_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Glutamate", CALIBRATOR_GLUTAMATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Urea", CALIBRATOR_UREA_CONCENTRATION);
                    break;
                
                // Takes its values from the CALIBRATOR2_ constants and passes them through the
                // same two-argument overload as case One.
                case (uint)CalibratorType.Two:
                    UpdateCalibratorConcentration(@"Glucose", CALIBRATOR2_GLUCOSE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Lactate", CALIBRATOR2_LACTATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Pyruvate", CALIBRATOR2_PYRUVATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Glycerol", CALIBRATOR2_GLYCEROL_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Glutamate", CALIBRATOR2_GLUTAMATE_CONCENTRATION);
                    UpdateCalibratorConcentration(@"Urea", CALIBRATOR2_UREA_CONCENTRATION);
                    break;

                default:
                    break;
            }
        }
        
        #endregion
    }
}
