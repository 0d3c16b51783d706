#region Using Directives

using System;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Keys of the services configuration
    /// </summary>
    static class AppSettings
    {
        internal const string FreeVersionMarker = "[FREE SINGLE CONNECTION VERSION]";
        private const string MaxConnectionsLabel = "Max Connections: {0}";

        /// <summary>
        /// Sets a service setting with the specified value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void WriteSetting(string name, object value)
        {
            _ServicesConfig.WriteValue(name, value);
        }

        /// <summary>
        /// Return the value of the specified setting or the default value if it cannot be recovered
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object ReadSetting(string name, object defaultValue)
        {
            return _ServicesConfig.ReadValue(name, defaultValue);
        }

        /// <summary>
        /// Return the value of the specified setting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool ReadBoolSetting(string name)
        {
            return ReadBoolSettingOrDefault(name, false);
        }

        /// <summary>
        /// Return the value of the specified setting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool ReadBoolSettingOrDefault(string name, bool defaultValue)
        {
            object o = ReadSetting(name, null);

            if (null == o)
                return defaultValue;

            return Convert.ToBoolean(o);
        }

        /// <summary>
        /// Set the value of the specified setting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static void WriteBoolSetting(string name, bool value)
        {
            WriteSetting(name, Convert.ToInt32(value));
        }

        /// <summary>
        /// Returns the flag that indicates if the application should run as a service
        /// or not.
        /// </summary>
        public static bool IsRunAsService()
        {
            return ReadBoolSettingOrDefault("RunAsAService", false);
        }

        /// <summary>
        /// Returns the flag that indicates if the application has the SCP enabled or not
        /// </summary>
        public static bool IsScpEnabled()
        {
            return ReadBoolSettingOrDefault("EnableSCP", false);
        }

        /// <summary>
        /// Returns the flag that indicates if the application has the SSH tunnel
        /// enabled or not
        /// </summary>
        public static bool IsSshTunnelEnabled()
        {
            return ReadBoolSettingOrDefault("EnableSSHTunnel", false);
        }

        /// <summary>
        /// Returns a flag that indicates if GSSAPI authentication is enabled
        /// </summary>
        public static bool IsGssapiAuthEnabled()
        {
            if (IsFreeVersion())
                return false;
            return ReadBoolSettingOrDefault("GSSAPIAuthEnabled", true);
        }

        /// <summary>
        /// Filter used to check which users can login
        /// </summary>
        public static string GetSecurityGroup()
        {
            if (IsFreeVersion())
            {
                return SecurityGroupCodec.Decode("");
            }
            string securityGroup = (string)ReadSetting("SecurityGroup", "SID:S-1-5-32-544");
            return SecurityGroupCodec.Decode(securityGroup);
        }

        /// <summary>
        /// Sets the account and/or group that will be used to filter users that can login with SSH
        /// </summary>
        /// <param name="gn"></param>
        public static void SetSecurityGroup(string gn)
        {
            string securityGroup = SecurityGroupCodec.Encode(gn);
            WriteSetting("SecurityGroup", securityGroup);
        }

        /// <summary>
        /// Loads the certificate store location configuration
        /// </summary>
        /// <returns></returns>
        public static Certificate LoadSshStore()
        {
            try
            {
                int storeType = (int)ReadSetting("SSHStoreType", 6);
                Certificate storeLocation =
                    new Certificate(storeType,
                    (string)ReadSetting("SSHStore", ""),
                    (string)ReadSetting("SSHStorePassword", null),
                    (string)ReadSetting("SSHCertSubject", ""));
                return storeLocation;
            }
            catch (Exception)
            {
                return null;
            }
        } // LoadSshStore

        /// <summary>
        /// Save the certificate store location configuration
        /// </summary>
        /// <param name="loc"></param>
        public static void SaveSshStore(Certificate loc)
        {
            if (loc != null)
            {
                WriteSetting("SSHStoreType", loc.GetStoreType());
                WriteSetting("SSHStore", ByteUtilities.BytesToString(loc.GetStoreData()));
                if (loc.GetStoreType() != 1 &&
                    loc.GetStoreType() != 0)
                {
                    WriteSetting("SSHStorePassword", loc.GetStorePassword() ?? "");
                }
                WriteSetting("SSHCertSubject", loc.GetSubject());
            }
        }

        /// <summary>
        /// Check if the running version is for Trial Single connection
        /// </summary>
        /// <returns></returns>
        public static bool IsFreeVersion()
        {
            string version;
            int maxConnections;
            CheckLicense(out version, out maxConnections);
            if (version.Contains(AppSettings.FreeVersionMarker))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return the product information provided by the license validator
        /// </summary>
        /// <returns></returns>
        internal static string GetProductInfo()
        {
            return LicenseValidator.GetMachineId();
        }

        /// <summary>
        /// Return the PowerShell Server product name
        /// </summary>
        /// <returns></returns>
        internal static string GetProductCode()
        {
            Type defsFieldContainer = typeof(LicenseInfoSource);
            System.Reflection.FieldInfo fieldInfo = defsFieldContainer.GetField("PROD",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField);
            return (string)fieldInfo.GetValue(null);
        }

        internal static bool CheckLicense(out string version, out int maxConnections)
        {
            maxConnections = 0;
            version = "";

            string errorMsg = "";
            try
            {
                version = LicenseInfoSource.GetLicenseDetails(0, null, ref maxConnections, ref version, true, true);
                if (maxConnections == 0)
                {
                    if (version != null && version.Contains(FreeVersionMarker))
                    {
                        maxConnections = 1;
                    }
                    else
                    {
                        maxConnections = int.MaxValue;
                    }
                }
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }

            if (version != null && version.Contains("TRIAL"))
            {
                maxConnections = int.MaxValue;
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                version = FreeVersionMarker;
                maxConnections = 1;
            }

            return true;
        }


        /// <summary>
        /// Return the allowed max number of connections
        /// </summary>
        /// <returns></returns>
        internal static int GetMaxConnections()
        {
            int maxConnections = 0;
            string version = "";
            CheckLicense(out version, out maxConnections);

            int userDefined = (int)ReadSetting("MaxConnections", int.MaxValue);

            return Math.Min(maxConnections, userDefined);
        }

        /// <summary>
        /// Return the text describing the allowed max number of connections
        /// </summary>
        /// <returns></returns>
        public static string GetMaxConnectionsText()
        {
            int maxConnections = GetMaxConnections();
            string maxConn = maxConnections.CompareTo(int.MaxValue) == 0 ? "Unlimited" : maxConnections.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return string.Format(MaxConnectionsLabel,
                maxConn);
        }

        internal static FirewallSettings LoadFirewallSettings()
        {
            int firewallType = (int)ReadSetting("FirewallType", 0);
            if (firewallType == 0) // No firewall configured
            {
                return null;
            }

            return new FirewallSettings((string)ReadSetting("FirewallHost", ""),
                (string)ReadSetting("FirewallPassword", ""),
                (int)ReadSetting("FirewallPort", 0),
                firewallType,
                (string)ReadSetting("FirewallUser", ""));
        }

        /// <summary>
        /// Settings storage
        /// </summary>
        private static SettingsStoreBase _ServicesConfig = new RegistrySettingsStore();
    }
}
