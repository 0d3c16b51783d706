using System;
using System.Globalization;

namespace App.Text
{
	/// <summary>The certificate files' dates: ASN.1 UTCTime and GeneralizedTime, and the texts they are shown as.</summary>
	internal static class DateValue
	{
		private static readonly string[] Formats = { "yyMMddHHmmss'Z'", "yyyyMMddHHmmss'Z'", "yyMMddHHmm'Z'", "dd-MMM-yyyy HH:mm:ss" };

		/// <summary>Two-digit years 50-99 are 19xx, the others 20xx (RFC 5280).</summary>
		public static DateTime ParseDate(string text)
		{
			CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			culture.Calendar.TwoDigitYearMax = 2049;
			return DateTime.ParseExact(text, Formats, culture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		public static string FormatDate(DateTime time, string format)
		{
			return time.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>The current time in the format.</summary>
		public static string FormatWith(string format)
		{
			return FormatDate(DateTime.UtcNow, format);
		}
	}
}
