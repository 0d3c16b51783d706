/*
 * Wraps one DateTime and converts between it and text. Parsing tries the patterns in ParseFormats
 * under en-US rules and can then shift the result by an hour depending on the Windows
 * daylight-saving setting. Formatting uses the same rules and removes the colon from numeric
 * offsets. The Add methods change the held value in place and return the same object, so calls
 * chain.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace PowerShellServer.core
{
	internal class HttpDate
	{
		private DateTime value;

		/// <summary>
		/// Pattern used by ToString, FormatNow and ConvertToLocalString.
		/// </summary>
		public static string DefaultFormat = "MM/dd/yyyy HH:mm:ss";

		/// <summary>
		/// Passed to DateTime.ParseExact as one set, so input must match one of these patterns,
		/// with surrounding whitespace allowed; single letters such as R, s and u are standard .NET
		/// format specifiers.
		/// </summary>
		public static string[] ParseFormats = new string[] { "ddd, d MMM yy HH:mm:ss zzz"
			, "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz"
			, DefaultFormat, "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss zzz"
			, "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z", "ddd, d MMM yyyy HH:mm:ss z"
			, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", "dddd, MMMM dd, yyyy h:mm:ss tt", "dddd, MMMM dd yyyy h:mm tt"
			, "R", "s", "U", "u", "G", "g", "F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ", "yyMMddHHmmsszzzz"
			, "yyyyMMddHHmmsszzzz", "yyyyMMddHHmmssffff", "dd-MMM-yyyy HH:mm:ss" };

		public const string Rfc1123ShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";

		public const string Rfc1123Format = "ddd, d MMM yyyy HH:mm:ss zzz";

		public const string Rfc1036ShortYearFormat = "d MMM yy HH:mm:ss zzz";

		public const string Rfc1036Format = "d MMM yyyy HH:mm:ss zzz";

		public const string DashDateFormat = "dd-MMM-yyyy HH:mm:ss";

		private static System.Globalization.DateTimeFormatInfo formatInfo = new CultureInfo("en-US"
			).DateTimeFormat;

		/// <summary>
		/// Returns the parsed DateTime boxed, or null on any failure, with no daylight-saving
		/// adjustment.
		/// </summary>
		internal static object TryParseHttpDate(string text)
		{
			try
			{
				return DateTime.ParseExact(text, ParseFormats, formatInfo, DateTimeStyles.AllowWhiteSpaces
					);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Parses like TryParseHttpDate but raises ServerException 202 on failure, and shifts by
		/// one hour when the parsed date and the current moment fall on different sides of daylight
		/// saving.
		/// </summary>
		internal static DateTime ParseDate(string text)
		{
			try
			{
				DateTime date = DateTime.ParseExact(text, ParseFormats, formatInfo, DateTimeStyles
					.AllowWhiteSpaces);
				// Any failure in this block, such as a missing registry value or one that is not
				// an integer, leaves the parsed date unchanged.
				try
				{
					RegistryKey 
						key;
					if ((key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation"
						)) != null)
					{
						// The shift is skipped when DisableAutoDaylightTimeSet is 1; a missing
						// value counts as 0.
						bool autoDaylightDisabled = (int)key.GetValue("DisableAutoDaylightTimeSet", 0) == 1;
						if (!autoDaylightDisabled)
						{
							TimeZone zone = TimeZone.CurrentTimeZone;
							// A date in daylight time read while now is not moves back an hour,
							// e.g. 12:00 in July read in January becomes 11:00 in a zone with
							// summer time; the opposite case moves forward an hour.
							if (zone.IsDaylightSavingTime(date) && !zone.IsDaylightSavingTime(DateTime.Now))
							{
								date = date.AddHours(-1);
							}
							else
							{
								if (!zone.IsDaylightSavingTime(date) && zone.IsDaylightSavingTime(DateTime.Now))
								{
									date = date.AddHours(1);
								}
							}
						}
						key.Close();
					}
				}
				catch
				{
				}
				return date;
			}
			catch (Exception)
			{
			}
			throw new ServerException(202, "Date string is in an unknown format."
				);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal static string FormatDate(DateTime date, string format)
		{
			// The pattern and $1$2 replacement given to RegexPattern.a target an offset such as
			// +05:30, to be written as +0530; any formatting exception becomes ServerException
			// 202.
			try
			{
				string text = date.ToString(format, formatInfo);
				return RegexPattern.a(text, "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (Exception)
			{
			}
			throw new ServerException(202, "Could not understand date format string."
				);
		}

		/// <summary>
		/// When a '(' precedes a ')', the text is rebuilt from ByteUtilities.a calls on either side
		/// of that span; ParseDate (with its hour shift), ToLocalTime and FormatDate with
		/// DefaultFormat then run in turn.
		/// </summary>
		internal static string ConvertToLocalString(string text)
		{
			int open = text.IndexOf('(');
			int close = text.IndexOf(')');
			if (open > -1 && close > open)
			{
				text = ByteUtilities.a(text, 0, open) + ByteUtilities.a(text, close + 1);
			}
			DateTime date = ParseDate(text);
			date = date.ToLocalTime();
			return FormatDate(date, DefaultFormat);
		}

		/// <summary>
		/// An empty format makes DateTime.ToString use its general "G" pattern.
		/// </summary>
		public static string FormatDefault()
		{
			return FormatAs2(string.Empty);
		}

		public static string FormatNow()
		{
			return FormatAs2(DefaultFormat);
		}

		public static string FormatAs2(string format)
		{
			return new HttpDate().Format(format);
		}

		public static string FormatAs(string format)
		{
			return FormatAs2(format);
		}

		public static HttpDate CreateNow()
		{
			return new HttpDate();
		}

		/// <summary>
		/// Holds the local time at construction.
		/// </summary>
		public HttpDate() : this(DateTime.Now)
		{
			
		}

		public HttpDate(DateTime date)
		{
			this.value = date;
		}

		/// <summary>
		/// Raises ServerException 202 when text matches none of ParseFormats.
		/// </summary>
		public HttpDate(string text) : this(ParseDate(text))
		{
			
		}

		public override string ToString()
		{
			return this.Format(DefaultFormat);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		public string Format(string format)
		{
			return FormatDate(this.ToDateTime(), format);
		}

		public DateTime ToDateTime()
		{
			return this.value;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		public string FormatUtc(string format)
		{
			// Converts to UTC before formatting; a value of Unspecified kind is treated as local
			// time.
			DateTime universal = this.value.ToUniversalTime();
			return FormatDate(universal, format);
		}

		public int Day()
		{
			return this.value.Day;
		}

		/// <summary>
		/// System.DayOfWeek as a number, Sunday being 0.
		/// </summary>
		public int DayOfWeek()
		{
			return (int)this.value.DayOfWeek;
		}

		public int DayOfYear()
		{
			return this.value.DayOfYear;
		}

		public int Hour()
		{
			return this.value.Hour;
		}

		public int Millisecond()
		{
			return this.value.Millisecond;
		}

		public int Minute()
		{
			return this.value.Minute;
		}

		public int Month()
		{
			return this.value.Month;
		}

		public int Second()
		{
			return this.value.Second;
		}

		public int Year()
		{
			return this.value.Year;
		}

		/// <summary>
		/// Changes this instance and returns it, as every Add method here does.
		/// </summary>
		public HttpDate AddDays(int days)
		{
			this.value = this.value.AddDays((double)days);
			return this;
		}

		public HttpDate AddHours(int hours)
		{
			this.value = this.value.AddHours((double)hours);
			return this;
		}

		public HttpDate AddMilliseconds(long milliseconds)
		{
			this.value = this.value.AddMilliseconds((double)milliseconds);
			return this;
		}

		public HttpDate AddMinutes(int minutes)
		{
			this.value = this.value.AddMinutes((double)minutes);
			return this;
		}

		public HttpDate AddMonths(int months)
		{
			this.value = this.value.AddMonths(months);
			return this;
		}

		public HttpDate AddSeconds(int seconds)
		{
			this.value = this.value.AddSeconds((double)seconds);
			return this;
		}

		public HttpDate AddYears(int years)
		{
			this.value = this.value.AddYears(years);
			return this;
		}

		/// <summary>
		/// Orders by DateTime ticks; the DateTimeKind of either value is not considered.
		/// </summary>
		public int CompareTo2(HttpDate other)
		{
			return this.ToDateTime().CompareTo(other.ToDateTime());
		}
	}
}
