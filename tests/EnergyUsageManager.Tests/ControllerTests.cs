/*
 * Exercises the public calls of EnergyUsageController against the database and registry that
 * TestEnvironment resets, after HostApplication.Start has run on its own thread. Each test puts
 * rows in through SQL helpers, calls the controller, then checks the returned figures and what was
 * stored in the tables or the Settings key.
 */
using System;
using System.Data;
using Xunit;

namespace DALDARA.EnergyUsageManager.Tests
{
    // The public calls the tray application makes on EnergyUsageController.
    public class ControllerTests : IDisposable
    {
        private readonly EnergyUsageController controller;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a reset environment and a
        /// fresh Start before it takes the controller.
        /// </summary>
        public ControllerTests()
        {
            TestEnvironment.Reset();
            TestEnvironment.RunOnThread(HostApplication.Start);
            controller = EnergyUsageController.GetInstance();
        }

        public void Dispose()
        {
            TestEnvironment.StopTimers();
        }

        private static DataRow Country(string strCountry)
        {
            // Takes the first row for the code; a code with no row makes Rows[0] throw, so only
            // codes the CountryCostMap table holds are passed.
            return TestEnvironment.Query("SELECT * FROM CountryCostMap WHERE Country = '" + strCountry + "'").Rows[0];
        }

        private static void InsertLogRow(int daysAgo, double energyConsumed, double energyCost)
        {
            // Columns in table order are date, energy consumed, unit cost fixed at 0.25, energy
            // cost and 'False' for not yet submitted, so InsertLogRow(1, 2, 0.5) gives yesterday,
            // 2, 0.25, 0.5, 'False'.
            TestEnvironment.Execute("INSERT INTO EnergyUsageLog VALUES (" + TestEnvironment.Sql(DateTime.Today.AddDays(-daysAgo)) + ", " +
                                    energyConsumed + ", 0.25, " + energyCost + ", 'False')");
        }

        [Fact]
        public void UsageReportSumsTheDaysAndWorksOutTheGreenFigures()
        {
            // Rows one and three days ago fall inside the seven-day report (2 + 1 = 3 energy, 0.5
            // + 0.25 = 0.75 cost); the row ten days ago is left to the one-day range, whose trees
            // figure is scaled by 365 where the seven-day one uses 52.
            InsertLogRow(1, 2, 0.5);
            InsertLogRow(3, 1, 0.25);
            InsertLogRow(10, 4, 1);
            DataRow us = Country("US");
            double co2 = 3 * (double)us["Co2Emissions"];

            EnergyLogInfo lastWeek = controller.GetTotalCostAndEnergyConsumedFromLog(7);
            EnergyLogInfo oneDay = controller.GetTotalCostAndEnergyConsumedFromLog(DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-10));

            Assert.Equal(3, lastWeek.EnergyConsumed, 9);
            Assert.Equal(0.75, lastWeek.TotalCost, 9);
            Assert.Equal(co2, lastWeek.CarbonEmission, 9);
            Assert.Equal(co2 / (double)us["CarEmissions"], lastWeek.MilesForMediumSizedCar, 9);
            Assert.Equal(co2 / (double)us["TreesAbsorbtion"] * 52, lastWeek.NumberOfTreesToBePlanted, 9);
            Assert.Equal(3 / (double)us["BulbUsage"] * 1000, lastWeek.HoursForCFLBulb, 9);
            Assert.Equal(4, oneDay.EnergyConsumed, 9);
            Assert.Equal(4 * (double)us["Co2Emissions"] / (double)us["TreesAbsorbtion"] * 365, oneDay.NumberOfTreesToBePlanted, 9);
        }

        [Fact]
        public void FirstDayOfInstallOnlyWithOneLogRow()
        {
            // After a reset and Start the log holds only today's row, so one more row ends the
            // first day.
            Assert.True(controller.IsFirstDayOfInstall());
            InsertLogRow(1, 2, 0.5);
            Assert.False(controller.IsFirstDayOfInstall());
        }

        [Fact]
        public void UpdatingTheCostSetsTodayAndMarksItCustomised()
        {
            // The assertions expect the new cost in today's log row, IsCostPerUnitCustomized set
            // to 1, and the country's own UnitCost kept as the default.
            controller.UpdateCostPerUnit(0.3, false);

            Assert.Equal(0.3, TestEnvironment.Query("SELECT Cost FROM EnergyUsageLog").Rows[0][0]);
            Assert.Equal(0.3, controller.GetConfiguredCostPerUnitPower());
            Assert.Equal(1, TestEnvironment.Key("Settings").GetValue("IsCostPerUnitCustomized"));
            Assert.Equal(Country("US")["UnitCost"], controller.GetDefaultCostPerUnitPower());
        }

        [Fact]
        public void ACostNotAboveZeroIsRefused()
        {
            double before = controller.GetConfiguredCostPerUnitPower();

            controller.UpdateCostPerUnit(0, false);
            controller.UpdateCostPerUnit(-0.1, false);

            Assert.Equal(before, controller.GetConfiguredCostPerUnitPower());
            Assert.Equal(0, TestEnvironment.Key("Settings").GetValue("IsCostPerUnitCustomized"));
        }

        [Fact]
        public void CountryDisplayFactorsComeFromCountryCostMap()
        {
            DataRow de = Country("DE");

            MiscParameters misc = controller.GetOtherMiscellaneousParamsForAGivenCountry("DE");

            Assert.Equal(de["Co2Emissions"], controller.GetCO2EmissionFactorForAGivenCountry("DE"));
            Assert.Equal(new object[] { "€", 0, 0 }, new object[] { misc.CurrencySymbol, misc.DisplayLeft, misc.Estimated });
            // An unknown code gives -1 for the CO2 factor and null for the display parameters.
            Assert.Equal(-1, controller.GetCO2EmissionFactorForAGivenCountry("XX"));
            Assert.Null(controller.GetOtherMiscellaneousParamsForAGivenCountry("XX"));
        }
    }
}
