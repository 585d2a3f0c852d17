/*
 * Declares the constants and state that the IscusDBAdmin database administrator works from: the
 * SQL Server Compact database file, its backup, log and handling paths, and the connection string.
 * It also holds connection bookkeeping fields, rack-slot and analyte priorities, and stepper-motor
 * positions and default motion settings for two machine variants. Calibrator concentrations and
 * response limits follow, then the table and column names used to address the database. Almost
 * everything is a compile-time constant, so derived values are fixed at build time and must be
 * changed where they are defined. The only runtime state is the connection fields, the
 * auto-control limit doubles, a static instance reference and a cancel flag.
 */
using System;

using System.Data.SqlServerCe;

using MILEDEX.Database;

namespace MILEDEX.DatabaseAdminCe
{
    /// <summary>
    /// The Iscus Database Administrator Class to handle the Iscus Database
    /// </summary>
    public partial class IscusDBAdmin : IDatabaseAdminCe
    {

        #region #}END Variables members
        /// <summary>
        /// The object's single SqlCeConnection. As an unassigned reference field it starts null, so
        /// it must be created before any command uses it.
        /// </summary>
        private SqlCeConnection mainConnection;

        /// <summary>
        /// Starts at 0, like any int field. With the two booleans below, which start false, it
        /// forms the connection bookkeeping. All three have to be kept consistent with the real
        /// state of mainConnection whenever any one of them changes.
        /// </summary>
        private int openConnectionCalls;
        private bool dbConnectionIsOpen;
        private bool dbConnectionIsLocked;

        /// <summary>
        /// A rooted device path with no drive letter. DATABASE_CONNECTION_STRING is built from this
        /// constant at compile time, so moving the database file also moves every connection opened
        /// with that string.
        /// </summary>
        private const string DATABASE_FULL_FILE_NAME = @"\NAND Store\MCU\IscusDB.sdf";
        /// <summary>
        /// Sits in the same directory as the database file. It is a separate constant, so its
        /// location can change without touching the database path.
        /// </summary>
        private const string DB_BACKUP_HANDLING_PATH = @"\NAND Store\MCU\DBBackupHandling.txt";
        /// <summary>
        /// Three backup targets share the base name IscusDB. A '.000' file and a '.bak' file sit
        /// beside the database, and a second '.bak' lives under \SDMEM\BACKUP. The two '.bak'
        /// constants differ only in their directory, so only the full path tells them apart.
        /// </summary>
        private const string DB_BACKUP_FULL_FILENAME_quarantine = @"\NAND Store\MCU\IscusDB.000";
        private const string DB_BACKUP_FULL_FILENAME = @"\NAND Store\MCU\IscusDB.bak";
        private const string DB_BACKUP_FULL_FILENAME_SDMEM = @"\SDMEM\BACKUP\IscusDB.bak";
        /// <summary>
        /// Two const strings concatenated together are folded at compile time. The result is "Data
        /// Source = " followed by the database path above.
        /// </summary>
        private const string DATABASE_CONNECTION_STRING = "Data Source = " + DATABASE_FULL_FILE_NAME;
        /// <summary>
        /// Starts as DateTime.MinValue until something assigns it.
        /// </summary>
        private DateTime latestCloseRequest;
        /// <summary>
        /// 300 seconds is five minutes.
        /// </summary>
        private const int IDLE_TIME_BEFORE_CLOSE_SECONDS = 300;



        // Bottle priorities for Iscus

        // These numbers need to be bigger than 0 (see 'GetBestReagentBottle') and also different to each other 
        // (because each rack package can only select one rack of each priority).

        internal const byte PRIORITY_POSITION_1_ReagentSet = 15; // Used for Glucose/Lactate reagents
        /// <summary>
        /// Slot priorities count down by one, from 15 for slot 1 to 8 for slot 8. That keeps all
        /// eight distinct and above 0, as the note above requires. Adding a slot means renumbering
        /// so that no two slots share a value.
        /// </summary>
        internal const byte PRIORITY_POSITION_2_ReagentSet = 14;
        internal const byte PRIORITY_POSITION_3_ReagentSet = 13;
        internal const byte PRIORITY_POSITION_4_ReagentSet = 12;
        internal const byte PRIORITY_POSITION_5_ReagentSet = 11;
        internal const byte PRIORITY_POSITION_6_ReagentSet = 10;

        /// <summary>
        /// The two extra slots continue the same ladder below the six reagent-set slots, with 9 and
        /// 8. Any bottle in a reagent-set slot therefore outranks both extra slots.
        /// </summary>
        internal const byte PRIORITY_POSITION_7_Extra = 9;
        internal const byte PRIORITY_POSITION_8_Extra = 8;


        /// <summary>
        /// The analyte priorities reuse the slot values. Glucose 15 and lactate 14 match slots 1
        /// and 2. Pyruvate 13, glycerol 12 and glutamate 11 match slots 3 to 5, and urea 9 matches
        /// slot 7. Slot 6's value 10 is AUTO_CONTROL_PRIORITY below, and slot 8's value 8 has no
        /// analyte here.
        /// </summary>
        private const byte GLUCOSE_PRIORITY = 15;
        private const byte LACTATE_PRIORITY = 14;
        private const byte PYRUVATE_PRIORITY = 13;
        private const byte GLYCEROL_PRIORITY = 12;
        private const byte GLUTAMATE_PRIORITY = 11;
        private const byte UREA_PRIORITY = 9;


        #endregion #}END Class Members

        /// <summary>
        /// Equals PRIORITY_POSITION_6_ReagentSet (10). It sits between glutamate at 11 and urea at
        /// 9.
        /// </summary>
        private const byte AUTO_CONTROL_PRIORITY = 10;

        #region LimitsAC

        /// <summary>
        /// Unlike the const limits further down, these are instance doubles, so they start at 0.0
        /// and get values only at run time. Each level (High, Medium, Low) has a MAX/MIN pair for
        /// six analytes under Normal and for four under PreClinical. Glutamate and urea have no
        /// PreClinical pair, which matches the const response limits below. That gives 60 fields in
        /// all.
        /// </summary>
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Glutamate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Glutamate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Urea_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Urea_Normal;

        /// <summary>
        /// PreClinical pairs cover glucose, lactate, pyruvate and glycerol only. The Medium and Low
        /// groups repeat the same layout.
        /// </summary>
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_PreClinical;

        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Glutamate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Glutamate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Urea_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Urea_Normal;

        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_PreClinical;

        /// <summary>
        /// The Low level follows the same Normal-then-PreClinical order as High and Medium. Any new
        /// analyte needs a MAX/MIN pair added to all three levels.
        /// </summary>
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Glutamate_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Glutamate_Normal;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Urea_Normal;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Urea_Normal;


        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_PreClinical;
        private double RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_PreClinical;
        private double RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_PreClinical;

        #endregion

        #region Database


        #region {# CONSTANTS

        // MOTORCODE_CODE 0 is not used in the database for tracking current rack, so cannot be set to 0.
        private const uint MACHINE_CODE_Old_ISCUS = 0x01;
        /// <summary>
        /// The three machine codes, 0x01, 0x02 and 0x04, are each a single distinct bit. They stay
        /// distinguishable even when OR-ed together, and none of them is 0, as the note above
        /// requires.
        /// </summary>
        private const uint MACHINE_CODE_FORSCUS = 0x02;
        private const uint MACHINE_CODE_New_ISCUS = 0x04;

        /// <summary>
        /// Rack holder codes are chained, each being the previous one plus one. The wash bin is 0,
        /// reagent is 1, vial is 2, and the custom reagent holder declared further down is 3.
        /// Inserting a code into the middle of the chain shifts every later code.
        /// </summary>
        private const int RACK_HOLDER_CODE_WASHBIN = 0;
        private const int RACK_HOLDER_CODE_REAGENT = RACK_HOLDER_CODE_WASHBIN + 1;
        private const int RACK_HOLDER_CODE_VIAL = RACK_HOLDER_CODE_REAGENT + 1;

        /// <summary>
        /// Motor codes are 0 for unused, 1 for REA and 2 for hatch. They are plain literals,
        /// independent of the rack holder chain, even though both sets start at 0.
        /// </summary>
        private const int MOTORCODE_Unused = 0;
        private const int MOTORCODE_REA = 1;

        // At the moment only used for setting up the correct motor control.
        private const int MOTORCODE_Hatch = 2;
        /// <summary>
        /// Continues the rack holder chain rather than the motor codes it is declared among. VIAL
        /// is 2, so this value is 3.
        /// </summary>
        private const int RACK_HOLDER_CODE_CUSTOM_REAGENT = RACK_HOLDER_CODE_VIAL + 1;

        /// <summary>
        /// Rack type values fall into disjoint groups. The special racks use 1000 to 1002,
        /// production uses 0, sets A to E use 1 to 5, and cleaning uses 255. Each code therefore
        /// maps to exactly one of these constants.
        /// </summary>
        private const int RACK_TYPE_WASH = 1000;
        private const int RACK_TYPE_VIAL = 1001;
        private const int RACK_TYPE_CUSTOM_RACK = 1002;
        private const int RACK_TYPE_PRODUCTION = 0;
        private const int RACK_TYPE_SET_A = 1;
        private const int RACK_TYPE_SET_B = 2;
        private const int RACK_TYPE_SET_C = 3;
        private const int RACK_TYPE_SET_D = 4;
        private const int RACK_TYPE_SET_E = 5;
        private const int RACK_TYPE_CLEANING = 255;


        /// <summary>
        /// Position names are plain strings with a space before the number. "Vial 1" and "Vial 1
        /// FORSCUS" are different names, not variants of one.
        /// </summary>
        private const string XYZPositionName_Vial_1 = "Vial 1";
        private const string XYZPositionName_Vial_2 = "Vial 2";
        private const string XYZPositionName_Vial_3 = "Vial 3";
        private const string XYZPositionName_Control_1 = "Control 1";

        private const string XYZPositionName_Reagent1 = "Reagent 1";
        private const string XYZPositionName_Reagent2 = "Reagent 2";
        private const string XYZPositionName_Reagent3 = "Reagent 3";
        private const string XYZPositionName_Reagent4 = "Reagent 4";
        private const string XYZPositionName_Reagent5 = "Reagent 5";


