using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	
	#region Classes

// Holds methods that call the native DLLs.
	[EditorBrowsable(EditorBrowsableState.Never)]
	sealed class CRas {
		#region Constants
		internal const string RASDLL = "rasapi32.dll"; // NT and CE
		internal const string COREDLL = "coredll.dll"; // CE
		#endregion

		#region Externs
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialNT(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, System.Delegate lpvNotifier, ref IntPtr lphRasConn);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialCF(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, IntPtr lpvNotifier, ref IntPtr lphRasConn);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasHangUp", CharSet=CharSet.Auto)]
		internal static extern int RasHangUpNT(IntPtr hrasconn);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasHangUp", CharSet=CharSet.Auto)]
		internal static extern int RasHangUpCF(IntPtr hrasconn);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringNT(int uErrorValue, System.Char[] lpszErrorString, [In]int cBufSize);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringCF(int uErrorValue, System.Char[] lpszErrorString, [In]int cBufSize);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsNT(IntPtr lprasconn, ref int lpcb, out int lpcConnections);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsCF(IntPtr lprasconn, ref int lpcb, out int lpcConnections);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesNT(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesCF(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusNT(IntPtr hrasconn, IntPtr lpRasConnStatus);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusCF(IntPtr hrasconn, IntPtr lpRasConnStatus);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(IntPtr hrasconn, IntPtr hEvent, RASNOTIFICATION dwFlags);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(IntPtr hrasconn, IntPtr hEvent, RASNOTIFICATION dwFlags);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsNT(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsCF(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
		internal static extern int RasGetAutodialAddressNT(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
		internal static extern int RasGetAutodialAddressCF(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsNT(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsCF(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsNT(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsCF(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsNT(IntPtr hRasConn, ref RasStats lpStatistics);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsCF(IntPtr hRasConn, ref RasStats lpStatistics);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesNT(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesCF(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesNT(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesCF(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesNT(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, int lpbDeviceInfo, int dwDeviceInfoSize);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesCF(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, int lpbDeviceInfo, int dwDeviceInfoSize);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameNT(string lpszPhonebook, string lpszEntry);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameCF(string lpszPhonebook, string lpszEntry);
		// Methods specific to NT.
		[DllImport(RASDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryNT(string lpszPhonebook, string lpszEntry);
		// Methods specific to CE.
		[DllImport(COREDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryCF(string lpszPhonebook, string lpszEntry);
		// Methods specific to NT.
		[DllImport("rasdlg.dll", EntryPoint="RasDialDlg", CharSet=CharSet.Auto)]
		internal static extern int RasDialDlgNT(string lpszPhonebook, string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);
		#endregion

		#region Helper Methods
		// This method was created for the sole purpose of fixing a compiler bug for WinCE.
		// Otherwise, like with any other API we might call through 'fixedoutput', hack, the
		//   compiler would try to convert the delegate to an IntPtr and freak out.
		internal static int RasDialHelperNT(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn) {
			int retval = CRas.RasDialNT(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (Delegate)lpvNotifier, ref lphRasConn);
			return retval;
		}
		internal static int RasDialHelperCF(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn) {
			int retval = CRas.RasDialCF(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (IntPtr)lpvNotifier, ref lphRasConn);
			return retval;
		}
		#endregion
	}
	#endregion

}
