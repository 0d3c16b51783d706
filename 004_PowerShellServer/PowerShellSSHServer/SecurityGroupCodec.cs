#region Using Directives

using System;
using System.Security.Principal;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Stores the security group as "SID:" and its SID, so that it survives a renamed account
    /// </summary>
    internal static class SecurityGroupCodec
    {
        private const string SidPrefix = "SID:";

        public static string Encode(string groupName)
        {
            try
            {
                return SidPrefix + new NTAccount(groupName).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (Exception)
            {
                return groupName;
            }
        }

        public static string Decode(string value)
        {
            if (!value.StartsWith(SidPrefix))
                return value;
            string sid = value.Substring(SidPrefix.Length);
            try
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return sid;
            }
        }
    }
}
