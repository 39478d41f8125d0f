/*
 * Checks the jobs that reach the DALDARA web server, with the server program from stubs running
 * in-process on a free loopback port. The server starts once for the class; each test resets the
 * environment, deletes the record file and rewrites the WebServices and Settings values, then
 * reads back what the server recorded and what the service logged or stored.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DALDARA.EnergyUsageManager.Tests
{
    // Jobs that talk to the DALDARA web server, with its stand-in on a loopback port as the peer.
    public class DaldaraServerTests : IDisposable
    {
        private static readonly string RecordFile = Path.Combine(TestEnvironment.Folder, "DaldaraPosts.log");
        /// <summary>
        /// Static initialisers run in textual order, so RecordFile is set before StartServer hands
        /// it to the server thread; one server is shared by every test of the class.
        /// </summary>
        private static readonly int Port = StartServer();

        private static int StartServer()
        {
            // Binding port 0 lets the system pick a free port, which is read back and released so
            // HttpListener can take it.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            new Thread(() => DaldaraServer.Program.Main(new[] { port.ToString(), RecordFile })) { IsBackground = true }.Start();
            // The server gives no sign that it is listening, so this pause is the only wait before
            // the first request.
            Thread.Sleep(500);
            return port;
        }

        public DaldaraServerTests()
        {
            TestEnvironment.Reset();
            // Clears earlier posts so Received sees only this test's; File.Delete does nothing
            // when the file is absent.
            File.Delete(RecordFile);
            TestEnvironment.Key("WebServices").SetValue("DaldaraWebServer", "http://127.0.0.1:" + Port + "/");
            TestEnvironment.Key("WebServices").SetValue("EnergyParams", "energyparams.php");
            TestEnvironment.Key("WebServices").SetValue("EnergyUsage", "energyusage.php");
            TestEnvironment.Key("WebServices").SetValue("GreenFeatures", "greenfeatures.php");
            // These settings feed the green post: StartSubmitsTheGreenConfiguration expects 20, 30
            // and 60 back as ClientLoadThreshold, ControlledTurnOnDelay and
            // ControlledTurnOffDelay.
            TestEnvironment.Key("Settings").SetValue("Application Data Collection", 1);
            TestEnvironment.Key("Settings").SetValue("AdvancedUPS", 1);
            TestEnvironment.Key("Settings").SetValue("IsGreenModeEnabled", 1);
            TestEnvironment.Key("Settings").SetValue("ClientLoadThreshold", 20);
            TestEnvironment.Key("Settings").SetValue("UPSOutletsTurnOnDelay", 30);
            TestEnvironment.Key("Settings").SetValue("UPSOutletsTurnOffDelay", 60);
        }

        public void Dispose()
        {
            TestEnvironment.StopTimers();
        }

        private static string Received()
        {
            return File.Exists(RecordFile) ? File.ReadAllText(RecordFile) : string.Empty;
        }

        // Start ends by handing the green configuration to a post thread; its outcome is logged.
        private static void StartAndWaitForTheGreenPost()
        {
            TestEnvironment.RunOnThread(HostApplication.Start);
            // Either log text ends the wait, so a refused green configuration ends it as well as a
            // finished post.
            TestEnvironment.WaitFor(() => TestEnvironment.Logged().Contains("information to DALDARA was") || TestEnvironment.Logged().Contains("is either null or invalid"));
        }

        [Fact]
        public void StartSynchronisesTheCountryFactorsFromTheServer()
        {
            StartAndWaitForTheGreenPost();

            DataRow us = TestEnvironment.Query("SELECT * FROM CountryCostMap WHERE Country = 'US'").Rows[0];
            Assert.Equal(new object[] { 0.1748, 0.367, 0.4, 22.0, 14.0, DateTime.Today },
                         new[] { us["UnitCost"], us["Co2Emissions"], us["CarEmissions"], us["TreesAbsorbtion"], us["BulbUsage"], us["SyncDate"] });
        }

        [Fact]
        public void SynchronisingKeepsTheUnitCostTheUserCustomised()
        {
            TestEnvironment.Key("Settings").SetValue("IsCostPerUnitCustomized", 1);
            // With the flag set the synchroniser must keep the customised 0.3 UnitCost while still
            // taking the server's Co2Emissions.
            TestEnvironment.Execute("UPDATE CountryCostMap SET UnitCost = 0.3 WHERE Country = 'US'");

            StartAndWaitForTheGreenPost();

            DataRow us = TestEnvironment.Query("SELECT * FROM CountryCostMap WHERE Country = 'US'").Rows[0];
            Assert.Equal(0.3, us["UnitCost"]);
            Assert.Equal(0.367, us["Co2Emissions"]);
        }

        [Fact]
        public void StartSubmitsTheGreenConfiguration()
        {
            StartAndWaitForTheGreenPost();

            Assert.Contains("Posting green mode status and client load threshold information to DALDARA was successful.", TestEnvironment.Logged());
            Assert.Contains("POST /greenfeatures.php MasterControlled=1&ClientLoadThreshold=20&ControlledTurnOnDelay=30&ControlledTurnOffDelay=60 -> 1", Received());
        }

        [Fact]
        public void AGreenConfigurationWithANegativeDelayIsNotSent()
        {
            // A negative off delay must make the service refuse the configuration before posting,
            // so the server records no greenfeatures request.
            TestEnvironment.Key("Settings").SetValue("UPSOutletsTurnOffDelay", -5);

            StartAndWaitForTheGreenPost();

            Assert.Contains("'upsConfigParamsObject' is either null or invalid", TestEnvironment.Logged());
            Assert.DoesNotContain("greenfeatures", Received());
        }

        [Fact]
        public void WeeklyPostSumsEachEarlierWeekAndMarksItsRowsSubmitted()
        {
            // DayOfWeek counts Sunday as 0, so this is the Sunday two weeks before this week's: on
            // a Wednesday, today minus 17 days. The first week's Monday and Wednesday rows sum to
            // 1.5 + 0.5 = 2 energy and 0.25 + 0.125 = 0.375 cost, the second week's Tuesday row
            // gives 3 and 0.5, and each post carries its week's Sunday as LOGDate.
            DateTime firstSunday = DateTime.Today.AddDays(-14 - (int)DateTime.Today.DayOfWeek);
            DateTime secondSunday = firstSunday.AddDays(7);
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(firstSunday.AddDays(1)) + ", 1.5, 0.2, 0.25, 'False')");
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(firstSunday.AddDays(3)) + ", 0.5, 0.2, 0.125, 'False')");
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(secondSunday.AddDays(2)) + ", 3, 0.2, 0.5, 'False')");

            TestEnvironment.RunOnThread(EnergyUsageController.GetInstance().PostEnergyUsageLogDataToDALDARAServerWeekly);

            Assert.Contains("POST /energyusage.php LOGDate=" + firstSunday.ToShortDateString() + "&EnergyConsumed=2&EnergyCost=0.375 -> 1", Received());
            Assert.Contains("POST /energyusage.php LOGDate=" + secondSunday.ToShortDateString() + "&EnergyConsumed=3&EnergyCost=0.5 -> 1", Received());
            // Every row of both weeks must be marked submitted once its week is posted.
            Assert.Empty(TestEnvironment.Query("SELECT * FROM EnergyUsageLog WHERE SubmittedToDALDARA <> 'True'").Rows);
        }
    }
}