        private const string XYZPositionName_Calibrator1 = "Calibrator 1";
        /// <summary>
        /// Each pierce name is the bottle name with "Pierce" appended directly, with no space. So
        /// "Reagent 1" pairs with "Reagent 1Pierce", and "Calibrator 1" pairs with "Calibrator
        /// 1Pierce". The extra-bottle names below follow the same pattern.
        /// </summary>
        private const string XYZPositionName_Reagent1Pierce = "Reagent 1Pierce";
        private const string XYZPositionName_Reagent2Pierce = "Reagent 2Pierce";
        private const string XYZPositionName_Reagent3Pierce = "Reagent 3Pierce";
        private const string XYZPositionName_Reagent4Pierce = "Reagent 4Pierce";
        private const string XYZPositionName_Reagent5Pierce = "Reagent 5Pierce";

        private const string XYZPositionName_Calibrator1Pierce = "Calibrator 1Pierce";

        /// <summary>
        /// These holder-state names are single words with no spaces, unlike the bottle and vial
        /// names above.
        /// </summary>
        private const string XYZPositionName_Normal = "Normal";
        private const string XYZPositionName_ReagentAnalysis = "ReagentAnalysis";
        private const string XYZPositionName_VialAnalysis = "VialAnalysis";
        private const string XYZPositionName_ReagentLoad = "ReagentLoad";
        private const string XYZPositionName_VialLoad = "VialLoad";
        private const string XYZPositionName_ReagentMix = "ReagentMix";
        private const string XYZPositionName_VialLock = "VialLock";
        private const string XYZPositionName_CannulaChange = "CannulaChange";
        private const string XYZPositionName_ShutdownLock = "ShutdownLock";

        /// <summary>
        /// There are sixteen FORSCUS vial names, one for each VIALPOSnPOS_FORSCUS constant further
        /// down, numbered 1 to 16 in the same order.
        /// </summary>
        private const string XYZPositionName_Vial_1_FORSCUS = "Vial 1 FORSCUS";
        private const string XYZPositionName_Vial_2_FORSCUS = "Vial 2 FORSCUS";
        private const string XYZPositionName_Vial_3_FORSCUS = "Vial 3 FORSCUS";
        private const string XYZPositionName_Vial_4_FORSCUS = "Vial 4 FORSCUS";
        private const string XYZPositionName_Vial_5_FORSCUS = "Vial 5 FORSCUS";
        private const string XYZPositionName_Vial_6_FORSCUS = "Vial 6 FORSCUS";
        private const string XYZPositionName_Vial_7_FORSCUS = "Vial 7 FORSCUS";
        private const string XYZPositionName_Vial_8_FORSCUS = "Vial 8 FORSCUS";
        private const string XYZPositionName_Vial_9_FORSCUS = "Vial 9 FORSCUS";
        private const string XYZPositionName_Vial_10_FORSCUS = "Vial 10 FORSCUS";
        private const string XYZPositionName_Vial_11_FORSCUS = "Vial 11 FORSCUS";
        private const string XYZPositionName_Vial_12_FORSCUS = "Vial 12 FORSCUS";
        private const string XYZPositionName_Vial_13_FORSCUS = "Vial 13 FORSCUS";
        private const string XYZPositionName_Vial_14_FORSCUS = "Vial 14 FORSCUS";
        private const string XYZPositionName_Vial_15_FORSCUS = "Vial 15 FORSCUS";
        private const string XYZPositionName_Vial_16_FORSCUS = "Vial 16 FORSCUS";

        /// <summary>
        /// The two extra bottle positions go with EXTRABOTTLEPOS1 and EXTRABOTTLEPOS2, declared
        /// internal further down.
        /// </summary>
        private const string XYZPositionName_ExtraBottlePosition1 = "ExtraBottlePosition1";
        private const string XYZPositionName_ExtraBottlePosition2 = "ExtraBottlePosition2";

        /// <summary>
        /// As with the reagents, the pierce name is the base name plus "Pierce" with no separator.
        /// </summary>
        private const string XYZPositionName_ExtraBottlePosition1Pierce = "ExtraBottlePosition1Pierce";
        private const string XYZPositionName_ExtraBottlePosition2Pierce = "ExtraBottlePosition2Pierce";

        /// <summary>
        /// 50 characters is the size named for NVARCHAR columns.
        /// </summary>
        private const int NVARCHAR_DEFAULT_SIZE = 50;
        /// <summary>
        /// A GUID is 16 bytes, which this size matches.
        /// </summary>
        private const int GUID_SQL_SIZE = 16;

        #region PRODUCTION TEST


        /// <summary>
        /// PRODUCTION_TYPE_Amidoblack and PRODUCTION_TYPE_NO2 have the same strings as the
        /// StrayLight minor tests below. Comparisons by string value cannot tell a type apart from
        /// a minor test.
        /// </summary>
        private const string PRODUCTION_TYPE_Amidoblack = "Amidoblack";
        private const string PRODUCTION_TYPE_NO2 = "NO2";
        private const string PRODUCTION_TYPE_H2O = "H2O";
        private const string PRODUCTION_TYPE_GlucoseReag = "GlucoseReag";
        private const string PRODUCTION_TYPE_H2O_limited = "H2O_limited";
        private const string PRODUCTION_TYPE_Calibrator = "Calibrator";

        /// <summary>
        /// Major test names.
        /// </summary>
        private const string PRODUCTION_TEST_MAJOR_StrayLight = "StrayLight";
        private const string PRODUCTION_TEST_MAJOR_Repeatability = "Repeatability";
        private const string PRODUCTION_TEST_MAJOR_CarryOver = "CarryOver";
        private const string PRODUCTION_TEST_MAJOR_Glucose = "Glucose";

        /// <summary>
        /// Its value is "Cell", not "Repeatability", so it does not collide with
        /// PRODUCTION_TEST_MAJOR_Repeatability.
        /// </summary>
        private const string PRODUCTION_TEST_MAJOR_Cell_Repeatability = "Cell";

        /// <summary>
        /// Minor test names are free text that includes spaces and units, such as "0.5ul from
        /// vial". They must be matched character for character.
        /// </summary>
        private const string PRODUCTION_TEST_MINOR_StrayLight_Water = "Water";
        private const string PRODUCTION_TEST_MINOR_StrayLight_AmidoBlack = "Amidoblack";
        private const string PRODUCTION_TEST_MINOR_StrayLight_NO2 = "NO2";
        private const string PRODUCTION_TEST_MINOR_Repeatability_NO205 = "0.5ul from vial";
        private const string PRODUCTION_TEST_MINOR_Repeatability_NO202 = "0.2ul from vial";
        private const string PRODUCTION_TEST_MINOR_CarryOver_05_NO2_H2O = "0.5 ul NO2 + H2O";
        private const string PRODUCTION_TEST_MINOR_CarryOver_H2O_H2O = "H2O + H2O";
        private const string PRODUCTION_TEST_MINOR_CarryOver_5_NO2_H2O = "5 ul NO2 + H2O";
        private const string PRODUCTION_TEST_MINOR_Glucose_Calibration = "Calibration";
        private const string PRODUCTION_TEST_MINOR_Glucose_Sample = "Glucose sample";

        private const string PRODUCTION_TEST_MINOR_Cell_Test = "Cell test";
        #endregion

        // Limit entries in the database
        private const int CONST_MICROSTEPS = 256;
        /// <summary>
        /// 2560 is 10 × CONST_MICROSTEPS, and 1280 is 5 × CONST_MICROSTEPS. Both are written as
        /// literals, so changing CONST_MICROSTEPS does not update them.
        /// </summary>
        private const int MICROSTEPS_PER_MM_X = 2560;
        private const int MICROSTEPS_PER_MM_Z = 1280;

        private const uint Volt402 = 27764;
        private const uint WaterLevelNoFilter = 15563;
        private const uint WaterLevelVisual = 27800;
        private const uint WaterLevelUV = 27700;
        private const uint Volt24 = 22785;
        private const uint Volt5 = 30776;

        // Own frame homing
        private const int XHomePos = 1034944;

        // Reagents
        private const int Reagent1Pos = 1480060;
        /// <summary>
        /// Reagent positions 1 to 5 step down by exactly 58368 each, for example 1480060 − 58368 =
        /// 1421692. That spacing equals REAGENT_POS_DELTA, but these are literals and do not follow
        /// changes to it.
        /// </summary>
        private const int Reagent2Pos = 1421692;
        private const int Reagent3Pos = 1363324;
        private const int Reagent4Pos = 1304956;
        private const int Reagent5Pos = 1246588;

        /// <summary>
        /// The calibrator sits 51988 below reagent 5 (1246588 − 1194600), which is less than the
        /// reagent spacing.
        /// </summary>
        private const int CalibratorPos = 1194600;
        private const int WashBinPos = 1147392;

        /// <summary>
        /// Same value as WashBinPos (1147392), but declared as its own literal.
        /// </summary>
        private const int SHUTDOWN_LOCK_POS_ISCUS = 1147392;

        /// <summary>
        /// Vials 1 to 3 are 30720 microsteps apart (1118720 − 1088000), which is 12 mm at
        /// MICROSTEPS_PER_MM_X. The control position lies a further 31230 below vial 3.
        /// </summary>
        private const int VialPos1Pos = 1118720;
        private const int VialPos2Pos = 1088000;
        private const int VialPos3Pos = 1057280;
        private const int ControlPos = 1026050;

        /// <summary>
        /// At 100000000, this is larger than every position constant declared here.
        /// </summary>
        private const uint PosMax = 100000000;

