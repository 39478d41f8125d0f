// Stand-in for UIControl.dll, the UPS device library (a device: not rebuilt here).
// It reads the UPS from the text file that the environment variable UPS_STATUS_FILE names, at every
// call: "PercentLoad=" and "ActivePower=" lines. The UPS is present while that file exists, so
// editing the file changes the load the data service sees.
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace UIControl
{
    /// <Class>
    /// Name:MGD_CurrStatus_Params
    /// Description:
    /// Current status of the UPS: percent load and configured active power (W).
    /// </Class>
    public class MGD_CurrStatus_Params
    {
        public double m_percentLoad;
        public double m_config_active_power;
    }

    /// <Class>
    /// Name:CUIControl
    /// Description:
    /// Access to the UPS, here through the status file.
    /// </Class>
    public class CUIControl
    {
        private static string GetStatusFile()
        {
            return Environment.GetEnvironmentVariable("UPS_STATUS_FILE");
        }

        public void Initialize()
        {
        }

        public void MGDGetEvents(ArrayList eventHandles)
        {
        }

        public bool MGDIsDevicePresent()
        {
            string strStatusFile = GetStatusFile();
            return (strStatusFile != null) && File.Exists(strStatusFile);
        }

        public void GetCurrentStatus(MGD_CurrStatus_Params currentStatusParams)
        {
            foreach (string strLine in File.ReadAllLines(GetStatusFile()))
            {
                string[] pair = strLine.Split('=');
                if (pair[0].Trim() == "PercentLoad")
                {
                    currentStatusParams.m_percentLoad = double.Parse(pair[1], CultureInfo.InvariantCulture);
                }
                else if (pair[0].Trim() == "ActivePower")
                {
                    currentStatusParams.m_config_active_power = double.Parse(pair[1], CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
