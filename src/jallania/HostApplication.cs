/*
 * Hosts a UPS energy-logging service. Start sets up the logger, the registry handler, the
 * data-file permissions and the UPS backend. Only when both the AdvancedUPS and TestUsage flags
 * read 1 does it schedule a poller, which begins after two minutes and then reads UPS status every
 * four seconds. Each poll runs under a lock on the shared controller. It records load changes, day
 * changes and clock jumps, along with changes to green mode, threshold and outlet delays. A
 * separate four-second timer copies key=value settings from a temporary text file into the
 * registry. Stop takes the same controller lock, writes a final reading, moves old entries and
 * stops the timers.
 */
using System;
using System.Collections;
using System.Security.Principal;
using Microsoft.Win32;
using System.Timers;
using System.Security.AccessControl;
using System.Threading;
using System.IO;
using UIControl;
using DALDARA.PCPELogger;
using Timer = System.Timers.Timer;

namespace DALDARA.EnergyUsageManager
{
    /// <summary>
    /// Every member is static, so one set of fields and timers serves the whole process, and Start
    /// must run before any timer handler uses them.
    /// </summary>
    public class HostApplication
    {
        #region Declarations
        /// <summary>
        /// Reusable status buffer that GetCurrentStatus fills in place, both on each poll and on
        /// stop. InitializeBackEnd creates it once.
        /// </summary>
        internal static MGD_CurrStatus_Params currentStatusParams = null;
        /// <summary>
        /// UPS backend object, created once and initialized again on every InitializeBackEnd call.
        /// DataPoller does nothing while it is null.
        /// </summary>
        internal static CUIControl objUIControl = null;
        /// <summary>
        /// Load percentage of the last reading passed to the controller. DataPoller compares each
        /// new reading against it to decide whether to log.
        /// </summary>
        internal static double percentLoad = 0.0;
        /// <summary>
        /// Controller singleton. It is also the lock object that keeps DataPoller and Stop apart,
        /// so it must be assigned before the polling timer can fire.
        /// </summary>
        private static EnergyUsageController controllerObj = null;
        /// <summary>
        /// Despite its name, this is reset to the current time at the end of every poll that finds
        /// the device. During polling it therefore holds the previous poll's time, and date and
        /// time transitions are measured from it.
        /// </summary>
        private static DateTime serviceStartDateTime = System.DateTime.Now;
        /// <summary>
        /// Last submitted UPS configuration values. The initial values 0, 0, -1 and -1 are what the
        /// first poll compares against, so the first poll submits unless the current values equal
        /// exactly these.
        /// </summary>
        private static int previousGreenModeStatus = 0;
        private static int previousThresholdValue = 0;
        private static int previousUPSOutletTurnOnDelay = -1;
        private static int previousUPSOutletTurnOffDelay = -1;
        /// <summary>
        /// Settings read from the temporary file, keyed by name. It is also the lock object for
        /// UpdateRegistryAndCleanup, so it must exist before the cleanup timer first fires.
        /// </summary>
        private static Hashtable regKeyValuePairTable = null;
        /// <summary>
        /// Used only to call SynchronizeCostingFactors. Invoke runs it synchronously on the calling
        /// thread.
        /// </summary>
        private delegate void SyncCostingFactors();
        #endregion

