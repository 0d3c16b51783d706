using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>dsgetdc.h DOMAIN_CONTROLLER_INFOW: e = DomainControllerName, then the address, its type, the domain GUID and names, the flags and the site names.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct UserProfileInfo
    {
        internal string e;
        internal string a;
        internal uint b;
        internal Guid c;
        internal string d;
        internal string f;
        internal uint g;
        internal string h;
        internal string i;
    }
}
