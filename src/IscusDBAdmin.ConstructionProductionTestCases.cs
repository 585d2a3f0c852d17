/*
 * Holds the control-sample concentrations and the test-case storage for a single shared database
 * admin object. InitiateCalibratorResponses resets the low, medium and elevated concentrations to
 * built-in defaults, optionally overwrites them from an INI file, and derives every RESPONSE_LIMIT
 * min/max pair by multiplying a concentration by a tolerance factor. GetProductionTests and
 * GetProductionTestCases run joined queries on mainConnection and hand back an open reader.
 * DoAddProductionTestCaseAndValues writes one test case row and its sample rows in a single
 * transaction. The other helpers load SQL text from a file or an embedded resource, and append
 * executed SQL to SAVEFILENAME.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Data;
using System.Data.SqlServerCe;
using MILEDEX;
using MILEDEX.OSAccess;
using MILEDEX.Database;

namespace MILEDEX.DatabaseAdminCe
{
	/// <summary>
	/// Summary description for IscusDBAdmin.
	/// </summary>
	public partial class IscusDBAdmin : IDatabaseAdminCe
	{
		/// <summary>
		/// Written in the namespace-qualified form that GetManifestResourceStream in
		/// LoadFromResource looks up.
		/// </summary>
		public string DatabaseCreateScript = "MILEDEX.DatabaseAdminCe.IscusDBCreateCE.sql";
		private Mutex connectionMutex = new Mutex();
	
		/// <summary>
		/// Closerequest counter. To ensure a proper closing.
		/// </summary>
		private int latestCloseRequestCount = int.MaxValue;

		/// <summary>
		/// These initial values match the defaults that InitiateCalibratorResponses writes back on
		/// every call, so the limits it derives do not depend on which assignment ran last.
		/// </summary>
		public double CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION = 1.3;
		private double CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION = 0.8;
		private double CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION = 55.0;
		private double CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION = 65.0;
		private double CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION = 10.0;
        private double CONTROLSAMPLE_LOW_UREA_CONCENTRATION = 1.4;


        private double CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION = 5.2;
		private double CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION = 3.2;
		private double CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION = 220.0;
		private double CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION =  260.0;
		private double CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION = 40.0;
        private double CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION = 5.6;




        private double CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION = 15.6;
		private double CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION = 9.6;
		private double CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION =  660.0;
        private double CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION =  780.0;
        private double CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION =  120.0;
        private double CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION =  16.8;



        /// <summary>
        /// Tolerance band for the medium and elevated levels: a limit pair is concentration × 0.80
        /// to concentration × 1.20, e.g. elevated glucose 15.6 gives 12.48 to 18.72.
        /// </summary>
        private double CONTROLSAMPLE_MAX_FACTOR = 1.20;
		private double CONTROLSAMPLE_MIN_FACTOR = 0.80;

		/// <summary>
		/// The low level gets a wider band of 0.70 to 1.30, e.g. low glucose 1.3 gives 0.91 to
		/// 1.69.
		/// </summary>
		private double CONTROLSAMPLE_LOW_MAX_FACTOR = 1.30;
		private double CONTROLSAMPLE_LOW_MIN_FACTOR = 0.70;
        

        


        /// <summary>
        /// Private, so GetUniqueInstance is the only way to obtain an object.
        /// </summary>
        private IscusDBAdmin()	{
		}
		/// <summary>
		/// Creates the object lazily on the first call; each later call returns that same object,
		/// so every caller shares its fields and connection.
		/// </summary>
		static public IscusDBAdmin GetUniqueInstance()	{
			if (uniqueInstance == null)	{
				// first usage, one and only instantiating!
				uniqueInstance	= new IscusDBAdmin();
			}
			return uniqueInstance;
		}


		/// <summary>
        /// Loads a textfile and returns a string
		/// </summary>
		/// <param name="fileName">The name of the sql script to load</param>
		/// <returns>The script as a string</returns>
		private string LoadFromFile(string fileName) {
			// File.OpenText reads the file as UTF-8 text, and the using block closes it even if
			// reading fails.
			using (StreamReader sr = File.OpenText(fileName)) {
				// Two spaces are appended after the file's contents before it is returned.
				return sr.ReadToEnd() + "  ";
			}
		}

		/// <summary>
		/// Looks up name among the executing assembly's embedded resources and returns the whole
		/// text.
		/// </summary>
		private string LoadFromResource(string name) {
			Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream str = thisAssembly.GetManifestResourceStream(name);
            // GetManifestResourceStream returns null when no resource has that exact name, so an
            // unknown name yields an empty string rather than an exception.
            if (str != null) {
                using (StreamReader reader = new StreamReader(str)) {
                    return reader.ReadToEnd();
                }
			} else {
				return "";
			}
		}
		
	

		/// <summary>
		/// With append true, new text goes after the existing contents; with false the file is
		/// overwritten. The file is created if it does not exist.
		/// </summary>
		private void SaveToSQLFile(string sql, bool append) {
			StreamWriter wr = new StreamWriter(SAVEFILENAME, append);
			wr.WriteLine(sql);
			wr.Close();
		}



		private void DoCreateTable(SqlCeCommand cmd, string sql) {
			// The statement is written to the SQL file with a trailing semicolon before it runs,
			// so the file gets a line even when execution then throws.
			SaveToSQLFile(sql + ";", true);
			cmd.CommandText = sql;
			cmd.ExecuteNonQuery();			
		}

    

		/// <summary>
		/// Create Control and Calibration test cases
		/// </summary>
		public void InitiateCalibratorResponses() {
            // An empty file name makes the overload skip the INI branch, so all limits come from
            // the built-in defaults.
            InitiateCalibratorResponses("");
		}

		public void InitiateCalibratorResponses(string fileName) {

            // Every concentration and factor is reset first, so a call without a file does not
            // keep values loaded by an earlier call with one.
            CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION = 1.3;
            CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION = 0.8;
            CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION = 55.0;
            CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION = 65.0;
            CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION = 10.0;
            CONTROLSAMPLE_LOW_UREA_CONCENTRATION = 1.4;


            CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION = 5.2;
            CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION = 3.2;
            CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION = 220.0;
            CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION = 260.0;
            CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION = 40.0;
            CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION = 5.6;




            CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION = 15.6;
            CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION = 9.6;
            CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION = 660.0;
            CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION = 780.0;
            CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION = 120.0;
            CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION = 16.8;



            CONTROLSAMPLE_MAX_FACTOR = 1.20; 
            CONTROLSAMPLE_MIN_FACTOR = 0.80;

            CONTROLSAMPLE_LOW_MAX_FACTOR = 1.30;
            CONTROLSAMPLE_LOW_MIN_FACTOR = 0.70;

            // A null name also falls through here: null differs from "", and File.Exists(null)
            // returns false.
            if (fileName != "" && File.Exists(fileName))
            {
                // The reader is closed in the finally block right after IniFile is built from it,
                // even if construction throws; the values below are then read from ini alone.
                StreamReader sr = new StreamReader(fileName);
                IniFile ini;
                try
                {
                    ini = new IniFile(sr);
                }
                finally
                {
                    sr.Close();
                }

                // Overwrites all eighteen concentrations: six analytes under each of the sections
                // "Low", "Normal" and "Elevated". The glucose key comes from CLIA.GlucosemMName,
                // and the other keys are literal analyte names.
                CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION = ini.GetDouble("Low", CLIA.GlucosemMName);
                CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION = ini.GetDouble("Low", "Lactate");
                CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION = ini.GetDouble("Low", "Pyruvate");
                CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION = ini.GetDouble("Low", "Glycerol");
                CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION = ini.GetDouble("Low", "Glutamate");
                CONTROLSAMPLE_LOW_UREA_CONCENTRATION = ini.GetDouble("Low", "Urea");

                // The "Normal" section feeds the MEDIUM fields.
                CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION = ini.GetDouble("Normal", CLIA.GlucosemMName);
                CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION = ini.GetDouble("Normal", "Lactate");
                CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION = ini.GetDouble("Normal", "Pyruvate");
                CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION = ini.GetDouble("Normal", "Glycerol");
                CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION = ini.GetDouble("Normal", "Glutamate");
                CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION = ini.GetDouble("Normal", "Urea");

                // The factors are not read from the file, so the tolerance bands keep their
                // defaults whatever the INI contains.
                CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION = ini.GetDouble("Elevated", CLIA.GlucosemMName);
                CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION = ini.GetDouble("Elevated", "Lactate");
                CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION = ini.GetDouble("Elevated", "Pyruvate");
                CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION = ini.GetDouble("Elevated", "Glycerol");
                CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION = ini.GetDouble("Elevated", "Glutamate");
                CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION = ini.GetDouble("Elevated", "Urea");

            }
           
            
            
            // Elevated Normal limits cover six analytes using the 0.80/1.20 factors, e.g. elevated
            // lactate 9.6 gives 7.68 to 11.52.
            RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_Normal = CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_Normal = CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_Normal = CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_Normal = CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_Normal = CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_Normal = CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_Normal = CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_Normal = CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_High_Glutamate_Normal = CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_High_Glutamate_Normal = CONTROLSAMPLE_ELEVATED_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_High_Urea_Normal = CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_High_Urea_Normal = CONTROLSAMPLE_ELEVATED_UREA_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;


            // The PreClinical sets assign only glucose, lactate, pyruvate and glycerol; glutamate
            // and urea limits exist only in the Normal sets.
            RESPONSE_LIMIT_MAX_AutoControl_High_Glucose_PreClinical = CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;  
			RESPONSE_LIMIT_MIN_AutoControl_High_Glucose_PreClinical = CONTROLSAMPLE_ELEVATED_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_High_Lactate_PreClinical = CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR; ;
			RESPONSE_LIMIT_MIN_AutoControl_High_Lactate_PreClinical = CONTROLSAMPLE_ELEVATED_LACTATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_High_Pyruvate_PreClinical = CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_High_Pyruvate_PreClinical = CONTROLSAMPLE_ELEVATED_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_High_Glycerol_PreClinical = CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_High_Glycerol_PreClinical = CONTROLSAMPLE_ELEVATED_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;


			// Medium limits use the same 0.80/1.20 factors, e.g. medium pyruvate 220.0 gives 176.0
			// to 264.0.
			RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_Normal = CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_Normal = CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_Normal = CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_Normal = CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_Normal = CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_Normal = CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_Normal = CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_Normal = CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Medium_Glutamate_Normal = CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Medium_Glutamate_Normal = CONTROLSAMPLE_MEDIUM_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Medium_Urea_Normal = CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Medium_Urea_Normal = CONTROLSAMPLE_MEDIUM_UREA_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;


			RESPONSE_LIMIT_MAX_AutoControl_Medium_Glucose_PreClinical = CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Glucose_PreClinical = CONTROLSAMPLE_MEDIUM_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Medium_Lactate_PreClinical = CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Lactate_PreClinical = CONTROLSAMPLE_MEDIUM_LACTATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Medium_Pyruvate_PreClinical = CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Medium_Pyruvate_PreClinical = CONTROLSAMPLE_MEDIUM_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Medium_Glycerol_PreClinical = CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Medium_Glycerol_PreClinical = CONTROLSAMPLE_MEDIUM_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_MIN_FACTOR;



			// Low limits use the wider 0.70/1.30 factors, e.g. low urea 1.4 gives 0.98 to 1.82.
			RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_Normal = CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_Normal = CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_Normal = CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_Normal = CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_Normal = CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_Normal = CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_Normal = CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_Normal = CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Low_Glutamate_Normal = CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Low_Glutamate_Normal = CONTROLSAMPLE_LOW_GLUTAMATE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Low_Urea_Normal = CONTROLSAMPLE_LOW_UREA_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Low_Urea_Normal = CONTROLSAMPLE_LOW_UREA_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;


            // Low PreClinical repeats the low Normal formula for four analytes, so a given
            // analyte's two sets hold equal values.
            RESPONSE_LIMIT_MAX_AutoControl_Low_Glucose_PreClinical = CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Glucose_PreClinical = CONTROLSAMPLE_LOW_GLUCOSE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Low_Lactate_PreClinical = CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Lactate_PreClinical = CONTROLSAMPLE_LOW_LACTATE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
			RESPONSE_LIMIT_MAX_AutoControl_Low_Pyruvate_PreClinical = CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
			RESPONSE_LIMIT_MIN_AutoControl_Low_Pyruvate_PreClinical = CONTROLSAMPLE_LOW_PYRUVATE_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;
            RESPONSE_LIMIT_MAX_AutoControl_Low_Glycerol_PreClinical = CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_LOW_MAX_FACTOR;
            RESPONSE_LIMIT_MIN_AutoControl_Low_Glycerol_PreClinical = CONTROLSAMPLE_LOW_GLYCEROL_CONCENTRATION * CONTROLSAMPLE_LOW_MIN_FACTOR;

		}




        /// <summary>
        /// Returns every sample row of every test case belonging to the production tests for one
        /// machine, with the columns of all three tables.
        /// </summary>
        public IDataReader GetProductionTests(string machineSerialNo)
        {
            SqlCeCommand command = mainConnection.CreateCommand();

            // Sample joins ProductionTestCase on Sample.ProductionTestCase, which joins
            // ProductionTest on ProductionTestCase.ProductionTest; only tests whose Machine equals
            // the serial number are kept.
            command.CommandText = "SELECT * FROM Sample " +
                "INNER JOIN " +
                "(ProductionTestCase INNER JOIN ProductionTest ON " +
                "ProductionTest.ID = ProductionTestCase.ProductionTest) " +
                "ON ProductionTestCase.ID = Sample.ProductionTestCase " +
                "WHERE ProductionTest.Machine = ?";

            // SQL Server CE binds "?" placeholders by position, so the parameter name is not
            // matched against the SQL text.
            command.Parameters.Add("pSerialNo", SqlDbType.NVarChar, NVARCHAR_DEFAULT_SIZE).Value = machineSerialNo;
            command.Prepare();

            // The reader is returned open; the caller reads it and closes it.
            return command.ExecuteReader();
        }

        public IDataReader GetProductionTestCases(int productionTest)
        {
            SqlCeCommand command = mainConnection.CreateCommand();

            // Placeholders resolve as {0}=ProductionTestCase, {1}=MajorTest, {2}=MinorTest and
            // {9}/{11}=Name. The query selects major test name, minor test name, batch, number,
            // success, post-analysis flag, result, fail reason and comment. It joins
            // MinorTest.MajorTest to MajorTest.Name and MinorTest.Name to
            // ProductionTestCase.MinorTest.
            command.CommandText = String.Format("SELECT {1}.{9}, {2}.{11}, {0}.{3}, {0}.{4}, " +
                "{0}.{5}, {0}.{12}, {0}.{6}, {0}.{13}, {0}.{14} " +
                " FROM {0} " +
                "INNER JOIN " +
                "({2} INNER JOIN {1} ON" +
                " {2}.{10} = {1}.{9} ) ON " +
                "  {2}.{11} = {0}.{7} " +
                " WHERE {0}.{8} = ? " +
                "ORDER BY {1}.{9}, {2}.{11}, {0}.{3}, {0}.{4} ASC",
			 "ProductionTestCase", "MajorTest", "MinorTest",
			ProductionTestCase_Batch, "Number",
			"Success", ProductionTestCase_ResultValue_nullable,
			"MinorTest",
			"ProductionTest", "Name", "MajorTest", "Name",
            ProductionTestCase_PostAnalysisOK_nullable,
            ProductionTestCase_FailReason_nullable,
			ProductionTestCase_Comment_nullable
			);

            // Fills the single "?" in the WHERE clause on ProductionTestCase.ProductionTest.
            command.Parameters.Add("pProductionTest", SqlDbType.Int).Value = productionTest;
            command.Prepare();

            // Rows come sorted by major name, minor name, batch, then number, so the cases of one
            // minor test arrive together in batch and number order.
            return command.ExecuteReader();
        }

        /// <summary>
		/// Adds a new production test case and its samples to the database
		/// </summary>
		/// <param name="productionTest">The production test to which the test case is related</param>
		/// <param name="minorTest">The name of the minor test</param>
		/// <param name="batch">The intended batch of the test</param>
		/// <param name="number">The test case number (1...n-1 for preparation and 0 for final result)</param>
		/// <param name="resultValue">The final test result</param>
		/// <param name="success">False if the test failed to calculate the registered limits</param>
		/// <param name="theValues">Array with the ampere for each sample (index = sample number)</param>
		/// <param name="includeWaterEtc">True to also store the water value and the offset</param>
		/// <param name="waterValue">Water value</param>
		/// <param name="offset">The temperature offset</param>
		private void DoAddProductionTestCaseAndValues(
            int productionTest, string minorTest, int batch, int number,
            double resultValue, bool success, 
            double[] theValues, bool includeWaterEtc, int waterValue,
            int offset)
		{
			// Each call opens the connection and closes it in the outer finally, whether the work
			// commits or fails.
			OpenConnection();
			try
			{
                // The test case row and all its samples share this transaction, so a failure at
                // any step leaves none of them stored.
                SqlCeTransaction transaction = mainConnection.BeginTransaction();
				try
				{
					SqlCeCommand cmd = mainConnection.CreateCommand();
					try
					{
						// A command on a connection with an open transaction has to be enlisted in
						// it before it executes.
						cmd.Transaction = transaction;

						// The column list and the parameter list below must stay in the same
						// order, because the values are bound by position.
						if (includeWaterEtc)
						{
							cmd.CommandText = ConstructInsertInto(
								"ProductionTestCase", "ProductionTest", "MinorTest",
								ProductionTestCase_Batch, "Number","Success",
								ProductionTestCase_ResultValue_nullable,
								"WaterValue",
								"Offset"
								);
						}
						else
						{
							cmd.CommandText = ConstructInsertInto(
								"ProductionTestCase", "ProductionTest",
								"MinorTest",ProductionTestCase_Batch,
								"Number","Success",
								ProductionTestCase_ResultValue_nullable
								);
						}
							

						cmd.Parameters.Add("pProductionTest", SqlDbType.Int).Value =
                            productionTest;
						cmd.Parameters.Add("pMinorTest", SqlDbType.NVarChar,
                            NVARCHAR_DEFAULT_SIZE).Value = minorTest;
						cmd.Parameters.Add("pBatch", SqlDbType.Int).Value =
                            batch;
						cmd.Parameters.Add("pNumber", SqlDbType.Int).Value =
                            number;
						cmd.Parameters.Add("pSuccess", SqlDbType.Bit).Value =
                            success;
						cmd.Parameters.Add("pResultValue", SqlDbType.Float).Value =
                            resultValue;

						// These two are added only when the INSERT lists WaterValue and Offset;
						// otherwise the parameter count would exceed the placeholders.
						if (includeWaterEtc)
						{
							cmd.Parameters.Add("pWaterValue", SqlDbType.Int).Value =
								waterValue;

							cmd.Parameters.Add("pOffset", SqlDbType.Int).Value =
								offset;
						}

						cmd.Prepare();
						cmd.ExecuteNonQuery();
						// Clearing stops the case parameters from being bound, by position, to the
						// sample INSERT that follows.
						cmd.Parameters.Clear();

						// get ID of created production test case
						cmd.CommandText = string.Format(
							"SELECT @@IDENTITY FROM {0}", "ProductionTestCase");
						// @@IDENTITY returns the identity value last generated on this connection,
						// which is the ID of the row just inserted inside this transaction.
						int productionTestCaseID = int.Parse(cmd.ExecuteScalar().ToString());

						// The sample INSERT is prepared once with three parameters; the loop then
						// only changes the number and value before each execution.
						cmd.CommandText = ConstructInsertInto(TABLENAME_Sample,
							"ProductionTestCase", "Number","SampleValue");
						cmd.Parameters.Add("pProductionTestCase", SqlDbType.Int).Value = productionTestCaseID;
						SqlCeParameter sampleNumber = cmd.Parameters.Add("pNumber",SqlDbType.Int);
						SqlCeParameter voltage = cmd.Parameters.Add("pValue", SqlDbType.Float);
						cmd.Prepare();

						// save each value to database
						for (int i = 0; i < theValues.Length; i++)
						{
							// NaN entries are skipped, and each stored sample takes its array
							// index as its number, so {0.5, NaN, 0.7} stores samples 0 and 2 with
							// no sample 1. An empty array stores the case with no samples.
							if (!double.IsNaN(theValues[i]))
							{
								sampleNumber.Value = i;
								voltage.Value = theValues[i];
								cmd.ExecuteNonQuery();
							}
						}
					}
					finally
					{
						// The command is disposed before the commit, whether the inserts succeeded
						// or threw.
						cmd.Dispose();
					}

					transaction.Commit();

				}
				catch
				{
					// Undoes the case row and any samples already inserted, then rethrows the
					// original exception to the caller.
					transaction.Rollback();
					throw;
				}
			}
			finally
			{
				// Runs after commit or rollback, so the connection is closed on both paths.
				CloseConnection();
			}
		}

		
		
}	// End of Class
}	// End of Namespace