        // Pierced positions
        private const int PiercePositionOffsetX = MICROSTEPS_PER_MM_X;
        /// <summary>
        /// 1480060 − 2560 = 1477500.
        /// </summary>
        private const int Reagent1PosPierce = Reagent1Pos - PiercePositionOffsetX;
        /// <summary>
        /// Reagents 2 to 5 add the offset. 1421692 + 2560 = 1424252, and the others come to
        /// 1365884, 1307516 and 1249148.
        /// </summary>
        private const int Reagent2PosPierce = Reagent2Pos + PiercePositionOffsetX;
        private const int Reagent3PosPierce = Reagent3Pos + PiercePositionOffsetX;
        private const int Reagent4PosPierce = Reagent4Pos + PiercePositionOffsetX;
        private const int Reagent5PosPierce = Reagent5Pos + PiercePositionOffsetX;

        /// <summary>
        /// 1194600 + 2560 = 1197160.
        /// </summary>
        private const int CalibratorPosPierce = CalibratorPos + PiercePositionOffsetX;

        private const int MicroStepsToStop = 20;
        /// <summary>
        /// 5120 microsteps is 2 mm at MICROSTEPS_PER_MM_X.
        /// </summary>
        private const int StopDistance = 5120;

        /// <summary>
        /// 14080 microsteps is 11 mm at MICROSTEPS_PER_MM_Z. MoveZWashBinAboveWashbin uses the same
        /// value.
        /// </summary>
        private const int MoveZVial = 14080;
        internal const int MoveZCalibrator = 77580; // Z = 36220 + (15000 * V / 30000), where V is portion of full bottle for calibator/autocontrol bottles.
        /// <summary>
        /// With V = 1, the formula gives 46380 + 59000 = 105380, the value stored here.
        /// </summary>
        internal const int MoveZReagent = 105380; // 46380 + (59000 * V / 97000), where V is portion of 97 ml of remaining volume.
        /// <summary>
        /// The calibrator and reagent pierce depths are both 37320. Only the calibrator one is
        /// internal.
        /// </summary>
        internal const int MoveZCalibratorPierce = 37320;
        private const int MoveZReagentPierce = 37320;

        /// <summary>
        /// 106240 microsteps is 83 mm at MICROSTEPS_PER_MM_Z.
        /// </summary>
        private const int MoveZWashBin = 106240;
        private const int MoveZWashBinAboveWashbin = 14080;

        /// <summary>
        /// In deciul, 1035 is 103.5 µl.
        /// </summary>
        private const int DEFAULT_CENTER_VOLUME = 1035; // deciul - used by MD
        /// <summary>
        /// 10 deciul is 1 µl.
        /// </summary>
        private const int DEFAULT_AIR_GAP = 10; // deciul

        /// <summary>
        /// The pipettor factor is exactly twice the wash factor: 362.8346457 × 2 = 725.6692914.
        /// </summary>
        private const double DEFAULT_Factor_Pipettor_deciul_To_uStep = 725.6692914;
        private const double DEFAULT_Factor_Wash_deciul_To_uStep = 362.8346457;

        private const int REAGENT_RACK_HOME_POSITION = 1120000;
        private const int VIAL_RACK_HOME_POSITION = 1014976;

        /// <summary>
        /// The reagent load and analysis defaults, 1140000 and 1125000, equal
        /// REAGENT_LOAD_POSITION_FORSCUS and REAGENT_ANALYSIS_POSITION_FORSCUS. The vial load
        /// default of 1070000 differs from the FORSCUS value of 1130000.
        /// </summary>
        private const int DEFAULT_STEPPER_MOTOR_POSITION_ReagentLoadPosition = 1140000;
        private const int DEFAULT_STEPPER_MOTOR_POSITION_ReagentAnalysisPosition = 1125000;
        private const int DEFAULT_STEPPER_MOTOR_POSITION_ReagentMixPosition = 1030000;
        private const int DEFAULT_STEPPER_MOTOR_POSITION_VialLoadPosition = 1070000;
        private const int DEFAULT_STEPPER_MOTOR_POSITION_VialAnalysisPosition = 997976;
        private const int DEFAULT_STEPPER_MOTOR_POSITION_VialLockPosition = 959476;



        /// <summary>
        /// Both current values, 10 and 0, fit inside the 0 to 63 range given in the notes beside
        /// them.
        /// </summary>
        private const int DEFAULT_WASH_CYCLES_AFTER_SENSOR = 10; //70; // out of range data type (max 63 = 3Fh // 111111b)
        private const int DEFAULT_WASTE_CYCLES_AFTER_SENSOR = 0; //30; // out of range data type (max 63 = 3Fh // 111111b)


        /*
         * Default values for wash containers
         */
        private const int DEFAULT_FLUSH_VOLUME = 3000; // deciul
        /// <summary>
        /// The flush volume of 3000 deciul is 300 µl. Each container defaults to a capacity of
        /// 99999 ml with 10 ml remaining.
        /// </summary>
        private const int DEFAULT_WASH_CONTAINER_CAPACITY = 99999; // ml
        private const int DEFAULT_WASH_CONTAINER_REMAINING_VOLUME = 10; // ml
        private const int DEFAULT_WASTE_CONTAINER_CAPACITY = 99999; // ml
        private const int DEFAULT_WASTE_CONTAINER_REMAINING_VOLUME = 10; // ml


        /// <summary>
        /// All four holder speeds are 1000.
        /// </summary>
        private const int DEFAULT_SPEED_REAGENT_HOLDER_FORSCUS = 1000;
        private const int DEFAULT_SPEED_REAGENT_HOLDER_ISCUS = 1000;
        private const int DEFAULT_SPEED_VIAL_HOLDER_FORSCUS = 1000; // (64-bit) rad/s
        private const int DEFAULT_SPEED_VIAL_HOLDER_ISCUS = 1000; // (64-bit) rad/s

        /// <summary>
        /// Every FORSCUS and ISCUS default pair in this block has equal values except Z speed,
        /// which is 400 for FORSCUS and 200 for ISCUS.
        /// </summary>
        private const uint DEFAULT_X_SPEED_FORSCUS = 600; // Steps/s
        private const uint DEFAULT_X_SPEED_ISCUS = 600; // Steps/s
        private const uint DEFAULT_X_RAMP_FORSCUS = 10000; // Steps/s²
        private const uint DEFAULT_X_RAMP_ISCUS = 10000; // Steps/s²
        private const uint DEFAULT_REA_SPEED_FORSCUS = 75; // Steps/s
        private const uint DEFAULT_REA_SPEED_ISCUS = 75; // Steps/s
        private const uint DEFAULT_REA_RAMP_FORSCUS = 6000; // Steps/s²
        private const uint DEFAULT_REA_RAMP_ISCUS = 6000; // Steps/s²
        private const uint DEFAULT_HATCH_SPEED_FORSCUS = 150; // Steps/s
        private const uint DEFAULT_HATCH_SPEED_ISCUS = 150; // Steps/s
        private const uint DEFAULT_HATCH_RAMP_FORSCUS = 6000; // Steps/s²
        private const uint DEFAULT_HATCH_RAMP_ISCUS = 6000; // Steps/s²
        private const uint DEFAULT_Z_SPEED_FORSCUS = 400; // Steps / s
        private const uint DEFAULT_Z_SPEED_ISCUS = 200; // Steps / s
        private const uint DEFAULT_Z_RAMP_FORSCUS = 10000; // Steps / s²
        private const uint DEFAULT_Z_RAMP_ISCUS = 10000; // Steps / s²
        /// <summary>
        /// Dispense speed, 1134, is twice the aspirate speed, 567. Low speed, 283, is about half of
        /// aspirate, and very slow is 40. Aspirate and dispense share a ramp of 8000, and the two
        /// slower speeds share a ramp of 4000.
        /// </summary>
        private const uint DEFAULT_PIPETTING_SPEED_ASPIRATE = 567; // Steps / s (high)
        private const uint DEFAULT_PIPETTING_RAMP_ASPIRATE = 8000; // Steps / s²
        private const uint DEFAULT_PIPETTING_SPEED_DISPENSE = 1134; // Steps / s (high)
        private const uint DEFAULT_PIPETTING_RAMP_DISPENSE = 8000; // Steps / s²
        private const uint DEFAULT_PIPETTING_SPEED_LOW = 283; // Steps / s (low)
        private const uint DEFAULT_PIPETTING_RAMP_LOW = 4000; // Steps / s²
        private const uint DEFAULT_PIPETTING_SPEED_VERY_SLOW = 40; // Steps / s (very low)
        private const uint DEFAULT_PIPETTING_RAMP_VERY_SLOW = 4000; // Steps / s²
        /// <summary>
        /// The wash pump aspirates and dispenses at the same speed, 945. The dispense ramp, 20000,
        /// is double the aspirate ramp.
        /// </summary>
        private const uint DEFAULT_WASH_PUMP_SPEED_ASPIRATE = 945; // Steps / s
        private const uint DEFAULT_WASH_PUMP_RAMP_ASPIRATE = 10000; // Steps / s²
        private const uint DEFAULT_WASH_PUMP_SPEED_DISPENSE = 945; // Steps / s
        private const uint DEFAULT_WASH_PUMP_RAMP_DISPENSE = 20000; // Steps / s²
        private const uint DEFAULT_RETURN_PUMP_SPEED = 80; // Steps / s
        private const uint DEFAULT_RETURN_PUMP_RAMP = 1000; // Steps / s²


        /// <summary>
        /// MoveZWashBin_FORSCUS equals MOVEZREAGENT_FORSCUS (205000).
        /// MoveZWashBinAboveWashbin_FORSCUS equals MOVEZVIAL_FORSCUS (24000).
        /// </summary>
        private const int WashBinPos_FORSCUS = 1015552;
        private const int MoveZWashBin_FORSCUS = 205000;
        private const int MoveZWashBinAboveWashbin_FORSCUS = 24000;

        private const int REAGENT_LOAD_POSITION_FORSCUS = 1140000; // 23.7 mm : play both ways of the rack to the frame wall
        private const int REAGENT_ANALYSIS_POSITION_FORSCUS = 1125000;
        private const int VIAL_LOAD_POSITION_FORSCUS = 1130000; // 23.5 mm or 1070000; // 22.3 mm : play on one way against the frame, and the way with the open holder to the frame to let the rack sit centered in one wheel under the holder
        private const int VIAL_ANALYSIS_POSITION_FORSCUS = 1111100;
        private const int REAGENT_MIX_POSITION_FORSCUS = 1100000;


