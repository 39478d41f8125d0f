using Microsoft.Win32;

namespace DALDARA.EnergyUsageManager
{
    /// <Class>
    /// Name:RegistryHandler
    /// Description:
    /// Single point of access to the product's registry hive HKEY_LOCAL_MACHINE\SOFTWARE\DALDARA\PCPE
    /// and its sub keys (Settings, WebServices, Technical Data) that the installer creates.
    /// </Class>
    class RegistryHandler
    {
        private const string strBaseRegKey = @"SOFTWARE\DALDARA\PCPE";
        private static RegistryHandler regHandlerSelfReff = null;

        /// <Method>
        /// Name:GetRegistryHandlerInstance
        /// Description:
        /// Single ton implementation.
        /// </Method>
        internal static RegistryHandler GetRegistryHandlerInstance()
        {
            if (regHandlerSelfReff == null)
            {
                regHandlerSelfReff = new RegistryHandler();
            }
            return regHandlerSelfReff;
        }

        /// <Method>
        /// Name:GetBaseRegKeyHandle
        /// Description:
        /// Returns the product's base key, writable.
        /// </Method>
        internal RegistryKey GetBaseRegKeyHandle()
        {
            // OpenSubKey gives null for a missing key. Asking for write access under
            // HKEY_LOCAL_MACHINE needs administrator rights; otherwise it throws.
            return Registry.LocalMachine.OpenSubKey(strBaseRegKey, true);
        }

        /// <Method>
        /// Name:GetRegKeyHandle
        /// Description:
        /// Returns the given sub key of the product's base key, writable.
        /// </Method>
        internal RegistryKey GetRegKeyHandle(string strSubKeyName)
        {
            // The base key is disposed on return, but the sub key opened from it stays valid and
            // the caller must dispose it. A missing base key ends in a NullReferenceException
            // here.
            using (RegistryKey baseRegKey = GetBaseRegKeyHandle())
            {
                return baseRegKey.OpenSubKey(strSubKeyName, true);
            }
        }

        /// <Method>
        /// Name:GetRegKeyValue
        /// Description:
        /// Returns the value of the given name under the given key; null when it is missing.
        /// </Method>
        internal object GetRegKeyValue(string strValueName, RegistryKey regKey)
        {
            return regKey.GetValue(strValueName);
        }

        /// <Method>
        /// Name:SetRegKeyValue
        /// Description:
        /// Writes the value of the given name under the given key.
        /// </Method>
        internal void SetRegKeyValue(string strValueName, object objValue, RegistryKey regKey)
        {
            // SetValue picks the kind from the object: an int is stored as a DWORD, a string as a
            // string.
            regKey.SetValue(strValueName, objValue);
        }
    }
}
