/*
 * Persists settings as named values under one key in HKEY_LOCAL_MACHINE, serving as the store
 * behind AppSettings.
 */
#region Using Directives

using System.Timers;
using Microsoft.Win32;

#endregion

namespace PowerShellServer.core
{
   internal class RegistrySettingsStore : SettingsStoreBase
   {
        /// <summary>
        /// Create a new RegistrySettingsStore instance
        /// </summary>
        public RegistrySettingsStore()
        {
        }

        /// <summary>
        /// Return the path, in the registry, of the config for the PowerShell Server
        /// </summary>
        private const string ConfigPath = @"SOFTWARE\PeldeLix\PowerShellServer";

        public void WriteValue(string name, object value)
        {
            RegistryKey k = rootKey.OpenSubKey(ConfigPath, true);

            // The key may not exist on the first write, so it is created and then reopened
            // writable.
            if (k == null)
            {
                rootKey.CreateSubKey(ConfigPath);
                k = rootKey.OpenSubKey(ConfigPath, true);
            }

            try
            {
                // SetValue picks the registry kind from the value type, so an int becomes a DWORD
                // that readers can unbox as int.
                k.SetValue(name, value);
            }
            finally
            {
                if (null != k)
                    k.Close();
            }
        }

        public object ReadValue(string name, object defaultValue)
        {
            using (RegistryKey k = rootKey.OpenSubKey(ConfigPath))
            {
                // A missing key and a missing value both yield defaultValue.
                return (k != null && k.GetValue(name) != null) ? (object)k.GetValue(name) : defaultValue;
            }
        }

        private static RegistryKey rootKey = Registry.LocalMachine;
    }
}
