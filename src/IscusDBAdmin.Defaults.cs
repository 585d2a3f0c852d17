/*
 * Fills the database with the default configuration for one hardware variant in a single pass:
 * machine settings, measurement units, analytes, linearity intervals, reagent, composite and
 * calibrator types, stepper-motor positions, rack holders, rack types, production tests and
 * catheter locations. The calls run in dependency order, because later calls refer to earlier rows
 * by name or by the index that GetXYZPositionFromName returns for a position added earlier. The
 * hwVersion argument picks between the Iscus_Classic values and the values shared by both ForIscus
 * variants, while the unit, analyte, reagent and calibrator data does not depend on it. The
 * connection is opened before the work and closed in the finally block, and SqlCeException details
 * go to dialogs instead of being rethrown.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlServerCe;
using System.Windows.Forms;


using MILEDEX.Common;
using MILEDEX.Database;

namespace MILEDEX.DatabaseAdminCe
{
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {
        /// <summary>
        /// The only input is hwVersion; every value written comes from literals here or from
        /// constants of the partial class. A hwVersion that matches no case label gets none of the
        /// switch-based writes, such as the hardware code, the motor positions and the washbin,
        /// reagent and vial rack holders, but it takes the else branches of the if statements,
        /// which use the non-Classic speeds, rack-holder values and extra bottle positions.
        /// </summary>
        private void AddDefaults(ISCUSHardwareVersion hwVersion)
        {
            // OpenConnection is called before the try, so if it throws, neither the SqlCeException
            // handler nor the finally block is entered and CloseConnection does not run for that
            // failure.
            OpenConnection();
            try
            {
                // Every UpdateMachine call in the settings section below passes this same literal
                // as its first argument; the rack-holder section later reads the serial back with
                // GetMachineSerialNo and passes that value instead. Changing the literal here
                // means changing it in each of those settings calls as well.
                SetMachineSerialNo("no serial assigned"); // no serial assigned
                // DATABASE_REVISION is written as an SqlDbType.Int value straight from the
                // constant, so the stored revision is whatever that constant holds when this code
                // is built; nothing in this method compares it with an earlier value.
                UpdateMachine("no serial assigned", Machine_DatabaseRevision, SqlDbType.Int, DATABASE_REVISION);

                // Only two settings vary by hardware in this switch: Iscus_Classic writes hardware
                // code 1 and hatch trigger position 1132500, while both ForIscus variants share
                // one case body and write hardware code 2 and 1127500, which is 5000 lower. Any
                // other enum value writes neither setting.
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        UpdateMachine("no serial assigned", Machine_Hardware, SqlDbType.Int, 1);
                        UpdateMachine("no serial assigned", Machine_HatchTriggerPosition, SqlDbType.Int, 1132500);
                        break;

                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        UpdateMachine("no serial assigned", Machine_Hardware, SqlDbType.Int, 2);
                        UpdateMachine("no serial assigned", Machine_HatchTriggerPosition, SqlDbType.Int, 1127500);
                        break;
                }


                // The two dispense-to-microstep factors are the only machine settings in this
                // method written as SqlDbType.Float; the four time spans further down use BigInt
                // and every other machine setting here uses Int.
                UpdateMachine("no serial assigned", Machine_Factor_Pipettor_deciul_To_uStep, SqlDbType.Float, DEFAULT_Factor_Pipettor_deciul_To_uStep);

                UpdateMachine("no serial assigned", Machine_Factor_Wash_deciul_To_uStep, SqlDbType.Float, DEFAULT_Factor_Wash_deciul_To_uStep);
                // Wash and waste cycle counts and the flush, center and air-gap volumes come from
                // shared DEFAULT_ constants, so they are the same for every hardware version.
                UpdateMachine("no serial assigned", Machine_WashCyclesAfterSensor, SqlDbType.Int, DEFAULT_WASH_CYCLES_AFTER_SENSOR);
                UpdateMachine("no serial assigned", Machine_WasteCyclesAfterSensor, SqlDbType.Int, DEFAULT_WASTE_CYCLES_AFTER_SENSOR);
                UpdateMachine("no serial assigned", Machine_FlushVolume, SqlDbType.Int, DEFAULT_FLUSH_VOLUME);
                UpdateMachine("no serial assigned", Machine_CenterVolume, SqlDbType.Int, DEFAULT_CENTER_VOLUME);
                UpdateMachine("no serial assigned", Machine_AirGapVolume, SqlDbType.Int, DEFAULT_AIR_GAP);

                // Each container gets its capacity and its remaining volume as two separate
                // settings, each from its own constant; the remaining volume is not derived from
                // the capacity here, so changing one constant leaves the other setting unchanged.
                UpdateMachine("no serial assigned", Machine_WashContainerCapacity, SqlDbType.Int, DEFAULT_WASH_CONTAINER_CAPACITY);
                UpdateMachine("no serial assigned", Machine_WashContainerRemainingVolume, SqlDbType.Int, DEFAULT_WASH_CONTAINER_REMAINING_VOLUME);

                UpdateMachine("no serial assigned", Machine_WasteContainerCapacity, SqlDbType.Int, DEFAULT_WASTE_CONTAINER_CAPACITY);
                UpdateMachine("no serial assigned", Machine_WasteContainerRemainingVolume, SqlDbType.Int, DEFAULT_WASTE_CONTAINER_REMAINING_VOLUME);

                // Durations are stored as TimeSpan.Ticks in BigInt columns, because ticks are
                // 100-nanosecond units held in a long and a single day is already 864,000,000,000
                // ticks, far beyond the Int32 range. The four-argument constructor is (days,
                // hours, minutes, seconds), so 42 days becomes 42 × 864,000,000,000 =
                // 36,288,000,000,000 ticks. Turning a stored value back into a duration takes new
                // TimeSpan(ticks).
                UpdateMachine("no serial assigned", Machine_AutoDeleteTime_nullable, SqlDbType.BigInt, new TimeSpan(42, 0, 0, 0).Ticks);
                UpdateMachine("no serial assigned", Machine_DataReductionTime_nullable, SqlDbType.BigInt, new TimeSpan(5, 0, 0, 0).Ticks);
                // The service warning period, 336 days, is 30 days shorter than the 366-day
                // service interval; both are written independently, so changing one literal does
                // not move the other.
                UpdateMachine("no serial assigned", Machine_ServiceIntervalTime_nullable, SqlDbType.BigInt, new TimeSpan(366, 0, 0, 0).Ticks);
                UpdateMachine("no serial assigned", Machine_ServiceWarningTime_nullable, SqlDbType.BigInt, new TimeSpan(336, 0, 0, 0).Ticks);

                // Axis speeds and ramps are chosen with if/else rather than a switch, so any
                // hwVersion other than Iscus_Classic, including values that no case label in this
                // method names, gets the FORSCUS constants.
                if (hwVersion == ISCUSHardwareVersion.Iscus_Classic)
                {
                    // These are unsigned constants written as SqlDbType.Int. Their values all
                    // fit in the signed range.
                    UpdateMachine("no serial assigned", Machine_Speed_X, SqlDbType.Int, DEFAULT_X_SPEED_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_X, SqlDbType.Int, DEFAULT_X_RAMP_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Rea, SqlDbType.Int, DEFAULT_REA_SPEED_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Rea, SqlDbType.Int, DEFAULT_REA_RAMP_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Hatch, SqlDbType.Int, DEFAULT_HATCH_SPEED_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Hatch, SqlDbType.Int, DEFAULT_HATCH_RAMP_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Z, SqlDbType.Int, DEFAULT_Z_SPEED_ISCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Z, SqlDbType.Int, DEFAULT_Z_RAMP_ISCUS);
                }
                else
                {
                    // The same eight settings in the same order as the Classic branch, only with
                    // FORSCUS constants, so a new axis setting has to be added to both branches.
                    UpdateMachine("no serial assigned", Machine_Speed_X, SqlDbType.Int, DEFAULT_X_SPEED_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_X, SqlDbType.Int, DEFAULT_X_RAMP_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Rea, SqlDbType.Int, DEFAULT_REA_SPEED_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Rea, SqlDbType.Int, DEFAULT_REA_RAMP_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Hatch, SqlDbType.Int, DEFAULT_HATCH_SPEED_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Hatch, SqlDbType.Int, DEFAULT_HATCH_RAMP_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Speed_Z, SqlDbType.Int, DEFAULT_Z_SPEED_FORSCUS);
                    UpdateMachine("no serial assigned", Machine_Ramp_Z, SqlDbType.Int, DEFAULT_Z_RAMP_FORSCUS);
                }
                // Pipetting, wash pump and return pump motions come after the branch and are the
                // same for every hardware version. Each motion is stored as a speed and a ramp
                // under two separate setting keys, so both halves of a pair have to be changed
                // together.
                UpdateMachine("no serial assigned", Machine_Speed_Pipetting_Aspirate, SqlDbType.Int, DEFAULT_PIPETTING_SPEED_ASPIRATE);
                UpdateMachine("no serial assigned", Machine_Ramp_Pipetting_Aspirate, SqlDbType.Int, DEFAULT_PIPETTING_RAMP_ASPIRATE);
                UpdateMachine("no serial assigned", Machine_Speed_Pipetting_Dispense, SqlDbType.Int, DEFAULT_PIPETTING_SPEED_DISPENSE);
                UpdateMachine("no serial assigned", Machine_Ramp_Pipetting_Dispense, SqlDbType.Int, DEFAULT_PIPETTING_RAMP_DISPENSE);
                UpdateMachine("no serial assigned", Machine_Speed_Pipetting_Low, SqlDbType.Int, DEFAULT_PIPETTING_SPEED_LOW);
                UpdateMachine("no serial assigned", Machine_Ramp_Pipetting_Low, SqlDbType.Int, DEFAULT_PIPETTING_RAMP_LOW);
                UpdateMachine("no serial assigned", Machine_Speed_Pipetting_Very_Slow, SqlDbType.Int, DEFAULT_PIPETTING_SPEED_VERY_SLOW);
                UpdateMachine("no serial assigned", Machine_Ramp_Pipetting_Very_Slow, SqlDbType.Int, DEFAULT_PIPETTING_RAMP_VERY_SLOW);
                UpdateMachine("no serial assigned", Machine_Speed_Wash_Aspirate, SqlDbType.Int, DEFAULT_WASH_PUMP_SPEED_ASPIRATE);
                UpdateMachine("no serial assigned", Machine_Ramp_Wash_Aspirate, SqlDbType.Int, DEFAULT_WASH_PUMP_RAMP_ASPIRATE);
                UpdateMachine("no serial assigned", Machine_Speed_Wash_Dispense, SqlDbType.Int, DEFAULT_WASH_PUMP_SPEED_DISPENSE);
                UpdateMachine("no serial assigned", Machine_Ramp_Wash_Dispense, SqlDbType.Int, DEFAULT_WASH_PUMP_RAMP_DISPENSE);
                UpdateMachine("no serial assigned", Machine_Speed_ReturnPump, SqlDbType.Int, DEFAULT_RETURN_PUMP_SPEED);
                UpdateMachine("no serial assigned", Machine_Ramp_ReturnPump, SqlDbType.Int, DEFAULT_RETURN_PUMP_RAMP);


                //                unit            numeric multiplier
                //    mM          yes             1000
                //    mmol/L      yes             1000
                //    µM          yes             1000000
                //    µmol/L      yes             1000000
                //    g/dL        no              0.1 (= g/L / 10)
                //    mg/dL       no              100
                //    mg/L        no              1000
                //    mg/mL       no              1
                //    µg/L        no              1000000 (?)
                //    µg/mL       no              1000 
                AddUnit("mM", true, 1000.0);
                // AddUnit takes the unit name, the flag from the "numeric" column of the table
                // above and the multiplier from its last column, so mmol/L gets true and 1000.0
                // exactly as mM does. Molar units get true and mass-based units false, and g/dL's
                // 0.1 is the only multiplier below 1. AddAnalyte below passes the exact strings
                // "mM" and "µM", including the µ character, so those two names have to stay
                // spelled as they are here.
                AddUnit("mmol/L", true, 1000.0);
                AddUnit("µM", true, 1000000.0);
                AddUnit("µmol/L", true, 1000000.0);
                AddUnit("g/dL", false, 0.1);
                AddUnit("mg/dL", false, 100.0);
                AddUnit("mg/L", false, 1000.0);
                AddUnit("mg/mL", false, 1.0);
                AddUnit("µg/L", false, 1000000.0);
                AddUnit("µg/mL", false, 1000.0);

                // Analytes must exist before reagent types and calibrator analytes refer to them
                // by name.
                AddAnalyte("Glucose", 180.2, "mM", "mM", 10);
                // Each analyte names two units, in every call here the same one, taken from the
                // names added above: glucose, lactate and urea use mM, while pyruvate, glycerol
                // and glutamate use µM. The last argument is 10 for every analyte except urea,
                // which passes 0. The analyte names are the strings the reagent types and
                // calibrator analytes below pass.
                AddAnalyte("Lactate", 90.08, "mM", "mM", 10);
                AddAnalyte("Pyruvate", 88.06, "µM", "µM", 10);
                AddAnalyte("Glycerol", 92.09, "µM", "µM", 10);
                AddAnalyte("Glutamate", 147.1, "µM", "µM", 10);
                AddAnalyte("Urea", 60.06, "mM", "mM", 0);

                // Bioanalytical
                AddLinearityInterval("Normal");

                // PC reports
                AddLinearityInterval("PreClinical");
                // A reagent type refers to its analyte and to a linearity interval by name, so
                // both must already exist. The two interval names used in this method are
                // "Normal" and "PreClinical".
                AddReagentType("GlucoseReagent", "Glucose", 125, 112, 232, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, true, "Normal");

                //20mM, 100%
                //0.4968mM, 2.5%, 0.2547maggie, -0.13008 LSM, offset=0.0616
                //0.2485mM, 1.25%, 0.1231maggie, -0.06238 LSM, offset=0.0308
                //0.0994mM, 0.5%, 0.0481maggie, -0.02484 LSM, offset=0.0116
                AddReagentTypeLinearityData("Normal", "GlucoseReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            25, 0.1, 5,
                    150, -25.0, 9.0, 12.0, 0.116, -0.248, 10.0, 10.0);
                // Each reagent type gets one linearity row per interval name. The TimeSpan here
                // uses the (days, hours, minutes, seconds, milliseconds) constructor, so it is
                // five days, and the two glucose rows share it and all eight trailing values; they
                // differ only in the three values after it, 25, 0.1, 5 for Normal against 6.0,
                // 0.02, 20 for PreClinical. The interval and the reagent type are passed by name,
                // so AddLinearityInterval and AddReagentType for them run earlier in this method.
                AddReagentTypeLinearityData("PreClinical", "GlucoseReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            6.0, 0.02, 20,
                    150, -25.0, 9.0, 12.0, 0.116, -0.248, 10.0, 10.0);

                //Product                         R2/L-LDH
                //Technique                       UV-Test
                //Volume: Rea 1+2:                1.2mL+0.3mL
                //Composite                       1.5mL
                //Sample                          15uL
                //Slope (mA/min)                  2-5mA/min
                //Linear Equation                 y = k + m * x
                //Measuring technique             Interval
                //Unit                            [l]  
                //Linearity interval              12mg/L - 300mg/L. Lactate Larger values must be diluted
                //Deviation                       < 50mg/L ±8.3mg/L, >=50mg/L ±5%
                //Accuracy                        < 50mg/L ±2.6mg/L, >=50mg/L ±5%
                AddReagentType("LactateReagent", "Lactate", 125, 136, 232, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, true, "Normal");
                //Sample volume: 15uL
                //12mg/L, 100%, 1.9012maggie, -0.1211 LSM
                //6mg/L, 50%,  1.0884maggie, -0.07476 LSM
                //3mg/L, 25%, 0.5823maggie, -0.0362 LSM
                //1.2mg/L, 10%, 0.2507maggie, -0.0125 LSM
                AddReagentTypeLinearityData("Normal", "LactateReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            12, 0.1, 4,
                    300, -25.0, 8.5, 10.5, 0.1, -0.13, 10.0, 10.0);
                // Lactate follows the glucose pattern: the Normal and PreClinical rows share every
                // value after the leading three, which are 12, 0.1, 4 and 2.50, 0.02, 8. The
                // lactate reagent type differs from the glucose one only in its third argument,
                // 136 instead of 112; pyruvate, glycerol and glutamate also pass 136 and urea
                // passes 176. Urea is also the only reagent type that passes false for its first
                // flag and for the flag before the interval name.
                AddReagentTypeLinearityData("PreClinical", "LactateReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            2.50, 0.02, 8,
                    300, -25.0, 8.5, 10.5, 0.1, -0.13, 10.0, 10.0);


                //Product                         PK/LDH
                //Technique                       UV-Test
                //Volume: Rea 1+2:                1.2mL+0.3mL
                //Composite                       1.5mL
                //Sample                          15uL
                //Slope (mA/min)                  2-5mA/min
                //Linear Equation                 y = k + m * x
                //Measuring technique             Interval
                //Linearity interval              200µg/L - 5000µg/L
                //Deviation                       <0.5+10%
                //Accuracy                        <0.5+10%
                AddReagentType("PyruvateReagent", "Pyruvate", 125, 136, 232, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, true, "Normal");
                //Sample volume: 15uL
                //1500µg/L was 100%, 1.8018maggie, -0.121
                //750µg/L, 50%, 1.0932maggie, -0.0593 LSM
                //300µg/L, 20%, 0.5049maggie, -0.0385 LSM
                //100µg/L, 10%, 0.2698maggie, -0.0166 LSM
                AddReagentTypeLinearityData("Normal", "PyruvateReagent", 
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            1500, 10, 5,
                    500, -25.0, 21.5, 16.5, 0.326, -0.361, 10.0, 10.0);
                // The PreClinical row for pyruvate has a sample volume of 20,
                // as the PreClinical glucose row does.
                AddReagentTypeLinearityData("PreClinical", "PyruvateReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            300, 2, 20,
                    500, -25.0, 21.5, 16.5, 0.326, -0.361, 10.0, 10.0);


                //Product                         GDK/LDH/DAHS
                //Technique                       UV-Test
                //Volume: Rea 1+2:                1.2mL+0.3mL
                //Composite                       1.5mL
                //Sample                          10uL
                //Slope (mA/min)                  2-5mA/min
                //Linear Equation                 y = k + m * x
                //Measuring technique             Interval
                //Linearity interval              200µg/L - 5000µg/L 
                //Deviation                       0.2mg/L or <10% whichever is greater
                //Accuracy                        0.2mg/L or <10% whichever is greater
                AddReagentType("GlycerolReagent", "Glycerol", 125, 136, 232, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, true, "Normal");
                //Sample volume: 10uL
                //1500µg/L was 100%, 1.7731maggie, -0.1175 LSM
                //750µg/L 50%, 0.8947maggie, -0.054 LSM
                //300µg/L, 20%, 0.4419maggie, -0.034 LSM
                //100µg/L, 10%, 0.2693maggie, -0.0165 LSM
                AddReagentTypeLinearityData("Normal", "GlycerolReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            1500, 10, 4,
                    100, -25.0, 13.5, 7.5, 0.233, -0.165, 10.0, 10.0);
                //Sample volume: 10uL, see excel file
                //500µg/L was 100%
                AddReagentTypeLinearityData("PreClinical", "GlycerolReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            500, 2, 15,
                    100, -25.0, 13.5, 7.5, 1.0, -0.165, 10.0, 10.0);
                //1500µg/L = line 150, 100%
                //1000µg/L = line 153, 70%
                //700µg/L  = line 155, 50% (1500-10*(X-150)=1000  700=-10*X + 3300   X=153)
                //500µg/L  = line 158, 30%
                //300µg/L  = line 161, 10%
                //100µg/L  = line 167, 10%
                //0 = line 170


                //Product                         GLDH/GLUE
                //Technique                       UV-Test
                //Volume: Rea 1+2:                1.2mL+0.3mL
                //Composite                       1.5mL
                //Sample                          10uL
                //Slope (mA/min)                  2-5mA/min
                //Linear Equation                 y = k + m * x
                //Measuring technique             Interval
                //Linearity interval              10mg/L - 200mg/L.
                //Deviation                       10% of values below 100mg/L, 10% of values above 100mg/L
                //Accuracy                        3mg/L (5.0%) for 10-100mg/L, 5.0% for >10mg/L
                AddReagentType("GlutamateReagent", "Glutamate", 125, 136, 232, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, true, "Normal");
                //Sample volume: 10uL
                //150µg/L was 100%, 1.4122maggie, -0.0284 LSM
                //75µg/L, 50%, 0.8706maggie, -0.0197 LSM
                //30µg/L, 20%, 0.4102maggie, -0.0125 LSM
                //10µg/L, 10%, 0.1665maggie, -0.0067 LSM
                AddReagentTypeLinearityData("Normal", "GlutamateReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            150, 1, 13,
                    200, -25.0, 14.5, 19.5, 0.2, -0.13, 10.0, 10.0);


                //Product                         NaOH MILEDEX URM10
                //Technique                       End-point
                //Volume: Rea 1+2:                2.0 mL+DEV R1 10 µL+R2 10 µL
                //Composite                       2.03 mL
                //Sample                          5.0 µL
                //Slope (mA/min)                  2-5mA/min
                //Linear Equation                 y = k + m * x
                //Measuring technique             Interval
                //Linearity interval              1 – 30 mM.
                //Deviation                       < 1 mM < 1 mM
                //Accuracy                        < 2.4 mM, ±5 % relative concentration below 48 mM Values 48 mM shall be diluted

                // for body liquid, because of scaling of "Product_ReagentTypeLinearityData.LinearityUpperLimitConcentration" to "milli", then applying the unit "mM", the value of "UreaReagent.LinRangeMax" becomes 30 and "UreaReagent.LinCalibPoint4Conc"=16
                AddReagentType("UreaReagent", "Urea", 125, 176, 232, false, new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), true, false, "Normal");
                // for body liquid, because of scaling of "Product_ReagentTypeLinearityData.LinearityUpperLimitConcentration" to "milli", then applying the unit "mM", the value of "UreaReagent.LinRangeMax" becomes 30 and "UreaReagent.LinCalibPoint4Conc"=16
                AddReagentTypeLinearityData("Normal", "UreaReagent",
                                            new TimeSpan(5, 0, 0, 0, 0),
                                            17, 0.5, 5,
                    600, 100, 30.0, 30.0, 0.1, -0.3, 10.0, 10.0);

                /////////////////////////////
                const double MinResponseGlucoseReagentComposite = 47000;
                // Each composite type takes a minimum and maximum response declared as double
                // constants and cast to int when passed; every one of these values is a whole
                // number, so the casts lose nothing, for example 205000.0 becomes 205000. The
                // composite names its reagent type, so the reagent types added above have to exist
                // first, and the composite names are what the rack types and the glucose
                // production entry below pass.
                const double MaxResponseGlucoseReagentComposite = 205000;
                AddReagentCompositeType("GlucoseReagentComposite", "GlucoseReagent", (int)MinResponseGlucoseReagentComposite, (int)MaxResponseGlucoseReagentComposite);
                // Each AddReagentCompositeTypeLinData row ties a composite to one linearity
                // interval by name with one number; the glucose composite gets 145 for Normal and
                // 130 for PreClinical, and the interval names match the two added by
                // AddLinearityInterval.
                AddReagentCompositeTypeLinData("Normal", "GlucoseReagentComposite", 145);
                AddReagentCompositeTypeLinData("PreClinical", "GlucoseReagentComposite", 130);
                /////////////////////////////
                const double MinResponseLactateReagentComposite = 47000;
                const double MaxResponseLactateReagentComposite = 205000;
                // Lactate uses the same response range as glucose, 47000 to 205000; only its
                // per-interval values, 146 for Normal and 142 for PreClinical, differ.
                AddReagentCompositeType("LactateReagentComposite", "LactateReagent", (int)MinResponseLactateReagentComposite, (int)MaxResponseLactateReagentComposite);
                AddReagentCompositeTypeLinData("Normal", "LactateReagentComposite", 146);
                AddReagentCompositeTypeLinData("PreClinical", "LactateReagentComposite", 142);
                /////////////////////////////
                const double MinResponsePyruvateReagentComposite = 47000;
                const double MaxResponsePyruvateReagentComposite = 205000;
                // Pyruvate's response range and per-interval values, 145 and 130, are the same as
                // glucose's.
                AddReagentCompositeType("PyruvateReagentComposite", "PyruvateReagent", (int)MinResponsePyruvateReagentComposite, (int)MaxResponsePyruvateReagentComposite);
                AddReagentCompositeTypeLinData("Normal", "PyruvateReagentComposite", 145);
                AddReagentCompositeTypeLinData("PreClinical", "PyruvateReagentComposite", 130);
                /////////////////////////////
                const double MinResponseGlycerolReagentComposite = 47000;
                const double MaxResponseGlycerolReagentComposite = 205000;
                // Glycerol uses the same response range, with per-interval values 146 for Normal
                // and 135 for PreClinical.
                AddReagentCompositeType("GlycerolReagentComposite", "GlycerolReagent", (int)MinResponseGlycerolReagentComposite, (int)MaxResponseGlycerolReagentComposite);
                AddReagentCompositeTypeLinData("Normal", "GlycerolReagentComposite", 146);
                AddReagentCompositeTypeLinData("PreClinical", "GlycerolReagentComposite", 135);
                /////////////////////////////
                const double MinResponseGlutamateReagentComposite = 27000;
                const double MaxResponseGlutamateReagentComposite = 205000;
                // Glutamate is the only composite with a lower minimum response, 27000 instead of
                // 47000, and its single Normal value, 77, is well below the others. It gets no
                // PreClinical row, matching the reagent linearity data above, where glutamate has
                // only a Normal row.
                AddReagentCompositeType("GlutamateReagentComposite", "GlutamateReagent", (int)MinResponseGlutamateReagentComposite, (int)MaxResponseGlutamateReagentComposite);
                AddReagentCompositeTypeLinData("Normal", "GlutamateReagentComposite", 77);
                /////////////////////////////
                const double MinResponseUreaReagentComposite = 47000;
                const double MaxResponseUreaReagentComposite = 205000;
                AddReagentCompositeType("UreaReagentComposite", "UreaReagent", (int)MinResponseUreaReagentComposite, (int)MaxResponseUreaReagentComposite);
                // Urea uses the glucose range and Normal value 145 and also has no PreClinical
                // row; the calibrator response constraints below likewise list no PreClinical
                // entry for glutamate or urea.
                AddReagentCompositeTypeLinData("Normal", "UreaReagentComposite", 145);
                /////////////////////////////
                //Product								3M Glucose + Lactate
                //Unit									[l]
                //Interval								1.5 mmol/l – 9.0 mmol/l.
                //Deviation								< 3.0mmol/l ≤ 3.5 mmol/l
                //Accuracy								< 2.5mmol/l ≤ 0.8 mmol/l
                AddCalibratorType("Calibrator1", 1,
                    new TimeSpan(5, 0, 0, 0, 0), AUTO_CONTROL_SAMPLE_CAPACITY, false, MOVEZCALIBRATOR_FORSCUS);
                // Calibrator1 was just added with a false flag; the three AutoControl types below
                // pass true and MOVEZAUTOCONTROL_FORSCUS, and all four share the five-day span and
                // AUTO_CONTROL_SAMPLE_CAPACITY. AddCalibratorAnalyte takes the analyte name first
                // and the calibrator type second, the reverse of AddCalibratorResponseConstraint,
                // which begins with the calibrator type. Each of the four calibrator types lists
                // all six analytes, so a new analyte needs a row in every calibrator block.
                AddCalibratorAnalyte("Glucose", "Calibrator1", CALIBRATOR_GLUCOSE_CONCENTRATION); // mmol/l
                AddCalibratorAnalyte("Lactate", "Calibrator1", CALIBRATOR_LACTATE_CONCENTRATION);
                AddCalibratorAnalyte("Pyruvate", "Calibrator1", CALIBRATOR_PYRUVATE_CONCENTRATION); // uM
                AddCalibratorAnalyte("Glycerol", "Calibrator1", CALIBRATOR_GLYCEROL_CONCENTRATION);
                AddCalibratorAnalyte("Glutamate", "Calibrator1", CALIBRATOR_GLUTAMATE_CONCENTRATION);
                AddCalibratorAnalyte("Urea", "Calibrator1", CALIBRATOR_UREA_CONCENTRATION); // mmol/l

                //  Calibrator (glucose)		                Glucose	            n/a
                //  Calibrator (lactate)		                Lactate	            n/a
                //  Calibrator (pyruvate)		                Pyruvate            2.4	    9.600000e-3	                9.6000e-3	            Product.txt, "Interval	1 – 40µM" text (AdditionalReport, ProductReportType1)
                //  Calibrator (glycerol)                       Glycerol            2.0     2.631578947368420e-3        2.6316e-3               ?
                //  Calibrator (glutamate)		                Glutamate           0.55    2.000000e-3	                2.0000e-3	            Product.txt, "Glutamate	200µM" text (AdditionalReport, ProductReportType1)
                //  Calibrator (urea)		                    Urea                n/a
                AddCalibratorResponseConstraint("Calibrator1", "GlucoseReagent", "Normal", RESPONSE_LIMIT_MAX_Glucose_Normal, RESPONSE_LIMIT_MIN_Glucose_Normal);
                // AddCalibratorResponseConstraint takes the calibrator type, the reagent type and
                // the interval name, then two limits; in every call in this method the _MAX_
                // constant is passed before the _MIN_ one, so new rows should keep that order.
                // Calibrator1 gets a Normal constraint for all six reagent types.
                AddCalibratorResponseConstraint("Calibrator1", "LactateReagent", "Normal", RESPONSE_LIMIT_MAX_Lactate_Normal, RESPONSE_LIMIT_MIN_Lactate_Normal);
                AddCalibratorResponseConstraint("Calibrator1", "PyruvateReagent", "Normal", RESPONSE_LIMIT_MAX_Pyruvate_Normal, RESPONSE_LIMIT_MIN_Pyruvate_Normal);
                AddCalibratorResponseConstraint("Calibrator1", "GlycerolReagent", "Normal", RESPONSE_LIMIT_MAX_Glycerol_Normal, RESPONSE_LIMIT_MIN_Glycerol_Normal);
                AddCalibratorResponseConstraint("Calibrator1", "GlutamateReagent", "Normal", RESPONSE_LIMIT_MAX_Glutamate_Normal, RESPONSE_LIMIT_MIN_Glutamate_Normal); //see  CalibratorAnalyte.Concentration
                AddCalibratorResponseConstraint("Calibrator1", "UreaReagent", "Normal", RESPONSE_LIMIT_MAX_Urea_Normal, RESPONSE_LIMIT_MIN_Urea_Normal);

                // PC reports
                AddCalibratorResponseConstraint("Calibrator1", "GlucoseReagent", "PreClinical", RESPONSE_LIMIT_MAX_Glucose_PreClinical, RESPONSE_LIMIT_MIN_Glucose_PreClinical);
                // PreClinical constraints exist only for glucose, lactate, pyruvate and glycerol,
                // the four reagent types that have a PreClinical linearity row and a PreClinical
                // composite row above.
                AddCalibratorResponseConstraint("Calibrator1", "LactateReagent", "PreClinical", RESPONSE_LIMIT_MAX_Lactate_PreClinical, RESPONSE_LIMIT_MIN_Lactate_PreClinical);
                AddCalibratorResponseConstraint("Calibrator1", "PyruvateReagent", "PreClinical", RESPONSE_LIMIT_MAX_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_Pyruvate_PreClinical);
                AddCalibratorResponseConstraint("Calibrator1", "GlycerolReagent", "PreClinical", RESPONSE_LIMIT_MAX_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_Glycerol_PreClinical);
                /////////////////////////////
                AddCalibratorType("AutoControlLow", 1, new TimeSpan(5, 0, 0, 0, 0), AUTO_CONTROL_SAMPLE_CAPACITY, true, MOVEZAUTOCONTROL_FORSCUS);
                // AutoControlLow repeats the Calibrator1 layout with CONTROLSAMPLE_LOW
                // concentrations: six analytes, then six Normal and four PreClinical constraints,
                // each with its own AutoControl_Low limit constants.
                AddCalibratorAnalyte("Glucose", "AutoControlLow", CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION);
                AddCalibratorAnalyte("Lactate", "AutoControlLow", CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION);
                AddCalibratorAnalyte("Pyruvate", "AutoControlLow", CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION);
                AddCalibratorAnalyte("Glycerol", "AutoControlLow", CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION);
                AddCalibratorAnalyte("Glutamate", "AutoControlLow", CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION);
                AddCalibratorAnalyte("Urea", "AutoControlLow", CONTROLSAMPLE_LOW_UREA_CONCENTRATION);
                // Normal limits for AutoControlLow, maximum before minimum as for Calibrator1.
                AddCalibratorResponseConstraint("AutoControlLow", "GlucoseReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_Normal); 
                AddCalibratorResponseConstraint("AutoControlLow", "LactateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_Normal);
                AddCalibratorResponseConstraint("AutoControlLow", "PyruvateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_Normal);
                AddCalibratorResponseConstraint("AutoControlLow", "GlycerolReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_Normal);
                AddCalibratorResponseConstraint("AutoControlLow", "GlutamateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Glutamate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Glutamate_Normal);   
                AddCalibratorResponseConstraint("AutoControlLow", "UreaReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Low_Urea_Normal, RESPONSE_LIMIT_MIN_AutoControl_Low_Urea_Normal);
                // PC reports
                AddCalibratorResponseConstraint("AutoControlLow", "GlucoseReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_PreClinical); 
                // As with Calibrator1, no PreClinical constraint is added for glutamate or urea.
                AddCalibratorResponseConstraint("AutoControlLow", "LactateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_PreClinical); 
                AddCalibratorResponseConstraint("AutoControlLow", "PyruvateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_PreClinical); 
                AddCalibratorResponseConstraint("AutoControlLow", "GlycerolReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_PreClinical); 
                /////////////////////////////
                AddCalibratorType("AutoControlMedium", 1, new TimeSpan(5, 0, 0, 0, 0), AUTO_CONTROL_SAMPLE_CAPACITY, true, MOVEZAUTOCONTROL_FORSCUS);
                // AutoControlMedium has the same layout with CONTROLSAMPLE_MEDIUM concentrations
                // and AutoControl_Medium limits.
                AddCalibratorAnalyte("Glucose", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION);
                AddCalibratorAnalyte("Lactate", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION);
                AddCalibratorAnalyte("Pyruvate", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION);
                AddCalibratorAnalyte("Glycerol", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION);
                AddCalibratorAnalyte("Glutamate", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION);
                AddCalibratorAnalyte("Urea", "AutoControlMedium", CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION);
                // Six Normal constraints for the medium control, each reagent type passed by the
                // name given to AddReagentType above.
                AddCalibratorResponseConstraint("AutoControlMedium", "GlucoseReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_Normal);
                AddCalibratorResponseConstraint("AutoControlMedium", "LactateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_Normal);
                AddCalibratorResponseConstraint("AutoControlMedium", "PyruvateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_Normal);
                AddCalibratorResponseConstraint("AutoControlMedium", "GlycerolReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_Normal);
                AddCalibratorResponseConstraint("AutoControlMedium", "GlutamateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Glutamate_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Glutamate_Normal);
                AddCalibratorResponseConstraint("AutoControlMedium", "UreaReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_Medium_Urea_Normal, RESPONSE_LIMIT_MIN_AutoControl_Medium_Urea_Normal);
                // PC reports
                AddCalibratorResponseConstraint("AutoControlMedium", "GlucoseReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_PreClinical); 
                // Four PreClinical constraints for the medium control, the same four reagent types
                // as for the other calibrators.
                AddCalibratorResponseConstraint("AutoControlMedium", "LactateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_PreClinical); 
                AddCalibratorResponseConstraint("AutoControlMedium", "PyruvateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_PreClinical); 
                AddCalibratorResponseConstraint("AutoControlMedium", "GlycerolReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_PreClinical); 
                /////////////////////////////
                AddCalibratorType("AutoControlHigh", 1, new TimeSpan(5, 0, 0, 0, 0), AUTO_CONTROL_SAMPLE_CAPACITY, true, MOVEZAUTOCONTROL_FORSCUS);
                AddCalibratorAnalyte("Glucose", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION);
                AddCalibratorAnalyte("Lactate", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION);
                AddCalibratorAnalyte("Pyruvate", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION);
                AddCalibratorAnalyte("Glycerol", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION);
                AddCalibratorAnalyte("Glutamate", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION);
                AddCalibratorAnalyte("Urea", "AutoControlHigh", CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION);
                // Six Normal constraints for the high control with AutoControl_High limits,
                // maximum first.
                AddCalibratorResponseConstraint("AutoControlHigh", "GlucoseReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_Normal);
                AddCalibratorResponseConstraint("AutoControlHigh", "LactateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_Normal);
                AddCalibratorResponseConstraint("AutoControlHigh", "PyruvateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_Normal);
                AddCalibratorResponseConstraint("AutoControlHigh", "GlycerolReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_Normal);
                AddCalibratorResponseConstraint("AutoControlHigh", "GlutamateReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Glutamate_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Glutamate_Normal);
                AddCalibratorResponseConstraint("AutoControlHigh", "UreaReagent", "Normal", RESPONSE_LIMIT_MAX_AutoControl_High_Urea_Normal, RESPONSE_LIMIT_MIN_AutoControl_High_Urea_Normal);
                // PC reports
                AddCalibratorResponseConstraint("AutoControlHigh", "GlucoseReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_PreClinical);
                // Four PreClinical constraints for the high control, again without glutamate or
                // urea.
                AddCalibratorResponseConstraint("AutoControlHigh", "LactateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_PreClinical);
                AddCalibratorResponseConstraint("AutoControlHigh", "PyruvateReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_PreClinical);
                AddCalibratorResponseConstraint("AutoControlHigh", "GlycerolReagent", "PreClinical", RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_PreClinical, RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_PreClinical);


                // The serial number is read back once here, after every call that used the
                // literal; each rack holder and the four washbin UpdateMachine calls below use
                // this value. The positions that follow have to be added before any
                // GetXYZPositionFromName call names them, because rack holders, vial locations,
                // bottle positions and rack-type links all receive the indexes it returns.
                string serialNo = GetMachineSerialNo();
                //define stepper motor positions
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        // AddXYZPosition_Special takes a name and an X position, then six
                        // flag-and-value pairs; in every call in this method a false flag comes
                        // with 0, while a true flag may also come with 0, as in the shutdown lock.
                        // The Classic case defines VialLock but no ReagentAnalysis or VialAnalysis
                        // position, which is why the Classic rack holders below use Normal as
                        // their third position.
                        AddXYZPosition_Special(XYZPositionName_Normal, WashBinPos, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, true, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, true, MoveZWashBin, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ReagentLoad, WashBinPos, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_ReagentLoadPosition, true, DEFAULT_STEPPER_MOTOR_POSITION_VialLoadPosition, true, MoveZWashBin, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_VialLoad, WashBinPos, false, 0, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_VialLoadPosition, true, MoveZWashBin, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ReagentMix, WashBinPos, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_ReagentMixPosition, false, 0, true, MoveZWashBin, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_VialLock, WashBinPos, false, 0, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_VialLockPosition, true, MoveZWashBin, false, 0, false, 0);
                        // The Classic cannula-change position reuses the ReagentLoad values but
                        // leaves the fourth pair unset, which every other Classic position here
                        // sets except the shutdown lock; the shutdown lock sets only that fourth
                        // pair, with 0, at SHUTDOWN_LOCK_POS_ISCUS.
                        AddXYZPosition_Special(XYZPositionName_CannulaChange, WashBinPos, false, 0, true, DEFAULT_STEPPER_MOTOR_POSITION_ReagentLoadPosition, true, DEFAULT_STEPPER_MOTOR_POSITION_VialLoadPosition, false, 0, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ShutdownLock, SHUTDOWN_LOCK_POS_ISCUS, false, 0, false, 0, false, 0, true, 0, false, 0, false, 0);
                        break;


                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        // Both ForIscus variants share one set of positions. The third pair
                        // carries HATCH_OPEN_POSITION_FORSCUS for ReagentLoad, VialLoad and
                        // CannulaChange and HATCH_CLOSE_POSITION_FORSCUS for the others.
                        // ReagentAnalysis and VialAnalysis exist only in this case and VialLock
                        // does not, so the ForIscus rack holders refer to the analysis positions.
                        // Normal and VialAnalysis receive identical values under different names.
                        AddXYZPosition_Special(XYZPositionName_Normal, WashBinPos_FORSCUS, false, 0, true, VIAL_ANALYSIS_POSITION_FORSCUS, true, HATCH_CLOSE_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ReagentLoad, WashBinPos_FORSCUS, false, 0, true, REAGENT_LOAD_POSITION_FORSCUS, true, HATCH_OPEN_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_VialLoad, WashBinPos_FORSCUS, false, 0, true, VIAL_LOAD_POSITION_FORSCUS, true, HATCH_OPEN_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ReagentAnalysis, WashBinPos_FORSCUS, false, 0, true, REAGENT_ANALYSIS_POSITION_FORSCUS, true, HATCH_CLOSE_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_VialAnalysis, WashBinPos_FORSCUS, false, 0, true, VIAL_ANALYSIS_POSITION_FORSCUS, true, HATCH_CLOSE_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ReagentMix, WashBinPos_FORSCUS, false, 0, true, REAGENT_MIX_POSITION_FORSCUS, true, HATCH_CLOSE_POSITION_FORSCUS, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        // The ForIscus cannula change uses REAGENT4POS_FORSCUS as its X position
                        // and 0 with a true flag for the fourth pair, unlike the washbin X and
                        // MoveZWashBin_FORSCUS the other ForIscus positions in this switch use,
                        // apart from the shutdown lock.
                        AddXYZPosition_Special(XYZPositionName_CannulaChange, REAGENT4POS_FORSCUS, false, 0, true, REAGENT_LOAD_POSITION_FORSCUS, true, HATCH_OPEN_POSITION_FORSCUS, true, 0, false, 0, false, 0);
                        AddXYZPosition_Special(XYZPositionName_ShutdownLock, SHUTDOWN_LOCK_POS_FORSCUS, false, 0, false, 0, false, 0, true, 0, false, 0, false, 0);
                        break;
                }

                //rackholders                        
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        // The washbin rack holder passes index 0, a false flag and speed 0, then
                        // three position indexes: ReagentLoad, ReagentMix and, as the third,
                        // Normal on Classic or ReagentAnalysis on the ForIscus variants.
                        AddRackHolder(RACK_HOLDER_CODE_WASHBIN, serialNo, 0, false, 0, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_Normal)); // do not swap position with RackHolder 2, used in ProgMgrDE.
                        //for reagent rack only
                        AddXYZPosition_Special("Above washbin", WashBinPos, false, 0, false, 0, false, 0, true, MoveZWashBinAboveWashbin, false, 0, false, 0);
                        // Above washbin and Washbin are added inside each case right before their
                        // indexes are looked up, and each index is then written to a _nullable
                        // machine setting under the serial read back above; the two positions
                        // differ only in their Z constant.
                        int indexAboveWashBinStepperMotorPos = GetXYZPositionFromName("Above washbin");
                        UpdateMachine(serialNo, Machine_AboveWashbinPosition_nullable, SqlDbType.Int, indexAboveWashBinStepperMotorPos);
                        AddXYZPosition_Special("Washbin", WashBinPos, false, 0, false, 0, false, 0, true, MoveZWashBin, false, 0, false, 0);
                        int indexWashBinStepperMotorPos = GetXYZPositionFromName("Washbin");
                        UpdateMachine(serialNo, Machine_WashbinPosition_nullable, SqlDbType.Int, indexWashBinStepperMotorPos);
                        break;
                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        AddRackHolder(RACK_HOLDER_CODE_WASHBIN, serialNo, 0, false, 0, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_ReagentAnalysis)); // do not swap position with RackHolder 2, used in ProgMgrDE. 
                        //for reagent rack only
                        AddXYZPosition_Special("Above washbin", WashBinPos_FORSCUS, false, 0, false, 0, false, 0, true, MoveZWashBinAboveWashbin_FORSCUS, false, 0, false, 0);
                        // The two index variables declared in the Classic case belong to the whole
                        // switch block's scope, so this case assigns them without declaring them
                        // again; a second declaration with the same names here would not compile,
                        // and reading them before assignment in this case would not compile
                        // either.
                        indexAboveWashBinStepperMotorPos = GetXYZPositionFromName("Above washbin");
                        UpdateMachine(serialNo, Machine_AboveWashbinPosition_nullable, SqlDbType.Int, indexAboveWashBinStepperMotorPos);
                        AddXYZPosition_Special("Washbin", WashBinPos_FORSCUS, false, 0, false, 0, false, 0, true, MoveZWashBin_FORSCUS, false, 0, false, 0);
                        indexWashBinStepperMotorPos = GetXYZPositionFromName("Washbin");
                        UpdateMachine(serialNo, Machine_WashbinPosition_nullable, SqlDbType.Int, indexWashBinStepperMotorPos);
                        break;
                }
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        // The reagent holder is the only rack holder here that passes true as its
                        // fourth argument; it passes index 1 and a speed constant that follows
                        // hwVersion.
                        AddRackHolder(RACK_HOLDER_CODE_REAGENT, serialNo, 1, true, DEFAULT_SPEED_REAGENT_HOLDER_ISCUS, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_Normal));
                        break;
                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        AddRackHolder(RACK_HOLDER_CODE_REAGENT, serialNo, 1, true, DEFAULT_SPEED_REAGENT_HOLDER_FORSCUS, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_ReagentAnalysis));
                        break;
                }
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        // On Classic the vial holder has index 2 and uses VialLoad, VialLock and
                        // Normal; on the ForIscus variants it has index 1 and uses VialLoad,
                        // ReagentMix and VialAnalysis. In both cases RACK_TYPE_VIAL is created
                        // right after the holder, under a different display name per hardware.
                        AddRackHolder(RACK_HOLDER_CODE_VIAL, serialNo, 2, false, DEFAULT_SPEED_VIAL_HOLDER_ISCUS, GetXYZPositionFromName(XYZPositionName_VialLoad), GetXYZPositionFromName(XYZPositionName_VialLock), GetXYZPositionFromName(XYZPositionName_Normal));
                        //for vial rack only                        
                        AddRackType("Vial rack", false, true, RACK_TYPE_VIAL);
                        // pay attention: special xyz position with exactly same step position.  XZOffsetAdjustmentPosition's x position is VIAL POS 1. no care about going anywhere, firmware set's fixed position. Maybe only zero care again, lets go that way
                        AddXYZPositionCannula_Vial_ISCUSClassic(XYZPositionName_Vial_1, VialPos1Pos, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, MoveZVial, 1);
                        // The Classic vial rack has three vial positions and one control position,
                        // numbered 1 to 4 in the last argument, all sharing the VialAnalysis value
                        // and MoveZVial.
                        AddXYZPositionCannula_Vial_ISCUSClassic(XYZPositionName_Vial_2, VialPos2Pos, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, MoveZVial, 2);
                        AddXYZPositionCannula_Vial_ISCUSClassic(XYZPositionName_Vial_3, VialPos3Pos, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, MoveZVial, 3);
                        AddXYZPositionCannula_Vial_ISCUSClassic(XYZPositionName_Control_1, ControlPos, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, MoveZVial, 4);
                        // AddVialLocation links each position, by the index looked up from its
                        // name, to RACK_TYPE_VIAL, which AddRackType created above; only the
                        // control location passes true. The locations can only be added after
                        // their positions exist, and UpdateRackHolder then points the vial holder
                        // at the rack type.
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_1));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_2));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_3));
                        AddVialLocation(true, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Control_1));
                        // there is only one vial cage, thus there is no config combo for the cage positions and thus there are no cage records in the config table. For software's sake they will be assigned special position on frm load if not assigend yet.
                        UpdateRackHolder(RACK_HOLDER_CODE_VIAL, RACK_TYPE_VIAL, 0);
                        break;
                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        AddRackHolder(RACK_HOLDER_CODE_VIAL, serialNo, 1, false, DEFAULT_SPEED_VIAL_HOLDER_FORSCUS, GetXYZPositionFromName(XYZPositionName_VialLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_VialAnalysis));
                        //for vial rack only
                        AddRackType("Vial rack FORSCUS", false, true, RACK_TYPE_VIAL);
                        // pay attention: special xyz position with exactly same step position. Not used as a vial position, only for service at the XZOffsetAdjustmentPosition position
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_1_FORSCUS, VIALPOS1POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 1);
                        // The ForIscus vial rack has sixteen vial positions, numbered 1 to 16 in
                        // the last argument, all with VIAL_ANALYSIS_POSITION_FORSCUS and
                        // MOVEZVIAL_FORSCUS, and no control position.
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_2_FORSCUS, VIALPOS2POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 2);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_3_FORSCUS, VIALPOS3POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 3);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_4_FORSCUS, VIALPOS4POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 4);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_5_FORSCUS, VIALPOS5POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 5);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_6_FORSCUS, VIALPOS6POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 6);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_7_FORSCUS, VIALPOS7POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 7);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_8_FORSCUS, VIALPOS8POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 8);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_9_FORSCUS, VIALPOS9POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 9);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_10_FORSCUS, VIALPOS10POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 10);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_11_FORSCUS, VIALPOS11POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 11);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_12_FORSCUS, VIALPOS12POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 12);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_13_FORSCUS, VIALPOS13POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 13);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_14_FORSCUS, VIALPOS14POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 14);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_15_FORSCUS, VIALPOS15POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 15);
                        AddXYZPositionCannula_Reagent_Vial(XYZPositionName_Vial_16_FORSCUS, VIALPOS16POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 16);
                        // The sixteen locations are added in slot order after all sixteen
                        // positions exist, each passing false, so this rack type has no control
                        // location.
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_1_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_2_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_3_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_4_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_5_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_6_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_7_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_8_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_9_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_10_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_11_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_12_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_13_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_14_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_15_FORSCUS));
                        AddVialLocation(false, RACK_TYPE_VIAL, GetXYZPositionFromName(XYZPositionName_Vial_16_FORSCUS));
                        // there is only one vial cage, thus there is no config combo for the cage positions and thus there are no cage records in the config table. For software's sake they will be assigned special position on frm load if not assigend yet.
                        UpdateRackHolder(RACK_HOLDER_CODE_VIAL, RACK_TYPE_VIAL, 0);
                        break;
                }
                if (hwVersion == ISCUSHardwareVersion.Iscus_Classic)
                {
                    // The custom reagent holder is added for every hwVersion, choosing speed and
                    // third position by the same if/else split as the axis speeds; it passes index
                    // 1 and false.
                    AddRackHolder(RACK_HOLDER_CODE_CUSTOM_REAGENT, serialNo, 1, false, DEFAULT_SPEED_REAGENT_HOLDER_ISCUS, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_Normal));
                }
                else
                {
                    AddRackHolder(RACK_HOLDER_CODE_CUSTOM_REAGENT, serialNo, 1, false, DEFAULT_SPEED_REAGENT_HOLDER_FORSCUS, GetXYZPositionFromName(XYZPositionName_ReagentLoad), GetXYZPositionFromName(XYZPositionName_ReagentMix), GetXYZPositionFromName(XYZPositionName_ReagentAnalysis));
                }
                //for reagent rack only
                AddRackType("Custom reagent rack", false, true, RACK_TYPE_CUSTOM_RACK);
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        // Classic reagent slots 1 to 5 and the calibrator are each added twice,
                        // once with the normal X and Z constants and once with the Pierce ones,
                        // both with the same slot number, 1 to 6, in the last argument. The bottle
                        // positions and rack-type links below pair each normal position with its
                        // Pierce twin by name.
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent1, Reagent1Pos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagent, 1);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent2, Reagent2Pos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagent, 2);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent3, Reagent3Pos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagent, 3);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent4, Reagent4Pos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagent, 4);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent5, Reagent5Pos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagent, 5);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Calibrator1, CalibratorPos, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZCalibrator, 6);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent1Pierce, Reagent1PosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagentPierce, 1);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent2Pierce, Reagent2PosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagentPierce, 2);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent3Pierce, Reagent3PosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagentPierce, 3);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent4Pierce, Reagent4PosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagentPierce, 4);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Reagent5Pierce, Reagent5PosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZReagentPierce, 5);
                        AddXYZPositionCannula_Reagent_ISCUSClassic(XYZPositionName_Calibrator1Pierce, CalibratorPosPierce, DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition, MoveZCalibratorPierce, 6);
                        break;
                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        //for reagent rack only, for ForIscus
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent1, REAGENT1POS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENT_FORSCUS, 1);
                        // ForIscus adds the same six slots plus two extra bottle slots, 7 and 8,
                        // whose normal and Pierce positions reuse the calibrator's Z constants.
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent2, REAGENT2POS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENT_FORSCUS, 2);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent3, REAGENT3POS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENT_FORSCUS, 3);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent4, REAGENT4POS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENT_FORSCUS, 4);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent5, REAGENT5POS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENT_FORSCUS, 5);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Calibrator1, CALIBRATORPOS_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATOR_FORSCUS, 6);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_ExtraBottlePosition1, EXTRABOTTLEPOS1, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATOR_FORSCUS, 7);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_ExtraBottlePosition2, EXTRABOTTLEPOS2, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATOR_FORSCUS, 8);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent1Pierce, REAGENT1POSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENTPIERCE_FORSCUS, 1);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent2Pierce, REAGENT2POSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENTPIERCE_FORSCUS, 2);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent3Pierce, REAGENT3POSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENTPIERCE_FORSCUS, 3);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent4Pierce, REAGENT4POSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENTPIERCE_FORSCUS, 4);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Reagent5Pierce, REAGENT5POSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZREAGENTPIERCE_FORSCUS, 5);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_Calibrator1Pierce, CALIBRATORPOSPIERCE_FORSCUS, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATORPIERCE_FORSCUS, 6);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_ExtraBottlePosition1Pierce, EXTRABOTTLEPOS1PIERCE, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATORPIERCE_FORSCUS, 7);
                        AddXYZPositionCannula_Reagent_Bottle(XYZPositionName_ExtraBottlePosition2Pierce, EXTRABOTTLEPOS2PIERCE, REAGENT_ANALYSIS_POSITION_FORSCUS, MOVEZCALIBRATORPIERCE_FORSCUS, 8);
                        break;
                }

                // AddBottlePosition pairs each slot's normal and Pierce position indexes on the
                // custom rack type, with a per-slot priority constant; slots 1 to 6 pass true and
                // are added for every hardware version.
                AddBottlePosition(1, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Reagent1), GetXYZPositionFromName(XYZPositionName_Reagent1Pierce), PRIORITY_POSITION_1_ReagentSet);
                AddBottlePosition(2, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Reagent2), GetXYZPositionFromName(XYZPositionName_Reagent2Pierce), PRIORITY_POSITION_2_ReagentSet);
                AddBottlePosition(3, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Reagent3), GetXYZPositionFromName(XYZPositionName_Reagent3Pierce), PRIORITY_POSITION_3_ReagentSet);
                AddBottlePosition(4, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Reagent4), GetXYZPositionFromName(XYZPositionName_Reagent4Pierce), PRIORITY_POSITION_4_ReagentSet);
                AddBottlePosition(5, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Reagent5), GetXYZPositionFromName(XYZPositionName_Reagent5Pierce), PRIORITY_POSITION_5_ReagentSet);
                AddBottlePosition(6, RACK_TYPE_CUSTOM_RACK, 0, true, GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), PRIORITY_POSITION_6_ReagentSet);
                // Slots 7 and 8 are added only when hwVersion is not Iscus_Classic and pass false;
                // their position names are defined only by the ForIscus case of the switch above,
                // so they are looked up after that switch has run.
                if (hwVersion != ISCUSHardwareVersion.Iscus_Classic)
                {
                    AddBottlePosition(7, RACK_TYPE_CUSTOM_RACK, 0, false, GetXYZPositionFromName(XYZPositionName_ExtraBottlePosition1), GetXYZPositionFromName(XYZPositionName_ExtraBottlePosition1Pierce), PRIORITY_POSITION_7_Extra);
                    AddBottlePosition(8, RACK_TYPE_CUSTOM_RACK, 0, false, GetXYZPositionFromName(XYZPositionName_ExtraBottlePosition2), GetXYZPositionFromName(XYZPositionName_ExtraBottlePosition2Pierce), PRIORITY_POSITION_8_Extra);
                }
                // UpdateRackHolder runs only after every bottle position is added, in the same way
                // the vial holder is updated after its locations.
                UpdateRackHolder(RACK_HOLDER_CODE_CUSTOM_REAGENT, RACK_TYPE_CUSTOM_RACK, 0);
                // XZOffsetAdjustmentPosition gets the same arguments as each hardware's first vial
                // position but is added after the vial locations, so no vial location refers to
                // it.
                switch (hwVersion)
                {
                    case ISCUSHardwareVersion.Iscus_Classic:
                        //This position can be changed using Service tech
                        AddXYZPositionCannula_Vial_ISCUSClassic("XZOffsetAdjustmentPosition", VialPos1Pos, DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition, MoveZVial, 1);
                        break;
                    case ISCUSHardwareVersion.ForIscus_Swe_Completed:
                    case ISCUSHardwareVersion.ForIscus_NoHatch_Read:
                        //This position can be changed using Service tech
                        AddXYZPositionCannula_Reagent_Vial("XZOffsetAdjustmentPosition", VIALPOS1POS_FORSCUS, VIAL_ANALYSIS_POSITION_FORSCUS, MOVEZVIAL_FORSCUS, 1);
                        break;
                }
                //type
                AddRackType("Production rack", true, true, RACK_TYPE_PRODUCTION);
                // Production composite types sit one per slot, reagent 1 to 5 and the calibrator,
                // pass rack type 0 and repeat their name constant as the fourth argument. Only the
                // glucose entry names a reagent type and composite type, and only the calibrator
                // entry names a calibrator type, all of which were added above.
                AddServiceCompositeType(PRODUCTION_TYPE_Amidoblack, 0, GetXYZPositionFromName(XYZPositionName_Reagent1), PRODUCTION_TYPE_Amidoblack, "", "", AUTO_CONTROL_SAMPLE_CAPACITY); // 1500DE for 20 cycles.
                AddServiceCompositeType(PRODUCTION_TYPE_NO2, 0, GetXYZPositionFromName(XYZPositionName_Reagent2), PRODUCTION_TYPE_NO2, "", "", AUTO_CONTROL_SAMPLE_CAPACITY); // 1500DE for 20 cycles. 
                AddServiceCompositeType(PRODUCTION_TYPE_H2O, 0, GetXYZPositionFromName(XYZPositionName_Reagent3), PRODUCTION_TYPE_H2O, "", "", AUTO_CONTROL_SAMPLE_CAPACITY); // 1500DE for 20 cycles.
                AddServiceCompositeType(PRODUCTION_TYPE_GlucoseReag, 0, GetXYZPositionFromName(XYZPositionName_Reagent4), PRODUCTION_TYPE_GlucoseReag, "GlucoseReagent", "GlucoseReagentComposite", AUTO_CONTROL_SAMPLE_CAPACITY); // 40 uL for 20 cycles.
                AddServiceCompositeType(PRODUCTION_TYPE_H2O_limited, 0, GetXYZPositionFromName(XYZPositionName_Reagent5), PRODUCTION_TYPE_H2O_limited, "", "", AUTO_CONTROL_SAMPLE_CAPACITY); // 1500DE for 20 cycles.
                AddServiceCompositeType(PRODUCTION_TYPE_Calibrator, 0, GetXYZPositionFromName(XYZPositionName_Calibrator1), PRODUCTION_TYPE_Calibrator, "Calibrator1", "", AUTO_CONTROL_SAMPLE_CAPACITY); // 1.5 uL for 5 cycles.
                // The cleaning rack type is added before its two service composites, which pass
                // RACK_TYPE_CLEANING, "CleaningFluid" as the fourth argument and their own name as
                // the fifth; Hypoclorite sits at the calibrator slot and NitricAcid at reagent
                // slot 1.
                AddRackType("Cleaning rack", false, true, RACK_TYPE_CLEANING);
                AddServiceCompositeType("Hypoclorite", RACK_TYPE_CLEANING, GetXYZPositionFromName(XYZPositionName_Calibrator1), "CleaningFluid", "Hypoclorite", "", AUTO_CONTROL_SAMPLE_CAPACITY); // measured per day. 0.6ml/day.
                AddServiceCompositeType("NitricAcid", RACK_TYPE_CLEANING, GetXYZPositionFromName(XYZPositionName_Reagent1), "CleaningFluid", "NitricAcid", "", AUTO_CONTROL_SAMPLE_CAPACITY); // measured per day. 0.1mL/day.

                //AVT_Reagent_Rack_Type 1
                AddRackType("Reagent Set A", false, false, RACK_TYPE_SET_A);
                // Each reagent set links composite types by name to a slot's normal and Pierce
                // position indexes with a priority constant, and links Calibrator1 to the
                // calibrator slot with priority 0. Set A holds glucose, lactate, pyruvate and
                // glycerol in slots 1 to 4.
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_A, "GlucoseReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent1), GetXYZPositionFromName(XYZPositionName_Reagent1Pierce), GLUCOSE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_A, "LactateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent2), GetXYZPositionFromName(XYZPositionName_Reagent2Pierce), LACTATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_A, "PyruvateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent3), GetXYZPositionFromName(XYZPositionName_Reagent3Pierce), PYRUVATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_A, "GlycerolReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent4), GetXYZPositionFromName(XYZPositionName_Reagent4Pierce), GLYCEROL_PRIORITY);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_A, "Calibrator1", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), 0);
                //AVT_Reagent_Rack_Type 2
                AddRackType("Reagent Set B", false, false, RACK_TYPE_SET_B);
                // Set B is Set A plus glutamate in slot 5.
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_B, "GlucoseReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent1), GetXYZPositionFromName(XYZPositionName_Reagent1Pierce), GLUCOSE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_B, "LactateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent2), GetXYZPositionFromName(XYZPositionName_Reagent2Pierce), LACTATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_B, "PyruvateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent3), GetXYZPositionFromName(XYZPositionName_Reagent3Pierce), PYRUVATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_B, "GlycerolReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent4), GetXYZPositionFromName(XYZPositionName_Reagent4Pierce), GLYCEROL_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_B, "GlutamateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent5), GetXYZPositionFromName(XYZPositionName_Reagent5Pierce), GLUTAMATE_PRIORITY);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_B, "Calibrator1", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), 0);
                //AVT_Reagent_Rack_Type 3
                AddRackType("Reagent Set C", false, false, RACK_TYPE_SET_C);
                // Set C is Set A without glycerol: glucose, lactate, pyruvate and Calibrator1.
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_C, "GlucoseReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent1), GetXYZPositionFromName(XYZPositionName_Reagent1Pierce), GLUCOSE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_C, "LactateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent2), GetXYZPositionFromName(XYZPositionName_Reagent2Pierce), LACTATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_C, "PyruvateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent3), GetXYZPositionFromName(XYZPositionName_Reagent3Pierce), PYRUVATE_PRIORITY);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_C, "Calibrator1", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), 0);

                //ReagentSetAC ReagentSetAMC
                AddRackType("Reagent Set D", false, false, RACK_TYPE_SET_D);
                // Set D holds Set C's reagents and Calibrator1 and also links AutoControlLow and
                // AutoControlMedium; all three calibrator types point to the same calibrator slot,
                // and the two controls use AUTO_CONTROL_PRIORITY instead of 0.
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_D, "GlucoseReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent1), GetXYZPositionFromName(XYZPositionName_Reagent1Pierce), GLUCOSE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_D, "LactateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent2), GetXYZPositionFromName(XYZPositionName_Reagent2Pierce), LACTATE_PRIORITY);
                AddRackTypeReagentCompositeTypeLnk(RACK_TYPE_SET_D, "PyruvateReagentComposite", GetXYZPositionFromName(XYZPositionName_Reagent3), GetXYZPositionFromName(XYZPositionName_Reagent3Pierce), PYRUVATE_PRIORITY);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_D, "Calibrator1", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), 0);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_D, "AutoControlLow", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), AUTO_CONTROL_PRIORITY);
                AddRackTypeCalibratorTypeLnk(RACK_TYPE_SET_D, "AutoControlMedium", GetXYZPositionFromName(XYZPositionName_Calibrator1), GetXYZPositionFromName(XYZPositionName_Calibrator1Pierce), AUTO_CONTROL_PRIORITY);


                // Major tests are added first because each AddMinorTest call names a major-test
                // constant as its first argument.
                AddMajorTest(PRODUCTION_TEST_MAJOR_StrayLight, "The straylight test");
                AddMajorTest(PRODUCTION_TEST_MAJOR_Repeatability, "The repeatability test");
                AddMajorTest(PRODUCTION_TEST_MAJOR_CarryOver, "The carry over test");
                AddMajorTest(PRODUCTION_TEST_MAJOR_Glucose, "The glucose test");
                AddMajorTest(PRODUCTION_TEST_MAJOR_Cell_Repeatability, "The cell repeatability test");

                // Minor tests take the major constant, their own constant and a description; three
                // of them pass their own constant again as the description instead of a literal.
                AddMinorTest(PRODUCTION_TEST_MAJOR_StrayLight, PRODUCTION_TEST_MINOR_StrayLight_Water, "Solvent blank before amido black/ before NO2");
                AddMinorTest(PRODUCTION_TEST_MAJOR_StrayLight, PRODUCTION_TEST_MINOR_StrayLight_AmidoBlack, "Amidoblack values");
                AddMinorTest(PRODUCTION_TEST_MAJOR_StrayLight, PRODUCTION_TEST_MINOR_StrayLight_NO2, "NO2 values");
                AddMinorTest(PRODUCTION_TEST_MAJOR_Repeatability, PRODUCTION_TEST_MINOR_Repeatability_NO205, "0.5µl from vial");
                AddMinorTest(PRODUCTION_TEST_MAJOR_Repeatability, PRODUCTION_TEST_MINOR_Repeatability_NO202, "0.2µl from vial");
                AddMinorTest(PRODUCTION_TEST_MAJOR_CarryOver, PRODUCTION_TEST_MINOR_CarryOver_05_NO2_H2O, "0.5 µl NO2 + H2O");
                AddMinorTest(PRODUCTION_TEST_MAJOR_CarryOver, PRODUCTION_TEST_MINOR_CarryOver_H2O_H2O, PRODUCTION_TEST_MINOR_CarryOver_H2O_H2O);
                AddMinorTest(PRODUCTION_TEST_MAJOR_CarryOver, PRODUCTION_TEST_MINOR_CarryOver_5_NO2_H2O, "5 µl NO2 + H2O");
                AddMinorTest(PRODUCTION_TEST_MAJOR_Glucose, PRODUCTION_TEST_MINOR_Glucose_Calibration, "Glucose Calibration");
                AddMinorTest(PRODUCTION_TEST_MAJOR_Glucose, PRODUCTION_TEST_MINOR_Glucose_Sample, PRODUCTION_TEST_MINOR_Glucose_Sample);
                AddMinorTest(PRODUCTION_TEST_MAJOR_Cell_Repeatability, PRODUCTION_TEST_MINOR_Cell_Test, PRODUCTION_TEST_MINOR_Cell_Test);
                /////////////////////////////
               
                AddCatheterLocation("I");
                AddCatheterLocation("II");
                AddCatheterLocation("III");

            }
            catch (SqlCeException sqlEx)
            {
                // Only SqlCeException is handled here; any other exception leaves the method after
                // the finally block runs. The handler does not rethrow, so the caller gets a
                // normal return while every call after the failing one has been skipped.
                SqlCeErrorCollection ex;
                ex = sqlEx.Errors;
                StringBuilder logStr = new StringBuilder();
                if (sqlEx.InnerException != null)
                {
                    // When present, the inner exception goes to FormYesNo.InvokeShowDialog on its
                    // own, before the per-error messages.
                    FormYesNo.InvokeShowDialog("Inner Exception: " + sqlEx.InnerException.ToString());
                }
                // One message per SqlCeError: the builder collects that error's details, is passed
                // to FormYesNo.InvokeShowDialog, then emptied with Remove, so each message holds
                // only one error.
                foreach (SqlCeError err in ex)
                {
                    // ToString("X") prints HResult in hexadecimal, and a negative int shows its
                    // two's-complement bits, so -2147467259 prints as 80004005.
                    logStr.Append("\n Error Code: " + err.HResult.ToString("X"));
                    logStr.Append("\n Message   : " + err.Message);
                    logStr.Append("\n Minor Err.: " + err.NativeError);
                    logStr.Append("\n Source    : " + err.Source);
                    foreach (int numPar in err.NumericErrorParameters)
                    {
                        // Numeric parameters equal to 0 are left out of the message.
                        if (numPar != 0)
                        {
                            logStr.Append("\n Num. Par. : " + numPar);
                        }
                    }
                    foreach (string errPar in err.ErrorParameters)
                    {
                        // String parameters equal to string.Empty are left out of the message.
                        if (string.Empty != errPar)
                        {
                            logStr.Append("\n Err. Par. : " + errPar);
                        }
                    }
                    FormYesNo.InvokeShowDialog(logStr.ToString());
                    logStr.Remove(0, logStr.Length);
                }
            }
            finally
            {
                // CloseConnection runs after a normal finish, after the handler has built and
                // passed on its messages, and before any other exception leaves the method.
                CloseConnection();
            }
        }
    }
}