        /// <summary>
        /// The hatch travels 70000 microsteps between open (940000) and close (1010000).
        /// </summary>
        private const int HATCH_OPEN_POSITION_FORSCUS = 940000;// - 74000 because old frame for iSCUS 1.5 FORSCUS
        private const int HATCH_CLOSE_POSITION_FORSCUS = 1010000;// - 74000 because old frame for iSCUS 1.5 FORSCUS

        /// <summary>
        /// 58368 is the spacing between neighbouring reagent positions on both machines, for
        /// example 1475840 − 1417472 on FORSCUS.
        /// </summary>
        private const int REAGENT_POS_DELTA = 58368; // 175.104; // 234 * 250 microsteps = 58500 



        /// <summary>
        /// Extra bottle 1 sits REAGENT_POS_DELTA plus this gap below the FORSCUS calibrator:
        /// 1184000 − (58368 + 8192) = 1117440.
        /// </summary>
        private const int REAGENT_POS_GAP_EXTRA_Bottle67 = 8192; // 34 steps are needed on both sides to not press the botte 6/7 against the frame. Double it up 
        /// <summary>
        /// FORSCUS reagents 1 to 5 and the calibrator step down by 58368 each, from 1475840 to
        /// 1184000. They are literals, so changing REAGENT_POS_DELTA does not move them.
        /// </summary>
        private const int REAGENT1POS_FORSCUS = 1475840; // 1475550 // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT2POS_FORSCUS = 1417472; // 1417050 // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT3POS_FORSCUS = 1359104; // 1358550 // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT4POS_FORSCUS = 1300736; // 1300050 // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT5POS_FORSCUS = 1242368; // 1241550 // because old frame for iSCUS 1.5 FORSCUS
        private const int CALIBRATORPOS_FORSCUS = 1184000; // 1183050 // because old frame for iSCUS 1.5 FORSCUS
        /// <summary>
        /// EXTRABOTTLEPOS2 is one more reagent spacing below EXTRABOTTLEPOS1: 1117440 − 58368 =
        /// 1059072.
        /// </summary>
        internal const int EXTRABOTTLEPOS1 = 1117440;
        internal const int EXTRABOTTLEPOS2 = 1059072;




        /// <summary>
        /// Same value as REAGENT5POS_FORSCUS (1242368).
        /// </summary>
        private const int SHUTDOWN_LOCK_POS_FORSCUS = 1242368;

        /// <summary>
        /// Every FORSCUS pierce position, extra bottles included, is its bottle position minus
        /// 2560, which is 1 mm at MICROSTEPS_PER_MM_X. For example, 1475840 − 2560 = 1473280. On
        /// ISCUS, by contrast, reagents 2 to 5 and the calibrator add the offset.
        /// </summary>
        private const int REAGENT1POSPIERCE_FORSCUS = 1473280; // 1475550 - 2050 - 220  // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT2POSPIERCE_FORSCUS = 1414912; // 1417050 - 2050 - 88  // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT3POSPIERCE_FORSCUS = 1356544; // 1358550 - 2050  // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT4POSPIERCE_FORSCUS = 1298176; // 1300050 - 2050  // because old frame for iSCUS 1.5 FORSCUS
        private const int REAGENT5POSPIERCE_FORSCUS = 1239808; // 1242368; // 1241550 - 2050 - 132  // because old frame for iSCUS 1.5 FORSCUS
        private const int CALIBRATORPOSPIERCE_FORSCUS = 1181440; // 1183050 - 2050  // because old frame for iSCUS 1.5 FORSCUS
        /// <summary>
        /// 1117440 − 2560 = 1114880, and 1059072 − 2560 = 1056512.
        /// </summary>
        internal const int EXTRABOTTLEPOS1PIERCE = 1114880;
        internal const int EXTRABOTTLEPOS2PIERCE = 1056512;

        /// <summary>
        /// The sixteen FORSCUS vial positions step down by exactly this delta. Vial 16 is 1475840 −
        /// 15 × 28160 = 1053440.
        /// </summary>
        private const int VIALPOS_DELTA = 28160; // 26300 // 110.3125 * 256 = 28240
        /// <summary>
        /// Vial 1 shares its value, 1475840, with REAGENT1POS_FORSCUS.
        /// </summary>
        private const int VIALPOS1POS_FORSCUS = 1475840; // 1475550 // because old frame for iSCUS 1.5 FORSCUS
        private const int VIALPOS2POS_FORSCUS = 1447680; // 1449350 // because old frame for iSCUS 1.5 FORSCUS
        private const int VIALPOS3POS_FORSCUS = 1419520; // 1423150 // because old frame for iSCUS 1.5 FORSCUS
        private const int VIALPOS4POS_FORSCUS = 1391360;
        private const int VIALPOS5POS_FORSCUS = 1363200;
        private const int VIALPOS6POS_FORSCUS = 1335040;
        private const int VIALPOS7POS_FORSCUS = 1306880;
        private const int VIALPOS8POS_FORSCUS = 1278720;
        private const int VIALPOS9POS_FORSCUS = 1250560;
        private const int VIALPOS10POS_FORSCUS = 1222400;
        private const int VIALPOS11POS_FORSCUS = 1194240;
        private const int VIALPOS12POS_FORSCUS = 1166080;
        private const int VIALPOS13POS_FORSCUS = 1137920;
        private const int VIALPOS14POS_FORSCUS = 1109760;
        private const int VIALPOS15POS_FORSCUS = 1081600;
        private const int VIALPOS16POS_FORSCUS = 1053440;

        /// <summary>
        /// Zero here, so adding it to any Z value changes nothing.
        /// </summary>
        private const int SHORTER_Z_PCB_FORSCUS_DELTA = 0;
        /// <summary>
        /// Equals MoveZWashBinAboveWashbin_FORSCUS.
        /// </summary>
        private const int MOVEZVIAL_FORSCUS = 24000; // 16 mm z: 32 steps/deg, 45 deg/rev, 2 mm / rev => 25 600 microsteps / mm /sec close to Z bottom
        private const int MOVEZCALIBRATOR_FORSCUS = 155160;

        /// <summary>
        /// An alias, so auto-control bottles always use the calibrator depth on FORSCUS.
        /// </summary>
        private const int MOVEZAUTOCONTROL_FORSCUS = MOVEZCALIBRATOR_FORSCUS;
        private const int MOVEZREAGENT_FORSCUS = 205000; // 14,6953125 mm + MoveZVial (24k) at z speed 2500 microsteps/sec

        /// <summary>
        /// Both FORSCUS pierce depths are 74640, twice the ISCUS pierce depth of 37320.
        /// </summary>
        private const int MOVEZCALIBRATORPIERCE_FORSCUS = 74640;
        private const int MOVEZREAGENTPIERCE_FORSCUS = 74640;

        /*

         *  The positions are based on a Rack at an approximate position, (close to) magnetic free home positions
         and stopping and representing them in an uint32, later interpreted and converted to int32 (to possess negativety)
         *  odd numbers negative, and by magnetic homing doing a little differently - positions may close to each other 
         to not have to truncate negative values to zero.

        There might be difference in position based on what bottle of model setup the bottle holder is set to and the current one is set too. 

        */

        // Tweaking of concentrations for 'equal' conditions in all analyzers. 
        // Concentration for higher than 'true calibrator concentration' setup in the analyzers resource files.
        private const double CALIBRATOR_GLUCOSE_CONCENTRATION = 5.55;
        /// <summary>
        /// Calibrator 2 keeps these concentrations except for pyruvate, which is 100 instead of
        /// 250, and glutamate, which is 50 instead of 25.
        /// </summary>
        private const double CALIBRATOR_LACTATE_CONCENTRATION = 2.5;
        private const double CALIBRATOR_PYRUVATE_CONCENTRATION = 250;
        private const double CALIBRATOR_GLYCEROL_CONCENTRATION = 475;
        private const double CALIBRATOR_GLUTAMATE_CONCENTRATION = 25;
        private const double CALIBRATOR_UREA_CONCENTRATION = 13.3;

        // Glucose and Lactate are 1.2 times higher than nominal but other reagents are just 1.0 times too high. 
        private const double RESPONSE_LIMIT_MAX_Glucose_Normal = 1.62162;
        /// <summary>
        /// 1.62162 / 4 = 0.405405, so the accepted range spans a factor of four.
        /// </summary>
        private const double RESPONSE_LIMIT_MIN_Glucose_Normal = 1.62162 / 4;

        /// <summary>
        /// 10.24 / 8 = 1.28 and 1.28 / 8 = 0.16.
        /// </summary>
        private const double RESPONSE_LIMIT_MAX_Lactate_Normal = 10.24 / 8;
        private const double RESPONSE_LIMIT_MIN_Lactate_Normal = 1.28 / 8;

        /// <summary>
        /// These two are public, unlike the other Normal limits. Their ratio is 6 (0.0096 /
        /// 0.0016).
        /// </summary>
        public const double RESPONSE_LIMIT_MAX_Pyruvate_Normal = 0.0096;
        public const double RESPONSE_LIMIT_MIN_Pyruvate_Normal = 0.0016;

        /// <summary>
        /// The minimum is about one quarter of the maximum (0.012632 / 4 ≈ 0.003158).
        /// </summary>
        private const double RESPONSE_LIMIT_MAX_Glycerol_Normal = 0.012632;
        private const double RESPONSE_LIMIT_MIN_Glycerol_Normal = 0.0031579;

        /// <summary>
        /// Multiplying by 1 leaves 0.04 and 0.006.
        /// </summary>
        private const double RESPONSE_LIMIT_MAX_Glutamate_Normal = 0.04 * 1;
        private const double RESPONSE_LIMIT_MIN_Glutamate_Normal = 0.006 * 1;

        private const double RESPONSE_LIMIT_MAX_Urea_Normal = 0.22556;
        private const double RESPONSE_LIMIT_MIN_Urea_Normal = 0.037594;

