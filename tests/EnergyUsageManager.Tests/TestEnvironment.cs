/*
 * Rebuilds, before each test, the state the energy service expects: a database created by sqlite3
 * from EnergyLog.sql, the PCPE registry keys, a UPS status file and no cached controller. Reset
 * calls StopTimers first, so that no poll is writing while the files are deleted. The remaining
 * helpers read and write the database over ODBC, read the log, and wait on work done by other
 * threads. Test parallelization is switched off because all tests share these files, registry keys
 * and static fields.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALDARA.EnergyUsageManager.Tests
{
    /// <summary>
    /// What the installer and a fresh process give the service: EnergyLog.mdb made from EnergyLog.sql,
    /// the registry settings, a UPS status file and no controller that cached an older database.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static readonly string Folder = Helper.GetAssemblyPath();
        internal static readonly string DatabaseFile = Path.Combine(Folder, "EnergyLog.mdb");
        internal static readonly string LogFile = Path.Combine(Folder, "PCPELog.txt");
        /// <summary>
        /// StopTimers reads this private static field to find a controller that may be mid-poll,
        /// and Reset clears it so the next use builds a controller over the new database.
        /// </summary>
        private static readonly FieldInfo ControllerField = typeof(EnergyUsageController).GetField("dbControllerSelfReff", BindingFlags.NonPublic | BindingFlags.Static);

        internal static void Reset()
        {
            StopTimers();
            File.Delete(DatabaseFile);
            File.Delete(LogFile);
            // Runs with the test folder as working directory, so both relative names resolve
            // there; a nonzero exit fails the test before any registry work.
            Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", "EnergyLog.mdb \".read EnergyLog.sql\"") { WorkingDirectory = Folder, UseShellExecute = false });
            sqlite.WaitForExit();
            Assert.Equal(0, sqlite.ExitCode);

            // Passing false means a missing tree is not an error, so this works on the first run
            // too.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DALDARA", false);
            RegistryKey baseKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DALDARA\PCPE");
            // The path is stored with a trailing slash.
            baseKey.SetValue("InstallPath", Folder + "/");
            baseKey.CreateSubKey("WebServices");
            baseKey.CreateSubKey("Technical Data").SetValue("TestUsage", 1);
            RegistryKey settings = baseKey.CreateSubKey("Settings");
            settings.SetValue("AdvancedUPS", 0);
            settings.SetValue("Application Data Collection", 0);
            settings.SetValue("IsCostPerUnitCustomized", 0);

            WriteUpsStatus(25, 600);
            // Nulling the static field drops the controller tied to the deleted database.
            ControllerField.SetValue(null, null);
            Helper.blnIsFirstTimePoll = true;
            Helper.blnIsForwardDateTransition = true;
        }

        internal static void StopTimers()
        {
            // Disposing a System.Timers.Timer stops further Elapsed events but does not wait for a
            // handler already running.
            foreach (System.Timers.Timer timer in new[] { Helper.currStatusPollingTimer, Helper.pollerInitiator, Helper.footPrintsCleanUpTimer })
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
            Helper.currStatusPollingTimer = null;

            // a poll already running holds the controller's lock until it ends
            object controller = ControllerField.GetValue(null);
            if (controller != null)
            {
                // The empty body only waits until any other holder releases the lock.
                lock (controller)
                {
                }
            }
        }

        internal static RegistryKey Key(string subKey)
        {
            // Opened writable so tests can change values; a missing subkey gives null.
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DALDARA\PCPE\" + subKey, true);
        }

        internal static void WriteUpsStatus(double percentLoad, double activePower)
        {
            // Invariant culture keeps the decimal point, so 25.5 is written as 25.5, not 25,5;
            // WriteUpsStatus(25, 600) writes two lines, PercentLoad=25 and ActivePower=600,
            // replacing the file.
            File.WriteAllText(Environment.GetEnvironmentVariable("UPS_STATUS_FILE"),
                              string.Format(CultureInfo.InvariantCulture, "PercentLoad={0}\nActivePower={1}\n", percentLoad, activePower));
        }

        // a date as the Access driver stand-in stores it
        internal static string Sql(DateTime dateTime)
        {
            // Uses the 24-hour clock, so 2:03:09 p.m. with 7 ms ends in 14:03:09.007'.
            return "'" + dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }

        internal static DataTable Query(string strSql)
        {
            DataTable table = new DataTable();
            using (OdbcConnection connection = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + DatabaseFile))
            {
                // Fill opens and closes the connection itself.
                new OdbcDataAdapter(strSql, connection).Fill(table);
            }
            return table;
        }

        internal static void Execute(string strSql)
        {
            using (OdbcConnection connection = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + DatabaseFile))
            {
                // Unlike Fill, a command needs the connection opened first; the affected row count
                // is discarded.
                connection.Open();
                new OdbcCommand(strSql, connection).ExecuteNonQuery();
            }
        }

        internal static string Logged()
        {
            if (!File.Exists(LogFile))
            {
                return string.Empty;
            }
            // shared for writing, so that the logger can go on appending while the test reads
            using (StreamReader reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        // waits up to 10 s for what another thread does
        internal static void WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
            // Checked once more after the loop, so a timeout fails the assertion.
            Assert.True(condition());
        }

        // HostApplication.Start and the controller's post methods end by aborting their own thread.
        internal static void RunOnThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.Start();
            // Join waits for that end on a separate thread, so the abort never reaches the test's
            // own thread.
            thread.Join();
        }
    }
}
