/*
 * Holds per-country display settings as a plain mutable object: a currency symbol and two
 * integers, with no validation or behavior of its own.
 */
namespace DALDARA.EnergyUsageManager
{
    public class MiscParameters
    {
        private string currencySymbol = string.Empty;

        public string CurrencySymbol
        {
            get { return currencySymbol; }
            set { currencySymbol = value; }
        }

        /// <summary>
        /// Stays -1 until a value is assigned, and the same holds for displayLeft below.
        /// </summary>
        private int estimated = -1;

        public int Estimated
        {
            get { return estimated; }
            set { estimated = value; }
        }

        private int displayLeft = -1;

        public int DisplayLeft
        {
            get { return displayLeft; }
            set { displayLeft = value; }
        }
    }
}