        // Glucose and Lactate are 1.2 times higher than nominal but other reagents are just 1.0 times too high. 
        private const double RESPONSE_LIMIT_MAX_Glucose_PreClinical = 6.48649;
        /// <summary>
        /// The PreClinical minimum equals the Normal glucose maximum, and the maximum is about four
        /// times that (6.48649). The two ranges meet at 1.62162.
        /// </summary>
        private const double RESPONSE_LIMIT_MIN_Glucose_PreClinical = 1.62162;

        /// <summary>
        /// 10.24 / 4 = 2.56, which is twice the Normal lactate maximum of 1.28.
        /// </summary>
        private const double RESPONSE_LIMIT_MAX_Lactate_PreClinical = 10.24 / 4;
        private const double RESPONSE_LIMIT_MIN_Lactate_PreClinical = 0.64;

        /// <summary>
        /// The PreClinical minimum of 0.0096 equals the Normal pyruvate maximum. The maximum of
        /// 0.0576 is six times that.
        /// </summary>
        public const double RESPONSE_LIMIT_MAX_Pyruvate_PreClinical = 0.0576;
        public const double RESPONSE_LIMIT_MIN_Pyruvate_PreClinical = 0.0096;

        /// <summary>
        /// Follows the glucose pattern. The minimum equals the Normal glycerol maximum, and the
        /// maximum is about four times it.
        /// </summary>
        private const double RESPONSE_LIMIT_MAX_Glycerol_PreClinical = 0.0505263;
        private const double RESPONSE_LIMIT_MIN_Glycerol_PreClinical = 0.012632;

        private const double CALIBRATOR2_GLUCOSE_CONCENTRATION = 5.55;  // Unchanged concentration for calibrator #2. Reagents are diluted to obtain a factor response of 40% of intervall #1 
        private const double CALIBRATOR2_LACTATE_CONCENTRATION = 2.5;
        private const double CALIBRATOR2_PYRUVATE_CONCENTRATION = 100; // 250 * 0.4
        private const double CALIBRATOR2_GLYCEROL_CONCENTRATION = 475; 
        /// <summary>
        /// 25 × 2.0 = 50, the same multiplier as CALIBRATOR1TO2_GLUTAMATE_FACTOR, but written as a
        /// literal rather than through that constant.
        /// </summary>
        private const double CALIBRATOR2_GLUTAMATE_CONCENTRATION = 25 * 2.0;
        private const double CALIBRATOR2_UREA_CONCENTRATION = 13.3; 

        // Just iSCUS premium will change this constant
        private const double CALIBRATOR1TO2_GLUCOSE_FACTOR = 1.0;
        /// <summary>
        /// Only the minimum is multiplied by the glucose factor. With 1.0 both limits equal the
        /// Normal ones (1.62162 and 0.405405). If the factor became 2.0, only the minimum would
        /// move, to 0.81081.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Glucose_Normal = 1.62162;
        private const double RESPONSE2_LIMIT_MIN_Glucose_Normal = 1.62162 / 4
            * CALIBRATOR1TO2_GLUCOSE_FACTOR;


        // Just iSCUS premium will change this constant
        private const double CALIBRATOR1TO2_LACTATE_FACTOR = 1.0;
        /// <summary>
        /// Both lactate limits take the factor, giving 1.28 and 0.16 at 1.0.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Lactate_Normal = 10.24 / 8
            * CALIBRATOR1TO2_LACTATE_FACTOR;
        private const double RESPONSE2_LIMIT_MIN_Lactate_Normal = 1.28 / 8
            * CALIBRATOR1TO2_LACTATE_FACTOR;


        // Iscus 110829 - the pyruvate reagent becomes usable again to analyzer in need of medium separation.
        private const double CALIBRATOR1TO2_PYRUVATE_FACTOR = 0.4;
        /// <summary>
        /// These literals equal the Normal limits × 0.4: 0.0096 × 0.4 = 0.00384, stored as the
        /// nearest double, and 0.0016 × 0.4 = 0.00064. Editing CALIBRATOR1TO2_PYRUVATE_FACTOR does
        /// not change them.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Pyruvate_Normal = 0.0038399999999999997;
        private const double RESPONSE2_LIMIT_MIN_Pyruvate_Normal = 0.00064;

        /// <summary>
        /// The glycerol limits below are literals equal to the Normal ones.
        /// </summary>
        private const double CALIBRATOR1TO2_GLYCEROL_FACTOR = 1.0;
        private const double RESPONSE2_LIMIT_MAX_Glycerol_Normal = 0.012632;
        private const double RESPONSE2_LIMIT_MIN_Glycerol_Normal = 0.0031579;

        // The glutamate reagent is almost 30 times stronger after FORSCUS reagent redesign (because wavelength moved away further).
        // Use 90 (50*60/33.3 ul + 10 ul air gap = 100 ul vs 100 + 20ul) if the "redesigned" reagent is more linear at this 
        // 2.0 concentration factor (or up to 50).
        private const double CALIBRATOR1TO2_GLUTAMATE_FACTOR = 2.0; 
        /// <summary>
        /// 0.04 × 2.0 = 0.08 and 0.006 × 2.0 = 0.012.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Glutamate_Normal = 0.04
            * CALIBRATOR1TO2_GLUTAMATE_FACTOR;
        private const double RESPONSE2_LIMIT_MIN_Glutamate_Normal = 0.006
            * CALIBRATOR1TO2_GLUTAMATE_FACTOR;

        private const double CALIBRATOR1TO2_UREA_FACTOR = 1.0;
        /// <summary>
        /// With a factor of 1.0 the urea limits stay at 0.22556 and 0.037594.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Urea_Normal = 0.22556
            * CALIBRATOR1TO2_UREA_FACTOR;
        private const double RESPONSE2_LIMIT_MIN_Urea_Normal = 0.037594
            * CALIBRATOR1TO2_UREA_FACTOR;

        /// <summary>
        /// Glucose and lactate PreClinical limits for calibrator 2 repeat the calibrator 1 values.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Glucose_PreClinical = 6.48649;
        private const double RESPONSE2_LIMIT_MIN_Glucose_PreClinical = 1.62162;

        private const double RESPONSE2_LIMIT_MAX_Lactate_PreClinical = 10.24 / 4;
        private const double RESPONSE2_LIMIT_MIN_Lactate_PreClinical = 0.64;

        /// <summary>
        /// Again the calibrator 1 PreClinical limits × 0.4: 0.0576 × 0.4 = 0.02304 and 0.0096 × 0.4
        /// = 0.00384.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Pyruvate_PreClinical = 0.02304;
        private const double RESPONSE2_LIMIT_MIN_Pyruvate_PreClinical = 0.0038399999999999997;

        /// <summary>
        /// Identical to the calibrator 1 glycerol PreClinical limits.
        /// </summary>
        private const double RESPONSE2_LIMIT_MAX_Glycerol_PreClinical = 0.0505263;
        private const double RESPONSE2_LIMIT_MIN_Glycerol_PreClinical = 0.012632;

        // IscusDelta
        private const int AUTO_CONTROL_SAMPLE_CAPACITY = 53000;

        #endregion

        #region {# TABLENAMES AND COLUMN NAMES

        // Table names
        private const string TABLENAME_Admission = "Admission";

        // Admission Column names
        private const string Admission_ID = "ID";
        private const string Admission_Machine = "Machine";
        private const string Admission_Patient_nullable = "Patient";
        private const string Admission_AdmissionDate = "AdmissionDate";
        private const string Admission_AdmissionMachine_nullable = "AdmissionMachine";
        private const string Admission_UniqueID = "UniqueID";
        private const string Admission_Note_nullable = "Note";
        /// <summary>
        /// The identifier says AdmissionEndDate, but the column string is "EndDate". SQL text must
        /// use the string value.
        /// </summary>
        private const string Admission_AdmissionEndDate_nullable = "EndDate";
        private const string Admission_MDDataReduced_nullable = "MDDataReduced";

        // Table names

        private const string TABLENAME_Analyte = "Analyte";

        // Analyte Column names
        private const string Analyte_AnalyteName = "AnalyteName";
        /// <summary>
        /// Analyte and Machine both have a "UsageFilter" column.
        /// </summary>
        private const string Analyte_StorageUnit = "StorageUnit";
        private const string Analyte_PresentationUnit = "PresentationUnit";
        private const string Analyte_MolarWeight = "MolarWeight";
        private const string Analyte_UsageFilter = "UsageFilter";
        private const string Analyte_AnalysisInjections = "AnalysisInjections";

        // Table names
        private const string TABLENAME_BottlePosition = "BottlePosition";

        // BottlePosition Column names
        private const string BottlePosition_PositionNo = "PositionNo";
        /// <summary>
        /// "RackType" and "HasBeenPierced" also appear as column names on the Rack table.
        /// </summary>
        private const string BottlePosition_RackType = "RackType";
        private const string BottlePosition_StartUsage_nullable = "StartUsage";
        private const string BottlePosition_CompositeType_nullable = "CompositeType";
        private const string BottlePosition_CalibratorType_nullable = "CalibratorType";
        private const string BottlePosition_RemainingVolume = "RemainingVolume";
        private const string BottlePosition_BlockedByReagentSet = "BlockedByReagentSet";
        private const string BottlePosition_XYZPosition = "XYZPosition";
        private const string BottlePosition_PierceXYZPosition = "PierceXYZPosition";
        private const string BottlePosition_Priority = "Priority";
        private const string BottlePosition_HasBeenPierced = "HasBeenPierced";

        // Table names
        private const string TABLENAME_Calibration = "Calibration";

        // Calibration Column names
        private const string Calibration_ID = "ID";
        /// <summary>
        /// "ReagentType" and "LinearityInterval" also appear as columns of
        /// CalibratorResponseConstraint, where they are not nullable.
        /// </summary>
        private const string Calibration_ReagentType = "ReagentType";
        private const string Calibration_LinearityInterval = "LinearityInterval";
        private const string Calibration_RackRackType_nullable = "RackRackType";
        private const string Calibration_RackIndividualCode_nullable = "RackIndividualCode";
        private const string Calibration_RackExpireDate_nullable = "RackExpireDate";
        private const string Calibration_CalibrationTime = "CalibrationTime";
        private const string Calibration_CalibrationOrder = "CalibrationOrder";
        private const string Calibration_Success_nullable = "Success";

