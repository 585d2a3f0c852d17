using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlServerCe;

#region using custom libraries
using MILEDEX.Database;
using MILEDEX.OSAccess;
#endregion

namespace MILEDEX.DatabaseAdminCe
{
	public partial class IscusDBAdmin : IDatabaseAdminCe
	{

		#region IDatabaseAdmin Members

		/// <summary>
		/// Stores a new unit in the database.
		/// </summary>
		/// <param name="unit">A string representing the name of the new unit.</param>
		/// <param name="isMolar">True, if the unit is molar.</param>
		/// <param name="slope">The value by which the result must be multiplied.</param>
		public void AddUnit(String unit, Boolean isMolar, Double slope)
		{
			// Open Connection
			this.OpenConnection();

			try
			{
				using(SqlCeCommand toExecute = mainConnection.CreateCommand())
				{					
					toExecute.CommandText = ConstructInsertInto
						(TABLENAME_Unit, 
                            Unit_UnitName, 
                            Unit_IsMolar, 
                            Unit_Slope);
					
					// These are bound by position to the unit name, molar flag and slope columns,
					// in that order.
					toExecute.Parameters.Add("pName", System.Data.SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = unit;					
					toExecute.Parameters.Add("pIsMolar", SqlDbType.Bit).Value = isMolar;
					toExecute.Parameters.Add("pSlope", SqlDbType.Float).Value = slope;

					toExecute.Prepare();
					toExecute.ExecuteNonQuery();
				}
			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}		

		private static string SQLCreateVialLocation()
		{
			// IDENTITY (0,1) makes the first row's ID 0, not 1.
			return string.Format
                ("CREATE TABLE {0} (\t{1} int IDENTITY (0,1) NOT NULL, \t{2} int NOT NULL, \t{3} int NOT NULL, \t{4} bit NOT NULL)",
				TABLENAME_VialLocation,
				"ID",
				"RackType",
				"XYZPosition",
				VialLocation_IsControl);
		}

		private void AddVialLocation(Boolean isControl, Int32 rackType, Int32 xyzPosition)
		{
			// Open Connection
			this.OpenConnection();

			try
			{
				using(SqlCeCommand toExecute = mainConnection.CreateCommand())
				{					
					toExecute.CommandText = ConstructInsertInto(TABLENAME_VialLocation, "RackType", "XYZPosition", VialLocation_IsControl);

					toExecute.Parameters.Add("pRackType", SqlDbType.Int).Value = rackType;
					toExecute.Parameters.Add("pXYZPosition", SqlDbType.Int).Value = xyzPosition;
					toExecute.Parameters.Add("pIsControl", SqlDbType.Bit).Value = isControl;

					toExecute.Prepare();

					toExecute.ExecuteNonQuery();
				}
			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}		

		public void SetVialType(Int32 vialNumber, Boolean setToControlSample)
		{
			// Open Connection
			this.OpenConnection();

			try
			{
				using(SqlCeCommand toExecute = mainConnection.CreateCommand())
				{					
					// This flags every vial-location row whose XYZPosition references a position
					// row carrying the given vial number. If no position row matches, nothing
					// changes.
					toExecute.CommandText = string.Format("UPDATE {0} SET {0}.{2} = ? WHERE Exists(SELECT * FROM XYZPosition WHERE ({0}.{3} = {1}.{4}) AND ({1}.{5} = ?))",
						TABLENAME_VialLocation,
						"XYZPosition",
						VialLocation_IsControl,
						"XYZPosition",
                        "ID", 
						XYZPosition_VialPosition_nullable);
					
					toExecute.Parameters.Add("pSetToControlSample", SqlDbType.Bit).Value = setToControlSample;
					toExecute.Parameters.Add("pVialPosition", SqlDbType.Int).Value = vialNumber;

					toExecute.Prepare();

					toExecute.ExecuteNonQuery();
				}
			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}

		private static string SQLCreateXYZPosition()
		{
			return string.Format
                ("CREATE TABLE {0} (" +
				"\t{1} int IDENTITY (0,1) NOT NULL, " +
				"\t{2} nvarchar (50) NULL, " +
				"\t{3} int NOT NULL, " +
				"\t{4} int NULL, " +
				"\t{5} int NULL, " +
				"\t{6} int NULL, " +
				"\t{7} int NULL, " +
				"\t{8} int NULL, " +
				"\t{9} int NULL " +
				")", 
				"XYZPosition", 
				"ID", 
				"Name", 
				XYZPosition_XPos,
				XYZPosition_ZPos_nullable,
				XYZPosition_ReaPos_nullable,
				XYZPosition_HatchPos_nullable,
				"StepsAfterSensor",
				"BottlePosition",
				XYZPosition_VialPosition_nullable);
		}

		private void AddXYZPosition_Special(String name, Int32 xPos, 
			Boolean useZPos, Int32 zPos, 
			Boolean useReaPos, Int32 reaPos,
			Boolean useHatchPos, Int32 hatchPos,
			Boolean useStepsAfterSensor, Int32 stepsAfterSensor,
			Boolean setBottlePosition, Int32 bottlePositionNo,
			Boolean setVialPosition, Int32 vialPositionNo)
		{
			// Open Connection
			this.OpenConnection();
			try
			{
				using(SqlCeCommand toExecute = mainConnection.CreateCommand())
				{					
					toExecute.CommandText = ConstructInsertInto
                        ("XYZPosition", 
                             "Name", 
                             XYZPosition_XPos, 
                             XYZPosition_ZPos_nullable,
                             XYZPosition_ReaPos_nullable,
                             XYZPosition_HatchPos_nullable,
                             "StepsAfterSensor",
                             "BottlePosition",
                             XYZPosition_VialPosition_nullable);
					
					// These parameters are bound by position, so they must follow the column order
					// given to ConstructInsertInto.
					toExecute.Parameters.Add("pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
					toExecute.Parameters.Add("pXPos", SqlDbType.Int).Value = xPos;
					
					// Each optional column is written as NULL unless its flag is set. The
					// parameter is added either way so the positional order still matches the
					// column list.
					if (useZPos) toExecute.Parameters.Add("pZPos", SqlDbType.Int).Value = zPos;
					else toExecute.Parameters.Add("pZPos", SqlDbType.Int).Value =DBNull.Value;
					
					if (useReaPos) toExecute.Parameters.Add("pReaPos", SqlDbType.Int).Value = reaPos;
					else toExecute.Parameters.Add("pReaPos", SqlDbType.Int).Value =DBNull.Value;
					
					if (useHatchPos) toExecute.Parameters.Add("pHatchPos", SqlDbType.Int).Value = hatchPos;
					else toExecute.Parameters.Add("pHatchPos", SqlDbType.Int).Value =DBNull.Value;

					if (useStepsAfterSensor) toExecute.Parameters.Add("pStepsAfterSensor", SqlDbType.Int).Value = stepsAfterSensor;
					else toExecute.Parameters.Add("pStepsAfterSensor", SqlDbType.Int).Value =DBNull.Value;

					if (setBottlePosition) toExecute.Parameters.Add("pBottlePosition", SqlDbType.Int).Value = bottlePositionNo;
					else toExecute.Parameters.Add("pBottlePosition", SqlDbType.Int).Value =DBNull.Value;

					if (setVialPosition) toExecute.Parameters.Add("pVialPositionNo", SqlDbType.Int).Value = vialPositionNo;
					else toExecute.Parameters.Add("pVialPositionNo", SqlDbType.Int).Value =DBNull.Value;

					toExecute.Prepare();

					toExecute.ExecuteNonQuery();
				}

			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}
		
		/// <summary>
		/// This sets the reagent position, steps after sensor and bottle number. Z, hatch and vial
		/// position are left NULL.
		/// </summary>
		private void AddXYZPositionCannula_Reagent_ISCUSClassic(String name, Int32 xPos, Int32 reaPos, Int32 stepsAfterSensor, Int32 bottlePositionNo)
		{
			// Add the XYZPosition
			this.AddXYZPosition_Special(name, xPos,
				false, 0,
				true, reaPos,
				false, 0,
				true, stepsAfterSensor,
				true, bottlePositionNo,
				false, 0);
		}

        /// <summary>
        /// This is the same as the classic reagent entry, except the hatch column is set to
        /// HATCH_CLOSE_POSITION_FORSCUS.
        /// </summary>
        private void AddXYZPositionCannula_Reagent_Bottle(String name, Int32 xPos, Int32 reaPos, Int32 stepsAfterSensor, Int32 bottlePositionNo)
		{
			// Add the XYZPosition
			this.AddXYZPosition_Special(name, xPos,
				false, 0,
				true, reaPos,
				true, HATCH_CLOSE_POSITION_FORSCUS,
				true, stepsAfterSensor,
				true, bottlePositionNo,
				false, 0);
			}

		/// <summary>
		/// This links the position to a vial number instead of a bottle, with the hatch at
		/// HATCH_CLOSE_POSITION_FORSCUS.
		/// </summary>
		private void AddXYZPositionCannula_Reagent_Vial(String name, Int32 xPos, Int32 reaPos, Int32 stepsAfterSensor, Int32 vialPositionNo)
		{
			// Add the XYZPosition
			this.AddXYZPosition_Special(name, xPos,
				false, 0,
				true, reaPos,
				true, HATCH_CLOSE_POSITION_FORSCUS,
				true, stepsAfterSensor,
				false, 0,
				true, vialPositionNo);
		}
		
		/// <summary>
		/// The vial position goes into the hatch column, and the reagent and Z columns stay NULL.
		/// </summary>
		private void AddXYZPositionCannula_Vial_ISCUSClassic(String name, Int32 xPos, Int32 vialPos, Int32 stepsAfterSensor, Int32 vialPositionNo)
		{
			// Add the XYZPosition
			this.AddXYZPosition_Special(name, xPos,
				false, 0,
				false, 0,
				true, vialPos,
				true, stepsAfterSensor,
				false, 0,
				true, vialPositionNo);
		}

        public Int32 GetXYZPositionFromName(String name)
        {
            // Open Connection
            this.OpenConnection();
            try
            {
                using (SqlCeCommand toExecute = mainConnection.CreateCommand())
                {
                    toExecute.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2} = ?", "ID", "XYZPosition", "Name");
                    toExecute.Parameters.Add("pName", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = name;
						
                    // ExecuteScalar returns null when no row has this name, and unboxing null to
                    // Int32 throws. If several rows share the name, the first returned ID is used.
                    return ((Int32)toExecute.ExecuteScalar());		
                }
            }
            finally
            {
                // Close Connection
                this.CloseConnection();
            }
        }
        

		/// <summary>
		/// Stores a new speed value for the pipetting.
		/// </summary>
		/// <param name="speed">The new speed value.</param>
		/// <returns>The stored value.</returns>
		public UInt32 SetSyringeSpeed(UInt32 speed)
		{						
			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				// Unlike the insert methods, this neither opens nor closes the connection, so
				// mainConnection must already be open. The UPDATE has no WHERE clause, so every
				// Machine row receives the value.
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Speed_Pipetting_Aspirate);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Int).Value = speed;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetSyringeSpeed();
		}

		/// <summary>
		/// Stores a new speed low value for the cannula pipetting.
		/// </summary>
		/// <param name="speed">The new speed low value.</param>
		/// <returns>The stored value.</returns>
		public UInt32 SetSyringeSpeedLow(UInt32 speed)
		{						
			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Speed_Pipetting_Low);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Int).Value = speed;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetSyringeSpeedLow();
		}

		/// <summary>
		/// Gets the speed value for the pipetting.
		/// </summary>
		/// <returns>The speed value.</returns>
		public UInt32 GetSyringeSpeed()
		{
			// A NULL column reads as 0. A non-null value is unboxed as Int32 first, since unboxing
			// straight to UInt32 would throw.
			Object result = GetSingle("Machine", Machine_Speed_Pipetting_Aspirate);
			if(!(result is System.DBNull))
				return ((UInt32)((Int32)result));
			else
				return (0);
		}

		/// <summary>
		/// Gets the speed low value for the cannula pipetting.
		/// </summary>
		/// <returns>The speed low value.</returns>
		public UInt32 GetSyringeSpeedLow()
		{
			Object result = GetSingle("Machine", Machine_Speed_Pipetting_Low);
			if(!(result is System.DBNull))
				return ((UInt32)((Int32)result));
			else
				return (0);
		}

		/// <summary>
		/// Stores a new ramp value for the pipetting
		/// </summary>
		/// <param name="ramp">The new ramp value.</param>
		/// <returns>The stored value.</returns>
		public UInt32 SetSyringeRamp(UInt32 ramp)
		{						
			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Ramp_Pipetting_Aspirate);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Int).Value = ramp;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetSyringeRamp();
		}

