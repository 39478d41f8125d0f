/*
 * Keeps an in-memory DataSet copy of three tables from an Access database reached over ODBC
 * (current energy usage intervals, a daily energy usage log and a country-to-cost map), answers
 * reads from that copy, and writes each change back through data adapters. GetInstance creates the
 * one shared instance, whose private constructor sets up the logger, the connection string, the
 * cache and the registry handler, in that order. Many read methods rebuild the whole cache from
 * disk first, then filter it with DataView row filters on short date strings and total it with
 * DataTable.Compute. Writes edit a cached row, send the DataSet's pending changes through an
 * OdbcCommandBuilder-generated command, then accept all changes in the cache. Load changes add
 * interval rows, a new day folds them into the log's daily totals, and weekly or per-row totals
 * are posted to a web server, with rows marked submitted only when the post succeeds.
 */
#region .Net Using Directives
using System;
using System.Data;
using System.Data.Odbc;
using System.Threading;
using System.Collections;
using Microsoft.Win32;
using DALDARA.PCPELogger;
using WebserverRequest;
#endregion Directives End


namespace DALDARA.EnergyUsageManager
{
    /// <Class>
    /// Name:EnergyUsageController
    /// Description:     
    /// This class holds all the methods that relates to energy usage.
    /// </Class>
    public class EnergyUsageController
    {
        /// <summary>
        /// Shared connection wrapper. It is also the object every cache method locks on, so it must
        /// be assigned (InitializeConnection does this) before any lock(dbConnection) runs. C#
        /// locks are re-entrant on the same thread, so a locked method can call another locked
        /// method, such as BuildDataset or UpdateCostPerUnit, without deadlocking.
        /// </summary>
        private static DBODBCConnection dbConnection;
        /// <summary>
        /// The single instance handed out by GetInstance; once set it is never cleared, so later
        /// calls reuse the same controller and the same cache.
        /// </summary>
        private static EnergyUsageController dbControllerSelfReff;
        /// <summary>
        /// The cache itself: one DataSet holding the current usage, log and country-map tables
        /// under their Helper names, with primary keys set so Rows.Find works. BuildDataset
        /// replaces the whole reference, so a DataRow fetched before a rebuild belongs to the old
        /// DataSet.
        /// </summary>
        private static DataSet energyUsageMemDataset;
        /// <summary>
        /// Static so the missing-country warning in GetCO2EmissionFactorForAGivenCountry is written
        /// once per process instead of on every call for an unknown country.
        /// </summary>
        private static bool blnRecordNotFoundAlreadyLogged =false;
        #region Initialize and build the dataset to be cached
        /// <Constructor>
        /// Name:EnergyUsageController
        /// Description:
        /// Default constructor.
        /// </Constructor>
        private EnergyUsageController()
        {
            // The logger is set up first because the catch blocks in BuildDataset and
            // BuildMemoryCache log through Helper.objLogger; an existing logger set elsewhere is
            // kept.
            if (Helper.objLogger == null)
            {
                Helper.objLogger = PCPELogger.PCPELogger.Instance;
            }
            // Order matters: BuildDataset locks on dbConnection and BuildMemoryCache opens it, so
            // the connection and its connection string must exist before the cache is loaded.
            InitializeConnection();
            BuildDataset();
            // The registry handler is stored globally in Helper; the posting, cost-update and
            // green-mode methods read registry values through it after construction.
            Helper.regHandler = RegistryHandler.GetRegistryHandlerInstance();
        }

        /// <Method>
        /// Name:BuildDataset
        /// Description:
        /// Builds the memory cache.
        /// </Method>
        private void BuildDataset()
        {
            try
            {
                // Swapping the cache reference under the shared lock means no other locked reader
                // or writer sees the field change halfway through its own work.
                lock (dbConnection)
                {
                    // BuildMemoryCache handles its own exceptions and returns whatever it filled,
                    // so after a database error the field can hold a DataSet that lacks some
                    // tables; later Tables[...] lookups then return null.
                    energyUsageMemDataset = BuildMemoryCache();
                }
            }
            catch (OdbcException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "BuildDataset", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "BuildDataset", e, e.Message);
            }

        }

        /// <Method>
        /// Name:GetInstance
        /// Description:
        /// Single ton implementation.
        /// </Method>

        public static EnergyUsageController GetInstance()
        {
            // Lazy creation: the first call runs the constructor, which reads all three tables
            // from the database; every later call returns the stored instance without touching the
            // database.
            if (dbControllerSelfReff == null)
            {
                dbControllerSelfReff = new EnergyUsageController();
            }
            return dbControllerSelfReff;
        }
        /// <Method>
        /// Name:InitializeConnection
        /// Description:
        /// Creates the connection string and initializes it.
        /// </Method>
        private void InitializeConnection()
        {
            // DBODBCConnection.Instance returns the shared connection wrapper; only the connection
            // string is built here, and opening and closing happen per operation elsewhere.
            dbConnection = DBODBCConnection.Instance;
            // The Access file is expected next to the running assembly, at the folder from
            // Helper.GetAssemblyPath plus a backslash and EnergyLog.mdb.
            dbConnection.BuildAccessConnectionString("Microsoft Access Driver (*.mdb)", (Helper.GetAssemblyPath() + @"\EnergyLog.mdb"), false, "Admin", "<access-db-password>");
        }
        /// <Method>
        /// Name:ConvertToDateTime
        /// Description:
        /// Helper method that convert string to date time format used for filter criteria.
        /// </Method>
        private static DateTime ConvertToDateTime(string strDateTime)
        {
            // DateTime.Parse reads the string with the current culture, so it pairs with strings
            // produced by ToShortDateString in the same culture; unparseable text throws
            // FormatException to the caller.
            DateTime dateTime = DateTime.Parse(strDateTime);
            return dateTime;
        }

        #endregion Build Memory Cache End