        /// <summary>
        /// Creates the backend and the status buffer on first use, but initializes the backend on
        /// every call. A later call from Stop therefore reinitializes the existing object rather
        /// than replacing it.
        /// </summary>
        private static void InitializeBackEnd()
        {
            try
            {
                if (objUIControl == null)
                {
                    objUIControl = new CUIControl();
                }

                objUIControl.Initialize();
                ArrayList eventHandles = new ArrayList();
                // Requests backend events into a local list, which is discarded when the method
                // returns.
                objUIControl.MGDGetEvents(eventHandles);

                if (currentStatusParams == null)
                {
                    currentStatusParams = new MGD_CurrStatus_Params();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers carry on with objUIControl or
                // currentStatusParams possibly still null.
                Helper.objLogger.LogError("HostApplication", "InitializeBackEnd", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the stored start count. It returns 0 when the Settings key is missing or when
        /// reading or converting the value throws.
        /// </summary>
        private static int ObtainApplicationStartCount()
        {
            int applicationStartCount = 0;
            try
            {
                RegistryKey settingsSubKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                if (settingsSubKeyHandle != null)
                {
                    // Convert.ToInt32 turns a null value into 0, so a missing value also reads as
                    // 0.
                    applicationStartCount = Convert.ToInt32(Helper.regHandler.GetRegKeyValue("ApplicationStartCount", settingsSubKeyHandle));
                }
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "ObtainApplicationStartCount", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
            return applicationStartCount;
        }

        /// <summary>
        /// Counts service starts but stops at five. From 0 the count goes 1, 2, 3, 4, 5; once it is
        /// 5 the check below fails and the count stays at 5. Start reads this capped value to
        /// recognize the first run.
        /// </summary>
        private static void IncrementApplicationStartCount()
        {
            try
            {
                int startCount = ObtainApplicationStartCount();
                if (startCount <= 4)
                {
                    int newStartCount = startCount + 1;
                    RegistryKey settingsSubKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                    Helper.regHandler.SetRegKeyValue("ApplicationStartCount", newStartCount, settingsSubKeyHandle);
                }
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "ObtainApplicationStartCount", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Thin forward to the controller. controllerObj must already be set, and Start assigns it
        /// before reaching this call.
        /// </summary>
        private static void InsertDefaultCostPerUnitPowerToLog()
        {
            controllerObj.InsertDefaultCostPerUnitPowerToLog();
        }

        /// <summary>
        /// Runs the startup sequence once. The order of steps matters because later steps use
        /// objects that earlier ones create.
        /// </summary>
        public static void Start()
        {
            try
            {
                // The logger is obtained first because every later step, including the catch
                // blocks, writes to it.
                if (null == Helper.objLogger)
                {
                    Helper.objLogger = PCPELogger.PCPELogger.Instance;
                }

                if (regKeyValuePairTable == null)
                {
                    // Must exist before StartUpdateAndCleanupTimer, whose handler locks on this
                    // table. Locking a null reference would throw on every tick.
                    regKeyValuePairTable = new Hashtable(10);
                }

                Helper.objLogger.LogInformation("HostApplication", "Start", "Starting DALDARA Data Service...");
                controllerObj = EnergyUsageController.GetInstance();
                // The registry handler has to be set before GiveFullIOAccessToMDBFileToAllUsers,
                // which reads InstallPath through it.
                Helper.regHandler = RegistryHandler.GetRegistryHandlerInstance();
                GiveFullIOAccessToMDBFileToAllUsers("EnergyLog.mdb");
                // The cleanup timer starts before the backend is initialized. Because
                // InitializeBackEnd swallows its own errors, registry updates from the temporary
                // file are applied even if the backend fails.
                StartUpdateAndCleanupTimer();
                InitializeBackEnd();
                Helper.objLogger.LogInformation("HostApplication", "Start", "Successfully initialized backend services.");

                // Sets the reference time for the first poll's date and time comparisons.
                serviceStartDateTime = System.DateTime.Now;
                // The count is incremented before it is read back. When no count was stored, the
                // value read below is 1; after five starts it stays at 5.
                IncrementApplicationStartCount();

                // The first-run path seeds the log with a default cost and an initial load row.
                // Later starts instead go through UpdateDatabaseOnDateTransition(false).
                if (ObtainApplicationStartCount() == Helper.APP_COUNT_FIRST)
                {
                    InsertDefaultCostPerUnitPowerToLog();
                    controllerObj.UpdateInitialLoadForFirstRow();
                    UpdateProductLanguageRegistry();
                }
                else
                {
                    UpdateProductLanguageRegistry();
                    // On later starts a new day's record is always created, even when the service
                    // restarts on the same day as before.
                    UpdateDatabaseOnDateTransition(false);
                }

                RegistryKey settingsHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                // Both AdvancedUPS and TestUsage must read as 1 for polling to start. A missing
                // value converts to 0 and disables polling.
                int isAdvUPS = Convert.ToInt32(Helper.regHandler.GetRegKeyValue("AdvancedUPS", settingsHandle));

                RegistryKey techDataHandle = Helper.regHandler.GetRegKeyHandle("Technical Data");
                int testMode = Convert.ToInt32(Helper.regHandler.GetRegKeyValue("TestUsage", techDataHandle));

                if (isAdvUPS.Equals(1))
                {
                    if (testMode.Equals(1))
                    {
                        Helper.objLogger.LogInformation("HostApplication", "Start", "Detected UPS type and the UPS connected is an Advanced UPS. Data service will proceed with polling for load changes.");
                        // Runs the data synchronizer now and arms the one-shot timer that starts
                        // the four-second poller two minutes later.
                        InitiatePollingTimerAfterDelay();
                       
                        // Submits the current green mode, threshold and outlet delays once at
                        // startup. This does not update DataPoller's previous-value fields, so the
                        // first poll compares against their initial values and may submit the same
                        // configuration again.
                        UPSConfigurationChanges upsConfiguration = new UPSConfigurationChanges();
                        upsConfiguration.GreenMode = controllerObj.GetCurrentGreenModeStatus();
                        upsConfiguration.ClientLoadThreshold = controllerObj.GetClientLoadThresholdValue();

                        int turnOnDelay = -1;
                        int turnOffDelay = -1;

                        // As out parameters, both delays are always assigned by the controller, so
                        // the -1 initializers are never what gets submitted.
                        controllerObj.GetTurnonAndTurnoffDelayValues(out turnOnDelay,out turnOffDelay);

                        upsConfiguration.UPSTurnOnDelay  = turnOnDelay;
                        upsConfiguration.UPSTurnOffDelay = turnOffDelay;
                        Helper.objLogger.LogInformation("HostApplication", "Start", "Obtained Green mode status as < " + upsConfiguration.GreenMode.ToString() +
                                                                                    " > and client load threshold value as <" + upsConfiguration.ClientLoadThreshold.ToString() + 
                                                                                    ">. Proceeding with submitting the status to DALDARA database.");
                        Helper.objLogger.LogInformation("HostApplication", "Start", "Obtained UPS outlets turn on delay  value as < " + upsConfiguration.UPSTurnOnDelay.ToString() +
                                                                                        " > and Ups outlets turn off delay value as <" + upsConfiguration.UPSTurnOffDelay.ToString() +
                                                                                        ">.");
                        Helper.objLogger.LogInformation("HostApplication", "Start", "Proceeding with submitting the status to DALDARA database.");
                        controllerObj.SubmitGreenModeStateAndThresholdChangeToDALDARA(upsConfiguration);
                    }
                    else
                    {
                        Helper.objLogger.LogInformation("HostApplication", "Start", "Detected UPS type and the UPS connected is NOT an Advanced UPS. Data service will not poll for load changes.");
                    }
                }
                else
                {
                    Helper.objLogger.LogInformation("HostApplication", "Start", "Detected UPS type and the UPS connected is NOT an Advanced UPS. Data service will not poll for load changes.");
                }
                Helper.objLogger.LogInformation("HostApplication", "Start", "Exiting Start() method.");
                // Aborting the current thread raises ThreadAbortException, which the first catch
                // below handles without logging anything.
                Thread.CurrentThread.Abort();
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "Start", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the current thread culture's LCID to a two-letter product language and stores it
        /// under Settings as ProductLanguage. For example, LCID 3082 gives ES and 1031 gives DE.
        /// Any LCID not listed, including other regional variants of a listed language, gives EN.
        /// </summary>
        internal static void UpdateProductLanguageRegistry()
        {
            try
            {
                int currentCultureLCID = Thread.CurrentThread.CurrentCulture.LCID;
                string productLanguage = "EN";
                switch (currentCultureLCID)
                {
                    case 1046: productLanguage = "PT"; break;
                    case 1031: productLanguage = "DE"; break;
                    case 1040: productLanguage = "IT"; break;
                    case 1036: productLanguage = "FR"; break;
                    case 1049: productLanguage = "RU"; break;
                    case 1041: productLanguage = "JP"; break;
                    case 4100:
                    case 4:
                        productLanguage = "ZH";
                        break;
                    case 2058:
                    case 3082:
                    case 11274:
                    case 13322:
                        productLanguage = "ES";
                        break;
                    default: productLanguage = "EN"; break;
                }

                // If getting or writing the key fails, the error is logged and the registry value
                // is left as it was.
                RegistryKey settingsSubKey = Helper.regHandler.GetRegKeyHandle("Settings");
                Helper.regHandler.SetRegKeyValue("ProductLanguage", productLanguage, settingsSubKey);
                Helper.objLogger.LogInformation("UpdateProductLanguageRegistry", "Start", "PorductLanguage registry under Settings node is set to " + productLanguage);
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "Start", ex, "Application encountered an exception. Unable to set ProductLanguage registry under Settings hive. " + ex.Message);
            }
        }

        /// <summary>
        /// Grants FullControl on the data file to the account that the well-known World SID
        /// translates to on this system. The SID translation runs before the try block. If it
        /// throws, the exception reaches Start's general catch, and the rest of startup is skipped.
        /// </summary>
        private static void GiveFullIOAccessToMDBFileToAllUsers(string fileName)
        {
            string userName = (new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount).ToString();

            Helper.objLogger.LogInformation("HostApplication", "GiveFullIOAccessToMDBFileToAllUsers", "Attempting to set data file access permissions to all users of the system.");

            try
            {                
               
                RegistryKey subKeyHandle = null;

                subKeyHandle = Helper.regHandler.GetBaseRegKeyHandle();                

                // InstallPath and the file name are joined with nothing inserted between them. The
                // path therefore points inside the install folder only if InstallPath ends with a
                // separator.
                string dataFilePath = Helper.regHandler.GetRegKeyValue("InstallPath",subKeyHandle).ToString() + fileName;

                FileSecurity fileSecurity = File.GetAccessControl(dataFilePath);

                FileSystemAccessRule rule = new FileSystemAccessRule(userName, FileSystemRights.FullControl, AccessControlType.Allow);                
                // AddAccessRule adds the rule to the existing ACL rather than replacing it. The
                // change takes effect only when SetAccessControl writes the ACL back to the file.
                fileSecurity.AddAccessRule(rule);

                File.SetAccessControl(dataFilePath, fileSecurity);

                Helper.objLogger.LogInformation("HostApplication", "GiveFullIOAccessToMDBFileToAllUsers", "Setting data file access permissions to all users of the system - Successful");
               
            }
            catch (IOException ioex)
            {
                // Every failure is logged as information rather than as an error, and startup
                // continues without the permission change.
                Helper.objLogger.LogInformation("HostApplication", "GiveFullIOAccessToMDBFileToAllUsers", "Setting data file access permissions to all users of the system - Failed. IO Exception: " + ioex.Message);
            }
            catch (UnauthorizedAccessException uaex)
            {
                Helper.objLogger.LogInformation("HostApplication", "GiveFullIOAccessToMDBFileToAllUsers", "Setting data file access permissions to all users of the system - Failed. Unauthorized Access Exception: " + uaex.Message);
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogInformation("HostApplication", "GiveFullIOAccessToMDBFileToAllUsers", "Setting data file access permissions to all users of the system - Failed. Generic Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the service. blnIsShutDown only selects which log message is written first.
        /// </summary>
        public static void Stop(bool blnIsShutDown)
        {
            try
            {
                if (blnIsShutDown)
                {
                    Helper.objLogger.LogInformation("HostApplication", "Stop", "HostApplication.Stop() initiated from system shutdown. Stopping DALDARA Data Service...");
                }
                else
                {
                    Helper.objLogger.LogInformation("HostApplication", "Stop", "Stopping DALDARA Data Service...");
                }

                // Stop logging data to the database only if the app is not already stopped.
                if ((Helper.currStatusPollingTimer != null) && (Helper.currStatusPollingTimer.Enabled))
                {
                    controllerObj = EnergyUsageController.GetInstance();
                    Helper.regHandler = RegistryHandler.GetRegistryHandlerInstance();

                    // The poller works under the same lock; it must not poll while the service closes the current status.
                    lock (controllerObj)
                    {
                        // Reinitializing the backend first gives CloseAllCurrentStatusOperations a
                        // working backend for its final reading. The timers are stopped only after
                        // that reading and the move of old entries, all while the lock is still
                        // held.
                        InitializeBackEnd();
                        CloseAllCurrentStatusOperations(true);

                        StopAllTimers();
                    }
                }

                Helper.objLogger.LogInformation("HostApplication", "Stop", "DALDARA Data Service is stopped. ");
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "Stop", ex, "Application encountered an exception. Exception Message: " + ex.Message);
                // The exception may have come from any step, so it is unknown whether the final
                // reading was written or the timers were stopped.
                Helper.objLogger.LogInformation("HostApplication", "Stop", "DALDARA Data Service may be Stopped.");
            }
        }

        /// <summary>
        /// Returns the current region's two-letter ISO code, such as US, or an empty string if
        /// anything throws. Despite the name, nothing is written to the registry here.
        /// </summary>
        internal static string GetCountryInfoAndUpdateRegistry()
        {
            string strCountry = string.Empty;

            try
            {
                RegistryKey settingsKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");

                // RegionInfo.CurrentRegion follows the regional settings of the account the code
                // runs under.
                strCountry = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                Helper.objLogger.LogInformation("HostApplication", "GetCountryInfoAndUpdateRegistry", "Determined Current region/country as: " + strCountry);
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "GetCountryInfoAndUpdateRegistry", ex, ex.Message);
            }
            return strCountry;
        }

        /// <summary>
        /// Decides whether to refresh country cost factors and, on a date transition, whether to
        /// start the weekly post. Start's path calls it with false, and DataPoller calls it with
        /// true on a new day. A registry read failure is logged and rethrown. A SyncDate that
        /// Convert.ToDateTime cannot parse also throws, so both callers wrap the call in their own
        /// try.
        /// </summary>
        internal static void InitiateDataSynchronizer(bool blnIsOnDateTransition)
        {
            DateTime todaysDate = System.DateTime.Now;
            string strCountry = GetCountryInfoAndUpdateRegistry();           

            // Get data in the SyncDate for this row
            string strSyncDate = controllerObj.GetValueForAGivenTableKeyAndColumn("CountryCostMap", strCountry, "SyncDate");
            // -1 stands for "no stored sync date" and never equals a real month or year.
            int intSyncMonth = -1;
            int intSyncYear = -1;

            // get application data collection registry key
            RegistryKey settingsKeyHandle = null;
            // Stays -1 until read. Any value other than Constants.iDataSubmitionToDALDARAEnabled
            // disables both cost synchronization and the weekly post.
            int intAppDataCollectionAllowed = -1;

            try
            {
                settingsKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                intAppDataCollectionAllowed = Convert.ToInt32(Helper.regHandler.GetRegKeyValue("Application Data Collection", settingsKeyHandle));
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "InitiateDataSynchronizer", ex, "Unable to get registry key handle(s)" + 
                                          "Key: <Settings > or <Application Data Collection> . User might not have enabled application data collection. " +
                                          "The same can be enabled through PCPE Options screen. Exception: " + ex.Message);
                throw ex;
            }

            // extract month and year
            if (strSyncDate != null && strSyncDate != string.Empty)
            {
                // Convert.ToDateTime parses the string using the current culture's date format.
                DateTime regSyncDate = Convert.ToDateTime(strSyncDate);
                intSyncMonth = regSyncDate.Month;
                intSyncYear = regSyncDate.Year;
            }

            // if this is a month switch OR app is running for the first time
            if (intAppDataCollectionAllowed == Constants.iDataSubmitionToDALDARAEnabled)
            {
                Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Application data collection is enabled. Checking for Country to green parameters synchronization.");
                // Sync runs when no SyncDate is stored, or when today is the 1st and the stored
                // month or year differs. For example, a SyncDate in month 3 with today being day 1
                // of month 4 triggers it, but day 2 of month 4 does not. A month whose 1st passes
                // without a call here is therefore not synced until a later 1st.
                if ((strSyncDate == null || strSyncDate == string.Empty) || ((todaysDate.Day == 1) &&
                     ((todaysDate.Year != intSyncYear) || (todaysDate.Month != intSyncMonth))))
                {
                    Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Calling SynchronizeCostingFactors.");
                    // SynchronizeCostingFactors runs on this thread, so its server call delays the
                    // caller. It logs its own errors and does not rethrow.
                    new SyncCostingFactors(SynchronizeCostingFactors).Invoke();
                }
                else
                {
                    Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Application data collection is enabled. Country to green parameters synchronization will not be done since there is no matching criteria.");
                }
            }
            else
            {
                Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Application data collection is NOT enabled. Hence, country to green parameters synchronization will not be done.");
            }

            // The weekly post and the submitted-flag reset happen only on a date transition, never
            // on the startup call.
            if (blnIsOnDateTransition)
            {
                // if app data collection is allowed and today is Sunday.
                if (intAppDataCollectionAllowed == Constants.iDataSubmitionToDALDARAEnabled)
                {
                    DayOfWeek dayOfWeek = System.DateTime.Now.DayOfWeek;
                    // DayOfWeek.ToString yields the enum name, which is the same in every culture.
                    if ("Sunday".Equals(dayOfWeek.ToString()))
                    {
                        Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Current day of week is Sunday. Attempting to post total energy usage information to DALDARA ... ");

                        try
                        {
                            // The post runs on a separate thread, and this method returns without
                            // waiting for it. The calling poll, which still holds the controller
                            // lock, is therefore not held up by the post.
                            Thread thread = new Thread(new ThreadStart(controllerObj.PostEnergyUsageLogDataToDALDARAServerWeekly));
                            thread.Start();
                        }
                        catch (Exception ex)
                        {
                            Helper.objLogger.LogError("HostApplication", "InitiateDataSynchronizer", ex, "Unable to start data post thread. Exception:" + ex.Message);
                            throw ex;
                        }
                    }
                }
                // cleanup energy log.
                controllerObj.MarkSubmittedToDALDARAAsFalse();
            }
        }

        /// <summary>
        /// Refreshes cost factors for the current region. It does nothing while controllerObj is
        /// null. Web failures and all other failures are logged without being rethrown.
        /// </summary>
        internal static void SynchronizeCostingFactors()
        {
            try
            {
                if (controllerObj != null)
                {
                    string strCountry = GetCountryInfoAndUpdateRegistry();
                    controllerObj.SynchronizeCountryToCostFactors(strCountry);
                }
            }
            catch (System.Net.WebException nex)
            {
                Helper.objLogger.LogError("HostApplication", "SynchronizeCostingFactors", nex, "Unable to connect to DALDARA data server and hence unable to synchronize the costing factors. " +
                                          "Web exception received: " + nex.Message);
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "SynchronizeCostingFactors", ex, "Unable to connect to DALDARA data server and hence unable to synchronize the costing factors. " +
                                          "Generic exception received: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the synchronizer, then arms a one-shot timer that later starts the real poller. A
        /// synchronizer failure is logged and does not prevent the timer from being set up.
        /// </summary>
        internal static void InitiatePollingTimerAfterDelay()
        {
            try
            {
                Helper.objLogger.LogInformation("HostApplication", "InitiatePollingTimerAfterDelay", "Initiating Data Synchronizer.");
                try
                {
                    InitiateDataSynchronizer(false);
                }
                catch (Exception ex)
                {
                    Helper.objLogger.LogError("HostApplication", "InitiatePollingTimerAfterDelay", ex, "Data synchronizer encountered an exception. Polling for load changes will still be started. Exception Message: " + ex.Message);
                }
                Helper.pollerInitiator = new Timer();
                Helper.pollerInitiator.Elapsed += new ElapsedEventHandler(StartPollingTimer);
                // Initiate the timer interval to 2 mins.
                Helper.pollerInitiator.Interval = 120000;
                Helper.pollerInitiator.Enabled = true;
                // With AutoReset false, this timer gives a single two-minute delay.
                // StartPollingTimer runs once and creates the repeating poller.
                Helper.pollerInitiator.AutoReset = false;
                Helper.pollerInitiator.Start();
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "InitiatePollingTimerAfterDelay", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a timer that runs UpdateRegistryAndCleanup every four seconds, since AutoReset
        /// keeps its default of true. This timer runs whether or not polling is ever started.
        /// </summary>
        internal static void StartUpdateAndCleanupTimer()
        {
            try
            {
                Helper.objLogger.LogInformation("HostApplication", "StartUpdateAndCleanupTimer", "Initiating Registry updated and cleanup");
                Helper.footPrintsCleanUpTimer = new Timer();
                Helper.footPrintsCleanUpTimer.Elapsed += new ElapsedEventHandler(UpdateRegistryAndCleanup);
                Helper.footPrintsCleanUpTimer.Interval = 4000;
                Helper.footPrintsCleanUpTimer.Enabled = true;
                Helper.footPrintsCleanUpTimer.Start();
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "StartUpdateAndCleanupTimer", ex, "Application encountered an exception. Inner Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies settings from a temporary text file to the registry and removes the file once a
        /// recognized key has been applied. Each line is split on '=', with the first part as the
        /// key and the second as the value.
        /// </summary>
        internal static void UpdateRegistryAndCleanup(object sender, ElapsedEventArgs e)
        {
            try
            {
                // System.Timers can raise Elapsed on several pool threads at once. The lock keeps
                // overlapping ticks from reading the file or changing the table at the same time.
                lock (regKeyValuePairTable)
                {
                    RegistryKey subKeyHandle = null;
                    subKeyHandle = Helper.regHandler.GetBaseRegKeyHandle();
                    // Takes the drive root of InstallPath. For example, C:\Program Files\App\
                    // gives "C:" plus a backslash, which is C:\. The temporary store is the
                    // DaldaraTempReg folder at that root.
                    string drivePath = Helper.regHandler.GetRegKeyValue("InstallPath", subKeyHandle).ToString().Split('\\')[0] + "\\";
                    string strTempRegStore = drivePath + "DaldaraTempReg";
                    string strFileName = drivePath + "DaldaraTempReg\\DALDARASettings.txt";

                    // Read the file containing key - value pair and save it to a hash table. 
                    if (Directory.Exists(strTempRegStore) && File.Exists(strFileName))
                    {
                        // The file can still disappear or be locked between the existence check
                        // and this open. In that case the outer catch logs the error and the next
                        // tick tries again.
                        using (FileStream fStream = new FileStream(strFileName, FileMode.Open))
                        {
                            if (fStream != null)
                            {
                                //Read the file.
                                StreamReader reader = new StreamReader(fStream);
                                while (!reader.EndOfStream)
                                {
                                    // A line without '=' has no pair[1], so it throws and ends
                                    // this pass with nothing applied. Text after a second '=' is
                                    // dropped, so key=a=b stores a.
                                    string[] pair = reader.ReadLine().Split('=');

                                    // Hashtable.Add would throw on a duplicate key, so keys
                                    // already in the table are skipped. Repeated lines, or rereads
                                    // on later ticks, never overwrite a stored value.
                                    if (!regKeyValuePairTable.Contains(pair[0]))
                                    {
                                        regKeyValuePairTable.Add(pair[0], pair[1]);
                                        Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Updating registry settings for Key: " + pair[0] + "Value: " + pair[1]);
                                    }
                                }
                            }
                        }
                    }
                    // Variable to store flag whether cleanup is needed.
                    bool blnIsCleanupNeeded = false;

                    if (regKeyValuePairTable != null && regKeyValuePairTable.Count > 0)
                    {
                        IDictionaryEnumerator de = regKeyValuePairTable.GetEnumerator();
                        while (de.MoveNext())
                        {
                            // Only three keys are recognized. Any other key stays in the table and
                            // does not by itself trigger cleanup, so a file holding only unknown
                            // keys is kept and reread on every tick.
                            switch (de.Key.ToString())
                            {
                                case "DALDARA_SETTINGS_TURN_ON_BLN_DISPLAYED":
                                    subKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                                    // Convert.ToInt32 on a non-numeric string throws
                                    // FormatException, which ends this pass before cleanup.
                                    Helper.regHandler.SetRegKeyValue("IsTurnOnBalloonDisplayed", Convert.ToInt32(de.Value), subKeyHandle);
                                    blnIsCleanupNeeded = true;
                                    Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Updated Registry Key: <IsTurnOnBalloonDisplayed> and Value: <" + de.Value.ToString() + ">");
                                    break;
                                case "DALDARA_AUTOUPDATE_UPDATEAVAILABLE":
                                    subKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                                    Helper.regHandler.SetRegKeyValue("UpdatesAvailable", Convert.ToInt32(de.Value), subKeyHandle);
                                    blnIsCleanupNeeded = true;
                                    Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Updated Registry Key: <UpdatesAvailable> and Value: <" + de.Value.ToString() + ">");
                                    break;
                                case "DALDARA_CURRENT_COUNTRY_INFO":
                                    subKeyHandle = Helper.regHandler.GetRegKeyHandle("Settings");
                                    // Stored as a string, unlike the two integer settings above.
                                    Helper.regHandler.SetRegKeyValue("CurrentCountryInfo", Convert.ToString(de.Value), subKeyHandle);
                                    blnIsCleanupNeeded = true;
                                    Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Updated Registry Key: <CurrentCountryInfo> and Value: <" + de.Value.ToString() + ">");
                                    break;
                                default: break;
                            }
                        }
                    }
                    // If cleanup is needed, remove the registry
                    // key value pair and temporary file store.
                    if (blnIsCleanupNeeded)
                    {
                        Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Temporary store clean required. Initiating cleanup...");
                        if (File.Exists(strFileName))
                        {
                            File.Delete(strFileName);
                            Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Deleted temporary file store.");
                        }
                        if (Directory.Exists(strTempRegStore))
                        {
                            // Directory.Delete without the recursive flag throws if the folder
                            // still holds other entries. In that case Clear below is skipped, so
                            // the next tick applies the same values again and retries the delete.
                            Directory.Delete(strTempRegStore);
                            Helper.objLogger.LogInformation("HostApplication", "UpdateRegistryAndCleanup", "Deleted temporary directory store.");
                        }
                        // Clearing the table lets a later file supply new values for the same
                        // keys.
                        regKeyValuePairTable.Clear();
                    }
                }
            }

            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "UpdateRegistryAndCleanup", ex, "Application encountered an exception. Inner Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Called once by the two-minute one-shot timer. It creates the four-second poller, and
        /// Stop later checks that poller to decide whether there is anything to close.
        /// </summary>
        internal static void StartPollingTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                Helper.currStatusPollingTimer = new Timer();
                Helper.currStatusPollingTimer.Elapsed += new ElapsedEventHandler(DataPoller);
                // Initiate the timer interval to 4 sec.
                Helper.currStatusPollingTimer.Interval = 4000;
                Helper.currStatusPollingTimer.Enabled = true;
                Helper.currStatusPollingTimer.Start();
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "StartPollingTimer", ex, "Application encountered an exception. Inner Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Handles one polling tick under the controller lock shared with Stop. When the device is
        /// present, it reads status, detects day changes and clock jumps since the previous tick,
        /// and logs the load when it changed or a transition occurred. It also submits UPS
        /// configuration changes. When the device is absent, it logs one warning per outage.
        /// </summary>
        private static void DataPoller(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (objUIControl != null)
                {
                    // Overlapping ticks wait here for each other and for Stop, so only one of them
                    // works with the controller and the status buffer at a time.
                    lock (controllerObj)
                    {
                        if (objUIControl.MGDIsDevicePresent())
                        {
                            // Counts ticks with the device present. It is reset to 0 once it
                            // reaches Helper.MAX_POSSIBLE_POLLS_PER_MINUTE. The time check below
                            // skips ticks where the count is exactly 1 or above that maximum.
                            Helper.totalDataPollsPerMinute++;
                            // This flag makes the connectivity messages appear once per outage and
                            // once per recovery, rather than every four seconds.
                            if (Helper.blnIsErrorAlreadyLogged)
                            {
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "DALDARA Data Service has regained connectivity with the UPS. Henceforth, the service will  " +
                                                     "continue to detect load changes and log accordingly.");
                                Helper.blnIsErrorAlreadyLogged = false;
                            }

                            ArrayList eventHandles = new ArrayList();
                            objUIControl.MGDGetEvents(eventHandles);
                            // GetCurrentStatus fills the shared currentStatusParams buffer in
                            // place, and every value read below comes from it.
                            objUIControl.GetCurrentStatus(currentStatusParams);

                            bool blnIsDateTransition = false;
                            bool blnIsTimeTransition = false;

                            // Measured from the previous tick's time, so at the normal interval
                            // the difference is about 4 seconds.
                            TimeSpan timeDiff = DateTime.Now.Subtract(serviceStartDateTime);

                            // Detect date change. If a date change occurs, the last run date will be less than current run date.
                            if (!((serviceStartDateTime.Date.Year == DateTime.Now.Date.Year) && (serviceStartDateTime.Date.Month == DateTime.Now.Date.Month) && (serviceStartDateTime.Date.Day == DateTime.Now.Date.Day)))
                            {
                                blnIsDateTransition = true;
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "There is a date transition. Previous Date/time was: < " + serviceStartDateTime.ToString() +
                                                                " >. New Date/time is < " + DateTime.Now.ToString() + ">");
                            }
                            else
                            {
                                // Clock jumps are checked only on the same date. The hour or
                                // minute must also differ from the previous tick.
                                if ((Helper.totalDataPollsPerMinute != 1) && (Helper.totalDataPollsPerMinute <= Helper.MAX_POSSIBLE_POLLS_PER_MINUTE))
                                {
                                    if (!((serviceStartDateTime.Hour == DateTime.Now.Hour) && (serviceStartDateTime.Minute == DateTime.Now.Minute)))
                                    {
                                        // A jump counts only if the gap is at least an hour or
                                        // more than one minute. timeDiff.Minutes is only the
                                        // minutes component, so a 3-minute gap qualifies, but
                                        // ticks 4 seconds apart that cross a minute boundary do
                                        // not. Math.Abs also catches the clock being set back.
                                        if ((Math.Abs(timeDiff.Hours) >= 1) || (Math.Abs(timeDiff.Minutes) > 1))
                                        {
                                            blnIsTimeTransition = true;
                                            Helper.objLogger.LogInformation("HostApplication", "DataPoller", "There is a time ( by minutes or hours ) transition detected. Previous Date/time was: < " + serviceStartDateTime.ToString() +
                                                                            " >. New Date/time is < " + DateTime.Now.ToString() + ">");
                                        }                                          
                                    }
                                }
                            }

                            // -1 means no usable reading. Such ticks neither log the load nor
                            // reach the date-transition handling below.
                            if (currentStatusParams.m_percentLoad != -1)
                            {
                                // Logs on any change of the load percentage, on a new day, on the
                                // first poll, or after a clock jump. Otherwise an identical
                                // reading is not written again.
                                if (currentStatusParams.m_percentLoad != percentLoad || blnIsDateTransition || Helper.blnIsFirstTimePoll || blnIsTimeTransition)
                                {
                                    percentLoad = currentStatusParams.m_percentLoad;
                                    // Gives load in the same units as m_config_active_power. For
                                    // example, 35 percent of 600 gives 0.35 * 600 = 210.
                                    double currentLoad = (currentStatusParams.m_percentLoad / 100.0) * currentStatusParams.m_config_active_power;

                                    DateTime dtReadTime = System.DateTime.Now;
                                    // Passes false as the last argument, where
                                    // CloseAllCurrentStatusOperations passes true for the reading
                                    // taken on stop.
                                    controllerObj.UpdateStatusOnLoadChange(Convert.ToInt32(currentStatusParams.m_percentLoad), currentLoad, dtReadTime, false);

                                    // Cleared only after the controller call succeeds. If
                                    // UpdateStatusOnLoadChange throws, the next tick logs again as
                                    // a first poll.
                                    if (Helper.blnIsFirstTimePoll) { Helper.blnIsFirstTimePoll = false; }
                                    
                                    if (blnIsDateTransition)
                                    {
                                        // On a new day, this opens a new day's record and moves
                                        // old entries. It then runs the synchronizer with the
                                        // date-transition flag, so the Sunday post and the flag
                                        // reset can occur. A synchronizer failure is logged and
                                        // polling continues.
                                        UpdateDatabaseOnDateTransition(false);
                                        try
                                        {
                                            InitiateDataSynchronizer(true);
                                        }
                                        catch (Exception ex)
                                        {
                                            Helper.objLogger.LogError("HostApplication", "DataPoller", ex, "Data synchronizer encountered an exception. Polling for load changes will go on. Exception Message: " + ex.Message);
                                        }
                                    }
                                }
                            }

                            UPSConfigurationChanges upsConfiguration = new UPSConfigurationChanges();

                            // Configuration is read on every tick, independent of the load branch
                            // above, and compared with the values last submitted.
                            int greenModeStatus   = controllerObj.GetCurrentGreenModeStatus();
                            int thresholdValue    = controllerObj.GetClientLoadThresholdValue();                                
                            int turnOnDelay = -1;
                            int turnOffDelay = -1;

                            upsConfiguration.GreenMode            = greenModeStatus;
                            upsConfiguration.ClientLoadThreshold  = thresholdValue;
                            controllerObj.GetTurnonAndTurnoffDelayValues(out turnOnDelay, out turnOffDelay);
                            
                            upsConfiguration.UPSTurnOnDelay = turnOnDelay;
                            upsConfiguration.UPSTurnOffDelay = turnOffDelay;

                            // If any one of the four values differs, all four are submitted
                            // together and then become the new baseline.
                            if ((upsConfiguration.GreenMode != previousGreenModeStatus) || (upsConfiguration.ClientLoadThreshold != previousThresholdValue) ||
                                (upsConfiguration.UPSTurnOnDelay != previousUPSOutletTurnOnDelay) || (upsConfiguration.UPSTurnOffDelay != previousUPSOutletTurnOffDelay))
                            {
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Detected change in one of the following ups configurations: ");
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Previous green mode state was < " + previousGreenModeStatus.ToString() +
                                                                " > and current state is <" + greenModeStatus.ToString() + ">. ");
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Previous client load threshold value was <" + previousThresholdValue.ToString() +
                                                                "> and current client load threshold value is <" + thresholdValue.ToString() + ">");
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Previous UPS Outlet turn on delay was <" + previousUPSOutletTurnOnDelay.ToString() +
                                                                "> and current UPS outlet turn on delay value is <" + upsConfiguration.UPSTurnOnDelay.ToString() + ">");
                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Previous UPS Outlet turn off delay was <" + previousUPSOutletTurnOffDelay.ToString() +
                                                                "> and current client load threshold value is <" + upsConfiguration.UPSTurnOffDelay.ToString() + ">");

                                // The baseline is updated before the submission. If the submission
                                // throws, the change is not submitted again on later ticks.
                                previousGreenModeStatus= upsConfiguration.GreenMode;
                                previousThresholdValue = upsConfiguration.ClientLoadThreshold;
                                previousUPSOutletTurnOnDelay = upsConfiguration.UPSTurnOnDelay;
                                previousUPSOutletTurnOffDelay = upsConfiguration.UPSTurnOffDelay;

                                Helper.objLogger.LogInformation("HostApplication", "DataPoller", "Proceeding with submitting the green mode status and threhold values to DALDARA database.");
                                controllerObj.SubmitGreenModeStateAndThresholdChangeToDALDARA(upsConfiguration);
                            }                               

                            // Updated only on ticks where the device is present. After an outage,
                            // the first tick's comparisons therefore span the whole outage, and an
                            // outage that crosses midnight is seen as a date transition.
                            serviceStartDateTime = System.DateTime.Now;

                            // Once the counter reaches the maximum it is reset to 0, so the next
                            // tick counts 1 and skips the time check.
                            if (Helper.totalDataPollsPerMinute >= Helper.MAX_POSSIBLE_POLLS_PER_MINUTE)
                            {
                                Helper.totalDataPollsPerMinute = 0;
                            }
                        }
                        else
                        {
                            // Warns once per outage. Events are still fetched on every tick while
                            // the device is absent.
                            if (!Helper.blnIsErrorAlreadyLogged)
                            {
                                Helper.objLogger.LogWarning("HostApplication", "DataPoller", "DALDARA Data Service has lost connectivity with the UPS. Current load change will not be recorded until the connection with the UPS is established.");
                                Helper.blnIsErrorAlreadyLogged = true;
                            }

                            ArrayList eventHandles = new ArrayList();
                            objUIControl.MGDGetEvents(eventHandles);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "DataPoller", ex, "Application encountered an exception. Inner Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// On service stop, no new day record is created. In both cases old entries are moved, and
        /// the flag is passed through to the controller.
        /// </summary>
        private static void UpdateDatabaseOnDateTransition(bool blnIsCalledOnServiceStop)
        {
            if (!blnIsCalledOnServiceStop)
            {
                controllerObj.CreateNewRecordInLogForANewDay();
            }

            Helper.objLogger.LogInformation("HostApplication", "CloseAllCurrentStatusOperations", "Calling MoveOldEntriesToLogState()");
            controllerObj.MoveOldEntriesToLogState(blnIsCalledOnServiceStop);
        }

        /// <summary>
        /// Takes a last status reading with the final flag set to true and moves old entries. It
        /// times the whole step in milliseconds for the log. It writes whatever reading the backend
        /// returns, without the device-present or -1 checks that DataPoller applies.
        /// </summary>
        internal static void CloseAllCurrentStatusOperations(bool blnIsOnServiceStop)
        {
            try
            {
                Helper.objLogger.LogInformation("HostApplication", "CloseAllCurrentStatusOperations", "IsOnServiceStop: " + blnIsOnServiceStop.ToString());

                DateTime dtStart = DateTime.Now;
                ArrayList eventHandles = new ArrayList();
                objUIControl.MGDGetEvents(eventHandles);
                objUIControl.GetCurrentStatus(currentStatusParams);

                // percentLoad is overwritten here as well, so afterwards it holds the final
                // reading.
                percentLoad = currentStatusParams.m_percentLoad;
                double currentLoad = (currentStatusParams.m_percentLoad / 100.0) * currentStatusParams.m_config_active_power;

                DateTime dtReadTime = DateTime.Now;
                Helper.objLogger.LogInformation("HostApplication", "CloseAllCurrentStatusOperations", "Calling Update Status on Load Changed");
                controllerObj.UpdateStatusOnLoadChange(Convert.ToInt32(currentStatusParams.m_percentLoad), currentLoad, dtReadTime, true);

                Helper.objLogger.LogInformation("HostApplication", "CloseAllCurrentStatusOperations", "Calling UpdateDatabaseOnDateTransition(true)");
                // Passing true skips creating a new day record.
                UpdateDatabaseOnDateTransition(true);
                DateTime dtStop = DateTime.Now;
                TimeSpan dt = dtStop.Subtract(dtStart);
                Helper.objLogger.LogInformation("HostApplication", "CloseAllCurrentStatusOperations", "Total Time Taken to Move Data: " + dt.TotalMilliseconds.ToString());
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "CloseAllCurrentStatusOperations", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }

        /// <summary>
        /// The polling timer is stopped only if it is still enabled. The one-shot starter and the
        /// cleanup timer are stopped whenever they exist, whether or not they are running.
        /// </summary>
        internal static void StopAllTimers()
        {
            try
            {
                if (Helper.currStatusPollingTimer != null)
                {
                    if (Helper.currStatusPollingTimer.Enabled)
                    {
                        Helper.currStatusPollingTimer.Enabled = false;
                        Helper.currStatusPollingTimer.Stop();                        
                    }
                }
                if (Helper.pollerInitiator != null)
                {
                    Helper.pollerInitiator.Stop();
                }
                if (Helper.footPrintsCleanUpTimer != null)
                {
                    Helper.footPrintsCleanUpTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                Helper.objLogger.LogError("HostApplication", "StopAllTimers", ex, "Application encountered an exception. Exception Message: " + ex.Message);
            }
        }
    }
}
