using System.Linq;

namespace DALDARA.EnergyUsageManager
{
    /// <summary>
    /// While connecting, we need to ensure the UPS configured with 
    /// our software from remote, as a UPS administrator, configured it.
    /// </summary>
    class UPSConfigurationChanges
    {
        /// <summary>
        /// All four fields default to 0, so an instance left untouched reports green mode 0, a zero
        /// threshold and zero delays.
        /// </summary>
        private int greenMode;

        public int GreenMode
        {
            get { return greenMode; }
            set { greenMode = value; }
        }

        private int clientLoadThreshold;

        public int ClientLoadThreshold
        {
            get { return clientLoadThreshold; }
            set { clientLoadThreshold = value; }
        }

        private int upsTurnOnDelay;

        public int UPSTurnOnDelay
        {
            get { return upsTurnOnDelay; }
            set { upsTurnOnDelay = value; }
        }

        private int upsTurnOffDelay;

        public int UPSTurnOffDelay
        {
            get { return upsTurnOffDelay; }
            set { upsTurnOffDelay = value; }
        }
    }
}