        #region Fetch memory cache
        /// <Method>
        /// Name:BuildMemoryCache
        /// Description: 
        /// This is the method that holds the memory cache actual implementation.
        /// </Method>
        internal DataSet BuildMemoryCache()
        {
            // Each table is filled into its own DataSet and then merged into this first one, whose
            // DataSet name is the current usage table name; this merged DataSet becomes the cache.
            DataSet energyUsageDataSet = new DataSet(Helper.strCurrentEnergyUsageTable);
            DataSet energyUsageLogDataSet = new DataSet(Helper.strEnergyUsageLogTable);
            DataSet energyCostMapDataSet = new DataSet(Helper.strCountryToCostMapTable);

            OdbcDataAdapter currentEnergyUsageAdapter;
            OdbcDataAdapter energyUsageLogAdapter;
            OdbcDataAdapter country2CostMapAdapter;
            // Each query reads a whole table, so the cache holds every row of all three tables and
            // a rebuild costs three full table reads.
            String strCurrentEnergyUsageSelectString = "SELECT * FROM " + Helper.strCurrentEnergyUsageTable;
            String strEnergyUsageLogSelectString = "SELECT * FROM " + Helper.strEnergyUsageLogTable;
            String strCountry2CostSelectString = "SELECT * FROM " + Helper.strCountryToCostMapTable;

            try
            {
                // The connection is opened once for all three fills; DataAdapter.Fill only opens
                // and closes the connection itself when it finds it closed.
                dbConnection.OpenDBConnection();
                currentEnergyUsageAdapter = new OdbcDataAdapter(strCurrentEnergyUsageSelectString, dbConnection.ConnectionObject);
                // Fill names the resulting DataTable after the second argument, which is what
                // every Tables[Helper.str...] lookup in this class relies on.
                currentEnergyUsageAdapter.Fill(energyUsageDataSet, Helper.strCurrentEnergyUsageTable);

                energyUsageLogAdapter = new OdbcDataAdapter(strEnergyUsageLogSelectString, dbConnection.ConnectionObject);
                energyUsageLogAdapter.Fill(energyUsageLogDataSet, Helper.strEnergyUsageLogTable);

                country2CostMapAdapter = new OdbcDataAdapter(strCountry2CostSelectString, dbConnection.ConnectionObject);
                country2CostMapAdapter.Fill(energyCostMapDataSet, Helper.strCountryToCostMapTable);

                dbConnection.CloseDBConnection();

                // Merging is in-memory only, so it happens after the connection is closed; the
                // merged tables keep their names.
                energyUsageDataSet.Merge(energyUsageLogDataSet);
                energyUsageDataSet.Merge(energyCostMapDataSet);

                // Keys are set on the merged DataSet because that is the one cached; without them
                // Rows.Find throws. For example, the log table is keyed by its date column, so
                // Rows.Find with a day's date string returns that day's row.
                SetPrimaryKey(ref energyUsageDataSet, Helper.strCurrentEnergyUsageTable, Helper.strCurrentPrimaryKeyColumnName);
                SetPrimaryKey(ref energyUsageDataSet, Helper.strEnergyUsageLogTable, Helper.strEnergyUsageLogPrimaryKeyColumnName);
                SetPrimaryKey(ref energyUsageDataSet, Helper.strCountryToCostMapTable, Helper.strCountryPrimaryKeyColumnName);
            }
            catch (OdbcException e)
            {
                // Errors are logged and not rethrown, so the caller still receives the DataSet as
                // far as it got, and the finally block closes the connection again.
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "BuildMemoryCache", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "BuildMemoryCache", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
            // Returned on success and on failure alike; BuildDataset cannot tell the two apart.
            return energyUsageDataSet;
        }
        /// <Method>
        /// Name:SetPrimaryKey
        /// Description: 
        /// Creates a primary key for a given table.
        /// </Method>
        private void SetPrimaryKey(ref DataSet memDataSet, string tableName, string pkColumn)
        {
            // Any failure is silently swallowed: if the table or column name is missing, the
            // indexers return null and the NullReferenceException is ignored, leaving the table
            // without a key so a later Rows.Find on it throws.
            try
            {
                DataColumn[] pkForTable = new DataColumn[1];
                DataColumn column;

                column = memDataSet.Tables[tableName].Columns[pkColumn];
                column.ColumnName = pkColumn;

                pkForTable[0] = column;
                // A one-column key; ADO.NET rejects a key over a column holding duplicate or null
                // values, and that failure is swallowed like the rest.
                memDataSet.Tables[tableName].PrimaryKey = pkForTable;
            }
            catch (OdbcException) { }
            catch (Exception) { }
        }
        #endregion Memory cache Dataset Building End
        /// <Method>
        /// Name:GetStartDate
        /// Description: 
        /// Calculates the start date given the number days.
        /// </Method>
        private DateTime GetStartDate(DateTime currentDateTime, int days)
        {
            // Subtracts whole days and keeps the time of day: 14:00 minus a seven-day span is
            // 14:00 seven days earlier. Callers reduce the result to a short date string.
            TimeSpan tsOneLogRow = new TimeSpan(days, 0, 0, 0);
            return currentDateTime.Subtract(tsOneLogRow);
        }

        #region Methods that perform database read operations on the cache

        /// <Method>
        /// Name:GetRowsForGivenDuration
        /// Description:
        /// Returns a datatable with rows matching a given duration.
        /// </Method>
        ///
        private DataTable GetRowsForGivenDuration(int days, string strTableName)
        {
            DataTable dataTable = null;
            try
            {
                // Argument errors are thrown only to be caught below and logged, so a bad table
                // name makes the method return null rather than throw.
                if ((strTableName == null) || (strTableName.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("strTableName", "Argument is null or empty.");
                }
                // Zero is allowed; with zero days the filter below becomes LOGDate >= today and
                // LOGDate < today, which matches nothing.
                if (days < 0)
                {
                    throw new ArgumentException("Argument should be a positive integer.", "days");
                }
                // Held while the cache is rebuilt and read so no writer changes it between the
                // rebuild and the filter.
                lock (dbConnection)
                {
                    // Re-reads all three tables from disk so the result reflects rows written by
                    // other paths since the last load.
                    BuildDataset();
                    DataView dataView = new DataView(energyUsageMemDataset.Tables[strTableName]);

                    DateTime currentDateTime = DateTime.Now;
                    DateTime oldDateTime = GetStartDate(currentDateTime, days);
                    string strCurrentDateTime = currentDateTime.ToShortDateString();
                    string strOldDateTime = oldDateTime.ToShortDateString();
                    // Half-open date range: from the start day inclusive to today exclusive. For
                    // days = 7 the view holds the seven calendar days before today, and today's
                    // incomplete row is left out.
                    string strFilterCriteria = "LOGDate >= " + "'" + strOldDateTime + "'" + " and " + "LOGDate < " + "'" + strCurrentDateTime + "'";

                    dataView.RowFilter = strFilterCriteria;
                    // ToTable copies the matching rows into a new table, so callers can use or
                    // change the result without touching the cache.
                    dataTable = dataView.ToTable(strTableName);
                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration : Days", e, e.Message);
            }
            catch (ArgumentException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration : Days", e, e.Message);
            }
            catch (OdbcException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration : Days", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration : Days", e, e.Message);
            }
            return dataTable;
        }

        /// <Method>
        /// Name:GetRowsForGivenDuration
        /// Description:
        /// overloaded method to return the rows that are of a given duration between the two given dates
        /// from the cache.
        /// </Method>
        private DataTable GetRowsForGivenDuration(DateTime startDate, DateTime endDate, string strTableName)
        {
            // Same contract as the day-count overload: errors are logged and null is returned.
            DataTable dataTable = null;
            try
            {
                if ((strTableName == null) || (strTableName.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("strTableName", "Argument is null or empty.");
                }
                lock (dbConnection)
                {
                    BuildDataset();
                    DataView dataView = new DataView(energyUsageMemDataset.Tables[strTableName]);
                    string strStartDateTime = startDate.ToShortDateString();
                    string strEndDateTime = endDate.ToShortDateString();
                    // Unlike the day-count overload, both ends are inclusive: a Monday-to-Sunday
                    // request includes the Sunday row. Only the date parts of the arguments count,
                    // because each is turned into a short date string.
                    string strFilterCriteria = "LOGDate >= " + "'" + strStartDateTime + "'" + " and " + "LOGDate <= " + "'" + strEndDateTime + "'";

                    dataView.RowFilter = strFilterCriteria;
                    dataTable = dataView.ToTable(strTableName);

                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration", e, e.Message);
            }
            return dataTable;
        }


        /// <Method>
        /// Name:GetTotalNumberOfRecordsInTheGivenTable
        /// Description:
        /// Returns number of records in the given table.
        /// </Method>
        private int GetTotalNumberOfRecordsInTheGivenTable(string strTableName)
        {
            // Stays 0 on any error, which callers cannot tell apart from an empty table.
            int totalRecords = 0;

            try
            {
                if ((strTableName == null) || (strTableName.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("strTableName", "Argument is null or empty.");
                }

                lock (dbConnection)
                {
                    // Rebuilt from disk first, so the count is the database's row count at this
                    // moment, not a stale cached one.
                    BuildDataset();
                    totalRecords = energyUsageMemDataset.Tables[strTableName].Rows.Count;
                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsForGivenDuration", e, e.Message);
            }

            return totalRecords;
        }

        /// <Method>
        /// Name:MarkSubmittedToDALDARAAsFalse
        /// Description:
        /// Marks submitted to DALDARA as false.
        /// </Method>
        internal void MarkSubmittedToDALDARAAsFalse()
        {
            DataRow[] drSubmittedToDALDARAFalse = null;

            // Week start is the Sunday on or before now (see GetFirstDayOfCurrentWeek), reduced to
            // a short date string for the row filter.
            string strFirstDayOfWeek = GetFirstDayOfCurrentWeek(DateTime.Now).ToShortDateString();

            try
            {
                lock (dbConnection)
                {
                    // Works on the cache as it stands, without a rebuild, so the rows it changes
                    // are those the preceding posting steps have just updated.
                    DataView dataView = new DataView(energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable]);
                    // Selects every log row from this week's Sunday onward, that is, the rows of
                    // the week still in progress.
                    string strFilterCriteria = "LOGDate >= " + "'" + strFirstDayOfWeek + "'";
                    dataView.RowFilter = strFilterCriteria;
                    drSubmittedToDALDARAFalse = new DataRow[dataView.Count];
                    if (drSubmittedToDALDARAFalse != null)
                    {
                        // The rows are copies from ToTable, so each is only used for its LOGDate
                        // value to find the live cached row below.
                        dataView.ToTable().Rows.CopyTo(drSubmittedToDALDARAFalse, 0);

                        foreach (DataRow dr in drSubmittedToDALDARAFalse)
                        {
                            // Retrieve the cached row that needs to be updated   
                            DataRow rowToUpdate = energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Find(dr["LOGDate"]);
                            // One database write per row; the column stores the string form of a
                            // boolean, so "False" marks the day as unsent. If Find returns null,
                            // UpdateAnEntryInCache logs an argument error and that row is skipped.
                            UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, rowToUpdate, Helper.strEnergyUsageLogColumnSubmittedToDALDARA, bool.FalseString);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "FindRecordsAndMarkWeeklySubmitStatusInLogDB", e, e.Message);
            }


        }

        /// <Method>
        /// Name:GetRowsThatAreNotSubmittedToDALDARA
        /// Description:
        /// Returns the data table with rows that are not submitted to DALDARA database.
        /// </Method>
        internal DataTable GetRowsThatAreNotSubmittedToDALDARA(string strTableName)
        {
            // Null on any error, for example when the table name is unknown and the indexer
            // returns null.
            DataTable dataTable = null;

            try
            {
                lock (dbConnection)
                {
                    DataView dataView = new DataView(energyUsageMemDataset.Tables[strTableName]);
                    // Keeps rows whose submitted flag is anything other than the string "True",
                    // and drops today's row, so only finished days are ever sent.
                    string strFilterCriteria = Helper.strEnergyUsageLogColumnSubmittedToDALDARA + " <> " + "'" + bool.TrueString + "'" + " AND " + Helper.strEnergyUsageLogPrimaryKeyColumnName + " <> " + "'" +DateTime.Now.ToShortDateString() + "'" ;

                    dataView.RowFilter = strFilterCriteria;

                    // A detached copy; the posting methods map its rows back to the cache through
                    // Rows.Find on the log date.
                    dataTable = dataView.ToTable(strTableName);
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowsThatAreNotSubmittedToDALDARA", e, e.Message);
            }
            return dataTable;

        }

        /// <Method>
        /// Name:GetWeeklyCumulatedEnergyUsageInformation
        /// Description:
        /// Iterates through the records that are not submitted to DALDARA server and calculates cumulative
        /// energy usage for a given week. Returns the result in the form of hash table.
        /// </Method>
        internal Hashtable GetWeeklyCumulatedEnergyUsageInformation(DataTable dtRowsNotSubmittedToDALDARA)
        {
            // Keys are week-start short date strings and values are EnergyLogInfo totals;
            // PostTotalEnergyConsumedAndCostToDALDARAWebServer posts one entry per key.
            Hashtable weeklyCumulatedEnergyUsage = new Hashtable(); // Key is a date of the week and value is the cumulative value
            DataTable weekDataTable = null;
            bool blnFirstWeekOnly = true;
            string strFirstDayOfWeek = string.Empty;
            string strLastDayOfWeek = string.Empty;

            try
            {
                // The null check throws into the catch below, so a null table yields an empty
                // Hashtable and the posting step only logs a warning.
                if (dtRowsNotSubmittedToDALDARA == null)
                {
                    throw new ArgumentNullException("dtRowsNotSubmittedToDALDARA", "Argument is NULL.");
                }
                DateTime tempDate = DateTime.Now;
                // Rows are never removed from the input, so the loop ends only when tempDate moves
                // past today's date; an empty input skips the loop entirely.
                while (dtRowsNotSubmittedToDALDARA.Rows.Count > 0 && tempDate.Date <= DateTime.Now.Date)
                {
                    DataView dataView = new DataView(dtRowsNotSubmittedToDALDARA);
                    // Sorting by the log date makes row 0 of the sorted copy the earliest unsent
                    // day.
                    dataView.Sort = Helper.strEnergyUsageLogPrimaryKeyColumnName;
                    if (blnFirstWeekOnly)
                    {
                        // Only on the first pass is the start taken from the data; later passes
                        // step forward from it. The cast requires the key column to be typed
                        // DateTime.
                        tempDate = (DateTime)dataView.ToTable(Helper.strEnergyUsageLogTable).Rows[0][Helper.strEnergyUsageLogPrimaryKeyColumnName];
                    }

                    // Sunday-to-Saturday window around tempDate; for an earliest unsent Wednesday,
                    // the window runs from the preceding Sunday to the following Saturday.
                    strFirstDayOfWeek = GetFirstDayOfCurrentWeek(tempDate).ToShortDateString();
                    strLastDayOfWeek = GetLastDayOfCurrentWeek(tempDate).ToShortDateString();


                    // Inclusive at both ends, so the Sunday and Saturday rows both fall into that
                    // week's total.
                    string strFilterCriteria = Helper.strEnergyUsageLogPrimaryKeyColumnName + " >= " + "'" + strFirstDayOfWeek + "'" + " and " + Helper.strEnergyUsageLogPrimaryKeyColumnName + " <= " + "'" + strLastDayOfWeek + "'";


                    dataView.RowFilter = strFilterCriteria;
                    // A fresh view is built each pass, so this filter replaces rather than stacks
                    // on the previous week's.
                    weekDataTable = dataView.ToTable(Helper.strEnergyUsageLogTable);

                    EnergyLogInfo energyConsumedAndCostInfoForAnEntireWeek = GetCumulativeCostAndEnergyConsumed(weekDataTable );
                    // Hashtable.Add throws on a duplicate key; each pass moves tempDate forward by
                    // Helper.APP_MAX_DAYS_IN_A_WEEK, so the week starts differ as long as that
                    // step reaches the next week.
                    weeklyCumulatedEnergyUsage.Add(strFirstDayOfWeek, energyConsumedAndCostInfoForAnEntireWeek);

                    // After this step, a tempDate past today ends the loop, so the week containing
                    // today is the last one totalled.
                    tempDate = tempDate.AddDays(Helper.APP_MAX_DAYS_IN_A_WEEK); // Move to the next week.
                    blnFirstWeekOnly = false;
                }

            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetWeeklyCumulatedEnergyUsageInformation", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetWeeklyCumulatedEnergyUsageInformation", e, e.Message);
            }
            return weeklyCumulatedEnergyUsage;
        }

        /// <Method>
        /// Name:GetFirstDayOfCurrentWeek
        /// Description:
        /// Calculates the first day of a given week based on the date passed.
        /// e.g If the day is tuesday then it subtracts 2 from the current date and hence results
        /// in the first day of the week.
        /// </Method>
        internal DateTime GetFirstDayOfCurrentWeek(DateTime currentDate)
        {
            // Starts at -1, but the switch covers all seven DayOfWeek names, so some case always
            // replaces it.
            int decrementDaysBy = -1;
            DayOfWeek dayOfWeek = currentDate.DayOfWeek;
            // Enum ToString returns the fixed English member names whatever the culture, so these
            // string cases always match.
            switch (dayOfWeek.ToString())
            {
                // Sunday is day one of the week here, so a Sunday returns itself; a Tuesday
                // subtracts 2 and lands on the Sunday before.
                case "Sunday":
                    decrementDaysBy = 0;
                    break;
                case "Monday":
                    decrementDaysBy = 1;
                    break;
                case "Tuesday":
                    decrementDaysBy = 2;
                    break;
                case "Wednesday":
                    decrementDaysBy = 3;
                    break;
                case "Thursday":
                    decrementDaysBy = 4;
                    break;
                case "Friday":
                    decrementDaysBy = 5;
                    break;
                case "Saturday":
                    decrementDaysBy = 6;
                    break;
            }

            TimeSpan timeSpan = new TimeSpan(decrementDaysBy, 0, 0, 0);
            // The time of day is kept: Tuesday 10:00 gives Sunday 10:00. Callers use only the date
            // part.
            return currentDate.Subtract(timeSpan);
        }

        /// <Method>
        /// Name:GetLastDayOfCurrentWeek
        /// Description:
        /// Calculates the last day of a given week based on any(it runs well even for lastdays) date in the week.
        /// e.g. If the day is tuesday then it adds 4 to it and hence results in the last date of the week.
        /// </Method>
        internal DateTime GetLastDayOfCurrentWeek(DateTime currentDate)
        {
            // As in the first-day method, every DayOfWeek name is handled, so -1 is always
            // replaced.
            int incrementingDaysBy = -1;
            DayOfWeek dayOfWeek = currentDate.DayOfWeek;
            switch (dayOfWeek.ToString())
            {
                // Saturday ends the week, matching the Sunday start of GetFirstDayOfCurrentWeek:
                // Sunday adds 6, Saturday adds 0.
                case "Sunday":
                    incrementingDaysBy = 6;
                    break;
                case "Monday":
                    incrementingDaysBy = 5;
                    break;
                case "Tuesday":
                    incrementingDaysBy = 4;
                    break;
                case "Wednesday":
                    incrementingDaysBy = 3;
                    break;
                case "Thursday":
                    incrementingDaysBy = 2;
                    break;
                case "Friday":
                    incrementingDaysBy = 1;
                    break;
                case "Saturday":
                    incrementingDaysBy = 0;
                    break;
            }
            TimeSpan tsLastDay = new System.TimeSpan(incrementingDaysBy, 0, 0, 0);
            // Tuesday 10:00 plus 4 days gives Saturday 10:00; paired with the first-day method,
            // the two give the Sunday-to-Saturday span of any date.
            return currentDate.Add(tsLastDay);
        }

        #endregion Read operations on the cache end space

        #region Method that may result into diskwrites

        /// <Method>
        /// Name:PostEnergyUsageLogDataToDALDARAServerWeekly
        /// Description:
        /// Posts the data to DALDARA weekly.
        /// </Method>
        internal void PostEnergyUsageLogDataToDALDARAServerWeekly()
        {
            try
            {
                Helper.objLogger.LogInformation("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServerWeekly", "Getting records that are not submitted to DALDARA...");
                // Reads unsent rows from the cache without a rebuild, so the cache must already
                // hold the current log.
                DataTable dtRowsNotSubmittedToDALDARA = GetRowsThatAreNotSubmittedToDALDARA(Helper.strEnergyUsageLogTable);
                Helper.objLogger.LogInformation("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServerWeekly", "Getting cumulated energy usage information for the week...");
                Hashtable cumulatedEnergyUsage = GetWeeklyCumulatedEnergyUsageInformation(dtRowsNotSubmittedToDALDARA);
                Helper.objLogger.LogInformation("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServerWeekly", "Attempting to post cumulated energy usage information to DALDARA. The information will be posted for <" + cumulatedEnergyUsage.Count.ToString() + "> weeks.");
                // Weeks whose post succeeds are marked "True" inside this call, one week at a
                // time.
                PostTotalEnergyConsumedAndCostToDALDARAWebServer(cumulatedEnergyUsage);
                // Runs after posting, so any rows of the still-running week that were just marked
                // sent return to "False" and are included again in a later weekly post.
                MarkSubmittedToDALDARAAsFalse();
                // Aborting the current thread ends the run; ThreadAbortException is caught below,
                // but the runtime raises it again at the end of that catch, so this method must be
                // the body of its own thread.
                Thread.CurrentThread.Abort();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServerWeekly", e, e.Message);
            }
        }

        /// <Method>
        /// Name:PostTotalEnergyConsumedAndCostToDALDARAWebServer
        /// Description:
        /// Posts the data to DALDARA weekly.
        /// </Method>
        internal void PostTotalEnergyConsumedAndCostToDALDARAWebServer(Hashtable cumulatedEnergyUsage)
        {
            // A null Hashtable is ignored without logging; an empty one logs the warning at the
            // bottom.
            if (cumulatedEnergyUsage != null)
            {
                if (cumulatedEnergyUsage.Count > 0)
                {
                    try
                    {
                        RegistryKey webServicesKey = null;
                        // The server URL is read once for all weeks; the script name is re-read
                        // for each week inside the loop.
                        webServicesKey = Helper.regHandler.GetRegKeyHandle(Helper.strRegWebServices);
                        string strRegDaldaraWebserverUrl = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegDaldaraUrl, webServicesKey));

                        string strRegScriptName;
                        IDictionaryEnumerator iDictEnum = cumulatedEnergyUsage.GetEnumerator();
                        while (iDictEnum.MoveNext())
                        {
                            try
                            {
                                strRegScriptName = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegEnergyUsage, webServicesKey));
                                // Builds a form-style body of three pairs: the log key column name
                                // with the week-start date, the energy consumed column name with
                                // the summed energy, and the cost column name with the summed
                                // cost. The doubles are written with the current culture's format.
                                string strPostDataString = Helper.strEnergyUsageLogPrimaryKeyColumnName + "=" + iDictEnum.Key.ToString() + "&" +
                                                            Helper.strEnergyUsageLogColumnEnergyConsumed + "="+ (iDictEnum.Value as EnergyLogInfo).EnergyConsumed.ToString() + "&" +
                                                            Helper.strEnergyUsageLogColumnEnergyCost + "=" + (iDictEnum.Value as EnergyLogInfo).TotalCost.ToString();
                                Helper.objLogger.LogInformation("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", "Posting the energy usage information to DALDARA Webserver <" + strRegDaldaraWebserverUrl + "> with data <" + strPostDataString + ">.");
                                // The server reply must convert to an integer; a non-numeric reply
                                // throws FormatException, which the per-week WebException catch
                                // does not take, so it reaches the outer catch and stops the
                                // remaining weeks.
                                int weblogPostReturnValue = Convert.ToInt32(ServiceRequest.PostData(strRegDaldaraWebserverUrl, strRegScriptName, strPostDataString));
                                if (Constants.iSUCCESSFUL == weblogPostReturnValue)
                                {
                                    Helper.objLogger.LogInformation("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", "Posting energy usage information was successful, local database will be updated.");
                                    // Only a reply equal to Constants.iSUCCESSFUL marks that
                                    // week's rows as sent, so failed weeks stay unsent and are
                                    // retried on the next run.
                                    FindRecordsAndMarkWeeklySubmitStatusInLogDB(iDictEnum.Key.ToString());
                                }
                                else
                                {
                                    Helper.objLogger.LogWarning("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", "Posting energy usage information was NOT successful and hence local database state will not be changed.");
                                }

                            }
                            catch (System.Net.WebException e)
                            {
                                // A network failure ends only this week's attempt; the loop moves
                                // on to the next week.
                                Helper.objLogger.LogError("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", e, "Unable to connect to DALDARA web server and hence unable to submit total cost and total energy usage. Web exception received: " + e.Message);
                                Helper.objLogger.LogInformation("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", "Posting energy usage information was NOT successful and hence local database state will not be changed.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Helper.objLogger.LogError("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", e, e.Message);
                    }
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "PostTotalEnergyConsumedAndCostToDALDARAWebServer", "No records matching criteria to post the data to DALDARA.");
                }
            }
        }
        /// <Method>
        /// Name:FindRecordsAndMarkWeeklySubmitStatusInLogDB
        /// Description:
        /// Retrieves the records for the given week and marks them as submitted to DALDARA server.
        /// </Method>
        internal void FindRecordsAndMarkWeeklySubmitStatusInLogDB(string firstDateOfTheWeek)
        {
            DataRow[] drSubmittedToDALDARATrue = null;
            // Re-reads the unsent rows from the cache, so rows already marked in an earlier
            // iteration are left out.
            DataTable dtRowsNotSubmittedToDALDARA = GetRowsThatAreNotSubmittedToDALDARA(Helper.strEnergyUsageLogTable);
            // The key was made with ToShortDateString in the same culture, so parsing it gives
            // back that Sunday at midnight.
            DateTime weekFirstDay = DateTime.Parse(firstDateOfTheWeek);
            // The Sunday input gives the Saturday of the same week, so the span matches the one
            // used when the week was totalled.
            DateTime weekLastDay = GetLastDayOfCurrentWeek(weekFirstDay);

            string strWeekFirstDay = weekFirstDay.ToShortDateString();
            string strWeekLastDay = weekLastDay.ToShortDateString();

            // A null table means the lookup failed; nothing is marked and the method returns
            // before taking the lock.
            if (dtRowsNotSubmittedToDALDARA == null)
            {
                Helper.objLogger.LogWarning("EnergyUsageController", "FindRecordsAndMarkWeeklySubmitStatusInLogDB", " No Rows matching the criteria found. No records will be marked with 'true' status in energy usage log database.");
                return;
            }
            try
            {
                lock (dbConnection)
                {
                    DataView dataView = new DataView(dtRowsNotSubmittedToDALDARA);
                    // Same inclusive Sunday-to-Saturday window used when the week's total was
                    // built, so exactly the posted rows are marked.
                    string strFilterCriteria = Helper.strEnergyUsageLogPrimaryKeyColumnName + " >= " + "'" + strWeekFirstDay + "'" + " AND " + Helper.strEnergyUsageLogPrimaryKeyColumnName + " <= " + "'" + strWeekLastDay + "'";
                    dataView.RowFilter = strFilterCriteria;
                    drSubmittedToDALDARATrue = new DataRow[dataView.Count];
                    // An array sized to the view's count receives copies of the matching rows;
                    // only their LOGDate values are used afterwards.
                    dataView.ToTable().Rows.CopyTo(drSubmittedToDALDARATrue, 0);
                    foreach (DataRow dr in drSubmittedToDALDARATrue)
                    {
                        // Retrieve the cached row that needs to be updated   
                        DataRow rowToUpdate = energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Find(dr["LOGDate"]);
                        // One database write per day row, setting the stored string to "True".
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, rowToUpdate, Helper.strEnergyUsageLogColumnSubmittedToDALDARA, bool.TrueString);
                    }
                }

            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "FindRecordsAndMarkWeeklySubmitStatusInLogDB", e, e.Message);
            }
        }
        /// <Method>
        /// Name:PostEnergyUsageLogDataToDALDARAServer
        /// Description:
        /// Posts the data to DALDARA.
        /// </Method>
        internal void PostEnergyUsageLogDataToDALDARAServer()
        {
            // Per-day counterpart of the weekly post: each unsent finished day is sent as its own
            // record.
            DataTable dtRowsNotSubmittedToDALDARA = GetRowsThatAreNotSubmittedToDALDARA(Helper.strEnergyUsageLogTable);


            // Nothing is posted or aborted when there is nothing to send, so the thread then ends
            // normally.
            if (dtRowsNotSubmittedToDALDARA != null && dtRowsNotSubmittedToDALDARA.Rows.Count > 0)
            {
                try
                {
                    RegistryKey webServicesKey = null;
                    webServicesKey = Helper.regHandler.GetRegKeyHandle(Helper.strRegWebServices);
                    // URL read once; the script name is re-read for every row inside the loop.
                    string strRegDaldaraWebserverUrl = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegDaldaraUrl, webServicesKey));
                    string strRegScriptName;

                    foreach (DataRow dr in dtRowsNotSubmittedToDALDARA.Rows)
                    {
                        strRegScriptName = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegEnergyUsage, webServicesKey));
                        // Body made of three pairs from the row's stored values: log key, energy
                        // consumed and energy cost, each converted with Convert.ToString.
                        string strPostDataString = Helper.strEnergyUsageLogPrimaryKeyColumnName + "=" + Convert.ToString(dr[Helper.strEnergyUsageLogPrimaryKeyColumnName]) + "&" +
                                               Helper.strEnergyUsageLogColumnEnergyConsumed + "=" + Convert.ToString(dr[Helper.strEnergyUsageLogColumnEnergyConsumed]) + "&" +
                                               Helper.strEnergyUsageLogColumnEnergyCost + "=" + Convert.ToString(dr[Helper.strEnergyUsageLogColumnEnergyCost]);

                        // The network call happens outside the lock, so other cache users are not
                        // held up while waiting for the server.
                        int weblogPostReturnValue = Convert.ToInt32(ServiceRequest.PostData(strRegDaldaraWebserverUrl, strRegScriptName, strPostDataString));
                        if (Constants.iSUCCESSFUL == weblogPostReturnValue)
                        {
                            Helper.objLogger.LogInformation("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServer", "Posting energy usage information was successful. Updating the 'SubmittedToDALDARA' field to True.");
                            // The lock is taken only around the cache update and its database
                            // write.
                            lock (dbConnection)
                            {
                                // Retrieve the cached row that needs to be updated   
                                DataRow rowToUpdate = energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Find(dr["LOGDate"]);
                                // Marks only this day's row as sent; rows whose post fails keep
                                // their flag and are picked up again on the next run.
                                UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, rowToUpdate, Helper.strEnergyUsageLogColumnSubmittedToDALDARA, bool.TrueString);
                            }
                        }
                        else
                        {
                            Helper.objLogger.LogWarning("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServer", "Posting energy usage information was NOT successful.");
                        }
                    }
                    // Ends the dedicated thread, as in the weekly variant; the catch below absorbs
                    // the exception, which the runtime then raises again.
                    Thread.CurrentThread.Abort();
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (System.Net.WebException e)
                {
                    Helper.objLogger.LogError("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServer", e, e.Message);
                }
                catch (Exception e)
                {
                    Helper.objLogger.LogError("EnergyUsageController", "PostEnergyUsageLogDataToDALDARAServer", e, e.Message);
                }
            }
        }

        #endregion Methods that may result into diskwrites End

        #region Methods that calculates the total cost and total energy consumed.
        /// <Method>
        /// Name:GetCumulativeCostAndEnergyConsumed
        /// Description:
        /// Calculates the total energy and the consequent cost given the table of rows.
        /// </Method>
        private EnergyLogInfo  GetCumulativeCostAndEnergyConsumed(DataTable totalDaysTable)
        {
            // Always returned: on error or an empty table the caller gets an EnergyLogInfo with
            // its fields at their initial values.
            EnergyLogInfo energyLogInfo = new EnergyLogInfo();
            try
            {
                if (totalDaysTable == null)
                {
                    // A null table (for example from a failed duration lookup) is logged and
                    // turned into the empty result instead of reaching the caller.
                    throw new ArgumentNullException("totalDaysTable", "Argument is null.");
                }
                if (totalDaysTable.Rows.Count > 0)
                {
                    // Compute sums the named column over all rows (empty filter); it yields DBNull
                    // when every value is null, which leaves the field unset.
                    object resultSetEnergy = totalDaysTable.Compute("SUM(EnergyConsumed)", "");
                    if ((resultSetEnergy != null) && !(System.DBNull.Value == resultSetEnergy))
                    {
                        energyLogInfo.EnergyConsumed = Convert.ToDouble(resultSetEnergy);
                    }
                    // Sums the stored per-day costs, so the total cost uses each day's own unit
                    // cost as already recorded in the log.
                    resultSetEnergy = totalDaysTable.Compute("SUM(EnergyCost)", "");
                    if ((resultSetEnergy != null) && !(System.DBNull.Value == resultSetEnergy))
                    {
                        energyLogInfo.TotalCost = Convert.ToDouble(resultSetEnergy);
                    }

                    // The country name keys the lookup into the country-to-cost map loaded in the
                    // cache.
                    string countryName = HostApplication.GetCountryInfoAndUpdateRegistry();
                    DataRow dataRowCountry2CostMap = GetRowForAGivenIndex(Helper.strCountryToCostMapTable, countryName);
                    if (dataRowCountry2CostMap == null)
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetCumulativeCostAndEnergyConsumed ", "Unable to find a record in 'CountryCostMap' table for the given country with name: " + countryName);
                    }
                    else
                    {
                        // Carbon equals the country's CO2 factor times energy: energy 10 with a
                        // factor of 0.5 gives 5. The derived figures below all start from this
                        // value or from the energy total.
                        energyLogInfo.CarbonEmission = (Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnCo2Emissions]) * energyLogInfo.EnergyConsumed);
                        Helper.objLogger.LogInformation("EnergyUsageController","GetCumulativeCostAndEnergyConsumed","Carbon Emission value that will be returned for the GUI: <"+energyLogInfo.CarbonEmission.ToString()+">");
                        
                        // Miles equals carbon divided by the car emissions factor: 5 divided by
                        // 0.25 gives 20. These are double divisions, so a zero factor gives
                        // infinity or NaN rather than an exception.
                        energyLogInfo.MilesForMediumSizedCar = (energyLogInfo.CarbonEmission / Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnCarEmissions]));
                        Helper.objLogger.LogInformation("EnergyUsageController","GetCumulativeCostAndEnergyConsumed", "Miles for medium sized car value that will be returned for the GUI: <"+energyLogInfo.MilesForMediumSizedCar.ToString()+">");
                        
                        // Tree count equals carbon divided by the per-tree absorption factor;
                        // CalculateTreesFactorForGivenDuration later scales it to a yearly figure.
                        energyLogInfo.NumberOfTreesToBePlanted = (energyLogInfo.CarbonEmission / Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnTreesAbsorbtion]));
                        Helper.objLogger.LogInformation("EnergyUsageController","GetCumulativeCostAndEnergyConsumed", "No. of trees to be planted value that will be returned for the GUI: <"+energyLogInfo.NumberOfTreesToBePlanted.ToString()+">");
                        
                        // Bulb hours equal energy divided by the bulb usage factor, then
                        // multiplied by KILO_VALUE_CONSTANT to put energy and bulb usage in
                        // matching units.
                        energyLogInfo.HoursForCFLBulb = ((energyLogInfo.EnergyConsumed / Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnBulbUsage])) * Helper.KILO_VALUE_CONSTANT);
                        Helper.objLogger.LogInformation("EnergyUsageController","GetCumulativeCostAndEnergyConsumed", "Hours of CFL bulb value that will be returned for the GUI: <"+energyLogInfo.HoursForCFLBulb.ToString()+">");
                        
                    }
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetCumulativeCostAndEnergyConsumed ", "No record(s) found in 'EnergyUsageLog' table for the given date range!");
                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetCumulativeCostAndEnergyConsumed ", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetCumulativeCostAndEnergyConsumed ", e, e.Message);
            }
            return energyLogInfo;
        }


        /// <Method>
        /// Name:GetTotalCostAndEnergyConsumedFromLog
        /// Description:
        /// Returns the total cost and energy by retreiving the respective rows from logdb and
        /// calls the method GetCumulativeCostAndEnergyConsumed().
        /// </Method>
        public EnergyLogInfo GetTotalCostAndEnergyConsumedFromLog(int days)
        {
            Helper.objLogger.LogInformation("EnergyUsageController", "GetTotalCostAndEnergyConsumedFromLog", "Values passed from the client :: Days: " + days.ToString());
            // Uses the half-open range, so today's row is excluded; a bad argument gives null,
            // which the next call turns into an empty EnergyLogInfo.
            DataTable rowsMatchingTheGivenDuration = GetRowsForGivenDuration(days, Helper.strEnergyUsageLogTable);
            EnergyLogInfo energyLogInfo = GetCumulativeCostAndEnergyConsumed(rowsMatchingTheGivenDuration);
            // The day count selects the yearly scale for the tree figure.
            CalculateTreesFactorForGivenDuration(ref energyLogInfo, days);
            return energyLogInfo;
        }

        /// <Method>
        /// Name:GetTotalCostAndEnergyConsumedFromLog
        /// Description:
        /// Overloaded method that accepts start date and end date, fetches the rows matching the durations
        /// and returns cumulative energy and cost for that durations.
        /// </Method>
        public EnergyLogInfo GetTotalCostAndEnergyConsumedFromLog(DateTime startDate, DateTime endDate)
        {
            Helper.objLogger.LogInformation("EnergyUsageController", "GetTotalCostAndEnergyConsumedFromLog", "Values passed from the client: Start Date: " + startDate.ToString() + " End Date:" + endDate.ToString());

            // Inclusive range, unlike the day-count overload.
            DataTable rowsMatchingTheGivenDuration = GetRowsForGivenDuration(startDate, endDate, Helper.strEnergyUsageLogTable);
            EnergyLogInfo energyLogInfo = GetCumulativeCostAndEnergyConsumed(rowsMatchingTheGivenDuration);
            TimeSpan ts = endDate.Subtract(startDate);
            // Convert.ToInt32 rounds to the nearest whole day and one is added so both ends count:
            // Monday 00:00 to Sunday 00:00 is 6 days, giving 7.
            int daysForGivenRange = Convert.ToInt32(ts.TotalDays) + 1;
            CalculateTreesFactorForGivenDuration(ref energyLogInfo, daysForGivenRange);
            return energyLogInfo;
        }

        /// <Method>
        /// Name:IsFirstDayOfInstall
        /// Description:
        /// Returns a boolean if its a first day of installation by fetching the number of records in
        /// the EnergyUsageLog table.
        /// </Method>
        public bool IsFirstDayOfInstall()
        {
            bool blnIsFirstDayOfInstall = false;
            Helper.objLogger.LogInformation("EnergyUsageController", "IsFirstDayOfInstall", "Fetching total number of records in EnergyUsageLog");
            int totalRecordsInEnergyUsageLog = GetTotalNumberOfRecordsInTheGivenTable(Helper.strEnergyUsageLogTable);
            Helper.objLogger.LogInformation("EnergyUsageController", "IsFirstDayOfInstall", "Total number of records in EnergyUsageLog is : <" + totalRecordsInEnergyUsageLog.ToString() + ">");
            // Exactly one log row means only the install day has been recorded; zero rows, which
            // is also the result after an error, gives false.
            if (totalRecordsInEnergyUsageLog == 1)
            {
                blnIsFirstDayOfInstall = true;
            }
            return blnIsFirstDayOfInstall;
        }

        /// <summary>
        /// Scales a tree count for a short period up to a yearly figure; the object is changed in
        /// place, and a null logInfo is left as is.
        /// </summary>
        private static void CalculateTreesFactorForGivenDuration(ref EnergyLogInfo logInfo, int totalDays)
        {
            try
            {
                if (logInfo != null)
                {
                    // One-day requests are multiplied by days per year, last-week requests by
                    // weeks per year.
                    if (totalDays == Helper.DURATION_LAST_DAY)//Last one day
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateTreesFactorForGivenDuration", "Factoring trees with 365 since request is for last day.");
                        logInfo.NumberOfTreesToBePlanted = logInfo.NumberOfTreesToBePlanted * Helper.NUMBER_OF_DAYS_IN_A_YEAR;
                    }
                    else if (totalDays == Helper.DURATION_LAST_WEEK) // Last 7 days
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateTreesFactorForGivenDuration", "Factoring trees with 52 since request is for last week.");
                        logInfo.NumberOfTreesToBePlanted = logInfo.NumberOfTreesToBePlanted * Helper.NUMBER_OF_WEEKS_IN_A_YEAR;
                    }
                    else if (totalDays > Helper.DURATION_LAST_WEEK && totalDays <= Helper.MAX_DAYS_IN_A_MONTH_PLUS_1) //Last month's days... INtentionally chooses 32 since its the maximum number
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateTreesFactorForGivenDuration", "Factoring trees with 12 since request is for last month.");
                        logInfo.NumberOfTreesToBePlanted = logInfo.NumberOfTreesToBePlanted * Helper.NUMBER_OF_MONTHS_IN_A_YEAR;
                    }
                    else // Above 32 Days
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateTreesFactorForGivenDuration", "Factoring trees with 1 since request is for last year.");
                        // Every other count, including zero, negatives and lengths between the
                        // named cases, keeps the count unchanged.
                        logInfo.NumberOfTreesToBePlanted = logInfo.NumberOfTreesToBePlanted * 1;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "CalculateTreesFactorForGivenDuration", e, e.Message);
            }
        }
        #endregion Total cost and energy calculation End

        #region Private methods that are used to update the cache ; either update / delete / Add / Commit

        #region Updation methods.
        /// <Method>
        /// Name:DeleteAnEntryInCache
        /// Description:
        /// This method is used to delete an entry in the cache and the database.
        /// </Method>
        private void DeleteAnEntryInCache(string strPrimaryKey, string tableName, DataTable tableToDeleteFrom)
        {
            try
            {
                // Each check throws into the catch below, so invalid arguments are logged and
                // nothing is deleted.
                if ((strPrimaryKey == null) || (strPrimaryKey.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("strPrimaryKey", "Argument is null or empty.");
                }
                if ((tableName == null) || (tableName.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("tableName", "Argument is null or empty.");
                }
                if (tableToDeleteFrom == null)
                {
                    throw new ArgumentNullException("tableToDeleteFrom", "Argument is null.");
                }
                lock (dbConnection)
                {
                    // The row is looked up in the cache by primary key; if it is not there, the
                    // database is not touched.
                    DataRow drToDel = energyUsageMemDataset.Tables[tableName].Rows.Find(strPrimaryKey);

                    if (drToDel != null)
                    {
                        dbConnection.OpenDBConnection();

                        // Delete only marks the row as Deleted; it stays in the table until
                        // AcceptChanges runs.
                        drToDel.Delete();
                        // Collects every row marked Deleted across the whole cache, not just this
                        // one; Update below sends only those of the named table.
                        DataSet deletedDataSet = energyUsageMemDataset.GetChanges(DataRowState.Deleted);

                        OdbcDataAdapter adapter = new OdbcDataAdapter("Select * from " + tableName, dbConnection.ConnectionObject);
                        // The command builder derives the DELETE statement from the SELECT on this
                        // adapter, which needs key information for the table in the database.
                        OdbcCommandBuilder odcb = new OdbcCommandBuilder(adapter);

                        adapter.Update(deletedDataSet, tableName);
                        // AcceptChanges removes the deleted row from the cache and clears every
                        // pending state in the DataSet, including changes in other tables that
                        // were never written.
                        energyUsageMemDataset.AcceptChanges();


                        dbConnection.CloseDBConnection();
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache | Primary Key overload.", e, e.Message);
            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache | Primary Key overload.", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache | Primary Key overload.", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
        }

        /// <Method>
        /// Name:DeleteAnEntryInCache
        /// Description:
        /// Deletes a given row in the cache.
        /// </Method>
        internal bool DeleteAnEntryInCache(DataRow rowToDelete, string tableName)
        {
            // Stays false on any exception. It becomes true when the row was deleted and also when
            // no cached row matched, since both reach the end of the try.
            bool retValue = false;
            try
            {
                if (rowToDelete == null)
                {
                    throw new ArgumentNullException("rowToDelete", "Argument is null.");
                }
                if ((tableName == null) || (tableName.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("tableName", "Argument is null or empty.");
                }

                // Takes no lock itself; its caller, CalculateCumulativeEnergyUsageOnServiceStart,
                // runs inside MoveOldEntriesToLogState's lock.
                dbConnection.OpenDBConnection();

                // find row corresponding to selected row in database   
                DataRow foundRow = energyUsageMemDataset.Tables[tableName].Rows.Find(rowToDelete[Helper.strCurrentPrimaryKeyColumnName]);

                // if the row is there, attempt to delete the row from database  
                if (foundRow != null)
                {
                    // The match is found through the current usage table's key column whatever
                    // table name is passed, so this overload is meant for that table.
                    foundRow.Delete();

                    // All deletions pending in the cache are gathered; Update sends those of the
                    // named table.
                    DataSet rowsToDeleteInDatabase = energyUsageMemDataset.GetChanges(DataRowState.Deleted);
                    OdbcDataAdapter adapterForTable = new OdbcDataAdapter("Select * from " + tableName, dbConnection.ConnectionObject);
                    OdbcCommandBuilder odbcCommandBuilderForTable = new OdbcCommandBuilder(adapterForTable);

                    adapterForTable.Update(rowsToDeleteInDatabase, tableName);
                    // Clears all pending states in the cache after the database write.
                    energyUsageMemDataset.AcceptChanges();
                }
                dbConnection.CloseDBConnection();
                // False makes CalculateCumulativeEnergyUsageOnServiceStart give up on row-by-row
                // deletion and rewrite the table through ExportImportMDBFile.
                retValue = true;
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache", e, e.Message);
            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "DeleteAnEntryInCache", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
            return retValue;
        }

        /// <Method>
        /// Name:ExportImportMDBFile
        /// Description:
        /// This method is currently used to export and import the mdb file which has current energy usage table.
        /// And starts this exported table from a given date or the current date.
        /// </Method>
        private void ExportImportMDBFile()
        {
            DataSet energyUsageDataSet = new DataSet(Helper.strCurrentEnergyUsageTable);
            DataSet energyUsageDeletedDataSet = new DataSet(Helper.strCurrentEnergyUsageTable);
            OdbcTransaction odcTransaction = null;
            try
            {
                // Does nothing without a cache, since the row count check below reads it.
                if (energyUsageMemDataset != null)
                {
                    dbConnection.OpenDBConnection();

                    // Acts only when the cached current table holds more than one row; a single
                    // open row is left as it is.
                    if (energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable].Rows.Count > 1)
                    {

                        // Fetch the current rows from the database.
                        OdbcDataAdapter currentEnergyUsageAdapter = new OdbcDataAdapter("Select * from " + Helper.strCurrentEnergyUsageTable, dbConnection.ConnectionObject);
                        // Reads the current rows again from the database into a separate DataSet,
                        // so the copy below does not depend on the cache's state.
                        currentEnergyUsageAdapter.Fill(energyUsageDataSet, Helper.strCurrentEnergyUsageTable);
                        SetPrimaryKey(ref energyUsageDataSet, Helper.strCurrentEnergyUsageTable, Helper.strCurrentPrimaryKeyColumnName);

                        // Delete the ODBC table first ; export import fastest.
                        odcTransaction = dbConnection.ConnectionObject.BeginTransaction();
                        // The delete and all re-inserts share one transaction, so either the table
                        // is fully rewritten or a rollback restores it.
                        OdbcCommand odcDelCmd = dbConnection.ConnectionObject.CreateCommand();
                        odcDelCmd.Transaction = odcTransaction;
                        // Access SQL form that removes every row of the current usage table.
                        odcDelCmd.CommandText = "Delete * from " + Helper.strCurrentEnergyUsageTable;
                        odcDelCmd.ExecuteNonQuery();

                        // Copy the rows into the deleted dataset.
                        DataTable dt = energyUsageDataSet.Tables[Helper.strCurrentEnergyUsageTable];
                        // A fresh table with the same six column names, used only to stage
                        // inserts; DataColumn created from a name alone defaults to a string type.
                        DataTable deletedDataTable = new DataTable(Helper.strCurrentEnergyUsageTable);
                        energyUsageDeletedDataSet.Tables.Add(deletedDataTable);
                        // Create Data Columns
                        DataColumn colStt = new DataColumn(Helper.strCurrentPrimaryKeyColumnName);
                        DataColumn colEnd = new DataColumn(Helper.strCurrentColumnEndTime);
                        DataColumn colPerLoad = new DataColumn(Helper.strCurrentColumnPercentLoad);
                        DataColumn colLoad = new DataColumn(Helper.strCurrentColumnLoad);
                        DataColumn colDuration = new DataColumn(Helper.strCurrentColumnDuration);
                        DataColumn colEnergyConsumed = new DataColumn(Helper.strCurrentColumnEnergyConsumed);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colStt);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colEnd);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colPerLoad);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colLoad);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colDuration);
                        energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Columns.Add(colEnergyConsumed);
                        SetPrimaryKey(ref energyUsageDeletedDataSet, Helper.strCurrentEnergyUsageTable, Helper.strCurrentPrimaryKeyColumnName);
                        // Counts the re-inserted rows for the log message after the loop.
                        int Rowcount = 0;
                        OdbcDataAdapter adp = new OdbcDataAdapter();
                        OdbcCommand comd = dbConnection.ConnectionObject.CreateCommand();
                        // Commands on a connection with an open transaction must be enlisted in
                        // it, so the per-row select command carries the same transaction.
                        comd.Transaction = odcTransaction;
                        // Keeps rows whose start time is after yesterday's date: run on a
                        // Thursday, rows after Wednesday's midnight are written back and older
                        // ones stay deleted.
                        string strFilterCriteria = Helper.strCurrentPrimaryKeyColumnName + ">" + "'" + DateTime.Today.AddDays(-1).ToShortDateString() + "'";
                        foreach (DataRow row in dt.Select(strFilterCriteria))
                        {
                            Rowcount++;
                            DataRow newRow = energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].NewRow();
                            DataSet dsDeletedRow = null;
                            newRow[Helper.strCurrentPrimaryKeyColumnName] = row[Helper.strCurrentPrimaryKeyColumnName];
                            newRow[Helper.strCurrentColumnEndTime] = row[Helper.strCurrentColumnEndTime];
                            newRow[Helper.strCurrentColumnPercentLoad] = row[Helper.strCurrentColumnPercentLoad];
                            newRow[Helper.strCurrentColumnLoad] = row[Helper.strCurrentColumnLoad];
                            newRow[Helper.strCurrentColumnDuration] = row[Helper.strCurrentColumnDuration];
                            newRow[Helper.strCurrentColumnEnergyConsumed] = row[Helper.strCurrentColumnEnergyConsumed];
                            energyUsageDeletedDataSet.Tables[Helper.strCurrentEnergyUsageTable].Rows.Add(newRow);
                            // AcceptChanges at the end of each pass means this returns only the
                            // row just added.
                            dsDeletedRow = energyUsageDeletedDataSet.GetChanges(DataRowState.Added);
                            // A select narrowed to this row's start time gives the command builder
                            // the table schema for its INSERT; single quotes are doubled so the
                            // value stays inside the literal.
                            string strSelect = "SELECT * FROM " + Helper.strCurrentEnergyUsageTable + " Where StartTime='" + row["StartTime"].ToString().Replace("'", "''") + "'";
                            comd.CommandText = strSelect;
                            comd.Connection = dbConnection.ConnectionObject;
                            adp.SelectCommand = comd;
                            // The builder attaches itself to the adapter and generates the INSERT
                            // used by Update on the next line.
                            OdbcCommandBuilder odcb = new OdbcCommandBuilder(adp);
                            adp.Update(dsDeletedRow, Helper.strCurrentEnergyUsageTable);
                            energyUsageDeletedDataSet.AcceptChanges();
                        }
                        // Commits the delete and all re-inserts together.
                        odcTransaction.Commit();
                        // Cleared so the catch block does not roll back a transaction that has
                        // already committed.
                        odcTransaction = null;
                        string strLog = "Out from loop Time : " + System.DateTime.Now + " No. of rows " + Rowcount ;
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", strLog);
                    }
                    dbConnection.CloseDBConnection();
                }
                return;
            }
            catch (Exception ex)
            {
                // Rolls back only an open transaction, putting the deleted rows back.
                if (odcTransaction != null)
                {
                    odcTransaction.Rollback();
                }
                Helper.objLogger.LogError("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", ex, ex.Message);
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                return;
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
        }

        /// <Method>
        /// Name:UpdateAnEntryInCache
        /// Description:
        /// Updates a given entry in the cache in all aspects.
        /// </Method>
        private void UpdateAnEntryInCache(string dataTable, DataRow rowToUpdate, string columnName, object value)
        {
            OdbcDataAdapter odcCurrentEnergyUsageAdapter = null;
            try
            {
                // Each check throws into the catch below, so a bad argument writes nothing;
                // DBNull.Value is accepted as a value, only a null reference is refused.
                if (dataTable == null || dataTable.Equals(string.Empty))
                {
                    throw new ArgumentNullException("dataTable", "Argument is null or empty.");
                }
                if (rowToUpdate == null)
                {
                    throw new ArgumentNullException("rowToUpdate", "Argument is null.");
                }
                if (columnName == null || columnName.Equals(string.Empty))
                {
                    throw new ArgumentNullException("columnName", "Argument is null or empty.");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Argument is null.");
                }
                // Takes no lock; every caller in this class calls it from inside
                // lock(dbConnection).
                odcCurrentEnergyUsageAdapter = new OdbcDataAdapter("SELECT * FROM " + dataTable, dbConnection.ConnectionObject);
                dbConnection.OpenDBConnection();

                // The edit marks the row Modified, which is what the GetChanges call below looks
                // for.
                rowToUpdate.BeginEdit();
                rowToUpdate[columnName] = value;
                rowToUpdate.EndEdit();

                // Gathers Modified rows across the whole cache; the adapter sends only those in
                // the named table.
                DataSet updatedRowSet = energyUsageMemDataset.GetChanges(DataRowState.Modified);
                if (updatedRowSet != null)
                {
                    OdbcCommandBuilder odcCommandBuilder = new OdbcCommandBuilder(odcCurrentEnergyUsageAdapter);
                    // The command builder produces the UPDATE from the adapter's SELECT; rows of
                    // other tables in the changes DataSet are not sent.
                    odcCurrentEnergyUsageAdapter.Update(updatedRowSet, dataTable);
                    // Accepting changes clears the Modified state, so the next update sends only
                    // its own row.
                    energyUsageMemDataset.AcceptChanges();
                    dbConnection.CloseDBConnection();
                }
                return;
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "UpdateAnEntryInCache", e, e.Message);
            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "UpdateAnEntryInCache", e, e.Message);

            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "UpdateAnEntryInCache", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
        }
        #endregion
        #region Adding methods

        /// <Method>
        /// Name:AddNewEntryInCache
        /// Description: 
        /// Creates a new datarow using the respective parameter and adds it to the cache and calls commit that adds it to the database.
        /// </Method>
        private void AddNewEntryInCache(string dataTable, Hashtable columnValueMap)
        {
            try
            {
                lock (dbConnection)
                {
                    // The new row gets the table's schema, so column names in the switch below
                    // must match the cached table.
                    DataRow newRowToInsertInMemoryDb = energyUsageMemDataset.Tables[dataTable].NewRow();
                    DataSet addedRow = null;
                    string strSelectQuery = string.Empty;

                    if (dataTable == null || dataTable.Equals(string.Empty))
                    {
                        throw new ArgumentNullException("dataTable", "Argument is null or empty.");
                    }
                    if (columnValueMap == null)
                    {
                        throw new ArgumentNullException("columnValueMap", "Argument is null.");
                    }

                    // Switching on Helper's names requires them to be compile-time constant
                    // strings.
                    switch (dataTable)
                    {
                        case Helper.strCurrentEnergyUsageTable:
                            // Only the start time, percent load and load are set; end time,
                            // duration and energy stay null until the next load change fills them
                            // in.
                            newRowToInsertInMemoryDb[Helper.strCurrentPrimaryKeyColumnName] = columnValueMap[Helper.strCurrentPrimaryKeyColumnName];
                            newRowToInsertInMemoryDb[Helper.strCurrentColumnPercentLoad] = columnValueMap[Helper.strCurrentColumnPercentLoad];
                            newRowToInsertInMemoryDb[Helper.strCurrentColumnLoad] = columnValueMap[Helper.strCurrentColumnLoad];

                            energyUsageMemDataset.Tables[dataTable].Rows.Add(newRowToInsertInMemoryDb);
                            addedRow = energyUsageMemDataset.GetChanges(DataRowState.Added);
                            // A select narrowed to the new start time gives CommitToDB's command
                            // builder its schema; single quotes are doubled.
                            strSelectQuery = "SELECT * FROM " + dataTable + " Where StartTime='" + columnValueMap[Helper.strCurrentPrimaryKeyColumnName].ToString().Replace("'", "''") + "'";
                            CommitToDB(strSelectQuery, addedRow, dataTable);
                            break;
                        case Helper.strEnergyUsageLogTable:
                            // The log row is always keyed by today's date; a date placed in the
                            // column map is not used.
                            string strLogDate = DateTime.Now.ToShortDateString();
                            newRowToInsertInMemoryDb[Helper.strEnergyUsageLogColumnCost] = columnValueMap[Helper.strEnergyUsageLogColumnCost];
                            newRowToInsertInMemoryDb[Helper.strEnergyUsageLogPrimaryKeyColumnName] = strLogDate;
                            // A new day begins with zero cost and the unsent flag; energy consumed
                            // is left null until the day is folded in.
                            newRowToInsertInMemoryDb[Helper.strEnergyUsageLogColumnEnergyCost] = 0;
                            newRowToInsertInMemoryDb[Helper.strEnergyUsageLogColumnSubmittedToDALDARA] = bool.FalseString;

                            energyUsageMemDataset.Tables[dataTable].Rows.Add(newRowToInsertInMemoryDb);
                            addedRow = energyUsageMemDataset.GetChanges(DataRowState.Added);
                            strSelectQuery = "SELECT * FROM " + dataTable + " Where LOGDate='" + strLogDate.Replace("'", "''") + "'";
                            CommitToDB(strSelectQuery, addedRow, dataTable);
                            break;
                        // Nothing is added to the country map here;
                        // SynchronizeCountryToCostFactors only updates existing countries.
                        case Helper.strCountryToCostMapTable:
                            break;
                    } //Switch End.
                } // Lock End

            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "AddNewEntryInCache", e, e.Message);

            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "AddNewEntryInCache", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "AddNewEntryInCache", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
        }
        #endregion

        #region Common method that is used by the update ; Delete ; Add methods

        /// <Method>
        /// Name:CommitToDB
        /// Description:
        /// Commits all the changes made to the DB.
        /// </Method>
        private void CommitToDB(string strQueryString, DataSet newDataSet, string dataTable)
        {
            try
            {
                // Each check throws into the catch below, so invalid arguments leave the database
                // unchanged and the rows still pending in the cache.
                if ((strQueryString == null) || (strQueryString.Equals(string.Empty)))
                {
                    throw new ArgumentNullException("strQueryString", "Argument is null or empty.");
                }

                if (newDataSet == null)
                {
                    throw new ArgumentNullException("newDataSet", "Argument is null.");
                }
                if (dataTable == null || dataTable.Equals(string.Empty))
                {
                    throw new ArgumentNullException("dataTable","Argument is null or empty.");
                }

                dbConnection.OpenDBConnection();
                OdbcDataAdapter odcDataAdapter = new OdbcDataAdapter(strQueryString, dbConnection.ConnectionObject);
                // The builder derives the INSERT from the narrow select passed in by
                // AddNewEntryInCache.
                OdbcCommandBuilder odcCommandBuilder = new OdbcCommandBuilder(odcDataAdapter);

                odcDataAdapter.Update(newDataSet, dataTable);
                // Accepts changes in the whole cache so the added row is no longer pending.
                energyUsageMemDataset.AcceptChanges();
                dbConnection.CloseDBConnection();
                return;
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "CommitToDB", e, e.Message);

            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "CommitToDB", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "CommitToDB", e, e.Message);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
            }
        }
        #endregion
        #endregion End of private methods that are used to update the cache ; either update / delete / Add / Commit

        /// <Method>
        /// Name:InsertDefaultCostPerUnitPowerToLog
        /// Description:
        /// Inserts the cost per unit power in the database in the Register <Logdb>. This method should only be called
        /// on the first startup.
        /// </Method>
        internal void InsertDefaultCostPerUnitPowerToLog()
        {
            string strCountryName = HostApplication.GetCountryInfoAndUpdateRegistry();
            // The default cost comes from the country map in the cache, not from the database
            // directly.
            DataRow dataRowCountry2CostMap = GetRowForAGivenIndex(Helper.strCountryToCostMapTable, strCountryName);
            if (dataRowCountry2CostMap == null)
            {
                Helper.objLogger.LogWarning("EnergyUsageController", "InsertDefaultCostPerUnitPowerToLog", "Unable to find a record in 'CountryCostMap' table for the given country with name: " + strCountryName + ". No cost per unit power is logged for this date.");
                return;
            }
            double unitCostValue = Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnUnitCost]);
            // Passed as a service-start call, so an existing row for today keeps its cost and only
            // a missing row is created.
            UpdateCostPerUnit(unitCostValue, true);
        }


        /// <Method>
        /// Name:GetColumnValueMapForTable
        /// Description:
        /// Given a table name returns the column names of that table in a Hashtable; used when new entry
        /// to the cache and in turn to database is to be made..
        /// </Method>
        internal Hashtable GetColumnValueMapForTable(string strTableName)
        {
            // 2 is only a starting capacity; the Hashtable grows as columns are added.
            Hashtable columnValueMap = new Hashtable(2);

            // An unknown table name returns an empty map; every key starts as DBNull.Value so
            // callers overwrite only the columns they know.
            switch (strTableName)
            {
                case Helper.strCurrentEnergyUsageTable:
                    columnValueMap.Add(Helper.strCurrentPrimaryKeyColumnName, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCurrentColumnEndTime, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCurrentColumnPercentLoad, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCurrentColumnLoad, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCurrentColumnDuration, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCurrentColumnEnergyConsumed, System.DBNull.Value);
                    break;
                case Helper.strEnergyUsageLogTable:
                    columnValueMap.Add(Helper.strEnergyUsageLogPrimaryKeyColumnName, System.DBNull.Value);
                    columnValueMap.Add(Helper.strEnergyUsageLogColumnEnergyConsumed, System.DBNull.Value);
                    columnValueMap.Add(Helper.strEnergyUsageLogColumnCost, System.DBNull.Value);
                    columnValueMap.Add(Helper.strEnergyUsageLogColumnEnergyCost, System.DBNull.Value);
                    columnValueMap.Add(Helper.strEnergyUsageLogColumnSubmittedToDALDARA, System.DBNull.Value);
                    break;
                case Helper.strCountryToCostMapTable:
                    columnValueMap.Add(Helper.strCountryPrimaryKeyColumnName, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnUnitCost, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnCo2Emissions, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnCarEmissions, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnTreesAbsorbtion, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnBulbUsage, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnCurrencySymbol, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnEstimated, System.DBNull.Value);
                    columnValueMap.Add(Helper.strCountryColumnDisplayOnLeft, System.DBNull.Value);
                    break;
            }
            return columnValueMap;
        }

        #region Methods that uses read / write operations on the cache


       /// <Method>
        /// Name:UpdateCostPerUnit
        /// Description:
        /// Updates the cost per unit in the Energy log database.
        /// </Method>
        public void UpdateCostPerUnit(double costPerUnit, bool blnIsOnServiceStart)
        {
            try
            {
                lock (dbConnection)
                {
                    // Zero or negative costs throw the InvalidOperationException below, which is
                    // logged, and the log is left unchanged.
                    if (0 < costPerUnit)
                    {
                        DateTime currentDate = DateTime.Now;
                        string currentDateString = currentDate.ToShortDateString();
                        DataRow rowEnergyLog = null;
                        if (energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Count > 0)
                        {
                            // Today's log row is found by its short date key; the row count check
                            // avoids a Find on an empty table.
                            rowEnergyLog = energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Find(currentDateString);
                        }

                        // No row yet for today: a new log row is added with this cost, keyed by
                        // today's date.
                        if (rowEnergyLog == null)
                        {
                            Hashtable columnValueMap = GetColumnValueMapForTable(Helper.strEnergyUsageLogTable);
                            columnValueMap[Helper.strEnergyUsageLogColumnCost] = costPerUnit;
                            columnValueMap[Helper.strEnergyUsageLogPrimaryKeyColumnName] = currentDateString;
                            AddNewEntryInCache(Helper.strEnergyUsageLogTable, columnValueMap);
                        }
                        else
                        {
                            // An existing row is changed only outside service start, so a restart
                            // never overwrites a cost already set for today.
                            if (!blnIsOnServiceStart)
                            {
                                //updating cost on startup comes into play when transition occurs.
                                UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, rowEnergyLog, Helper.strEnergyUsageLogColumnCost, costPerUnit);
                                RegistryKey localEnergyLogSettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                                // Records in the registry that the cost is now customized, which
                                // makes day changes carry it forward instead of using the country
                                // default.
                                Helper.regHandler.SetRegKeyValue(Helper.strRegisIsCostPerUnitCustomized, Constants.iCostPerUnitCustomized, localEnergyLogSettings);
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("Parameter : costPerUnit is either null or contains a negative value which is not permissible.");
                    }
                }
            }
            catch (OdbcException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "UpdateCostPerUnit", e, e.Message);
            }
            catch (InvalidOperationException e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "UpdateCostPerUnit", e, e.Message);
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "UpdateCostPerUnit", e, e.Message);
            }
        }


        /// <Method>
        /// Name:GetDefaultCostPerUnitPower
        /// Description:
        /// Retrieves the default cost per unit power from the cache.
        /// </Method>
        public double GetDefaultCostPerUnitPower()
        {
            // Stays -1 when the country has no row or an error occurs, so callers must treat -1 as
            // "unknown".
            double unitCost = -1;
            try
            {
                lock (dbConnection)
                {
                    // Rebuilt from disk so a country map updated by synchronization is seen.
                    BuildDataset();
                    string countryName = HostApplication.GetCountryInfoAndUpdateRegistry();
                    DataRow rowCountry2UnitCost = null;
                    if (energyUsageMemDataset.Tables[Helper.strCountryToCostMapTable].Rows.Count > 0)
                    {
                        rowCountry2UnitCost = energyUsageMemDataset.Tables[Helper.strCountryToCostMapTable].Rows.Find(countryName);
                    }
                    if (rowCountry2UnitCost != null)
                    {
                        unitCost = Convert.ToDouble(rowCountry2UnitCost[Helper.strCountryColumnUnitCost]);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetDefaultCostPerUnitPower", "No record found for country <" + countryName + ">. CostPerUnitPower returned for this date will be: <" + unitCost.ToString() + ">.");
                    }
                }

            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "GetDefaultCostPerUnitPower", e, e.Message);
            }
            return unitCost;
        }


        /// <Method>
        /// Name:GetConfiguredCostPerUnitPower
        /// Description:
        /// Returns the cost per KWH based on the start date of a filtered row; might be the same of the logdate or
        /// the costperunit of the start date.
        /// </Method>
        public double GetConfiguredCostPerUnitPower()
        {
            // -1 signals that today has no log row or that the read failed.
            double unitCost = -1;

            try
            {
                lock (dbConnection)
                {
                    BuildDataset();
                    DateTime currentDate = DateTime.Now;
                    string currentDateString = currentDate.ToShortDateString();
                    DataRow rowEnergyLog = null;
                    if (energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Count > 0)
                    {
                        // The configured cost lives in today's log row, keyed by today's short
                        // date.
                        rowEnergyLog = energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable].Rows.Find(currentDateString);
                    }

                    if (rowEnergyLog != null)
                    {
                        unitCost = Convert.ToDouble(rowEnergyLog[Helper.strEnergyUsageLogColumnCost]);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetConfiguredCostPerUnitPower", "No record found for date <" + currentDateString + ">. CostPerUnitPower returned for this date will be: <" + unitCost.ToString() + ">.");
                    }
                }
            }
            catch (Exception e)
            {
                if (dbConnection != null)
                {
                    dbConnection.CloseDBConnection();
                }
                Helper.objLogger.LogError("EnergyUsageController", "GetConfiguredCostPerUnitPower", e, e.Message);
            }
            return unitCost;
        }



        /// <Method>
        /// Name:SynchronizeCountryToCostFactors
        /// Description:
        /// Interacts with the DALDARA database to obtain country to cost and other factors and updates the cache
        /// and database appropriately.
        /// </Method>
        internal void SynchronizeCountryToCostFactors(string country)
        {
            RegistryKey webServicesKey = null;
            try
            {
                lock (dbConnection)
                {
                    // The whole server request runs inside the lock, so other cache users wait for
                    // the network call.
                    webServicesKey = Helper.regHandler.GetRegKeyHandle(Helper.strRegWebServices);
                    string strRegDaldaraWebserverUrl = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegDaldaraUrl, webServicesKey));
                    string strRegScriptName = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegEnergyParams, webServicesKey));
                    string strCountryName = HostApplication.GetCountryInfoAndUpdateRegistry();
                    // The query uses the name from HostApplication, while the row lookup and the
                    // stored key use the country parameter; both must name the same country for
                    // the update to land on the intended row.
                    string strCountryParams = "country=" + strCountryName;
                    Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "Requesting information from the server < " + strRegDaldaraWebserverUrl + " > for the country <" + country + ">");
                    string strGetReturnStringForSelectedCountry = ServiceRequest.GetData(strRegDaldaraWebserverUrl, strRegScriptName, strCountryParams);

                    // A null or empty reply changes nothing and only logs a warning.
                    if (strGetReturnStringForSelectedCountry != null && strGetReturnStringForSelectedCountry != string.Empty)
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", " Information return string is <" + strGetReturnStringForSelectedCountry + ">");
                        Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "Successfully obtained information from the server < " + strRegDaldaraWebserverUrl + " >. Proceeding with local database updation.");

                        // The reply is split on the pipe separator into key=value parts, which the
                        // switch matches by column name.
                        string[] serverReturnStringArray = strGetReturnStringForSelectedCountry.Split(Constants.chPipeSeperator);


                        DataRow rowCostMap = null;
                        if (energyUsageMemDataset.Tables[Helper.strCountryToCostMapTable].Rows.Count > 0)
                        {
                            rowCostMap = energyUsageMemDataset.Tables[Helper.strCountryToCostMapTable].Rows.Find(country);
                        }

                        //strParams: unitCost=X&Co2Emissions=X.XXX&CarEmissions=X.XXX&TreesAbsorbtion=X.XXX&BulbUsage=XXX

                        Hashtable columnValueMapToUpdate = GetColumnValueMapForTable(Helper.strCountryToCostMapTable);
                        foreach (string strParams in serverReturnStringArray)
                        {
                            // Each part must contain the equals separator; without it keyValue[1]
                            // is out of range and the outer catch ends the whole synchronization.
                            string[] keyValue = strParams.Split(Constants.chEqualToSeperator);

                            switch (keyValue[0])
                            {
                                case Helper.strCountryColumnUnitCost:
                                    RegistryKey regKeyLocalEnergyLogSettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                                    object objregIsCostPerUnitCustomized = Helper.regHandler.GetRegKeyValue(Helper.strRegisIsCostPerUnitCustomized, regKeyLocalEnergyLogSettings);
                                    // Unit cost uses the currency decimal separator, while the
                                    // other factors use the number separator through
                                    // ReplaceWithDecimalSeperator.
                                    string strDecimalSeperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
                                    if (Constants.strDecimalSeperator != strDecimalSeperator)
                                    {
                                        keyValue[1] = keyValue[1].Replace(Constants.strDecimalSeperator, strDecimalSeperator); // Replace decimal with a , for unit cost
                                        Helper.objLogger.LogInformation("EnergyUsageController","SynchronizeCountryToCostFactors", "Unit cost after replacing the currency decimal seperator "+ keyValue[1]);
                                    }
                                    else
                                    {
                                        Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "Currency decimal seperator is not replaced.");
                                    }
                                    // A cost the user has not customized follows the server; a
                                    // customized one keeps the value already in the cached row.
                                    if (Convert.ToInt32(objregIsCostPerUnitCustomized) == Constants.iCostPerUnitNotCustomized)
                                    {
                                        columnValueMapToUpdate[Helper.strCountryColumnUnitCost] = keyValue[1];
                                    }
                                    else
                                    { 
                                        if (rowCostMap != null)
                                        {	 
                                            // Keep the unit cost customized by the user.
                                            columnValueMapToUpdate[Helper.strCountryColumnUnitCost] = rowCostMap[Helper.strCountryColumnUnitCost];
                                        }	
                                        else
                                        {
                                            // Probably first run of the program.
                                            columnValueMapToUpdate[Helper.strCountryColumnUnitCost] = keyValue[1];
                                        }
                                    }
                                    break;
                                case Helper.strCountryColumnCo2Emissions:
                                    keyValue[1] = ReplaceWithDecimalSeperator(keyValue[1]);
                                    columnValueMapToUpdate[Helper.strCountryColumnCo2Emissions] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnCarEmissions:
                                    keyValue[1] = ReplaceWithDecimalSeperator(keyValue[1]);
                                    columnValueMapToUpdate[Helper.strCountryColumnCarEmissions] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnTreesAbsorbtion:
                                    keyValue[1] = ReplaceWithDecimalSeperator(keyValue[1]);
                                    columnValueMapToUpdate[Helper.strCountryColumnTreesAbsorbtion] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnBulbUsage:
                                    keyValue[1] = ReplaceWithDecimalSeperator(keyValue[1]);
                                    columnValueMapToUpdate[Helper.strCountryColumnBulbUsage] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnCurrencySymbol:
                                    columnValueMapToUpdate[Helper.strCountryColumnCurrencySymbol] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnEstimated:
                                    columnValueMapToUpdate[Helper.strCountryColumnEstimated] = keyValue[1];
                                    break;
                                case Helper.strCountryColumnDisplayOnLeft:
                                    columnValueMapToUpdate[Helper.strCountryColumnDisplayOnLeft] = keyValue[1];
                                    break;
                            }
                        }
                        // Keys with no matching case are ignored, and columns the server did not
                        // send stay DBNull in the map.
                        columnValueMapToUpdate[Helper.strCountryPrimaryKeyColumnName] = country;

                        // Only a country already in the map is updated; a new country is logged
                        // and not inserted.
                        if (rowCostMap != null)
                        {
                            Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "Country2Cost map table contains current country whose name is: <" + country + ">");
                            IDictionaryEnumerator etor = columnValueMapToUpdate.GetEnumerator();
                            bool blnDateStampUpdated = false;
                            while (etor.MoveNext())
                            {
                                // Every non-key column is written, one database update each,
                                // including columns still at DBNull because the server did not
                                // send them.
                                if (Convert.ToString(etor.Key) != Helper.strCountryPrimaryKeyColumnName)
                                {
                                    lock (dbConnection)
                                    {
                                        UpdateAnEntryInCache(Helper.strCountryToCostMapTable, rowCostMap, Convert.ToString(etor.Key), etor.Value);
                                        // The synchronization date is written once, right after
                                        // the first column update.
                                        if (blnDateStampUpdated == false)
                                        {
                                            Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "Country2Cost mapping synchronization has been performed on date: <" + DateTime.Now.ToShortDateString() + ">");
                                            UpdateAnEntryInCache(Helper.strCountryToCostMapTable, rowCostMap, Helper.strCountryColumnSyncDate, DateTime.Now.ToShortDateString());
                                            blnDateStampUpdated = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Helper.objLogger.LogInformation("EnergyUsageController", "SynchronizeCountryToCostFactors", "No valid record found. No  Country2Cost map synchronization is done since Country2Cost map table does not contain current country with name: < " + country + " >.");
                        }
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "SynchronizeCountryToCostFactors", "Unable to synchronize country to cost and other parameters with DALDARA server. Server returned NULL or empty values or error for the country < " + country + " >.");
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "SynchronizeCountryToCostFactors", e, "Unable to connect to DALDARA data server and hence unable to synchronize the costing factors. Web exception received: " + e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "SynchronizeCountryToCostFactors", e, e.Message);
            }
        }

        private string ReplaceWithDecimalSeperator(string stringBeforeReplace)
        {
            string strWithDecimalSeperator = string.Empty;
            // Uses the number decimal separator, unlike the unit-cost path, which uses the
            // currency one.
            string strDecimalSeperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (Constants.strDecimalSeperator != strDecimalSeperator)
            {
                // String.Replace swaps every occurrence, so a value with several separators has
                // all of them changed.
                strWithDecimalSeperator = stringBeforeReplace.Replace(Constants.strDecimalSeperator, strDecimalSeperator);
                Helper.objLogger.LogInformation("EnergyUsageController","ReplaceWithDecimalSeperator"," Value after replacing . with decimal seperator-->"+strWithDecimalSeperator);
            }
            else
            {
                strWithDecimalSeperator = stringBeforeReplace;
            }
            return strWithDecimalSeperator;
        }
        #endregion End of Read / Write methods on the cache

        #region Methods that uses the read / write / update / delete / add operation on the cache
        /// <Method>
        /// Name:UpdateStatusOnLoadChange
        /// Description:
        /// Updates a given set of values in the datastore (cache as well as database).
        /// </Method>
        internal void UpdateStatusOnLoadChange(int percentLoad, double newLoad, DateTime timeOfChangeInLoad, bool blnIsCalledOnServiceStop)
        {
            try
            {
                lock (dbConnection)
                {
                    string currentDate = timeOfChangeInLoad.ToShortDateString();
                    DataRow rowCurrentEnergyUsage = null;
                    // With no rows there is no open interval to close, and only the new row is
                    // added.
                    if (energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable].Rows.Count > 0)
                    {
                        DataView dtView = new DataView(energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable]);
                        // The view has no sort, so this is the table's last row in stored order,
                        // taken to be the interval still open.
                        rowCurrentEnergyUsage = dtView[dtView.Table.Rows.Count - 1].Row;

                        // Hours since the open interval started; the start time is read back from
                        // the row's key column.
                        TimeSpan timeElapsed = timeOfChangeInLoad.Subtract(Convert.ToDateTime(rowCurrentEnergyUsage[Helper.strCurrentPrimaryKeyColumnName]));
                        double totalNumberOfHours = timeElapsed.TotalHours;

                        // A negative span means the clock moved back; its absolute value is used,
                        // and the direction is stored for CreateNewRecordInLogForANewDay.
                        if (totalNumberOfHours < 0)
                        {
                            Helper.objLogger.LogInformation("EnergyUsageController", "UpdateStatusOnLoadChange", "Note: System clock was moved back ( reverse direction ) in time by a total hours of: <" + totalNumberOfHours.ToString() + ">");
                            totalNumberOfHours = Math.Abs(totalNumberOfHours);
                            Helper.blnIsForwardDateTransition = false;
                        }
                        else
                        {
                            Helper.blnIsForwardDateTransition = true;
                        }

                        // Energy equals load times hours divided by KILO_VALUE_CONSTANT: a load of
                        // 200 for 1.5 hours gives 300 before that division.
                        double energyConsumedValue = ((Convert.ToDouble(rowCurrentEnergyUsage[Helper.strCurrentColumnLoad])) * totalNumberOfHours) / Helper.KILO_VALUE_CONSTANT; // Convert result to KW from Watts

                        // Three separate database writes close the interval: end time, duration
                        // and energy.
                        UpdateAnEntryInCache(Helper.strCurrentEnergyUsageTable, rowCurrentEnergyUsage, Helper.strCurrentColumnEndTime, timeOfChangeInLoad);
                        UpdateAnEntryInCache(Helper.strCurrentEnergyUsageTable, rowCurrentEnergyUsage, Helper.strCurrentColumnDuration, totalNumberOfHours);
                        UpdateAnEntryInCache(Helper.strCurrentEnergyUsageTable, rowCurrentEnergyUsage, Helper.strCurrentColumnEnergyConsumed, energyConsumedValue);
                    }

                    // On service stop only the old interval is closed and no new one is opened.
                    if (blnIsCalledOnServiceStop == false) // Just update the old record utility end time and dont not insert the default stats on service stop.
                    {
                        Hashtable columnValueMap = GetColumnValueMapForTable(Helper.strCurrentEnergyUsageTable);
                        // Start time is stored as the current-culture string of the change time;
                        // the column converts it when the row is assigned.
                        columnValueMap[Helper.strCurrentPrimaryKeyColumnName] = timeOfChangeInLoad.ToString();
                        columnValueMap[Helper.strCurrentColumnPercentLoad] = percentLoad;
                        columnValueMap[Helper.strCurrentColumnLoad] = newLoad;
                        // The new open interval carries the new load; end, duration and energy
                        // stay null until the next change closes it.
                        AddNewEntryInCache(Helper.strCurrentEnergyUsageTable, columnValueMap);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "UpdateStatusOnLoadChange", e, e.Message);
            }
        }
        #endregion End of dataread & dataupdate operation on the cache and also the db.

        #region Operations that are performed as and when date changes.
        /// <Method>
        /// Name:MoveOldEntriesToLogState
        /// Description:
        /// Finds old entries in the cache; calculates the cumulative energy consumed and performs update and
        /// deletion if required.
        /// </Method>
        internal void MoveOldEntriesToLogState(bool blnIsCalledOnServiceStop)
        {
            Helper.objLogger.LogInformation("EnergyUsageController", "MoveOldEntriesToLogState", "Entered MoveOldEntriesToLogState()");
            try
            {
                lock (dbConnection)
                {
                    // Skipped entirely if construction never produced a cache.
                    if (energyUsageMemDataset != null)
                    {
                        // Reloads from disk so intervals written by other paths are included.
                        BuildDataset(); // Build the dataset to fetch data from db
                        
                        if (energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable].Rows.Count > 0)
                        {
                            DataView dtViewCurrentEnergyUsage = new DataView(energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable]);
                            string strFilterCriteria = string.Empty;
                            if (blnIsCalledOnServiceStop == false)
                            {
                                // Normal runs move only intervals that started before today; on
                                // service stop the filter stays empty and every interval is moved.
                                strFilterCriteria = Helper.strCurrentPrimaryKeyColumnName + " < " + "'" + DateTime.Now.ToShortDateString() + "'";
                            }
                            dtViewCurrentEnergyUsage.RowFilter = strFilterCriteria;
                            
                            // Detached copy, so deleting cached rows later does not disturb the
                            // iteration over these rows.
                            DataTable dtFilteredRows = dtViewCurrentEnergyUsage.ToTable(Helper.strCurrentEnergyUsageTable);
                            if (dtFilteredRows.Rows.Count > 0)
                            {
                                Helper.objLogger.LogInformation("EnergyUsageController", "MoveOldEntriesToLogState", "Calling CalculateCumulativeEnergyUsageOnServiceStart()");
                                CalculateCumulativeEnergyUsageOnServiceStart(dtFilteredRows);
                            }
                            else
                            {
                                Helper.objLogger.LogInformation("EnergyUsageController", "MoveOldEntriesToLogState", "No load was applied on the UPS and total energy consumed will be Zero or no rows found for matching the filter criteria. Calling CalculateCumulativeEnergyUsageOnServiceStart() with NULL as parameter. ");
                                // Null selects the branch that reworks yesterday's log row from
                                // its stored totals.
                                CalculateCumulativeEnergyUsageOnServiceStart(null);
                            }
                         }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "MoveOldEntriesToLogState", e, e.Message);
            }

        }


        /// <Method>
        /// Name:CreateNewRecordInLogForANewDay
        /// Description:
        /// This method basically creates a new row for a new day or a new record if the date has been changed for either transition.
        /// Additionally, if the cost per KWH configured by the user is present or not would also be handled.
        /// </Method>
        internal void CreateNewRecordInLogForANewDay()
        {
            try
            {
                lock (dbConnection)
                {
                    if (energyUsageMemDataset != null)
                    {
                        BuildDataset(); // Build the dataset to fetch data from db
                        RegistryKey regKeyLocalEnergyLogSettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                        // Only a customized cost is carried over from earlier days; otherwise
                        // today gets the country default.
                        if (Convert.ToInt32(Helper.regHandler.GetRegKeyValue(Helper.strRegisIsCostPerUnitCustomized, regKeyLocalEnergyLogSettings)) == Constants.iCostPerUnitCustomized)
                        {
                            DataView costPerUnitFilteredRows = new DataView(energyUsageMemDataset.Tables[Helper.strEnergyUsageLogTable]);
                            costPerUnitFilteredRows.Sort = Helper.strEnergyUsageLogPrimaryKeyColumnName; // Sorts over the date.
                            // When the log is empty, nothing is inserted here and the method goes
                            // straight to UpdateInitialLoadForFirstRow.
                            if (costPerUnitFilteredRows.Table.Rows.Count > 0)
                            {
                                // Forward moves always carry the cost over, since today's row can
                                // be new.
                                if (Helper.blnIsForwardDateTransition)
                                {
                                    string strCurrentLogDate = DateTime.Now.ToShortDateString();
                                    string strFilterCriteriaLogDateLess = Helper.strEnergyUsageLogPrimaryKeyColumnName + " < " + "'" + strCurrentLogDate + "'";
                                    // Only days before today are considered when looking for the
                                    // last configured cost.
                                    costPerUnitFilteredRows.RowFilter = strFilterCriteriaLogDateLess;

                                    if (costPerUnitFilteredRows != null && costPerUnitFilteredRows.Count > 0)
                                    {
                                        costPerUnitFilteredRows.Sort = Helper.strEnergyUsageLogPrimaryKeyColumnName;
                                        // After sorting by date, the last row in the view is the
                                        // most recent earlier day, whose cost is carried into
                                        // today.
                                        double existingCost = Convert.ToDouble(costPerUnitFilteredRows[costPerUnitFilteredRows.Count - 1].Row[Helper.strEnergyUsageLogColumnCost]);
                                        // Called as a non-start update: it inserts today's row
                                        // with this cost, or updates an existing one and marks the
                                        // cost customized.
                                        UpdateCostPerUnit(existingCost, false);
                                    }
                                    else
                                    {
                                        // No earlier day exists, so today falls back to the
                                        // country default.
                                        InsertDefaultCostPerUnitPowerToLog();
                                    }
                                }
                                else
                                {
                                    // After a backward move, today's row may already exist; the
                                    // cost is carried over only when it does not.
                                    if (costPerUnitFilteredRows.Table.Rows.Find(DateTime.Now.ToShortDateString()) == null)
                                    {
                                        string strCurrentLogDate = DateTime.Now.ToShortDateString();
                                        string strFilterCriteriaLogDateLess = Helper.strEnergyUsageLogPrimaryKeyColumnName + " < " + "'" + strCurrentLogDate + "'";
                                        costPerUnitFilteredRows.RowFilter = strFilterCriteriaLogDateLess;

                                        if (costPerUnitFilteredRows != null && costPerUnitFilteredRows.Count > 0)
                                        {
                                            costPerUnitFilteredRows.Sort = Helper.strEnergyUsageLogPrimaryKeyColumnName;
                                            double existingCost = Convert.ToDouble(costPerUnitFilteredRows[costPerUnitFilteredRows.Count - 1].Row[Helper.strEnergyUsageLogColumnCost]);
                                            UpdateCostPerUnit(existingCost, false);
                                        }
                                        else
                                        {
                                            InsertDefaultCostPerUnitPowerToLog();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Uncustomized cost: today gets the country default, inserted only if
                            // today has no row.
                            InsertDefaultCostPerUnitPowerToLog();
                        }
                        // Runs on every call, after the cost step, so the first interval's load is
                        // filled once the device is reachable.
                        UpdateInitialLoadForFirstRow();
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "CreateNewRecordInLogForANewDay", e, e.Message);
            }
        }

        /// <Method>
        /// Name:UpdateInitialLoadForFirstRow
        /// Description:
        /// Updates the initial load and calculates the initial percent loads and also the same is updated in the
        /// LiveDataDB.
        /// </Method>
        internal void UpdateInitialLoadForFirstRow()
        {
            // Without a connected device there is no current load to record, so the interval is
            // left unchanged.
            if (HostApplication.objUIControl.MGDIsDevicePresent() == true)
            {
                lock (dbConnection)
                {
                    // everytime the program starts, get the current load and enter it in the database with first PercentLoad as 0... Just a dummy
                    // Enter the current date as the first start date (start date will have some value) and the energy consumed will be 0 (just put some dummy value)
                    ArrayList listResult = new ArrayList();
                    HostApplication.objUIControl.MGDGetEvents(listResult); // To set the device status property
                    HostApplication.objUIControl.GetCurrentStatus(HostApplication.currentStatusParams); // To fetch the status of the UPS 

                    // Starting load is the configured active power scaled by the current percent
                    // load.
                    double startingLoad = ((HostApplication.currentStatusParams.m_percentLoad / 100) * HostApplication.currentStatusParams.m_config_active_power);
                    // Only a table holding a single interval, the fresh one, gets its load set;
                    // with more rows nothing is changed.
                    if (energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable].Rows.Count == 1)
                    {
                        DataView dtView = new DataView(energyUsageMemDataset.Tables[Helper.strCurrentEnergyUsageTable]);
                        DataRow rowCurrentEnergyUsage = dtView[dtView.Table.Rows.Count - 1].Row;
                        UpdateAnEntryInCache(Helper.strCurrentEnergyUsageTable, rowCurrentEnergyUsage, Helper.strCurrentColumnLoad, startingLoad);
                    }
                }
            }
            else
            {
                Helper.objLogger.LogWarning("HostApplication", "DataPoller", "DALDARA Data Service has lost connectivity with the UPS. Current load change will not be recorded until the connection with the UPS is established.");
            }
        }
       #endregion

        #region Method that calculates and updates the values after a day is over.
        /// <Method>
        /// Name:CalculateCumulativeEnergyUsageOnServiceStart
        /// Description:
        /// Calculates the cumulative energy usage, delete / update/ add entries at the program
        /// start depending on DB and cache usage at that point of time.
        /// </Method>
        private void CalculateCumulativeEnergyUsageOnServiceStart(DataTable tblRecordsToMove)
        {
            Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "Entered CalculateCumulativeEnergyUsageOnServiceStart()");
            try
            {
                if (tblRecordsToMove != null)
                {
                    // Starts at zero and accumulates only intervals whose energy is set; the
                    // still-open interval has null energy and adds nothing.
                    double totalEnergy = 0;
                    DateTime updateDate = DateTime.Now;
                    bool blnFoundDate = false;

                    foreach (DataRow compDr in tblRecordsToMove.Rows)
                    {
                        if (compDr[Helper.strCurrentColumnEnergyConsumed] != null && compDr[Helper.strCurrentColumnEnergyConsumed] != System.DBNull.Value)
                        {
                            totalEnergy += Convert.ToDouble(compDr[Helper.strCurrentColumnEnergyConsumed]);
                        }

                        if (blnFoundDate == false)
                        {
                            // The date of the first moved row decides which log day receives the
                            // whole sum; the cast needs a DateTime key column.
                            updateDate = (DateTime)compDr[Helper.strCurrentPrimaryKeyColumnName];
                            blnFoundDate = true;
                        }
                    }

                    // fetch the energy usage log row with the same date as the first moved row to calculate cost and energy consumed.
                    DataRow dr = GetRowForAGivenIndex(Helper.strEnergyUsageLogTable, updateDate.ToShortDateString());
                    // Stays 0 if that day has no log row, which makes the cost 0.
                    double unitCost = 0;
                    if (dr != null)
                    {
                        unitCost = Convert.ToDouble(dr[Helper.strEnergyUsageLogColumnCost]);
                        if (dr[Helper.strEnergyUsageLogColumnEnergyConsumed] != System.DBNull.Value)
                        {
                            // Adds to the energy already stored for that day, so repeated folding
                            // accumulates. For example, stored 1.0 plus moved 0.7 gives 1.7, and a
                            // unit cost of 0.2 gives 0.34.
                            totalEnergy += Convert.ToDouble(dr[Helper.strEnergyUsageLogColumnEnergyConsumed]);
                        }
                    }

                    double totalCost = unitCost * totalEnergy;

                    // Without a log row for that day the sum is not stored anywhere, yet the moved
                    // rows are still deleted below.
                    if (dr != null)
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "Calling UpdateAnEntryInCache()");
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyConsumed, totalEnergy);
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyCost, totalCost);
                    }

                    // Delete all the moved rows.
                    foreach (DataRow deleteDr in tblRecordsToMove.Rows)
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "Calling DeleteAnEntryInCache()");
                        // Deletes one row at a time; the first failure switches to a bulk rewrite
                        // of the table, reloads the cache and stops the loop.
                        if (false == DeleteAnEntryInCache(deleteDr, Helper.strCurrentEnergyUsageTable))
                        {
                            string strLog = "Calling ExportImportMDBFile() Time : " + System.DateTime.Now;
                            Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", strLog);
                            ExportImportMDBFile();
                            // The rewrite changes the database directly, so the cache is reloaded
                            // to match it.
                            BuildDataset();
                            break;
                        }
                    }
                }
                else
                {
                    // Exactly 24 hours back, reduced to a short date, gives yesterday's log key.
                    TimeSpan dayOldDateTime = new TimeSpan(24, 0, 0); //Previous day date time
                    DateTime previousDateTime = DateTime.Now.Subtract(dayOldDateTime);
                    DataRow dr = GetRowForAGivenIndex(Helper.strEnergyUsageLogTable, previousDateTime.ToShortDateString());
                    if (dr == null)
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "There are no records for previous rows. Hence no rows to update");
                        // Without yesterday's row there is nothing to rework.
                        return;
                    }
                    double totalEnergy = 0;
                    double unitCost = 0;

                    if (dr != null)
                    {
                        unitCost = Convert.ToDouble(dr[Helper.strEnergyUsageLogColumnCost]);
                        if (dr[Helper.strEnergyUsageLogColumnEnergyConsumed] != System.DBNull.Value)
                        {
                            totalEnergy += Convert.ToDouble(dr[Helper.strEnergyUsageLogColumnEnergyConsumed]);
                        }
                    }

                    double totalCost = unitCost * totalEnergy;
                    // When either total is zero, both columns are set to 0; for example, energy
                    // 1.5 with a unit cost of 0 stores 0 and 0.
                    if ((totalEnergy != 0) && (totalCost != 0))
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "Calling UpdateAnEntryInCache() when No Load was applied but a matching entry found in Energy usage LOG.");
                        // Both values are written back: energy unchanged and cost recomputed from
                        // the stored unit cost.
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyConsumed, totalEnergy);
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyCost, totalCost);
                    }
                    else
                    {
                        Helper.objLogger.LogInformation("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", "Calling UpdateAnEntryInCache() when No Load was applied.");
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyConsumed, 0);
                        UpdateAnEntryInCache(Helper.strEnergyUsageLogTable, dr, Helper.strEnergyUsageLogColumnEnergyCost, 0);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "CalculateCumulativeEnergyUsageOnServiceStart", e, e.Message);
            }
        }
        #endregion End of CalculateCumulativeEnergyUsageOnServiceStart()

        #region Methods that works with forecasting tasks
        /// <Method>
        /// Name:GetCO2EmissionFactorForAGivenCountry
        /// Description:
        /// Returns the CO2 Emission value.
        /// </Method>
        public double GetCO2EmissionFactorForAGivenCountry(string strCountryName)
        {
            // -1 means the country was not found or an error occurred.
            double Co2EmissionFactor = -1;
            try
            {
                DataRow dataRowCountry2CostMap = GetRowForAGivenIndex(Helper.strCountryToCostMapTable, strCountryName);
                if (dataRowCountry2CostMap != null)
                {
                    Co2EmissionFactor = Convert.ToDouble(dataRowCountry2CostMap[Helper.strCountryColumnCo2Emissions]);
                }
                else if (!blnRecordNotFoundAlreadyLogged)
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetCO2EmissionFactorForAGivenCountry", "Unable to fetch CarbonEmissions factor for the given country <" + strCountryName + ">. No records exists for the given country.");
                    blnRecordNotFoundAlreadyLogged = true;
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetCO2EmissionFactorForAGivenCountry", e, e.Message);
            }
            return Co2EmissionFactor;
        }


        /// <Method>
        /// Name:GetOtherMiscellaneousParamsForAGivenCountry
        /// Description:
        /// Returns Currency Symbol and alignment.
        /// </Method>
        public MiscParameters GetOtherMiscellaneousParamsForAGivenCountry(string strCountryName)
        {
            MiscParameters miscParamInfo = null;
            try
            {
                // Created before the lookup, so an exception after this line returns the object
                // with default fields instead of null.
                miscParamInfo = new MiscParameters();
                DataRow dataRowCountry2CostMap = GetRowForAGivenIndex(Helper.strCountryToCostMapTable, strCountryName);
                if (dataRowCountry2CostMap != null)
                {
                    miscParamInfo.CurrencySymbol = Convert.ToString(dataRowCountry2CostMap[Helper.strCountryColumnCurrencySymbol]);
                    miscParamInfo.DisplayLeft = Convert.ToInt32(dataRowCountry2CostMap[Helper.strCountryColumnDisplayOnLeft]);
                    miscParamInfo.Estimated = Convert.ToInt32(dataRowCountry2CostMap[Helper.strCountryColumnEstimated]);
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetOtherMiscellaneousParamsForAGivenCountry", "Unable to fetch Miscellaneous factors for the given country <" + strCountryName + ">. No records exists for the given country.");
                    // An unknown country returns null, which callers must check before reading the
                    // fields.
                    miscParamInfo = null;
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetOtherMiscellaneousParamsForAGivenCountry", e, e.Message);
            }
            return miscParamInfo;
        }

        /// <Method>
        /// Name:GetRowForAGivenIndex
        /// Description:
        /// Returns the data row of the given table for a given primary key value.
        /// </Method>
        internal DataRow GetRowForAGivenIndex(string dataTable, string primaryKeyOrColumnValue)
        {
            DataRow dataRow = null;
            try
            {
                // Reads the cache as it stands without a rebuild; the returned DataRow is the live
                // cached row, so changing it changes the cache.
                if (energyUsageMemDataset != null)
                {
                    lock (dbConnection)
                    {
                        // An unknown table name gives a null table, whose NullReferenceException
                        // is logged, and the method returns null.
                        if (energyUsageMemDataset.Tables[dataTable].Rows.Count > 0)
                        {
                            dataRow = energyUsageMemDataset.Tables[dataTable].Rows.Find(primaryKeyOrColumnValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowForAGivenIndex", e, e.Message);
            }
            return dataRow;
        }

        /// <Method>
        /// Name:GetValueForAGivenTableKeyAndColumn
        /// Description:
        /// Returns the value for a given key and column of the given table.
        /// </Method>
        internal string GetValueForAGivenTableKeyAndColumn(string dataTable, string primaryKeyOrColumnValue, string columnName)
        {
            string returnValue = null;
            try
            {
                if (primaryKeyOrColumnValue == null || primaryKeyOrColumnValue.Equals(string.Empty))
                {
                    throw new ArgumentNullException("Argument:  'primaryKeyOrColumnValue' is empty or is null.");
                }
                if (dataTable == null || dataTable.Equals(string.Empty))
                {
                    throw new ArgumentNullException("Argument:  'dataTable' is empty or is null.");
                }
                if (columnName == null || columnName.Equals(string.Empty))
                {
                    throw new ArgumentNullException("Argument:  'columnName' is empty or is null.");
                }
                // The row comes from the cache without a rebuild.
                DataRow dataRow = GetRowForAGivenIndex(dataTable, primaryKeyOrColumnValue);
                if (dataRow == null)
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetRowForAGivenIndex", "Unable to find any record in the table < " + dataTable + " > for the given primary key value < " + primaryKeyOrColumnValue + " >");
                }
                else
                {
                    // Convert.ToString gives an empty string for a DBNull column, so empty means a
                    // stored null, while null means a missing row or bad arguments.
                    returnValue = Convert.ToString(dataRow[columnName]);
                }
            }
            catch (ArgumentNullException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowForAGivenIndex", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetRowForAGivenIndex", e, e.Message);
            }
            return returnValue;
        }
        #endregion End of Methods that works with forecasting tasks

        #region Methods that are used to submit green mode details
        /// <Method>
        /// Name:GetCurrentGreenModeStatus
        /// Description:
        /// Returns the current green mode status from the registry.
        /// </Method>
        internal int GetCurrentGreenModeStatus()
        {
            RegistryKey regKeySettings = null;
            // Falls back to Constants.iGreenModeDisabled when the key or value is missing or
            // unreadable.
            int iGreenModeStatus = Constants.iGreenModeDisabled;
            try
            {
                regKeySettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                if (regKeySettings != null)
                {
                    object objRegIsGreenModeEnabled = Helper.regHandler.GetRegKeyValue(Helper.strRegisGreenModeEnabled, regKeySettings);
                    // The value Constants.iRegValueNotFound is treated like a missing value; a
                    // non-numeric value throws and is logged, keeping the default.
                    if ((objRegIsGreenModeEnabled != null) && (Constants.iRegValueNotFound != Convert.ToInt32(objRegIsGreenModeEnabled)))
                    {
                        iGreenModeStatus = Convert.ToInt32(objRegIsGreenModeEnabled);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetCurrentGreenModeStatus", " Unable to read the registry value <" + Helper.strRegisGreenModeEnabled + ">. Returning ZERO for green mode status.");
                    }
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetCurrentGreenModeStatus", " Unable to read the registry hive <" + Helper.strRegSettings + ">. Returning ZERO for green mode status.");
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetCurrentGreenModeStatus", e, e.Message);
            }
            return iGreenModeStatus;
        }

        /// <Method>
        /// Name:GetClientLoadThresholdValue
        /// Description:
        /// Returns the current client load threshold value from the registry.
        /// </Method>
        internal int GetClientLoadThresholdValue()
        {
            RegistryKey regKeySettings = null;
            // The threshold falls back to the same constant used for disabled green mode.
            int iClientLoadThreshold = Constants.iGreenModeDisabled;
            try
            {
                regKeySettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                if (regKeySettings != null)
                {
                    object objRegClientLoadThreshold = Helper.regHandler.GetRegKeyValue(Helper.strRegClientLoadThreshold, regKeySettings);
                    if ((objRegClientLoadThreshold != null) && (Constants.iRegValueNotFound != Convert.ToInt32(objRegClientLoadThreshold)))
                    {
                        iClientLoadThreshold = Convert.ToInt32(objRegClientLoadThreshold);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetClientLoadThresholdValue", " Unable to read the registry value <" + Helper.strRegClientLoadThreshold + ">. Returning ZERO for client load threshold value.");
                    }
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetClientLoadThresholdValue", " Unable to read the registry hive <" + Helper.strRegSettings + ">. Returning ZERO for client load threshold value.");
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetClientLoadThresholdValue", e, e.Message);
            }
            return iClientLoadThreshold;
        }

        /// <Method>
        /// Name:GetTurnonAndTurnoffDelayValues
        /// Description:
        /// Gets turn on and turn off delay values from registry.
        /// </Method>
        internal void GetTurnonAndTurnoffDelayValues(out int upsTurnOnDelayValue, out int upsTurnOffDelayValue)
        {
            RegistryKey regKeySettings = null;
            // Both outputs start at -1, and each is replaced on its own, so one may be read while
            // the other stays -1.
            upsTurnOnDelayValue = -1;
            upsTurnOffDelayValue = -1;

            try
            {
                regKeySettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                if (regKeySettings != null)
                {
                    object objRegUPSOutletsTurnOnDelay = Helper.regHandler.GetRegKeyValue(Helper.strRegUPSOutletsTurnOnDelay, regKeySettings);
                    object objRegUPSOutletsTurnOffDelay = Helper.regHandler.GetRegKeyValue(Helper.strRegUPSOutletsTurnOffDelay, regKeySettings);
                    if ((objRegUPSOutletsTurnOnDelay != null) && (Constants.iRegValueNotFound != Convert.ToInt32(objRegUPSOutletsTurnOnDelay)))
                    {
                        upsTurnOnDelayValue = Convert.ToInt32(objRegUPSOutletsTurnOnDelay);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetClientLoadThresholdValue", " Unable to read the registry value <" + Helper.strRegUPSOutletsTurnOnDelay + ">. Returning -1 for ups turn on delay value.");
                    }

                    if ((objRegUPSOutletsTurnOffDelay != null) && (Constants.iRegValueNotFound != Convert.ToInt32(objRegUPSOutletsTurnOffDelay)))
                    {
                        upsTurnOffDelayValue = Convert.ToInt32(objRegUPSOutletsTurnOffDelay);
                    }
                    else
                    {
                        Helper.objLogger.LogWarning("EnergyUsageController", "GetClientLoadThresholdValue", " Unable to read the registry value <" + Helper.strRegUPSOutletsTurnOffDelay + ">. Returning -1 for ups turn off delay value.");
                    }

                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "GetClientLoadThresholdValue", " Unable to read the registry hive <" + Helper.strRegSettings + ">. Returning -1 for ups turn on and ups turn off delay values.");
                }
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "GetClientLoadThresholdValue", e, e.Message);
            }
        }
        /// <Method>
        /// Name:SubmitGreenModeStateAndThresholdChangeToDALDARA
        /// Description:
        /// Submits the green mode current status and threshold value if the application data collection is set to
        /// submit data.
        /// </Method>
        internal void SubmitGreenModeStateAndThresholdChangeToDALDARA(UPSConfigurationChanges upsConfigValues)
        {
            RegistryKey regKeySettings = null;
            int appDataRegValue = -1;
            try
            {
                regKeySettings = Helper.regHandler.GetRegKeyHandle(Helper.strRegSettings);
                // Any failure reading the setting ends the call without posting.
                appDataRegValue = Convert.ToInt32(Helper.regHandler.GetRegKeyValue(Helper.strRegAppDataCollection, regKeySettings));
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "SubmitGreenModeStateAndThresholdChangeToDALDARA",e, "Unable to get registry key handle(s)Key: <" + Helper.strRegSettings + " > or <" + Helper.strRegAppDataCollection + "> . User might not have enabled application data collection. The same can be enabled through PCPE Options screen. Exception: "+e.Message);
                Helper.objLogger.LogWarning("EnergyUsageController", "SubmitGreenModeStateAndThresholdChangeToDALDARA", "Application data collection registry key not found. Green mode status and client load threshold values will not be submitted to the DALDARA Database."); 
                return;
            }
            // Only the exact enabled value starts a post; any other value, including -1, is logged
            // and skipped.
            if (appDataRegValue == Constants.iDataSubmitionToDALDARAEnabled)
            {
                Helper.objLogger.LogInformation("EnergyUsageController", "SubmitGreenModeStateAndThresholdChangeToDALDARA", "Application Data Collection is enabled. Green mode status and client load threshold values will be submitted to DALDARA database.");
                // Each call starts a new thread that is never joined; the thread's method ends by
                // aborting itself, so it must not run on the caller's thread.
                Thread postDataThread = new Thread(new ParameterizedThreadStart(PostGreenModeStateAndThresholdChangeToDALDARA));
                postDataThread.Start(upsConfigValues);
            }
            else
            {
                Helper.objLogger.LogWarning("EnergyUsageController", "SubmitGreenModeStateAndThresholdChangeToDALDARA", "Application data collection is not enabled and hence green mode status and client load threshold values will not be submitted to the DALDARA Database.");
            }
        }

        /// <Method>
        /// Name:PostGreenModeStateAndThresholdChangeToDALDARA
        /// Description:
        /// Method that gets executed as a seperate thread and posts green mode state change
        /// and threshold change values to DALDARA.
        /// </Method>
        private static void PostGreenModeStateAndThresholdChangeToDALDARA(object upsConfigParamsObject)
        {
            RegistryKey webServicesKey = null;
            string strRegDaldaraWebserverUrl;
            string strRegScriptName;
            int greenModeStatus = Constants.iInvalidlaueForApplyingChanges;
            int clientLoadThreshold = Constants.iInvalidlaueForApplyingChanges;
            int upsTurnOnDelayValue = Constants.iInvalidlaueForApplyingChanges;
            int upsTurnOffDelayValue = Constants.iInvalidlaueForApplyingChanges;

            try
            {
                // Rejects a null argument, a green mode other than the enabled or disabled
                // constants, and any negative threshold or delay; an object of another type gives
                // null from the as casts and fails in the general catch.
                if ((upsConfigParamsObject == null)
                    || (((upsConfigParamsObject as UPSConfigurationChanges).GreenMode != Constants.iGreenModeEnabled) && ((upsConfigParamsObject as UPSConfigurationChanges).GreenMode != Constants.iGreenModeDisabled))
                    || ((upsConfigParamsObject as UPSConfigurationChanges).ClientLoadThreshold < 0)
                    || ((upsConfigParamsObject as UPSConfigurationChanges).UPSTurnOffDelay < 0)
                    || ((upsConfigParamsObject as UPSConfigurationChanges).UPSTurnOnDelay < 0)
                    )
                {
                    throw new ArgumentException("Parameter : 'upsConfigParamsObject' is either null or invalid.");
                }
                greenModeStatus = (upsConfigParamsObject as UPSConfigurationChanges).GreenMode;
                clientLoadThreshold = (upsConfigParamsObject as UPSConfigurationChanges).ClientLoadThreshold;
                upsTurnOnDelayValue = (upsConfigParamsObject as UPSConfigurationChanges).UPSTurnOnDelay;
                upsTurnOffDelayValue = (upsConfigParamsObject as UPSConfigurationChanges).UPSTurnOffDelay;

                webServicesKey = Helper.regHandler.GetRegKeyHandle(Helper.strRegWebServices);
                strRegDaldaraWebserverUrl = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegDaldaraUrl, webServicesKey));
                strRegScriptName = Convert.ToString(Helper.regHandler.GetRegKeyValue(Helper.strRegGreenFeatures, webServicesKey));

                // Four fixed field names carry the validated values as integers in a form-style
                // body.
                string strPostDataString = "MasterControlled=" + Convert.ToString(greenModeStatus) + "&" +
                                           "ClientLoadThreshold=" + Convert.ToString(clientLoadThreshold) + "&" +
                                           "ControlledTurnOnDelay=" + Convert.ToString(upsTurnOnDelayValue) + "&" +
                                           "ControlledTurnOffDelay=" + Convert.ToString(upsTurnOffDelayValue);

                Helper.objLogger.LogInformation("EnergyUsageController", "PostGreenModeStateChangeToDALDARA","Submitting green mode status of < " + greenModeStatus.ToString() + " > and threshold of <" + clientLoadThreshold.ToString() + "> to DALDARA database.");
                Helper.objLogger.LogInformation("EnergyUsageController", "PostGreenModeStateChangeToDALDARA", "Submitting Ups Turn On Delay value of < " + upsTurnOnDelayValue.ToString() + " > and UPS Turn off delay  value of <" + upsTurnOffDelayValue.ToString() + "> to DALDARA database.");
                Helper.objLogger.LogInformation("EnergyUsageController", "PostGreenModeStateChangeToDALDARA", "Post Data String : < " + strPostDataString + "> + to Server : <" + strRegDaldaraWebserverUrl + ">.");
                // The reply must convert to an integer; only Constants.iSUCCESSFUL counts as
                // success, and nothing is retried either way.
                int successStatus = Convert.ToInt32(ServiceRequest.PostData(strRegDaldaraWebserverUrl, strRegScriptName, strPostDataString));
                if (Constants.iSUCCESSFUL == successStatus)
                {
                    Helper.objLogger.LogInformation("EnergyUsageController", "PostGreenModeStateAndThresholdChangeToDALDARA", "Posting green mode status and client load threshold information to DALDARA was successful.");
                }
                else
                {
                    Helper.objLogger.LogWarning("EnergyUsageController", "PostGreenModeStateAndThresholdChangeToDALDARA", "Posting green mode status and client load threshold information to DALDARA was NOT successful.");
                }
                // Ends this worker thread; the catch below takes the abort, which the runtime then
                // raises again at the end of it.
                Thread.CurrentThread.Abort();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (ArgumentException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "PostGreenModeStateChangeToDALDARA", e, e.Message);
            }
            catch (System.Net.WebException e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "PostGreenModeStateChangeToDALDARA", e, e.Message);
            }
            catch (Exception e)
            {
                Helper.objLogger.LogError("EnergyUsageController", "PostGreenModeStateChangeToDALDARA", e, e.Message);
            }
        }

        #endregion End of Methods that are used to submit green mode details

        #region static constructor
        /// <Constructor>
        /// Name:EnergyUsageController
        /// Description:
        /// Static constructor that initializes the flag for not found flag.
        /// </Constructor>
        static EnergyUsageController()
        {
            // Runs once, before the type is first used, after the field initializer that already
            // sets the flag to false.
            blnRecordNotFoundAlreadyLogged =false;
        }
        #endregion static constructor End
    }
}
