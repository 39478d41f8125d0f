namespace DALDARA.EnergyUsageManager
{
    /// <Class>
    /// Name:Constants
    /// Description:
    /// Values the energy usage controller compares with registry values and server answers.
    /// </Class>
    class Constants
    {
        // what the DALDARA web server answers when a post is accepted
        internal const int iSUCCESSFUL = 1;

        // IsCostPerUnitCustomized registry value
        internal const int iCostPerUnitCustomized = 1;
        internal const int iCostPerUnitNotCustomized = 0;

        // Application Data Collection registry value when the user allows submitting data to DALDARA
        internal const int iDataSubmitionToDALDARAEnabled = 1;

        // IsGreenModeEnabled registry value
        internal const int iGreenModeEnabled = 1;
        internal const int iGreenModeDisabled = 0;

        /// <summary>
        /// -1 lies outside the 0 and 1 flag values above, so it cannot be read as a real setting.
        /// </summary>
        internal const int iInvalidlaueForApplyingChanges = -1;
        internal const int iRegValueNotFound = -1;

        // separators of the DALDARA web server's answer: Key=Value|Key=Value
        internal const char chPipeSeperator = Helper.PIPE_CHAR;
        /// <summary>
        /// Both separators come from Helper, so changing them there changes how the server's answer
        /// is split.
        /// </summary>
        internal const char chEqualToSeperator = Helper.EQUALS_CHAR;

        // decimal separator of the numbers the DALDARA web server sends
        internal const string strDecimalSeperator = ".";
    }
}
