using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace DALDARA.EnergyUsageManager
{
    /// <summary>
    /// Shared flags, names and timers are static, so every caller in the application reads and
    /// writes the same single copy.
    /// </summary>
    class Helper
    {
        // flag to specify whether error dialog is already shown or not
        internal static bool blnIsErrorAlreadyLogged = false;

        // whether ups connected or not
        internal static bool blnIsUPSConnected = true;

        /// <summary>
        /// Flag to track whether current polling is first time or not.
        /// When user starts first time without necessary utilities and later installs necessary utilities, the currstatus table 
        /// should be deleted before adding INITIAL record since the CURRENT record may be present when necessary utilities are not installed, if we don't do this
        /// we may end up between having CURRENT record and INITIAL record
        /// </summary>
        internal static bool blnIsFirstTimePoll = true;

        // Just to display the total polls                                                
        internal static int totalDataPollsPerMinute = 0;

        // Flag to track whether date has transitioned forward or backward
        internal static bool blnIsForwardDateTransition = true;


        // database specific
        internal const string ENERGY_USAGE_DATABASE_DRIVER_NAME = "Microsoft Access Driver (*.mdb)";
        /// <summary>
        /// This is the file name only; the Access driver named above opens it.
        /// </summary>
        internal const string ENERGY_USAGE_DATABASE_NAME = "EnergyLog.mdb";
        internal const string ARGUMENT_IS_NULL = "Argument is null.";
        internal const string ARGUMENT_IS_NULL_OR_EMPTY = "Argument is null or empty.";
        internal const string DB_USER_NAME = "Admin";
        internal const string DB_PASSWORD = "<db-password>";

        /// <summary>
        /// These spell the DayOfWeek enum member names exactly, so they compare equal to
        /// DayOfWeek.ToString() whatever the culture.
        /// </summary>
        internal const string DAY_OF_WEEK_SUNDAY = "Sunday";
        internal const string DAY_OF_WEEK_MONDAY = "Monday";
        internal const string DAY_OF_WEEK_TUESDAY = "Tuesday";
        internal const string DAY_OF_WEEK_WEDNESDAY = "Wednesday";
        internal const string DAY_OF_WEEK_THURSDAY = "Thursday";
        internal const string DAY_OF_WEEK_FRIDAY = "Friday";
        internal const string DAY_OF_WEEK_SATURDAY = "Saturday";

        // dataset names
        internal const string DATASET_CURRENT_ENERGY_USAGE = "CurrentEnergyUsage";
        internal const string DATASET_ENERGY_USAGE_LOG_HISTORY = "EnergyUsageLog";
        internal const string DATASET_COUNTRY_2_COST_FACTOR_MAP = "CountryCostMap";

        // currency 2 cost info
        internal const string DB_COLUMN_C2C_Country = "Country";
        internal const string DB_COLUMN_C2C_COST_PER_UNIT = "UnitCost";
        internal const string DB_COLUMN_C2C_CARBON_EMI_FACTOR = "Co2Emissions";
        internal const string DB_COLUMN_C2C_CARBON_EMI_CAR = "CarEmissions";
        internal const string DB_COLUMN_C2C_TREES_FACTOR = "TreesAbsorbtion";
        internal const string DB_COLUMN_C2C_CFL_ILLUM_FACTOR = "BulbUsage";
        internal const string DB_COLUMN_C2C_SYNC_DATE = "SyncDate";
        internal const string DB_COLUMN_C2C_CURRENCY_SYMBOL = "CurrencySymbol";
        internal const string DB_COLUMN_C2C_ESTIMATED = "Estimated";
        internal const string DB_COLUMN_C2C_DISPLAY_LEFT = "DisplayOnLeft";

        // columns from energyusage log
        internal const string DB_COLUMN_LOG_DATE = "LOGDate";
        /// <summary>
        /// This has the same text as DB_COLUMN_CURR_ENERGY_CONSUMED, so the string alone does not
        /// say which table is meant.
        /// </summary>
        internal const string DB_COLUMN_LOG_ENERGY_CONSUMED = "EnergyConsumed";
        /// <summary>
        /// "Cost" and "EnergyCost" are separate columns, and the START name maps to the shorter
        /// one.
        /// </summary>
        internal const string DB_COLUMN_LOG_START_COST = "Cost";
        internal const string DB_COLUMN_LOG_ENERGY_COST = "EnergyCost";
        internal const string DB_COLUMN_LOG_SUBMITTED_TO_DALDARA = "SubmittedToDALDARA";

        // columns from currentstatus
        internal const string DB_COLUMN_CURR_START_TIME = "StartTime";
        internal const string DB_COLUMN_CURR_END_TIME = "EndTime";
        internal const string DB_COLUMN_CURR_PERCENT_LOAD = "PercentLoad";
        internal const string DB_COLUMN_CURR_Load = "Load";
        internal const string DB_COLUMN_CURR_Duration = "Duration";
        internal const string DB_COLUMN_CURR_ENERGY_CONSUMED = "EnergyConsumed";


        // user defined timespans
        internal const int DURATION_LAST_DAY = 1;
        internal const int DURATION_LAST_WEEK = 7;
        /// <summary>
        /// One constant for each possible month length, 28 to 31; the caller has to pick the one
        /// that fits the calendar month.
        /// </summary>
        internal const int DURATION_LAST_MONTH_28 = 28;
        internal const int DURATION_LAST_MONTH_29 = 29;
        internal const int DURATION_LAST_MONTH_30 = 30;
        internal const int DURATION_LAST_MONTH_31 = 31;
        /// <summary>
        /// 365 and 366 cover normal and leap years.
        /// </summary>
        internal const int DURATION_LAST_YEAR_365 = 365;
        internal const int DURATION_LAST_YEAR_LEAP = 366;


        // Registry specific entries
        internal const string REGKEY_SETTINGS = "Settings";
        internal const string REGKEY_WEB_SERVICES = "WebServices";

        /// <summary>
        /// This key name has a space in it, unlike the other names here.
        /// </summary>
        internal const string REGKEY_TECHNICAL_DATA = "Technical Data";

        // Name to be written in register for a persisting the web server
        internal const string REGKEY_DALDARA_WEB_SERVER = "DaldaraWebServer";

        // Web script url register keys
        internal const string REGKEY_SCRIPT_URL_ENERGY_PARAMS = "EnergyParams";
        internal const string REGKEY_SCRIPT_URL_ENERGY_USAGE = "EnergyUsage";
        internal const string REGKEY_SCRIPT_URL_GREEN_FEATURES = "GreenFeatures";

        // how many times app ran
        internal const string REGKEY_APP_START_COUNT = "ApplicationStartCount";

        // cost per unit, carbon emission factor etc values set
        // * by user in settings or
        // * default from web service
        internal const string REGKEY_IS_COST_PER_UNIT_CUSTOMIZED = "IsCostPerUnitCustomized";

        // Name to be written in register for a persisting the install path
        internal const string REGKEY_INSTALL_PATH = "InstallPath";

        // touch point for listing all the local informations
        // to get applicationdata colllection key dynamically
        internal const string REGKEY_APPLICATION_DATA_COLLECTION = "Application Data Collection";

        // [sub-property] region info holding
        internal const string REGKEY_CURRENT_COUNTRY_INFO = "CurrentCountryInfo";

        // universal registry key to hold  paramters remotely controlled
        internal const string REGKEY_ADVANCED_UPS = "AdvancedUPS";

        // universal registry key to test usage logging in network base
        internal const string REGKEY_TEST_USAGE = "TestUsage";

        // Green mode of UPS
        internal const string REGKEY_IS_GREEN_MODE_ENABLED = "IsGreenModeEnabled";

        // client load threshold
        internal const string REGKEY_CLIENT_LOAD_THRESHOLD = "ClientLoadThreshold";

        // UPS output turn off delay
        internal const string REGKEY_UPS_OUTLETS_TURN_OFF_DELAY = "UPSOutletsTurnOffDelay";

        // UPS outlets turn on delay
        internal const string REGKEY_UPS_OUTLETS_TURN_ON_DELAY = "UPSOutletsTurnOnDelay";

        // Auto Updates Availability flag
        internal const string REGKEY_AUTO_UPDATES_AVAILABLE = "UpdatesAvailable";

        // Context menu balloon info about Turn on server feature
        internal const string REGKEY_IS_TURN_ON_BALLOON_DISPLAYED = "IsTurnOnBalloonDisplayed";


        // POST key names
        internal const string POSTDATA_MASTER_CONTROLLED = "MasterControlled";
        /// <summary>
        /// This has the same text as REGKEY_CLIENT_LOAD_THRESHOLD, so one string names both the
        /// POST field and the registry value.
        /// </summary>
        internal const string POSTDATA_CLIENT_LOAD_THRESHOLD = "ClientLoadThreshold";
        internal const string POSTDATA_CONTROLLED_TURN_ON_DELAY = "ControlledTurnOnDelay";
        internal const string POSTDATA_CONTROLLED_TURN_OFF_DELAY = "ControlledTurnOffDelay";

        // delimiter where URL is divided into parts and then putted into URLs PostData value
        internal const char PIPE_CHAR = '|';
        internal const char EQUALS_CHAR = '=';

        // Logical SQL operators defined specific to this application
        internal const string NOT_EQUAL_TO = " <> ";
        /// <summary>
        /// This is a string, while the neighbouring PIPE, EQUALS and BACKSLASH constants are chars.
        /// </summary>
        internal const string AMPERSAND_CHAR = "&";
        /// <summary>
        /// The escape makes this one backslash character.
        /// </summary>
        internal const char BACKSLASH_CHAR = '\\';
        internal const string GREATER_THAN_OR_EQUAL_TO = " >= ";
        internal const string LESSER_THAN_OR_EQUAL_TO = " <= ";

        internal const string IS_GREATER_THAN = " > ";
        internal const string IS_LESSER_THAN = " < ";


        // Temp directory name 
        internal const string DALDARA_TEMP_REG_DIRECTORY = "DaldaraTempReg";

        // Name of the file which has contents of parent registry
        internal const string DALDARA_TEMP_SETTINGS_FILE = "DALDARASettings.txt";
        
        // Key name for turn on balloon display flag. used in temp file
        internal const string REG_KEY_TURN_ON_BALLOON_DISP = "DALDARA_SETTINGS_TURN_ON_BLN_DISPLAYED";

        // Key name for autoupdate updates available flag. used in temp file
        internal const string REG_KEY_IS_UPDATE_AVAILABLE = "DALDARA_AUTOUPDATE_UPDATEAVAILABLE";

        // Key name for current country cost info registry value
        internal const string REG_KEY_CURRENT_COUNTRY_INFO = "DALDARA_CURRENT_COUNTRY_INFO";

        /// <summary>
        /// The equals sign is part of the key, so the value starts right after its 8 characters.
        /// </summary>
        internal const string COUNTRY_KEY_NAME = "country=";

        internal const int APP_COUNT_FIRST = 1;
        internal const int APP_COUNT_THIRD = 3;

        internal const int APP_MAX_DAYS_IN_A_WEEK = 7;
        /// <summary>
        /// 32 is one past the longest month of 31 days, so it works as an exclusive upper bound for
        /// days 1 to 31.
        /// </summary>
        internal const int MAX_DAYS_IN_A_MONTH_PLUS_1 = 32;
        internal const int NUMBER_OF_MONTHS_IN_A_YEAR = 12;
        /// <summary>
        /// 52 weeks of 7 days is 364, one short of NUMBER_OF_DAYS_IN_A_YEAR.
        /// </summary>
        internal const int NUMBER_OF_WEEKS_IN_A_YEAR = 52;
        internal const int NUMBER_OF_DAYS_IN_A_YEAR = 365;

        internal const int INTEGER_VALUE_MINUS_ONE = -1;
        internal const int INTEGER_VALUE_ZERO = 0;
        internal const int INTEGRAL_VALUE_HUNDRED = 100;

        // max possible polls per minute
        // incremented every 4 seconds
        internal const int MAX_POSSIBLE_POLLS_PER_MINUTE = 15; // 60/4

        /// <summary>
        /// This is the factor between a unit and its kilo unit, e.g. 2500 / 1000 = 2.5.
        /// </summary>
        internal const int KILO_VALUE_CONSTANT = 1000;

        // key for the product language to be used in web requests
        internal const string DALDARA_PRODUCTLANGUAGE = "ProductLanguage";

        // Configure the dataPoller interval for test purposes
        internal static int dataPollerInterval = 4;

        // Timer to fetch current status information from UPS hardware
        internal static System.Timers.Timer currStatusPollingTimer = null;

        // Timer to invoke dataPoller on regular intervals
        internal static System.Timers.Timer pollerInitiator = null;

        // Timer to synchronize the data with DALDARA's datamanager
        internal static System.Timers.Timer dataSynchronizer = null;

        // Timer to perform foot prints cleaning 
        // cleaning runs once a week
        internal static System.Timers.Timer footPrintsCleanUpTimer = null;

        // object to share the registry services in application level
        internal static RegistryHandler regHandler = null;

        // object to share the logging information in application level
        internal static PCPELogger.PCPELogger objLogger = null;

        // Names the energy usage controller uses for the constants above
        internal const string strCurrentEnergyUsageTable = DATASET_CURRENT_ENERGY_USAGE;
        /// <summary>
        /// Each alias is defined from the constant above it, so edit the original constant and
        /// every alias follows.
        /// </summary>
        internal const string strEnergyUsageLogTable = DATASET_ENERGY_USAGE_LOG_HISTORY;
        internal const string strCountryToCostMapTable = DATASET_COUNTRY_2_COST_FACTOR_MAP;

        /// <summary>
        /// All the current-status aliases copy the DB_COLUMN_CURR values, so they cannot drift
        /// apart from them.
        /// </summary>
        internal const string strCurrentPrimaryKeyColumnName = DB_COLUMN_CURR_START_TIME;
        internal const string strCurrentColumnEndTime = DB_COLUMN_CURR_END_TIME;
        internal const string strCurrentColumnPercentLoad = DB_COLUMN_CURR_PERCENT_LOAD;
        internal const string strCurrentColumnLoad = DB_COLUMN_CURR_Load;
        internal const string strCurrentColumnDuration = DB_COLUMN_CURR_Duration;
        internal const string strCurrentColumnEnergyConsumed = DB_COLUMN_CURR_ENERGY_CONSUMED;

        /// <summary>
        /// These aliases copy the DB_COLUMN_LOG values; the Cost alias gets "Cost" through
        /// DB_COLUMN_LOG_START_COST.
        /// </summary>
        internal const string strEnergyUsageLogPrimaryKeyColumnName = DB_COLUMN_LOG_DATE;
        internal const string strEnergyUsageLogColumnEnergyConsumed = DB_COLUMN_LOG_ENERGY_CONSUMED;
        internal const string strEnergyUsageLogColumnCost = DB_COLUMN_LOG_START_COST;
        internal const string strEnergyUsageLogColumnEnergyCost = DB_COLUMN_LOG_ENERGY_COST;
        internal const string strEnergyUsageLogColumnSubmittedToDALDARA = DB_COLUMN_LOG_SUBMITTED_TO_DALDARA;

        /// <summary>
        /// These aliases copy the DB_COLUMN_C2C values one for one.
        /// </summary>
        internal const string strCountryPrimaryKeyColumnName = DB_COLUMN_C2C_Country;
        internal const string strCountryColumnUnitCost = DB_COLUMN_C2C_COST_PER_UNIT;
        internal const string strCountryColumnCo2Emissions = DB_COLUMN_C2C_CARBON_EMI_FACTOR;
        internal const string strCountryColumnCarEmissions = DB_COLUMN_C2C_CARBON_EMI_CAR;
        internal const string strCountryColumnTreesAbsorbtion = DB_COLUMN_C2C_TREES_FACTOR;
        internal const string strCountryColumnBulbUsage = DB_COLUMN_C2C_CFL_ILLUM_FACTOR;
        internal const string strCountryColumnSyncDate = DB_COLUMN_C2C_SYNC_DATE;
        internal const string strCountryColumnCurrencySymbol = DB_COLUMN_C2C_CURRENCY_SYMBOL;
        internal const string strCountryColumnEstimated = DB_COLUMN_C2C_ESTIMATED;
        internal const string strCountryColumnDisplayOnLeft = DB_COLUMN_C2C_DISPLAY_LEFT;

        /// <summary>
        /// The registry aliases copy the REGKEY values, and several alias names differ from the
        /// names of the constants they copy.
        /// </summary>
        internal const string strRegSettings = REGKEY_SETTINGS;
        internal const string strRegWebServices = REGKEY_WEB_SERVICES;
        /// <summary>
        /// The alias says Url, but the value is the key name "DaldaraWebServer".
        /// </summary>
        internal const string strRegDaldaraUrl = REGKEY_DALDARA_WEB_SERVER;
        internal const string strRegEnergyParams = REGKEY_SCRIPT_URL_ENERGY_PARAMS;
        internal const string strRegEnergyUsage = REGKEY_SCRIPT_URL_ENERGY_USAGE;
        internal const string strRegGreenFeatures = REGKEY_SCRIPT_URL_GREEN_FEATURES;
        internal const string strRegAppDataCollection = REGKEY_APPLICATION_DATA_COLLECTION;
        internal const string strRegisIsCostPerUnitCustomized = REGKEY_IS_COST_PER_UNIT_CUSTOMIZED;
        internal const string strRegisGreenModeEnabled = REGKEY_IS_GREEN_MODE_ENABLED;
        internal const string strRegClientLoadThreshold = REGKEY_CLIENT_LOAD_THRESHOLD;
        internal const string strRegUPSOutletsTurnOnDelay = REGKEY_UPS_OUTLETS_TURN_ON_DELAY;
        internal const string strRegUPSOutletsTurnOffDelay = REGKEY_UPS_OUTLETS_TURN_OFF_DELAY;

        // Created a get method to append String with Assembly Path
        internal static string GetAssemblyPath()

        {
            // This gives the folder holding the executing assembly's first module file, not the
            // current working directory. GetDirectoryName strips the file name from the full path.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }
}