        // Table names
        private const string TABLENAME_CalibrationInjection = "CalibrationInjection";

        // CalibrationInjection Column names
        private const string CalibrationInjection_ID = "ID";
        /// <summary>
        /// Its column string "Calibration" is the same as TABLENAME_Calibration.
        /// </summary>
        private const string CalibrationInjection_Calibration = "Calibration";
        private const string CalibrationInjection_Blank = "Blank";
        private const string CalibrationInjection_InjectionTime = "InjectionTime";
        private const string CalibrationInjection_WaterValue = "WaterValue";
        private const string CalibrationInjection_Offset = "Offset";
        private const string CalibrationInjection_Approved = "Approved";
        private const string CalibrationInjection_A = "A";
        private const string CalibrationInjection_B = "B";
        private const string CalibrationInjection_C = "C";
        private const string CalibrationInjection_D = "D";
        private const string CalibrationInjection_Res2Sum = "Res2Sum";

        // Table names
        private const string TABLENAME_CalibrationInjectionPoint = "CalibrationInjectionPoint";

        // CalibrationInjectionPoint Column names
        private const string CalibrationInjectionPoint_CalibrationInjection = "CalibrationInjection";
        /// <summary>
        /// "TimeInMs" and "SampleValue" repeat in ControlSamplePoint, MDMeasurementPoint and
        /// Sample.
        /// </summary>
        private const string CalibrationInjectionPoint_TimeInMs = "TimeInMs";
        private const string CalibrationInjectionPoint_SampleValue = "SampleValue";

        // Table names
        private const string TABLENAME_CalibratorAnalyte = "CalibratorAnalyte";

        // CalibratorAnalyte Column names
        private const string CalibratorAnalyte_CalibratorType = "CalibratorType";
        /// <summary>
        /// "CalibratorType" is both a table name and a column name in several tables.
        /// </summary>
        private const string CalibratorAnalyte_Analyte = "Analyte";
        private const string CalibratorAnalyte_Concentration = "Concentration";

        // Table names 
        private const string TABLENAME_CalibratorResponseConstraint = "CalibratorResponseConstraint";

        // CalibratorResponseConstraint Column names
        private const string CalibratorResponseConstraint_CalibratorType = "CalibratorType";
        /// <summary>
        /// Each constraint row is named by calibrator type, reagent type and linearity interval,
        /// and carries a max/min pair.
        /// </summary>
        private const string CalibratorResponseConstraint_ReagentType = "ReagentType";
        private const string CalibratorResponseConstraint_LinearityInterval = "LinearityInterval";
        private const string CalibratorResponseConstraint_ResponseLimitMax = "ResponseLimitMax";
        private const string CalibratorResponseConstraint_ResponseLimitMin = "ResponseLimitMin";

        // Table names
        private const string TABLENAME_CalibratorType = "CalibratorType";

        // CalibratorType Column names
        private const string CalibratorType_CalibratorTypeName = "CalibratorTypeName";
        /// <summary>
        /// The identifier and the string agree here: "CalibratorTypeName".
        /// </summary>
        private const string CalibratorType_Life = "Life";
        private const string CalibratorType_Capacity = "Capacity";
        private const string CalibratorType_NoOfCalibratorInjections = "NoOfCalibratorInjections";
        private const string CalibratorType_IsAutoControl = "IsAutoControl";
        private const string CalibratorType_StepsAfterSensor = "StepsAfterSensor";

        // Table names
        private const string TABLENAME_CatheterLocation = "CatheterLocation";

        // CatheterLocation Column names
        private const string CatheterLocation_Name = "Name";

        // Table names
        private const string TABLENAME_ControlSample = "ControlSample";

        // ControlSample Column names
        private const string ControlSample_ID = "ID";
        /// <summary>
        /// ControlSample, CalibrationInjection and MDMeasurement all carry A, B, C and D columns,
        /// and they share "Offset".
        /// </summary>
        private const string ControlSample_Calibration_nullable = "Calibration";
        private const string ControlSample_Analyte = "Analyte";
        private const string ControlSample_ControlSampleTime = "ControlSampleTime";
        private const string ControlSample_Concentration = "Concentration";
        private const string ControlSample_WaterLevel = "WaterLevel";
        private const string ControlSample_Offset = "Offset";
        private const string ControlSample_MeasurementStatus = "MeasurementStatus";
        private const string ControlSample_Attempt = "Attempt";

        // IscusDelta
        private const string ControlSample_AutoControl = "AutoControl";
        /// <summary>
        /// These two strings are the same as the CalibratorType table name and a suffixed result
        /// column.
        /// </summary>
        private const string ControlSample_CalibratorType_nullable = "CalibratorType";
        private const string ControlSample_AutoControlResult_nullable = "AutoControlResult";

        private const string ControlSample_A = "A";
        private const string ControlSample_B = "B";
        private const string ControlSample_C = "C";
        private const string ControlSample_D = "D";

        // Table names
        private const string TABLENAME_ControlSamplePoint = "ControlSamplePoint";

        // ControlSamplePoint Column names
        private const string ControlSamplePoint_ControlSample = "ControlSample";
        private const string ControlSamplePoint_TimeInMs = "TimeInMs";
        private const string ControlSamplePoint_SampleValue = "SampleValue";

        /// <summary>
        /// Declared without the "Table names" heading used elsewhere, but it is a table name all
        /// the same.
        /// </summary>
        private const string TABLENAME_Events = "Events";

        // Events Column names
        private const string Events_ID = "ID";
        private const string Events_Admission = "Admission";
        private const string Events_EventTime = "EventTime";
        private const string Events_Text = "Text";

        // Table names
        private const string TABLENAME_LinearityInterval = "LinearityInterval";

        // LinearityInterval Column names
        private const string LinearityInterval_LinearityInterval = "LinearityInterval";

        // Table names
        private const string TABLENAME_Machine = "Machine";

        // Machine Column names
        private const string Machine_SerialNo = "SerialNo";
        /// <summary>
        /// The identifier is DatabaseRevision, but the column is "DBRevision". The code's own
        /// revision number is DATABASE_REVISION, which is 8.
        /// </summary>
        private const string Machine_DatabaseRevision = "DBRevision";
        private const string Machine_Hardware = "Hardware";
        private const string Machine_UsageFilter = "UsageFilter";
        private const string Machine_GuiCode = "GuiCode";
        private const string Machine_SimulatorAdapter = "SimulatorAdapter";
        private const string Machine_DataReductionTime_nullable = "DataReductionTime";
        private const string Machine_AutoDeleteTime_nullable = "AutoDeleteTime";
        /// <summary>
        /// The trailing notes give earlier column names. Only the string values are used.
        /// </summary>
        private const string Machine_WarmupDelayInSeconds = "WarmupDelayInSeconds";			    // old name: WarmupDelay
        private const string Machine_Factor_Pipettor_deciul_To_uStep = "FactorPipettordeciulTouStep";	// old name: Factor_DidClTo_pStep_Pipettor
        private const string Machine_Factor_Wash_deciul_To_uStep = "FactorWashdeciulTouStep";		// old name: Factor_DidClTo_pStep_Wash
        private const string Machine_FlushVolume = "FlushVolume";
        private const string Machine_CenterVolume = "CenterVolume";
        private const string Machine_AirGapVolume = "AirGapVolume";
        private const string Machine_ZSensorEmptyPos = "ZSensorEmptyPos";
        /// <summary>
        /// The identifier spells out Position, but the column is "HatchTriggerPos".
        /// </summary>
        private const string Machine_HatchTriggerPosition = "HatchTriggerPos";
        private const string Machine_Speed_X = "SpeedX";
        private const string Machine_Speed_Rea = "SpeedRea";
        private const string Machine_Speed_Z = "SpeedZ";
        private const string Machine_Speed_Pipetting_Aspirate = "SpeedPipettingAspirate";
        private const string Machine_Speed_Pipetting_Dispense = "SpeedPipettingDispense";
        private const string Machine_Speed_Pipetting_Low = "SpeedPipettingLow";
        private const string Machine_Speed_Pipetting_Very_Slow = "SpeedPipettingVerySlow";
        private const string Machine_Speed_Wash_Aspirate = "SpeedWashAspirate";
        private const string Machine_Speed_Wash_Dispense = "SpeedWashDispense";
        private const string Machine_Speed_ReturnPump = "SpeedReturnPump";
        private const string Machine_Ramp_X = "RampX";
        private const string Machine_Ramp_Rea = "RampRea";
        private const string Machine_Ramp_Z = "RampZ";
        private const string Machine_Ramp_Pipetting_Aspirate = "RampPipettingAspirate";
        private const string Machine_Ramp_Pipetting_Dispense = "RampPipettingDispense";
        private const string Machine_Ramp_Pipetting_Low = "RampPipettingLow";
        private const string Machine_Ramp_Pipetting_Very_Slow = "RampPipettingVerySlow";
        private const string Machine_Ramp_Wash_Aspirate = "RampWashAspirate";
        private const string Machine_Ramp_Wash_Dispense = "RampWashDispense";
        private const string Machine_Ramp_ReturnPump = "RampReturnPump";
        private const string Machine_ManufactureDate_nullable = "ManufactureDate";
        private const string Machine_ShipmentDate_nullable = "ShipmentDate";
        private const string Machine_ServiceLastService_nullable = "ServiceLastService";
        private const string Machine_ServiceWarningTime_nullable = "ServiceWarningTime";
        private const string Machine_ServiceIntervalTime_nullable = "ServiceIntervalTime";
        private const string Machine_ServiceWarningUse_nullable = "ServiceWarningUse";
        private const string Machine_ServiceIntervalUse_nullable = "ServiceIntervalUse";
        private const string Machine_UptimeAnalysisCycles = "UptimeAnalysisCycles";
        private const string Machine_UptimeRinseCycles = "UptimeRinseCycles";
        private const string Machine_UptimeCleaningRacks = "UptimeCleaningRacks";
        private const string Machine_TotalUptime_nullable = "TotalUptime";
        private const string Machine_TotalStartups_nullable = "TotalStartups";
        private const string Machine_WashbinPosition_nullable = "WashbinPosition";
        private const string Machine_AboveWashbinPosition_nullable = "AboveWashbinPosition";
        private const string Machine_WasteContainerCapacity = "WasteContainerCapacity";
        private const string Machine_WasteContainerRemainingVolume = "WasteContainerRemainingVolume";
        private const string Machine_WasteCyclesAfterSensor = "WasteCyclesAfterSensor";
        private const string Machine_WashContainerCapacity = "WashContainerCapacity";
        private const string Machine_WashContainerRemainingVolume = "WashContainerRemainingVolume";
        private const string Machine_WashCyclesAfterSensor = "WashCyclesAfterSensor";
        private const string Machine_OffsetX = "OffsetX";
        private const string Machine_OffsetVIS = "OffsetVIS";
        private const string Machine_OffsetUV = "OffsetUV";