		/// <summary>
		/// Stores a new ramp low value for the cannula pipetting.
		/// </summary>
		/// <param name="ramp">The new ramp low value.</param>
		/// <returns>The stored value.</returns>
		public UInt32 SetSyringeRampLow(UInt32 ramp)
		{						
			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Ramp_Pipetting_Low);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Int).Value = ramp;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetSyringeRampLow();
		}

		/// <summary>
		/// Gets the ramp value for the pipetting.
		/// </summary>
		/// <returns>The ramp value.</returns>
		public UInt32 GetSyringeRamp()
		{
			Object result = GetSingle("Machine", Machine_Ramp_Pipetting_Aspirate);
			if(!(result is System.DBNull))
				return ((UInt32)((Int32)result));
			else
				return (0);
		}

		/// <summary>
		/// Gets the ramp low value for the cannula pipetting.
		/// </summary>
		/// <returns>The ramp low value.</returns>
		public UInt32 GetSyringeRampLow()
		{
			Object result = GetSingle("Machine", Machine_Ramp_Pipetting_Low);
			if(!(result is System.DBNull))
				return ((UInt32)((Int32)result));
			else
				return (0);
		}

		/// <summary>
		/// Gets the size value for the pipetting.
		/// </summary>
		/// <returns>The capacity value.</returns>
		public UInt32 GetSyringeSize()
		{
			Object result = GetSingle("Machine", Machine_Factor_Pipettor_deciul_To_uStep);

			Double factor = 0;
			if(!(result is System.DBNull))
				factor = ((Double)result);

			// This maps the stored factor back to a size in µl. 3628 gives 100, 1451 gives 250,
			// and 725 gives 500, so the thresholds sit between the three factors. A factor of 700
			// or less, including the 0 stored for an unknown size or a NULL column, gives 0.
			if(factor >= 3000)
				return (100);
			else if(factor >=1000)
				return (250);
			else if(factor > 700)
				return (500);
			else
				return (0);
		}

		/// <summary>
		/// Stores a new size value for the pipetting.
		/// </summary>
		/// <param name="size">The new size value in µl.</param>
		/// <returns>The stored size value.</returns>
		public UInt32 SetSyringeSize(UInt32 size)
		{
			// Because the result is read back through GetSyringeSize, an unsupported size returns
			// 0 rather than the value passed in.
			Double factor = 0;
			switch(size)
			{
				case 100:
					// The factor times the syringe size is the same for all three sizes, 362834.6
					// for each (3628.3464570 * 100, 1451.3385828 * 250, 725.6692914 * 500). A
					// larger syringe therefore needs proportionally fewer steps per unit volume.
					// Any other size leaves the factor at 0.
					factor = 3628.3464570d;
					break;
				case 250:
					factor = 1451.3385828d;
					break;
				case 500:
					factor = 725.6692914d;
					break;
			}

			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Factor_Pipettor_deciul_To_uStep);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Float).Value = factor;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetSyringeSize();
		}

		/// <summary>
		/// Stores a new speed value for the waste pump.
		/// </summary>
		/// <param name="speed">The new speed value.</param>
		/// <returns>The stored value.</returns>
		public UInt32 SetWastePumpSpeed(UInt32 speed)
		{
						
			// Store the setting in the database.
			using(SqlCeCommand toExecute = this.mainConnection.CreateCommand())
			{
				toExecute.CommandText = String.Format("UPDATE {0} SET {1} = ?", "Machine", Machine_Speed_ReturnPump);
				toExecute.Parameters.Add("pCapacity", SqlDbType.Int).Value = speed;

				toExecute.Prepare();
				toExecute.ExecuteNonQuery();
			}

			// Get the setting from the database
			return this.GetWastePumpSpeed();
		}

		/// <summary>
		/// Gets the speed value for the waste pump.
		/// </summary>
		/// <returns>The speed value.</returns>
		public UInt32 GetWastePumpSpeed()
		{
			Object result = GetSingle("Machine", Machine_Speed_ReturnPump);
			if(!(result is System.DBNull))
				return ((UInt32)((Int32)result));
			else
				return (0);
		}

		/// <summary>
		/// Adds a series of recordings to the database.
		/// </summary>
		public void AddMDMeasurement(Int32[] recordings, DateTime[] measurementTimes, 
			DateTime[] injectionTimes, UInt32[] attempts, 
			String[] theVialIDs, Double[] theConcentrations, 
			Int32[] measurementStatus, 
			UInt32[] waterValue, UInt32[] offset,
			Double[] A, Double[] B, Double[] C, Double[] D)
		{
			// Open Connection
			this.OpenConnection();

			try
			{
				using(SqlCeCommand toExecute = mainConnection.CreateCommand())
				{					
					toExecute.CommandText = ConstructInsertInto(TABLENAME_MDMeasurement, 
						"Recording",
						"Calibration",
						MDMeasurement_MeasurementTimestamp,
						"Attempt",
						"Concentration",
						"MeasurementStatus",
                        MDMeasurement_VialID_nullable,
						"WaterValue",
						"Offset",
						"InjectionTime",
						"A",
						"B",
						"C",
						"D");

					// The command is prepared once, and only the parameter values change per row.
					// The parameters are added in the same order as the column list above.
					SqlCeParameter pRecording, pMeasurementTimestamp, pAttempt, pConcentration, pMeasurementStatus, pVialID, pWaterValue, pOffset, pInjectionTimestamp;
					SqlCeParameter pA, pB, pC, pD;
					pRecording = toExecute.Parameters.Add("pRecording", SqlDbType.Int);
					// Calibration is always written as NULL by this method.
					toExecute.Parameters.Add("pCalibration", SqlDbType.Int).Value = DBNull.Value; 
					pMeasurementTimestamp = toExecute.Parameters.Add("pMeasurementTimestamp", SqlDbType.DateTime);
					pAttempt = toExecute.Parameters.Add("pAttempt", SqlDbType.Int);
					pConcentration = toExecute.Parameters.Add("pConcentration", SqlDbType.Float);
					pMeasurementStatus = toExecute.Parameters.Add("pMeasurementStatus", SqlDbType.Int);
					pVialID = toExecute.Parameters.Add("pVialID", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE);
					pWaterValue = toExecute.Parameters.Add("pWaterValue", SqlDbType.Int);
					pOffset = toExecute.Parameters.Add("pOffset", SqlDbType.Int);
					pInjectionTimestamp = toExecute.Parameters.Add("pInjectionTime", SqlDbType.DateTime);
					pA = toExecute.Parameters.Add("pA", SqlDbType.Float);
					pB = toExecute.Parameters.Add("pB", SqlDbType.Float);
					pC = toExecute.Parameters.Add("pC", SqlDbType.Float);
					pD = toExecute.Parameters.Add("pD", SqlDbType.Float);
				
					toExecute.Prepare();

					// The row count comes from recordings. Every other array must hold at least as
					// many elements, or indexing throws before the remaining rows are written. No
					// transaction is used, so rows inserted before a failure stay stored.
					for(Int32 i = 0; i < recordings.Length; ++i)
					{
					    pRecording.Value = recordings[i];
						pMeasurementTimestamp.Value = measurementTimes[i];
						pAttempt.Value = attempts[i];
						pConcentration.Value = theConcentrations[i];
						pMeasurementStatus.Value = measurementStatus[i];
						pVialID.Value = theVialIDs[i];
						pInjectionTimestamp.Value = injectionTimes[i];
						pWaterValue.Value = waterValue[i];
						pOffset.Value = offset[i];
						pA.Value = A[i];
						pB.Value = B[i];
						pC.Value = C[i];
						pD.Value = D[i];
						toExecute.ExecuteNonQuery();
					}
				}
			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}

		/// <summary>
		/// Adds a recording and its curve samples to the database.
		/// </summary>
		public void AddMDMeasurementAndSamples(int recording, int calibration, DateTime measurementTime,
			DateTime injectionTime, uint attempt, string vialID, double theConcentration, int measurementStatus,
			uint waterValue, uint offset, double A, double B, double C, double D,
			uint[] theSamples, uint[] theTimes, bool setCalibrationToNull)
		{
			// Open Connection
			this.OpenConnection();
			
			try
			{
				// The transaction is begun first, but the lookup below runs before the command is
				// given the transaction at 637. Only the inserts that follow are covered by the
				// rollback.
				SqlCeTransaction toTransact = mainConnection.BeginTransaction();
				SqlCeCommand toExecute = mainConnection.CreateCommand();

				try
				{
					toExecute.CommandText = string.Format("Select {0} From {1} Where {2} = ? And {3} = ?", "Attempt", TABLENAME_MDMeasurement, "Recording", MDMeasurement_MeasurementTimestamp);
					toExecute.Parameters.Add("pRecording", SqlDbType.Int).Value = recording;
					toExecute.Parameters.Add("pMeasurementTimestamp", SqlDbType.DateTime).Value = measurementTime;
					toExecute.Prepare();
                    
					SqlCeDataReader toRead = toExecute.ExecuteReader();

					UInt32 storedAttempt = 0, maxAttempt = 0;			
					// The reader is closed before the command is reused for the insert, since it
					// still holds the command's results.
					try
					{
						while(toRead.Read())
						{
							storedAttempt = (UInt32) toRead.GetInt32(0);
							if(maxAttempt < storedAttempt)
								maxAttempt = storedAttempt;
						}
						// This moves the attempt number past any attempt already stored for the
						// same recording and timestamp. For example, with stored attempts 1 and 2,
						// a requested attempt of 2 becomes 3, while a requested attempt of 5 stays
						// 5. With no matching rows, maxAttempt stays 0, so any attempt of 1 or
						// more is kept as given.
						if(maxAttempt >= attempt)
							attempt = maxAttempt + 1;
					}
					finally
					{
						// Close reader
						toRead.Close();
						toRead.Dispose();
					}				

					// Clear the parameter collection, so you can use it again
					toExecute.Parameters.Clear();

					toExecute.Transaction = toTransact;

					// Add MDMeasurement
					toExecute.CommandText = ConstructInsertInto(TABLENAME_MDMeasurement, 
						"Recording",
						"Calibration",
						MDMeasurement_MeasurementTimestamp,
						"Attempt",
						"Concentration",
						"MeasurementStatus",
						"WaterValue",
						"Offset",
						MDMeasurement_HasCurveData,
						MDMeasurement_VialID_nullable,
						"InjectionTime",
						"A",
						"B",
						"C",
						"D");

					// Parameters are bound by position to the "?" markers. They must be added in
					// the same order as the column list above.
					toExecute.Parameters.Add("pRecording", SqlDbType.Int).Value = recording;
					if(setCalibrationToNull)
						toExecute.Parameters.Add("pCalibration", SqlDbType.Int).Value = DBNull.Value;
					else
						toExecute.Parameters.Add("pCalibration", SqlDbType.Int).Value = calibration;
					
					toExecute.Parameters.Add("pMeasurementTimestamp", SqlDbType.DateTime).Value = measurementTime;
					toExecute.Parameters.Add("pAttempt", SqlDbType.Int).Value = attempt;
					toExecute.Parameters.Add("pConcentration", SqlDbType.Float).Value = theConcentration;
					toExecute.Parameters.Add("pMeasurementStatus", SqlDbType.Int).Value = measurementStatus;
					// The unsigned values are cast to int to match the Int column type.
					toExecute.Parameters.Add("pWaterValue", SqlDbType.Int).Value = (int)waterValue;
					toExecute.Parameters.Add("pOffset", SqlDbType.Int).Value = (int)offset;
					// The curve-data flag is true only for a non-empty sample array. An empty,
					// non-null array still takes the branch below but inserts no points.
					toExecute.Parameters.Add("pBit", SqlDbType.Bit).Value 
						= (theSamples != null && theSamples.Length > 0);
					
					if(vialID != null)
						toExecute.Parameters.Add("pVialId", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = vialID;
					else
						toExecute.Parameters.Add("pVialId", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = DBNull.Value;

					toExecute.Parameters.Add("pInjectionTime", SqlDbType.DateTime).Value = injectionTime;
					toExecute.Parameters.Add("pA", SqlDbType.Float).Value = A;
					toExecute.Parameters.Add("pB", SqlDbType.Float).Value = B;
					toExecute.Parameters.Add("pC", SqlDbType.Float).Value = C;
					toExecute.Parameters.Add("pD", SqlDbType.Float).Value = D;

					try
					{
						toExecute.Prepare();
						toExecute.ExecuteNonQuery();
				
						// Add Recording curve values
						if(theSamples != null)
						{
							// Execute "SELECT @@IDENTITY"
							toExecute.CommandText = string.Format("SELECT @@IDENTITY FROM {0}", TABLENAME_MDMeasurement);
							// @@IDENTITY returns the identity of the measurement row just
							// inserted. The point rows reference it, so it must be read before the
							// command text and parameters are replaced. The identity comes back as an
							// object, so it is turned into text and parsed to an int.
							int mdMeasurementID = int.Parse(toExecute.ExecuteScalar().ToString());

                            // Clear the parameter collection, so you can use it again
                            toExecute.Parameters.Clear();
							// Command for samples
							toExecute.CommandText = ConstructInsertInto(TABLENAME_MDMeasurementPoint, 
								MDMeasurementPoint_MDMeasurementID,
                                "TimeInMs",
								"SampleValue");
							toExecute.Parameters.Add("pMDMeasurement", SqlDbType.Int).Value = mdMeasurementID;
							SqlCeParameter xValue, yValue;
							xValue = toExecute.Parameters.Add("pTime", SqlDbType.Int);
							yValue = toExecute.Parameters.Add("pValue", SqlDbType.Int);
							toExecute.Prepare();

							// Add recording curve to the database
							if(theSamples.Length > 50)
							{
								// Store the samples with exact 1000 ms resolution.
								int recordingTime = 1000;
								int currentSample = 0;
								double timeDifference = 1;
								double sampleDifference = 1;
								double slope = 1;

								// The first sample is always stored at time 0, whatever
								// theTimes[0] holds.
								yValue.Value = theSamples[0];
								xValue.Value = 0;
								toExecute.ExecuteNonQuery();

								// theTimes is indexed here before the null check below, so it must
								// be non-null and at least as long as theSamples.
								for(int i = 1; i < theSamples.Length; ++i)
								{
									if(theTimes[i] >= recordingTime)
									{
										timeDifference = theTimes[i] - theTimes[i-1];
										sampleDifference = (double)theSamples[i] - theSamples[i-1];
										slope = sampleDifference / timeDifference;
										// This interpolates at the grid time between the previous
										// and current sample. For example, with samples 100 at 980
										// ms and 140 at 1020 ms, the slope is 40/40 = 1 per ms.
										// The value stored at 1000 ms is then 1 * (1000 - 980) +
										// 100 = 120. Each input sample yields at most one grid
										// point, so a gap wider than 1000 ms advances the grid by
										// only one step.
										currentSample = (int) Math.Round(slope * (recordingTime - theTimes[i-1]) + theSamples[i-1]);

										yValue.Value = currentSample;

										// Only store the times for the curves from the old algorithm
										if(theTimes != null)
											xValue.Value = recordingTime;

										toExecute.ExecuteNonQuery();
										// After the point at 28000 ms is stored, recordingTime
										// becomes 29000 and the loop stops. That gives at most 29
										// rows: 0, 1000, ..., 28000.
										recordingTime = recordingTime + 1000;

										// Stop after the 28500ms sample
										if(recordingTime > 28500)
											break;
									}
								}
							}
							else
							{
								for(int i = 0; i < theSamples.Length; ++i)
								{
									yValue.Value = (int) theSamples[i];
									xValue.Value = (int) theTimes[i];

									toExecute.ExecuteNonQuery();
								}
							}
						}

						// Commit the transaction
						toTransact.Commit();
					}
					finally
					{
						// Close the toExecute
						toExecute.Dispose();
					}
				}
				catch
				{
					// Any failure inside the transaction is rolled back here and rethrown, so the
					// caller receives the error.
					toTransact.Rollback();
					throw;
				}
			}
			finally
			{
				// Close Connection
				this.CloseConnection();
			}
		}

		/// <summary>
		/// Adds a production test.
		/// </summary>
		public void AddProductionTestCaseAndValues(
			int productionTest, string minorTest, int batch, int number,
			double resultValue, bool success, double[] theValues)
		{
			// This overload records no water value or offset. It passes false with zeros.
			DoAddProductionTestCaseAndValues(productionTest, minorTest, batch, number, resultValue, success, theValues, false, 0, 0);
		}

		/// <summary>
		/// Adds a production test.
		/// </summary>
		public void AddProductionTestCaseAndValues(
			int productionTest, string minorTest, int batch, int number,
			double resultValue, bool success, double[] theValues,
			int waterValue, int offset)
		{
			// This overload passes the flag as true so the water value and offset are stored.
			DoAddProductionTestCaseAndValues(productionTest, minorTest, batch, number, resultValue, success, theValues, true, waterValue, offset);
		}

		#endregion
	}	
}
