/*
 * Reads and writes instrument settings in a SQL Server Compact database through the shared
 * mainConnection: calibrator type and response limits, blank and slope limits, calibration
 * intervals, probe Z positions, sample and reagent volumes, capacities, delays, reagent life and
 * remaining volume. Most methods build one UPDATE or SELECT with '?' placeholders and add
 * parameters in the same order, since SQL CE binds them by position. Only GetCalibratorType and
 * UpdateReagentCompositeRemainingVolume call OpenConnection and CloseConnection themselves; every
 * other method uses mainConnection as it is, so the caller must open it first. The volume readers
 * catch their own errors and fall back to zero or skip the line.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : Database.IDatabaseAdminCe
    {
        /// <summary>
        /// Calibrator kinds, backed by uint so the values 1 and 2 match the raw uint that
        /// GetCalibratorType returns and UpdateCalibratorConstraints takes.
        /// </summary>
        public enum CalibratorType: uint
        {
            One = 1,
            Two = 2
        }

        /// <summary>
        /// Writes the response limits of one calibrator kind by calling the four-argument overload
        /// once per reagent and linearity interval, passing the max constant before the min
        /// constant. Any value other than 1 or 2 writes nothing.
        /// </summary>
        private void UpdateCalibratorConstraints( uint calibratorType )
        {
            switch( calibratorType )
            {
                // Kind 1 uses the RESPONSE_LIMIT_* constants and kind 2 the RESPONSE2_LIMIT_*
                // constants; both cover the same ten reagent and interval pairs.
                case (uint)CalibratorType.One:
                    {
                        UpdateCalibratorConstraints( "GlucoseReagent", "Normal", RESPONSE_LIMIT_MAX_Glucose_Normal, RESPONSE_LIMIT_MIN_Glucose_Normal );
                        UpdateCalibratorConstraints( "GlucoseReagent", "PreClinical", RESPONSE_LIMIT_MAX_Glucose_PreClinical, RESPONSE_LIMIT_MIN_Glucose_PreClinical );
                        UpdateCalibratorConstraints( "LactateReagent", "Normal", RESPONSE_LIMIT_MAX_Lactate_Normal, RESPONSE_LIMIT_MIN_Lactate_Normal );
                        UpdateCalibratorConstraints( "LactateReagent", "PreClinical", RESPONSE_LIMIT_MAX_Lactate_PreClinical, RESPONSE_LIMIT_MIN_Lactate_PreClinical );
                        UpdateCalibratorConstraints( "PyruvateReagent", "Normal", RESPONSE_LIMIT_MAX_Pyruvate_Normal, RESPONSE_LIMIT_MIN_Pyruvate_Normal );
                        UpdateCalibratorConstraints( "PyruvateReagent", "PreClinical", RESPONSE_LIMIT_MAX_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_Pyruvate_PreClinical );
                        UpdateCalibratorConstraints( "GlycerolReagent", "Normal", RESPONSE_LIMIT_MAX_Glycerol_Normal, RESPONSE_LIMIT_MIN_Glycerol_Normal );
                        UpdateCalibratorConstraints( "GlycerolReagent", "PreClinical", RESPONSE_LIMIT_MAX_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_Glycerol_PreClinical );
                        // Glutamate and urea have only a Normal interval here, so eight of the ten
                        // rows come in Normal and PreClinical pairs and these two stand alone.
                        UpdateCalibratorConstraints( "GlutamateReagent", "Normal", RESPONSE_LIMIT_MAX_Glutamate_Normal, RESPONSE_LIMIT_MIN_Glutamate_Normal );
                        UpdateCalibratorConstraints( "UreaReagent", "Normal", RESPONSE_LIMIT_MAX_Urea_Normal, RESPONSE_LIMIT_MIN_Urea_Normal );
                    }
                    break;
                case (uint)CalibratorType.Two:
                    {
                        UpdateCalibratorConstraints( "GlucoseReagent", "Normal", RESPONSE2_LIMIT_MAX_Glucose_Normal, RESPONSE2_LIMIT_MIN_Glucose_Normal );
                        UpdateCalibratorConstraints( "GlucoseReagent", "PreClinical", RESPONSE2_LIMIT_MAX_Glucose_PreClinical, RESPONSE2_LIMIT_MIN_Glucose_PreClinical );
                        UpdateCalibratorConstraints( "LactateReagent", "Normal", RESPONSE2_LIMIT_MAX_Lactate_Normal, RESPONSE2_LIMIT_MIN_Lactate_Normal );
                        UpdateCalibratorConstraints( "LactateReagent", "PreClinical", RESPONSE2_LIMIT_MAX_Lactate_PreClinical, RESPONSE2_LIMIT_MIN_Lactate_PreClinical );
                        UpdateCalibratorConstraints( "PyruvateReagent", "Normal", RESPONSE2_LIMIT_MAX_Pyruvate_Normal, RESPONSE2_LIMIT_MIN_Pyruvate_Normal );
                        UpdateCalibratorConstraints( "PyruvateReagent", "PreClinical", RESPONSE2_LIMIT_MAX_Pyruvate_PreClinical, RESPONSE2_LIMIT_MIN_Pyruvate_PreClinical );
                        UpdateCalibratorConstraints( "GlycerolReagent", "Normal", RESPONSE2_LIMIT_MAX_Glycerol_Normal, RESPONSE2_LIMIT_MIN_Glycerol_Normal );
                        UpdateCalibratorConstraints( "GlycerolReagent", "PreClinical", RESPONSE2_LIMIT_MAX_Glycerol_PreClinical, RESPONSE2_LIMIT_MIN_Glycerol_PreClinical );
                        UpdateCalibratorConstraints( "GlutamateReagent", "Normal", RESPONSE2_LIMIT_MAX_Glutamate_Normal, RESPONSE2_LIMIT_MIN_Glutamate_Normal );
                        UpdateCalibratorConstraints( "UreaReagent", "Normal", RESPONSE2_LIMIT_MAX_Urea_Normal, RESPONSE2_LIMIT_MIN_Urea_Normal );
                    }
                    break;
                // An unknown calibrator kind falls through without a database call or an error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Decides the calibrator kind from the stored pyruvate concentration of the Calibrator1
        /// row, opening the connection itself and closing it in the finally block even when it
        /// returns early.
        /// </summary>
        public uint GetCalibratorType()
        {
            OpenConnection();
            try
            {
                object result = null;
                // The command is disposed before the comparison below, so only the boxed scalar
                // result is used after this block.
                using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
                {
                    // The analyte and calibrator names are literals in the SQL text, so this query
                    // takes no parameters.
                    mycommand.CommandText = "SELECT Concentration FROM CalibratorAnalyte WHERE (Analyte = 'Pyruvate') AND (CalibratorType = 'Calibrator1')";
                    mycommand.Prepare();
                    try
                    {
                        // ExecuteScalar returns null when no row matches, and any exception is
                        // swallowed, so result is null or a boxed value. Either way the test below
                        // then yields kind Two unless a double lies within 1e-10 of
                        // CALIBRATOR_PYRUVATE_CONCENTRATION.
                        result = mycommand.ExecuteScalar();
                    }
                    catch
                    {
                        // Doesn't exist
                    }
                }

                //We can't find the value in the database-> we have to asume the physical calibrator is #2
                if( result is double && Math.Abs( (double)result - CALIBRATOR_PYRUVATE_CONCENTRATION ) < 1e-10 )
                    return (uint)CalibratorType.One;
                else
                    return (uint)CalibratorType.Two;
            }
            finally
            {
                // Runs after either return path above, so the connection is closed however the
                // kind is chosen.
                CloseConnection();
            }
        }

        /// <summary>
        /// Update the blankminimum
        /// </summary>
        /// <param name="reagentTypeName">the reagent type to which the blank min is linked to</param>
        public void UpdateInitialBlankMin( string reagentTypeName )
        {
            // Writes the fixed value -25 to the initial absorbance blank minimum of every
            // linearity row of the given reagent type. Unlike UpdateInitialAbsorbanceBlankMin, it
            // takes no value from the caller and sends the value as Float.
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_InitialAbsorbanceBlankMin,
                    "ReagentTypeName" );

                mycommand.Parameters.Add( "pInitialAbsorbanceBlankMin", SqlDbType.Float ).Value = -25;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentTypeName;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets the initial absorbance blank maximum for all linearity rows of the reagent type;
        /// the int argument is sent as a Float parameter, so 40 is stored as 40.0.
        /// </summary>
        public void UpdateInitialBlankMax( string reagentTypeName, int value )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_InitialAbsorbanceBlankMax,
                    "ReagentTypeName" );

                mycommand.Parameters.Add( "pInitialAbsorbanceBlankMax", SqlDbType.Float ).Value = value;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentTypeName;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the blank slope maximum on every linearity row matching the reagent type name.
        /// There is no interval filter, so Normal and PreClinical rows get the same value.
        /// </summary>
        public void UpdateBlankSlopeMax( string reagentTypeName, double blankSlopeMax )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                    TABLENAME_ReagentTypeLinearityData,
                      ReagentTypeLinearityData_BlankSlopeMax,
                    "ReagentTypeName" );

                mycommand.Parameters.Add( "pBlankSlopeMax", SqlDbType.Float ).Value = blankSlopeMax;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentTypeName;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counterpart of UpdateBlankSlopeMax that writes the minimum column with the same matching
        /// rule.
        /// </summary>
        public void UpdateBlankSlopeMin( string reagentTypeName, double blankSlopeMin )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE {2} = ?",
                    TABLENAME_ReagentTypeLinearityData,
                      ReagentTypeLinearityData_BlankSlopeMin,
                    "ReagentTypeName" );

                mycommand.Parameters.Add( "pBlankSlopeMin", SqlDbType.Float ).Value = blankSlopeMin;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentTypeName;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates both interval columns of the ReagentType row in one statement, so the two values
        /// are always written together.
        /// </summary>
        public void UpdateCalibrationInterval( string reagentTypeName, TimeSpan calibrationInterval, TimeSpan maxAllowedCalibrationInterval )
        {
		    using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
		    {
			    mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ?, {2} = ? WHERE {3} = ?",
				    "ReagentType",
				    ReagentType_CalibrationInterval,
				    ReagentType_MaxAllowedCalibrationInterval,
				    "ReagentTypeName" );
			
			    // Intervals are stored as TimeSpan ticks of 100 ns, so one hour is sent as
			    // 36,000,000,000 and must be read back with TimeSpan.FromTicks.
			    mycommand.Parameters.Add( "pCalibrationInterval", SqlDbType.BigInt ).Value =
                    calibrationInterval.Ticks;
			    mycommand.Parameters.Add( "pMaxAllowedCalibrationInterval", SqlDbType.BigInt ).Value =
				    maxAllowedCalibrationInterval.Ticks;
			    mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentTypeName;
			    mycommand.Prepare();
			    mycommand.ExecuteNonQuery();
		    }
	      
	    }

        /// <summary>
        /// Sets StepsAfterSensor for the XYZPosition row with the given name; a null name becomes
        /// an empty string and matches only rows whose name is ''.
        /// </summary>
        public void UpdateSpecifiedZPosition( string positionName, int zPosition )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE Name = ?",
                    "XYZPosition",
                    "StepsAfterSensor" );

                mycommand.Parameters.Add( "pzPosition", SqlDbType.BigInt ).Value = zPosition;
                mycommand.Parameters.Add( "pPositionName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = positionName ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// Same update as UpdateSpecifiedZPosition, but the row name Washbin is a literal in the
        /// SQL, so only the step value is bound.
        /// </summary>
        public void UpdateWashBinZPosition( int washBinZPosition )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE Name = 'Washbin'",
                    "XYZPosition",
                    "StepsAfterSensor" );

                mycommand.Parameters.Add( "pWashBinZPosition", SqlDbType.BigInt ).Value = washBinZPosition;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The row name is built into the SQL text from the number, so reagentNr 3 targets the row
        /// named 'Reagent 3'; only the step value is a parameter.
        /// </summary>
        public void UpdateReagentZPosition( int reagentNr, int reagentZPosition )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE Name = {2}",
                    "XYZPosition",
                    "StepsAfterSensor",
                    string.Format( "'Reagent {0}'", reagentNr ) );

                mycommand.Parameters.Add( "pWashBinZPosition", SqlDbType.BigInt ).Value = reagentZPosition;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }    
        
        /// <summary>
        /// Writes the caller's blank minimum to the same column that UpdateInitialBlankMin sets to
        /// -25, here as a BigInt parameter, for every interval row of the reagent type; null
        /// becomes ''.
        /// </summary>
        public void UpdateInitialAbsorbanceBlankMin( string reagentType, int blankMin )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_InitialAbsorbanceBlankMin );
                
                mycommand.Parameters.Add( "pInitialAbsorbanceBlankMin", SqlDbType.BigInt ).Value = blankMin;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs two separate updates on one command: the sample volume in the linearity data, then
        /// the volume per injection in the composite linearity data. No interval filter is used, so
        /// every interval of the reagent gets the same values.
        /// </summary>
        public void UpdateReagentVolumes( string reagentType, int sampleVolume, int reagentVolume )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_SampleVolume );

                mycommand.Parameters.Add( "pSampleVolume", SqlDbType.BigInt ).Value = sampleVolume;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
                // The parameters are cleared before reuse because '?' binding is positional;
                // leftover parameters would shift or add to the next statement's values.
                mycommand.Parameters.Clear();
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentCompositeTypeName = ?",
                                TABLENAME_ReagentCompositeTypeLinData,
                                ReagentCompositeTypeLinData_VolumePerInjection );

                mycommand.Parameters.Add( "pVolumePerInjection", SqlDbType.BigInt ).Value = reagentVolume;
                // The composite name is the reagent type plus "Composite", for example
                // "GlucoseReagent" becomes "GlucoseReagentComposite". A null reagentType gives
                // just "Composite" here, though the first statement used ''.
                mycommand.Parameters.Add( "pReagentCompositeTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType + "Composite";
                mycommand.Prepare();
                // The two statements run one after the other outside any transaction, so an
                // exception here leaves the sample volume update already applied.
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same two-step update as the overload above, but each statement also matches
        /// LinearityInterval, so only the chosen interval, such as "Normal" or "PreClinical",
        /// changes.
        /// </summary>
        public void UpdateReagentVolumes( string reagentType, string linearityinterval, int sampleVolume, int reagentVolume )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = ? and LinearityInterval = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_SampleVolume );

                mycommand.Parameters.Add( "pSampleVolume", SqlDbType.BigInt ).Value = sampleVolume;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                mycommand.Parameters.Add( "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = linearityinterval ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
                mycommand.Parameters.Clear();
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentCompositeTypeName = ? and LinearityInterval = ?",
                                TABLENAME_ReagentCompositeTypeLinData,
                                ReagentCompositeTypeLinData_VolumePerInjection );

                mycommand.Parameters.Add( "pVolumePerInjection", SqlDbType.BigInt ).Value = reagentVolume;
                mycommand.Parameters.Add( "pReagentCompositeTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType + "Composite";
                mycommand.Parameters.Add( "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = linearityinterval ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Returns a two-element array, sample volume at index 0 and reagent volume per injection
        /// at index 1, in the raw stored units. Each value stays 0 when its row is missing or
        /// cannot be read.
        /// </summary>
        public int[] GetSampleReagentVolumes( string reagentType, string linearityinterval  )
        {
            int sampleVolume = 0;
            int reagentVolume = 0;
            object result = null;
            int[] returnvalue = new int[2];

            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                try
                {
                    mycommand.CommandText = "SELECT VolumePerInjection FROM ReagentCompositeTypeLinData WHERE ReagentCompositeTypeName = ? and LinearityInterval = ?";
                    mycommand.Parameters.Add( "pReagentCompositeTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType + "Composite";
                    mycommand.Parameters.Add( "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = linearityinterval ?? string.Empty;
                    mycommand.Prepare();
                    try
                    {
                        result = mycommand.ExecuteScalar();
                        // A missing row gives a null result, and a non-int boxed value also fails
                        // the unboxing cast; both are caught, leaving reagentVolume at 0.
                        reagentVolume = (int)result;                  
                        
                    }
                    catch
                    {
                        // Doesn't exist                
                    }
                    // Clearing before the second query is required because the same command object
                    // is reused and parameters bind by position.
                    mycommand.Parameters.Clear();
                    mycommand.CommandText = "SELECT SampleVolume FROM ReagentTypeLinearityData WHERE ReagentTypeName = ? and LinearityInterval = ?";
                    mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                    mycommand.Parameters.Add( "pLinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = linearityinterval ?? string.Empty;
                    mycommand.Prepare();
                    try
                    {
                        result = mycommand.ExecuteScalar();
                        // Read independently of the first query, so one volume can be found while
                        // the other stays 0.
                        sampleVolume = (int)result;
                    }
                    catch
                    {
                        // Doesn't exist                
                    }
                }
                catch
                {
                    // Doesn't exist
                }
            }
            // The array order is sample first and reagent second, the reverse of the order the
            // queries run in.
            returnvalue[0] = sampleVolume;
            returnvalue[1] = reagentVolume;
            return returnvalue;
        }
        /// <summary>
        /// Appends one text line for an analyte and interval to sb and returns the same builder. It
        /// shares readCmd with the other calls, so it clears its parameters first and sets its own
        /// SQL text each time.
        /// </summary>
        private StringBuilder AskForReagent( string analyteName, string linearityinterval, SqlCeCommand readCmd, StringBuilder sb )
        {           
            int sampleVolume = 0;
            int reagentVolume = 0;
            object result = null;
            readCmd.Parameters.Clear();
            try
            {
                // The names are put into the SQL as quoted literals built from analyteName:
                // "Glucose" becomes 'GlucoseReagentComposite' here and 'GlucoseReagent' in the
                // second query, so no parameters are bound.
                readCmd.CommandText = string.Format( "SELECT VolumePerInjection FROM ReagentCompositeTypeLinData WHERE ReagentCompositeTypeName = {0} and LinearityInterval = {1}",
                    string.Format( "'{0}ReagentComposite'", analyteName ),
                    string.Format( "'{0}'", linearityinterval ) );
                readCmd.Prepare();
                try
                {
                    result = readCmd.ExecuteScalar();
                    // If this read fails, reagentVolume stays 0, and the line below is still
                    // written, showing a reagent volume of 0.0.
                    reagentVolume = (int)result;

                }
                catch
                {
                    // Doesn't exist                
                }
                // Clearing here keeps readCmd free of parameters between the two queries.
                readCmd.Parameters.Clear();
                readCmd.CommandText = string.Format( "SELECT SampleVolume FROM ReagentTypeLinearityData WHERE ReagentTypeName = {0} and LinearityInterval = {1}",
                    string.Format( "'{0}Reagent'", analyteName ),
                    string.Format( "'{0}'", linearityinterval ) );
                readCmd.Prepare();
                try
                {
                    result = readCmd.ExecuteScalar();
                    sampleVolume = (int)result;
                    // Volumes are stored in tenths of a microlitre: a stored sample of 15 and
                    // reagent of 125 print as "Glucose, Sample Volume 1.5 µL, Reagent Volume 12.5
                    // µL". The line is appended only when the sample volume read succeeds.
                    sb.Append( string.Format( "{0}, Sample Volume {1:F1} µL, Reagent Volume {2:F1} µL \n", analyteName, sampleVolume / 10.0, reagentVolume / 10.0) );
                }
                catch
                {
                    // Doesn't exist                
                }
            }
            catch
            {
                // Doesn't exist
            }
            // The caller's builder is returned, so callers can ignore the return value as
            // GetSampleReagentVolumes does.
            return sb;
        }
        /// <summary>
        /// Gets the current reagent volumes in the database
        /// </summary>
        /// <returns>Returns a <see cref="StringBuilder"/> with the current reagent volumes</returns>
        public StringBuilder GetSampleReagentVolumes()
        {
            // Builds one report of the Normal section and then the Low (PreClinical) section, with
            // every AskForReagent call sharing one command that is disposed at the end.
            StringBuilder sb = new StringBuilder();
            SqlCeCommand readCmd = mainConnection.CreateCommand();
            sb.Append( "Normal linearity interval:\n" );
            AskForReagent( "Glucose", "Normal", readCmd, sb);
            AskForReagent( "Lactate", "Normal", readCmd, sb );
            AskForReagent( "Pyruvate", "Normal", readCmd, sb );
            AskForReagent( "Glycerol", "Normal", readCmd, sb );
            // Glutamate is only queried for the Normal interval, so the Low section lists at most
            // four analytes.
            AskForReagent( "Glutamate", "Normal", readCmd, sb );
            sb.Append( "\n" );
            sb.Append( "Low linearity interval:\n" );
            AskForReagent( "Glucose", "PreClinical", readCmd, sb );
            AskForReagent( "Lactate", "PreClinical", readCmd, sb );
            AskForReagent( "Pyruvate", "PreClinical", readCmd, sb );
            AskForReagent( "Glycerol", "PreClinical", readCmd, sb );
            sb.Append( "\n" );
            // The command is disposed by hand rather than in a using block; AskForReagent catches
            // its own exceptions, so this line is reached after the appends.
            readCmd.Dispose();
            return sb;
        }

       
        /// <summary>
        /// Returns the same kind of report limited to one interval code or one analyte code.
        /// Matching is exact and case-sensitive, and a null or unknown code hits default and
        /// returns an empty builder.
        /// </summary>
        public StringBuilder GetSampleReagentVolumes( string linearityIntervalOrAnalyte )
        {
            StringBuilder sb = new StringBuilder();
            SqlCeCommand readCmd = mainConnection.CreateCommand();
            // NRM and PRE select an interval for all analytes; GLU, LAC, PYR and GLY select one
            // analyte in both intervals; GLT gives only the Normal line.
            switch( linearityIntervalOrAnalyte )
            {
                case "NRM":// Normal
                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Glucose", "Normal", readCmd, sb );
                    AskForReagent( "Lactate", "Normal", readCmd, sb );
                    AskForReagent( "Pyruvate", "Normal", readCmd, sb );
                    AskForReagent( "Glycerol", "Normal", readCmd, sb );
                    AskForReagent( "Glutamate", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    break;
                case "PRE":// PreClinical
                    sb.Append( "Low linearity interval:\n" );
                    AskForReagent( "Glucose", "PreClinical", readCmd, sb );
                    AskForReagent( "Lactate", "PreClinical", readCmd, sb );
                    AskForReagent( "Pyruvate", "PreClinical", readCmd, sb );
                    AskForReagent( "Glycerol", "PreClinical", readCmd, sb );
                    sb.Append( "\n" );
                    break;

                case "GLU":// Glucose

                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Glucose", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    sb.Append( "Low linearity interval:\n" );
                    AskForReagent( "Glucose", "PreClinical", readCmd, sb );
                    sb.Append( "\n" );
                    break;

                case "LAC":// Lactate

                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Lactate", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    sb.Append( "Low linearity interval:\n" );
                    AskForReagent( "Lactate", "PreClinical", readCmd, sb );
                    sb.Append( "\n" );
                    break;

                case "PYR":// Pyruvate
                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Pyruvate", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    sb.Append( "Low linearity interval:\n" );
                    AskForReagent( "Pyruvate", "PreClinical", readCmd, sb );
                    sb.Append( "\n" );
                    break;

                case "GLY":// Glycerol
                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Glycerol", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    sb.Append( "Low linearity interval:\n" );
                    AskForReagent( "Glycerol", "PreClinical", readCmd, sb );
                    sb.Append( "\n" );
                    break;
                // Glutamate has no Low interval section in any of these reports.
                case "GLT":// Glutamate
                    sb.Append( "Normal linearity interval:\n" );
                    AskForReagent( "Glutamate", "Normal", readCmd, sb );
                    sb.Append( "\n" );
                    break;
                // An unmatched code appends nothing, so the caller gets an empty builder rather
                // than an error.
                default:
                    break;

            }
          
            readCmd.Dispose();
            return sb;
        }

        

        /// <summary>
        /// Sets Capacity for the ReagentCompositeType rows whose ReagentType matches; null is sent
        /// as ''.
        /// </summary>
        public void UpdateReagentCapacity( string reagentType, uint capacity )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentType = ?",
                    "ReagentCompositeType",
                    "Capacity" );

                // The value is stored in tenths, like the volumes read by AskForReagent, so a
                // capacity of 25 is stored as 250.
                mycommand.Parameters.Add( "pCapacity", SqlDbType.BigInt ).Value = capacity*10;
                mycommand.Parameters.Add( "pReagentType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the delay, counted in intervals, to the GlucoseReagent row of ReagentType; the
        /// reagent name is a literal in the SQL, so the delay is the only bound value.
        /// </summary>
        public void SetGlucoseDelay( uint delay ) 
        {
                      using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = {2}",
                    "ReagentType",
                    ReagentType_DelayTimeInIntervals,
                    string.Format("'{0}'", "GlucoseReagent" ));
                mycommand.Parameters.Add( "pCapacity", SqlDbType.BigInt ).Value = delay;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Reads back the value written by SetGlucoseDelay through GetSingle keyed on
        /// ReagentTypeName = 'GlucoseReagent'.
        /// </summary>
        public uint GetGlucoseDelay()
        {
            // The returned object must be a boxed int for the unboxing cast to succeed; it is then
            // converted to uint.
            return (uint)(int)GetSingle("ReagentType", ReagentType_DelayTimeInIntervals, "ReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE, "GlucoseReagent");
        }

        /// <summary>
        /// Stores the reagent life as ticks of a whole number of days on every linearity row of the
        /// reagent type.
        /// </summary>
        public void SetReagentLife( string reagentType, int life )
        {
            using(SqlCeCommand mycommand = mainConnection.CreateCommand())
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = ?",
                    TABLENAME_ReagentTypeLinearityData,
                    "Life" );
                // TimeSpan.FromDays turns days into ticks, so a life of 30 is stored as
                // 25,920,000,000,000.
                mycommand.Parameters.Add( "pCapacity", SqlDbType.BigInt ).Value = TimeSpan.FromDays( life ).Ticks;
                mycommand.Parameters.Add( "pReagentTypeName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentType ?? string.Empty;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Reads the PyruvateReagent PreClinical linearity limit via GetSingle with two key columns
        /// and key values.
        /// </summary>
        public uint GetPyruvatePreclinicalLinearityLimit()
        {

            // The stored value must be a boxed double; the conversion to uint drops the fraction,
            // so 12.7 comes back as 12.
            return (uint)(double)GetSingle(TABLENAME_ReagentTypeLinearityData, ReagentTypeLinearityData_LinearityLimit, "ReagentTypeName", "LinearityInterval", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE, "PyruvateReagent", "PreClinical");
        }
        /// <summary>
        /// Writes the limit read by GetPyruvatePreclinicalLinearityLimit, with the reagent and
        /// interval names as SQL literals and only the level bound.
        /// </summary>
        public void SetPyruvatePreclinicalLinearityLimit( uint level )
        {
             using(SqlCeCommand mycommand = mainConnection.CreateCommand())
            {
                mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE ReagentTypeName = {2} AND LinearityInterval = {3}",                   
                    TABLENAME_ReagentTypeLinearityData,
                    ReagentTypeLinearityData_LinearityLimit,                 
                    string.Format( "'{0}'", "PyruvateReagent" ),
                    string.Format( "'{0}'", "PreClinical" ));
                mycommand.Parameters.Add( "pCapacity", SqlDbType.BigInt ).Value = level;
                mycommand.Prepare();
                mycommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets the upper response limit for LactateReagent, Normal interval, on the Calibrator1
        /// row only. Errors are written to the service log and not rethrown, so the caller cannot
        /// tell if the update failed.
        /// </summary>
        public void SetLactateCalibratorResponseUpperLimit( double upperLimit )
        {
            using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
            {
                try
                {
                    mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE CalibratorType = {2} AND ReagentType = {3} AND LinearityInterval = {4}",
                        TABLENAME_CalibratorResponseConstraint,
                        CalibratorResponseConstraint_ResponseLimitMax,
                        string.Format( "'{0}'", "Calibrator1" ),
                        string.Format( "'{0}'", "LactateReagent" ),
                        string.Format( "'{0}'", "Normal" ) );
                    mycommand.Parameters.Add( "pCapacity", SqlDbType.Float ).Value = upperLimit;
                    mycommand.Prepare();
                    mycommand.ExecuteNonQuery();
                }
                catch ( Exception ex )
                {
                    // Only the exception message is logged, in the form "Error: <message>".
                    Common.LogMaster.AppendServiceLog( string.Format( "Error: {0}", ex.Message ) );
                }
            }
        }

        /// <summary>
        /// Updates the remaining volume for the specified reagent composite
        /// </summary>
        /// <param name="rackType">The rack type the composite resides in</param>
        /// <param name="individualCode">The unique id of the composite and rack</param>
        /// <param name="expireDate">The date the reagent expires</param>
        /// <param name="reagentCompositeType">The composite reagent type</param>
        public void UpdateReagentCompositeRemainingVolume( int rackType, int individualCode, DateTime expireDate, string reagentCompositeType, int newRemainingVolume )
        {
            // Opens the connection itself and closes it in the finally block, so unlike most
            // methods here it does not need an open connection beforehand.
            OpenConnection();

            try
            {
                using( SqlCeCommand mycommand = mainConnection.CreateCommand() )
                {
                    // The row is found by four keys together: rack type code, rack individual
                    // code, rack expiry date and composite type. All four must match for the
                    // remaining volume to change.
                    mycommand.CommandText = string.Format( "UPDATE {0} SET {1} = ? WHERE {2} = ? AND {3} = ? AND {4} = ? AND {5} = ?",
                        TABLENAME_ReagentComposite,
                        "RemainingVolume",
                        "RackTypeCode",
                        "RackIndividualCode",
                        "RackExpireDate",
                        "CompositeType" );

                    // The parameters are added in the same order as the five placeholders above:
                    // value first, then the four keys.
                    mycommand.Parameters.Add( "pRemaingVolume", SqlDbType.Int ).Value = newRemainingVolume;
                    mycommand.Parameters.Add( "pRackType", SqlDbType.Int ).Value = rackType;
                    mycommand.Parameters.Add( "pIndividualCode", SqlDbType.Int ).Value = individualCode;
                    mycommand.Parameters.Add( "pExpireDate", SqlDbType.DateTime ).Value = expireDate;
                    mycommand.Parameters.Add( "pCompositeType", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE ).Value = reagentCompositeType;
                    mycommand.Prepare();
                    mycommand.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs even if the update throws, so the connection is closed on both success and
                // error.
                CloseConnection();
            }
        }
    }
}