        private const string Machine_ZSensorOffset = "ZSensorOffset";
        private const string Machine_RemoteDataClientPort = "RemoteDataClientPort";
        private const string Machine_RemoteDataClient = "RemoteDataClient";
        /// <summary>
        /// The column string is "RMSaveRoot".
        /// </summary>
        private const string Machine_RemovableMediaSaveRoot_nullable = "RMSaveRoot";
        /// <summary>
        /// The column string is "BaudRate", with no "Serial" prefix.
        /// </summary>
        private const string Machine_Serial_BaudRate_nullable = "BaudRate";
        private const string Machine_Speed_Hatch = "SpeedHatch";
        private const string Machine_Ramp_Hatch = "RampHatch";
        private const string Machine_ShutdownTimestamp_nullable = "ShutdownTimestamp";

        // IscusDelta
        private const string Machine_SensorOffset_PreclinicalVials_ETH = "SensorOffsetETH";
        /// <summary>
        /// The identifiers say PreclinicalVials, but the columns are "SensorOffsetETH" and
        /// "SensorOffsetChromacol".
        /// </summary>
        private const string Machine_SensorOffset_PreclinicalVials_Chromacol = "SensorOffsetChromacol";
        private const string Machine_RemoteDataClientExportProtocol = "RemoteDataClientExportProtocol";

        // Table names 
        private const string TABLENAME_MajorTest = "MajorTest";

        // MajorTest Column names
        private const string MajorTest_Name = "Name";
        private const string MajorTest_Description = "Description";

        // Table names
        private const string TABLENAME_MDMeasurement = "MDMeasurement";

        // MDMeasurement Column names
        private const string MDMeasurement_ID = "ID";
        private const string MDMeasurement_Recording = "Recording";
        private const string MDMeasurement_Calibration_nullable = "Calibration";
        private const string MDMeasurement_MeasurementTimestamp = "MeasurementTimestamp";
        private const string MDMeasurement_Attempt = "Attempt";
        private const string MDMeasurement_Concentration = "Concentration";
        private const string MDMeasurement_MeasurementStatus = "MeasurementStatus";
        private const string MDMeasurement_WaterValue = "WaterValue";
        private const string MDMeasurement_Offset = "Offset";
        /// <summary>
        /// The identifier says HasCurveData, but the column is "CurveData".
        /// </summary>
        private const string MDMeasurement_HasCurveData = "CurveData";
        private const string MDMeasurement_Hidden = "Hidden";
        private const string MDMeasurement_VialID_nullable = "VialID";
        private const string MDMeasurement_InjectionTime = "InjectionTime";
        private const string MDMeasurement_A = "A";
        private const string MDMeasurement_B = "B";
        private const string MDMeasurement_C = "C";
        private const string MDMeasurement_D = "D";

        // Table names
        private const string TABLENAME_MDMeasurementPoint = "MDMeasurementPoint";

        // MDMeasurementPoint Column names
        private const string MDMeasurementPoint_MDMeasurementID = "MDMeasurementID";
        /// <summary>
        /// MDMeasurementPoint refers to its parent through "MDMeasurementID".
        /// </summary>
        private const string MDMeasurementPoint_TimeInMs = "TimeInMs";
        private const string MDMeasurementPoint_SampleValue = "SampleValue";

        // Table names
        private const string TABLENAME_MinorTest = "MinorTest";

        // MinorTest Column names
        private const string MinorTest_Name = "Name";
        private const string MinorTest_MajorTest = "MajorTest";
        private const string MinorTest_Description = "Description";

        // Table names
        private const string TABLENAME_Patient = "Patient";

        // Patient Column names
        private const string Patient_PatientID = "PatientID";
        /// <summary>
        /// Only Sex and DateOfBirth are marked nullable in this table.
        /// </summary>
        private const string Patient_FirstName = "FirstName";
        private const string Patient_LastName = "LastName";
        private const string Patient_Sex_nullable = "Sex";
        private const string Patient_DateOfBirth_nullable = "DateOfBirth";

        // Table names
        private const string TABLENAME_ProductionTest = "ProductionTest";

        // ProductionTest Column names
        private const string ProductionTest_ID = "ID";
        /// <summary>
        /// The string "Machine" is shared by Admission, ProductionTest, Rack and RackHolder, and it
        /// is also the Machine table name.
        /// </summary>
        private const string ProductionTest_Machine = "Machine";
        private const string ProductionTest_TestStart = "TestStart";
        private const string ProductionTest_TestEnd_nullable = "TestEnd";

        // Table names
        private const string TABLENAME_ProductionTestCase = "ProductionTestCase";

        // ProductionTestCase Column names
        private const string ProductionTestCase_ID = "ID";
        /// <summary>
        /// The columns "ProductionTest" and "MinorTest" have the same strings as their table names.
        /// </summary>
        private const string ProductionTestCase_ProductionTest = "ProductionTest";
        private const string ProductionTestCase_MinorTest = "MinorTest";
        private const string ProductionTestCase_Batch = "Batch";
        private const string ProductionTestCase_Number = "Number";
        private const string ProductionTestCase_Success_nullable = "Success";
        private const string ProductionTestCase_PostAnalysisOK_nullable = "PostAnalysisOK";
        private const string ProductionTestCase_ResultValue_nullable = "ResultValue";
        private const string ProductionTestCase_WaterValue_nullable = "WaterValue";
        private const string ProductionTestCase_Offset_nullable = "Offset";
        private const string ProductionTestCase_FailReason_nullable = "FailReason";
        private const string ProductionTestCase_Comment_nullable = "Comment";

        // Table names
        private const string TABLENAME_Rack = "Rack";

        // Rack Column names
        private const string Rack_RackType = "RackType";
        /// <summary>
        /// Rack uses "IndividualCode" and "ExpireDate", while other tables refer to a rack through
        /// "RackIndividualCode" and "RackExpireDate".
        /// </summary>
        private const string Rack_IndividualCode = "IndividualCode";
        private const string Rack_ExpireDate = "ExpireDate";
        private const string Rack_Machine = "Machine";
        private const string Rack_StartUsage = "StartUsage";
        private const string Rack_HasBeenMixed = "HasBeenMixed";
        private const string Rack_HasBeenPierced = "HasBeenPierced";

        // Table names 
        private const string TABLENAME_RackHolder = "RackHolder";

        // RackHolder Column names
        private const string RackHolder_Code = "Code";
        /// <summary>
        /// "Speed" here is a single column, unlike the per-axis speed columns of Machine.
        /// </summary>
        private const string RackHolder_Machine = "Machine";
        private const string RackHolder_MotorCode = "MotorCode";
        private const string RackHolder_RackTypeCode_nullable = "RackTypeCode";
        private const string RackHolder_RackIndividualCode_nullable = "RackIndividualCode";
        private const string RackHolder_RackExpireDate_nullable = "RackExpireDate";
        private const string RackHolder_RackCanBeRemoved = "RackCanBeRemoved";
        private const string RackHolder_Speed = "Speed";
        private const string RackHolder_LoadPos = "LoadPos";
        private const string RackHolder_BackPos = "BackPos";
        private const string RackHolder_NormalPos = "NormalPos";

        // Table names
        private const string TABLENAME_RackType = "RackType";

        // RackType Column names
        private const string RackType_TypeCode = "Code";
        /// <summary>
        /// RackType_TypeCode maps to "Code", the same string as RackHolder_Code.
        /// </summary>
        private const string RackType_MILEDEXReference_nullable = "MILEDEXReference";
        private const string RackType_Reusable = "Reusable";
        private const string RackType_ProductionRack = "ProductionRack";

        // Table names
        private const string TABLENAME_RackTypeCalibratorTypeLnk = "RackTypeCalibratorTypeLnk";

        // RackTypeCalibratorTypeLnk Column names
        private const string RackTypeCalibratorTypeLnk_RackType = "RackType";
        /// <summary>
        /// Both link tables use the same "XYZPosition", "PierceXYZPosition" and "Priority" strings
        /// as BottlePosition.
        /// </summary>
        private const string RackTypeCalibratorTypeLnk_CalibratorType = "CalibratorType";
        private const string RackTypeCalibratorTypeLnk_XYZPosition = "XYZPosition";
        private const string RackTypeCalibratorTypeLnk_PierceXYZPosition = "PierceXYZPosition";
        private const string RackTypeCalibratorTypeLnk_Priority = "Priority";

        // Table names
        private const string TABLENAME_RackTypeReagentCompositeTypeLnk = "RackTypeReagentCompositeTypeLnk";

        // RackTypeReagentCompositeTypeLnk Column names
        private const string RackTypeReagentCompositeTypeLnk_RackType = "RackType";
        /// <summary>
        /// The column "ReagentCompositeType" has the same string as TABLENAME_ReagentCompositeType.
        /// </summary>
        private const string RackTypeReagentCompositeTypeLnk_ReagentCompositeType = "ReagentCompositeType";
        private const string RackTypeReagentCompositeTypeLnk_XYZPosition = "XYZPosition";
        private const string RackTypeReagentCompositeTypeLnk_PierceXYZPosition = "PierceXYZPosition";
        private const string RackTypeReagentCompositeTypeLnk_Priority = "Priority";

