/*
 * Drives HostApplication's start, polling, stop and change of date against the database, registry
 * and UPS status file that TestEnvironment resets before each test. The polling step is called
 * directly as StartPollingTimer(null, null), and the private static serviceStartDateTime is set by
 * reflection so that a poll seems to follow one from an earlier day; timers are stopped before
 * rows are read so no poll changes them midway.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Xunit;

namespace DALDARA.EnergyUsageManager.Tests
{
    public class ServiceTests : IDisposable
    {
        public ServiceTests()
        {
            TestEnvironment.Reset();
        }

        public void Dispose()
        {
            TestEnvironment.StopTimers();
        }

        [Fact]
        public void FirstStartLogsTodayAtTheCountryUnitCost()
        {
            TestEnvironment.RunOnThread(HostApplication.Start);

            DataTable log = TestEnvironment.Query("SELECT * FROM EnergyUsageLog");
            // The tests take US as the reset environment's country, so its UnitCost is the one a
            // first start must copy into today's row.
            object usUnitCost = TestEnvironment.Query("SELECT UnitCost FROM CountryCostMap WHERE Country = 'US'").Rows[0][0];
            Assert.Single(log.Rows);
            Assert.Equal(DateTime.Today, log.Rows[0]["LOGDate"]);
            Assert.Equal(usUnitCost, log.Rows[0]["Cost"]);
            Assert.Equal(1, TestEnvironment.Key("Settings").GetValue("ApplicationStartCount"));
            Assert.Equal("EN", TestEnvironment.Key("Settings").GetValue("ProductLanguage"));
        }

        [Fact]
        public void FirstStartInACountryWithoutFactorsGoesOnWithoutAnError()
        {
            // Without a US row the first start has no unit cost to copy, yet it must log no ERROR
            // and still set ProductLanguage.
            TestEnvironment.Execute("DELETE FROM CountryCostMap WHERE Country = 'US'");

            TestEnvironment.RunOnThread(HostApplication.Start);

            Assert.DoesNotContain("ERROR", TestEnvironment.Logged());
            Assert.Equal("EN", TestEnvironment.Key("Settings").GetValue("ProductLanguage"));
        }

        [Fact]
        public void LaterStartMovesEarlierRowsIntoTheirDayAndCarriesTheCustomisedCost()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // A start count of 1 makes this a later start, and the customised flag makes it carry
            // yesterday's cost 0.2 into today's row rather than the country's.
            TestEnvironment.Key("Settings").SetValue("ApplicationStartCount", 1);
            TestEnvironment.Key("Settings").SetValue("IsCostPerUnitCustomized", 1);
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(yesterday) + ", NULL, 0.2, 0, 'False')");
            // The fifth and sixth values are the row's hours and kWh: 8:00 to 10:00 is 2 h and 0.5
            // kWh, 10:00 to 11:00 is 1 h and 0.25 kWh, so yesterday should total 0.75 kWh and 0.75
            // × 0.2 = 0.15 in cost.
            TestEnvironment.Execute("INSERT INTO CurrentEnergyUsage VALUES (" + TestEnvironment.Sql(yesterday.AddHours(8)) + ", " +
                                    TestEnvironment.Sql(yesterday.AddHours(10)) + ", 25, 250, 2, 0.5)");
            TestEnvironment.Execute("INSERT INTO CurrentEnergyUsage VALUES (" + TestEnvironment.Sql(yesterday.AddHours(10)) + ", " +
                                    TestEnvironment.Sql(yesterday.AddHours(11)) + ", 25, 250, 1, 0.25)");

            TestEnvironment.RunOnThread(HostApplication.Start);

            Assert.Empty(TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage WHERE StartTime < " + TestEnvironment.Sql(DateTime.Today)).Rows);
            DataTable log = TestEnvironment.Query("SELECT * FROM EnergyUsageLog ORDER BY LOGDate");
            Assert.Equal(2, log.Rows.Count);
            Assert.Equal(0.75, (double)log.Rows[0]["EnergyConsumed"], 9);
            Assert.Equal(0.15, (double)log.Rows[0]["EnergyCost"], 9);
            Assert.Equal(DateTime.Today, log.Rows[1]["LOGDate"]);
            Assert.Equal(0.2, log.Rows[1]["Cost"]);
            Assert.Equal(2, TestEnvironment.Key("Settings").GetValue("ApplicationStartCount"));
        }

        [Fact]
        public void RestartOnTheInstallDayKeepsTheCustomisedCostWithoutAnError()
        {
            TestEnvironment.Key("Settings").SetValue("ApplicationStartCount", 1);
            TestEnvironment.Key("Settings").SetValue("IsCostPerUnitCustomized", 1);
            // Today's row already exists, so the start must not add a second one and must keep its
            // cost 0.18.
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(DateTime.Today) + ", NULL, 0.18, 0, 'False')");

            TestEnvironment.RunOnThread(HostApplication.Start);

            Assert.DoesNotContain("ERROR", TestEnvironment.Logged());
            Assert.Equal(0.18, TestEnvironment.Query("SELECT Cost FROM EnergyUsageLog").Rows[0][0]);
        }

        [Fact]
        public void StopClosesTheOpenRowAndMovesTheDayIntoTheLog()
        {
            DateTime now = DateTime.Now;
            TestEnvironment.Execute("INSERT INTO CurrentEnergyUsage VALUES (" + TestEnvironment.Sql(now.AddHours(-3)) + ", " +
                                    TestEnvironment.Sql(now.AddHours(-1)) + ", 25, 250, 2, 0.5)");
            // A closed row of 0.5 kWh plus a row open since an hour ago at 300 W; closing it on
            // stop adds 300 × 1 / 1000 = 0.3 kWh, so the day reaches 0.8 kWh, and the bound 0.801
            // allows 0.001 kWh more, about 12 seconds at 300 W.
            TestEnvironment.Execute("INSERT INTO CurrentEnergyUsage (StartTime, PercentLoad, Load) VALUES (" + TestEnvironment.Sql(now.AddHours(-1)) + ", 50, 300)");
            TestEnvironment.RunOnThread(HostApplication.Start);
            HostApplication.StartPollingTimer(null, null);

            HostApplication.Stop(false);

            Assert.Empty(TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage").Rows);
            DataRow today = TestEnvironment.Query("SELECT * FROM EnergyUsageLog").Rows[0];
            double energy = (double)today["EnergyConsumed"];
            Assert.InRange(energy, 0.8, 0.801);
            Assert.Equal(energy * (double)today["Cost"], (double)today["EnergyCost"], 9);
        }

        [Fact]
        public void PollerClosesTheRowAndOpensANewOneAtEachLoadChange()
        {
            TestEnvironment.RunOnThread(HostApplication.Start);
            HostApplication.StartPollingTimer(null, null);
            TestEnvironment.WaitFor(() => TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage").Rows.Count == 1);

            // 50 percent of 600 W gives the new load of 300 W; the change must close the first row
            // and open a second.
            TestEnvironment.WriteUpsStatus(50, 600);
            TestEnvironment.WaitFor(() => TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage").Rows.Count == 2);
            TestEnvironment.StopTimers();

            DataTable rows = TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage ORDER BY StartTime");
            DataRow closed = rows.Rows[0];
            DataRow opened = rows.Rows[1];
            double hours = (double)closed["Duration"];
            Assert.Equal(150.0, closed["Load"]);
            Assert.Equal((((DateTime)closed["EndTime"]) - (DateTime)closed["StartTime"]).TotalHours, hours, 0.000001);
            // The closed row ran at 150 W, so its kWh are 150 × hours / 1000.
            Assert.Equal(150 * hours / 1000, (double)closed["EnergyConsumed"], 12);
            Assert.Equal(new object[] { 50, 300.0, DBNull.Value }, new[] { opened["PercentLoad"], opened["Load"], opened["EndTime"] });
        }

        [Fact]
        public void AChangeOfDateMovesTheEarlierRowsIntoTheirDay()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(yesterday) + ", NULL, 0.2, 0, 'False')");
            TestEnvironment.Execute("INSERT INTO CurrentEnergyUsage (StartTime, PercentLoad, Load) VALUES (" + TestEnvironment.Sql(yesterday.AddHours(21)) + ", 25, 150)");
            TestEnvironment.RunOnThread(HostApplication.Start);
            // Setting the field to 23:00 yesterday makes the next poll see a change of date, which
            // must move yesterday's rows into yesterday's log row.
            typeof(HostApplication).GetField("serviceStartDateTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, yesterday.AddHours(23));
            // Taken before the poll, this is the least time the 150 W row from 21:00 can have run;
            // the upper bound is taken after the wait, so the energy must fall between 0.15 kW
            // times each.
            double minimumHours = (DateTime.Now - yesterday.AddHours(21)).TotalHours;

            HostApplication.StartPollingTimer(null, null);
            TestEnvironment.WaitFor(() => TestEnvironment.Query("SELECT * FROM CurrentEnergyUsage WHERE StartTime < " + TestEnvironment.Sql(DateTime.Today)).Rows.Count == 0);
            TestEnvironment.StopTimers();

            DataRow day = TestEnvironment.Query("SELECT * FROM EnergyUsageLog WHERE LOGDate = " + TestEnvironment.Sql(yesterday)).Rows[0];
            double energy = (double)day["EnergyConsumed"];
            Assert.InRange(energy, 0.15 * minimumHours, 0.15 * (DateTime.Now - yesterday.AddHours(21)).TotalHours);
            Assert.Equal(energy * 0.2, (double)day["EnergyCost"], 9);
            // The row left open for today keeps the 25 percent load.
            Assert.Equal(25, TestEnvironment.Query("SELECT PercentLoad FROM CurrentEnergyUsage").Rows[0][0]);
        }

        [Fact]
        public void ASynchroniserFailureNeitherKeepsPollingFromStartingNorRepeatsTheChangeOfDate()
        {
            FieldInfo lastPoll = typeof(HostApplication).GetField("serviceStartDateTime", BindingFlags.NonPublic | BindingFlags.Static);
            TestEnvironment.Key("Settings").SetValue("AdvancedUPS", 1);
            // A string where the other tests store the number 1; by the test's name this makes the
            // synchroniser fail, and Start must still enable the poller.
            TestEnvironment.Key("Settings").SetValue("Application Data Collection", "yes");

            TestEnvironment.RunOnThread(HostApplication.Start);
            Assert.True(Helper.pollerInitiator.Enabled);

            // Set to an hour before midnight; the wait ends only when a poll has moved the field
            // to today, so the change of date is handled once.
            lastPoll.SetValue(null, DateTime.Today.AddHours(-1));
            HostApplication.StartPollingTimer(null, null);
            TestEnvironment.WaitFor(() => ((DateTime)lastPoll.GetValue(null)).Date == DateTime.Today);
        }

        [Fact]
        public void HandedOverSettingsAreWrittenToTheRegistryAndTheStoreDeleted()
        {
            // The settings file holds KEY=VALUE lines; Start is expected to write each to its
            // Settings value (UpdatesAvailable 1, CurrentCountryInfo GB) and then delete the whole
            // folder.
            string strStore = TestEnvironment.Folder + "/\\DaldaraTempReg";
            Directory.CreateDirectory(strStore);
            File.WriteAllText(strStore + "\\DALDARASettings.txt", "DALDARA_AUTOUPDATE_UPDATEAVAILABLE=1\nDALDARA_CURRENT_COUNTRY_INFO=GB\n");

            TestEnvironment.RunOnThread(HostApplication.Start);

            TestEnvironment.WaitFor(() => !Directory.Exists(strStore));
            Assert.False(File.Exists(strStore + "\\DALDARASettings.txt"));
            Assert.Equal(1, TestEnvironment.Key("Settings").GetValue("UpdatesAvailable"));
            Assert.Equal("GB", TestEnvironment.Key("Settings").GetValue("CurrentCountryInfo"));
        }
    }
}
