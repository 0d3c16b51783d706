namespace App.Text
{
	/// <summary>The OIDs of the certificate files (X.509, PKCS#1, #7, #9, #12).</summary>
	internal static class FieldNames
	{
		public static string X = "1.2.840.113549.1.1.1";
		public static string Q = "1.2.840.10040.4.1";
		public static string Jw = "1.2.840.113549.1.1.4";
		public static string o = "1.2.840.113549.1.1.5";
		public static string r = "1.2.840.113549.1.1.11";
		public static string J = "1.2.840.10040.4.3";
		public static string Jp = "1.3.14.3.2.26";
		public static string F = "1.2.840.113549.1.7.1";
		public static string b = "1.2.840.113549.1.7.6";
		public static string XX = "1.2.840.113549.1.9.1";
		public static string p = "1.2.840.113549.1.9.2";
		public static string E = "1.2.840.113549.1.9.20";
		public static string I = "1.2.840.113549.1.9.21";
		public static string N = "1.2.840.113549.1.9.22.1";
		public static string v = "1.2.840.113549.1.12.1.1";
		public static string K = "1.2.840.113549.1.12.1.2";
		public static string g = "1.2.840.113549.1.12.1.3";
		public static string m = "1.2.840.113549.1.12.1.4";
		public static string s = "1.2.840.113549.1.12.1.5";
		public static string z = "1.2.840.113549.1.12.1.6";
		public static string JJ = "1.2.840.113549.1.12.10.1.2";
		public static string JX = "1.2.840.113549.1.12.10.1.3";
		public static string XJ = "0.9.2342.19200300.100.1.3";
		public static string Xa = "0.9.2342.19200300.100.1.25";
		public static string Xr = "2.5.29.15";
		public static string Xo = "2.5.29.17";
		public static string Xd = "2.5.29.17";
		public static string XY = "2.5.29.37";
		public static string JT = "1.3.6.1.4.1.311.20.2.3";
	}
}