        private const string TABLENAME_ReagentComposite = "ReagentComposite";

        // ReagentComposite Column names
        private const string ReagentComposite_CompositeType = "CompositeType";
        /// <summary>
        /// ReagentComposite refers to a rack through the same three "Rack…" strings that RackHolder
        /// uses.
        /// </summary>
        private const string ReagentComposite_RackTypeCode = "RackTypeCode";
        private const string ReagentComposite_RackIndividualCode = "RackIndividualCode";
        private const string ReagentComposite_RackExpireDate = "RackExpireDate";
        private const string ReagentComposite_RemainingVolume = "RemainingVolume";

        // Table names
        private const string TABLENAME_ReagentCompositeType = "ReagentCompositeType";

        // ReagentCompositeType Column names
        private const string ReagentCompositeType_Name = "ReagentCompositeTypeName";
        /// <summary>
        /// The string "ReagentCompositeTypeName" is reused by ReagentCompositeTypeLinData.
        /// </summary>
        private const string ReagentCompositeType_ReagentType = "ReagentType";
        private const string ReagentCompositeType_Capacity = "Capacity";
        private const string ReagentCompositeType_StepsAfterSensor = "StepsAfterSensor";

        // Table names
        private const string TABLENAME_ReagentCompositeTypeLinData = "ReagentCompositeTypeLinData";

        // ReagentCompositeTypeLinData Column names
        private const string ReagentCompositeTypeLinData_ReagentCompositeTypeName = "ReagentCompositeTypeName";
        /// <summary>
        /// TABLENAME_LinearityInterval and its only column share the string "LinearityInterval".
        /// </summary>
        private const string ReagentCompositeTypeLinData_LinearityInterval = "LinearityInterval";
        private const string ReagentCompositeTypeLinData_VolumePerInjection = "VolumePerInjection";

        // Table names
        private const string TABLENAME_ReagentType = "ReagentType";

        // ReagentType Column names
        private const string ReagentType_ReagentTypeName = "ReagentTypeName";
        /// <summary>
        /// The string "ReagentTypeName" is reused by ReagentTypeLinearityData.
        /// </summary>
        private const string ReagentType_Analyte = "Analyte";
        private const string ReagentType_IntervalInMilliseconds = "IntervalInMilliseconds";
        private const string ReagentType_DelayTimeInIntervals = "DelayTimeInIntervals";
        private const string ReagentType_NoOfMeasurements = "NoOfMeasurements";
        private const string ReagentType_WavelengthVIS = "WavelengthVIS";
        private const string ReagentType_CalibrationInterval = "CalibrationInterval";
        private const string ReagentType_MaxAllowedCalibrationInterval = "MaxAllowedCalibrationInterval";
        private const string ReagentType_UseBlank = "UseBlank";
        private const string ReagentType_UseExtremeMax = "UseExtremeMax";
        private const string ReagentType_CurrentLinearityInterval = "CurrentLinearityInterval";

        // Table names
        private const string TABLENAME_ReagentTypeLinearityData = "ReagentTypeLinearityData";

        // ReagentTypeLinearityData Column names
        private const string ReagentTypeLinearityData_LinearityInterval = "LinearityInterval";
        /// <summary>
        /// Each linearity row is named by interval plus reagent type, and it holds the limits that
        /// follow.
        /// </summary>
        private const string ReagentTypeLinearityData_ReagentTypeName = "ReagentTypeName";
        private const string ReagentTypeLinearityData_Life = "Life";
        private const string ReagentTypeLinearityData_LinearityLimit = "LinearityLimit";
        private const string ReagentTypeLinearityData_DetectionLimit = "DetectionLimit";
        private const string ReagentTypeLinearityData_SampleVolume = "SampleVolume";
        private const string ReagentTypeLinearityData_InitialAbsorbanceBlankMax = "InitialAbsorbanceBlankMax";
        private const string ReagentTypeLinearityData_InitialAbsorbanceBlankMin = "InitialAbsorbanceBlankMin";
        private const string ReagentTypeLinearityData_TimeZeroOffset = "TimeZeroOffset";
        private const string ReagentTypeLinearityData_TimeZeroOffsetDeviationLimit = "TimeZeroOffsetDeviationLimit";
        private const string ReagentTypeLinearityData_BlankSlopeMax = "BlankSlopeMax";
        private const string ReagentTypeLinearityData_BlankSlopeMin = "BlankSlopeMin";
        private const string ReagentTypeLinearityData_SampleTimeZeroOffset = "SampleTimeZeroOffset";
        private const string ReagentTypeLinearityData_SampleTimeZeroDeviationLimit = "SampleTimeZeroDeviationLimit";

        // Table names 
        private const string TABLENAME_Recording = "Recording";

        // Recording Column names
        private const string Recording_ID = "ID";
        /// <summary>
        /// The column "CatheterLocation" has the same string as TABLENAME_CatheterLocation.
        /// </summary>
        private const string Recording_Admission = "Admission";
        private const string Recording_CatheterLocation = "CatheterLocation";
        private const string Recording_Analyte = "Analyte";
        private const string Recording_Start = "Start";

        // Table names
        private const string TABLENAME_Sample = "Sample";

        // Sample Column names
        private const string Sample_ProductionTestCase = "ProductionTestCase";
        /// <summary>
        /// "Number" also appears as a column of ProductionTestCase.
        /// </summary>
        private const string Sample_Number = "Number";
        private const string Sample_TimeInMs = "TimeInMs";
        private const string Sample_SampleValue = "SampleValue";

        // Table names
        private const string TABLENAME_ServiceCompositeType = "ServiceCompositeType";

        // serviceCompositeType
        private const string ServiceCompositeType_Name = "Name";
        /// <summary>
        /// "Capacity" appears here and in CalibratorType and ReagentCompositeType. Only here is it
        /// marked nullable.
        /// </summary>
        private const string ServiceCompositeType_RackType = "RackType";
        private const string ServiceCompositeType_XYZPosition = "XYZPosition";
        private const string ServiceCompositeType_CompositeType = "CompositeType";
        private const string ServiceCompositeType_TypeExtra1_nullable = "TypeExtra1";
        private const string ServiceCompositeType_TypeExtra2_nullable = "TypeExtra2";
        private const string ServiceCompositeType_Capacity_nullable = "Capacity";

        /// <summary>
        /// SynthesizedSolution uses the Rack table's "IndividualCode" and "ExpireDate" strings, not
        /// the "Rack…" prefixed ones.
        /// </summary>
        private const string TABLENAME_SynthesizedSolution = "SynthesizedSolution";

        // SynthesizedSolution
        private const string SynthesizedSolution_RackType = "RackType";
        private const string SynthesizedSolution_IndividualCode = "IndividualCode";
        private const string SynthesizedSolution_ExpireDate = "ExpireDate";
        private const string SynthesizedSolution_CalibratorType = "CalibratorType";
        private const string SynthesizedSolution_RemainingVolume = "RemainingVolume";

        // Table names
        private const string TABLENAME_Unit = "Unit";

        // Unit Column names
        private const string Unit_UnitName = "UnitName";
        /// <summary>
        /// The unit columns.
        /// </summary>
        private const string Unit_IsMolar = "IsMolar";
        private const string Unit_Slope = "Slope";

        private const string TABLENAME_VialLocation = "VialLocation";

        // VialLocation
        private const string VialLocation_ID = "ID";
        /// <summary>
        /// VialLocation shares "RackType" and "XYZPosition" with several link tables.
        /// </summary>
        private const string VialLocation_RackType = "RackType";
        private const string VialLocation_XYZPosition = "XYZPosition";
        private const string VialLocation_IsControl = "IsControl";

        // Table names
        private const string TABLENAME_XYZPosition = "XYZPosition";

        // XYZPosition Column names
        private const string XYZPosition_ID = "ID";
        /// <summary>
        /// Every XYZPosition column except ID and XPos is marked nullable.
        /// </summary>
        private const string XYZPosition_Name_nullable = "Name";
        private const string XYZPosition_XPos = "XPos";
        private const string XYZPosition_ZPos_nullable = "ZPos";
        private const string XYZPosition_ReaPos_nullable = "ReaPos";
        private const string XYZPosition_HatchPos_nullable = "HatchPos";
        private const string XYZPosition_StepsAfterSensor_nullable = "StepsAfterSensor";
        private const string XYZPosition_BottlePosition_nullable = "BottlePosition";
        private const string XYZPosition_VialPosition_nullable = "VialPosition";

        #endregion

        /// <summary>
        /// A const without an access modifier is private inside a class.
        /// </summary>
        const string SAVEFILENAME = @"\NAND Store\MCU\SqlCreateLog.sql";

        // Request to type for backup and restore and delete messages
        const string REQUEST_TO_BACKUP = "backup";
        /// <summary>
        /// The request strings are lower-case words. Any comparison against them depends on case
        /// unless it is made case-insensitive.
        /// </summary>
        const string REQUEST_TO_RESTORE = "restore";
        const string REQUEST_TO_DELETE = "delete";

        /// <summary>
        /// USAGE_FILTER_ALL_MARKETS is 0x0A (10), and USAGE_FILTER_NON_US is 0.
        /// </summary>
        const int USAGE_FILTER_ALL_MARKETS = 0x0000000A;
        const int USAGE_FILTER_NON_US = 0x00000000;
        /// <summary>
        /// The unchecked cast turns 0x80000000 into int.MinValue, −2147483648, which has only the
        /// sign bit set.
        /// </summary>
        const int USAGE_FILTER_NON_US_INCLUDING_UREA = unchecked((int)0x80000000);

        // Database revision number:
        private const int DATABASE_REVISION = 8; // We need this constant to detect version mismatch.

        /// <summary>
        /// Static, so one reference is shared by every IscusDBAdmin object. It is null until
        /// assigned.
        /// </summary>
        private static IscusDBAdmin uniqueInstance;
        #endregion

        /// <summary>
        /// Explicitly starts false. It is an instance field, so each object has its own flag.
        /// </summary>
        bool sendDatabaseToServerCanceled = false;
    }
}
