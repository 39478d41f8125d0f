namespace DALDARA.EnergyUsageManager
{
    /// <summary>
    /// Holds one usage figure with its cost and CO2 equivalents. Setters store any value unchecked,
    /// negatives and NaN included, and every field starts at 0 until set.
    /// </summary>
    public class EnergyLogInfo
    {
        // Energy (in KWH) Consumed till current instance
        private double energyConsumed;

        public double EnergyConsumed
        {
            get { return energyConsumed; }
            set { energyConsumed = value; }
        }

        // Cumulative cost till now
        private double totalCost;

        public double TotalCost
        {
            get { return totalCost; }
            set { totalCost = value; }
        }


        // Kg of CO2 (Carbon emmision)
        private double carbonEmission;

        public double CarbonEmission
        {
            get { return carbonEmission; }
            set { carbonEmission = value; }
        }

        // Miles for medium sized car to drive, to produce equivalent CO2
        private double milesForMediumSizedCar;

        public double MilesForMediumSizedCar
        {
            get { return milesForMediumSizedCar; }
            set { milesForMediumSizedCar = value; }
        }

        // No of Trees to be planted to absorb the CO2
        private double numberOfTreesToBePlanted;

        /// <summary>
        /// This is a double, so a fractional tree count is stored as is and not rounded.
        /// </summary>
        public double NumberOfTreesToBePlanted
        {
            get { return numberOfTreesToBePlanted; }
            set { numberOfTreesToBePlanted = value; }
        }

        // Hours for CFL bulb to emit equivalent amount of light
        private double hoursForCFlBulb;

        public double HoursForCFLBulb
        {
            get { return hoursForCFlBulb; }
            set { hoursForCFlBulb = value; }
        }
    }
}
