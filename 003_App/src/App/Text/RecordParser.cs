using System;
using System.Text;

namespace App.Text
{
	/// <summary>
	/// The TLS engine's constants and small helpers: the PRF labels (TLS 1.0, RFC 2246) and SSL 3.0 senders, the
	/// certificate check results, the record types, the alert names, byte joins and the host-name check.
	/// </summary>
	internal static class RecordParser
	{
		internal const uint ResultNone = 0;
		/// <summary>CERT_E_EXPIRED</summary>
		internal const uint ResultCodeA = 0x800B0101;
		/// <summary>CERT_E_UNTRUSTEDROOT</summary>
		internal const uint ResultCodeB = 0x800B0109;

		internal static readonly byte[] FirstBlock = Encoding.ASCII.GetBytes("master secret");
		internal static readonly byte[] SecondBlock = Encoding.ASCII.GetBytes("client finished");
		internal static readonly byte[] ThirdBlock = Encoding.ASCII.GetBytes("server finished");
		internal static readonly byte[] FourthBlock = Encoding.ASCII.GetBytes("key expansion");
		internal static readonly byte[] FifthBlock = Encoding.ASCII.GetBytes("client write key");
		internal static readonly byte[] SixthBlock = Encoding.ASCII.GetBytes("server write key");
		internal static readonly byte[] SeventhBlock = Encoding.ASCII.GetBytes("IV block");
		internal static readonly byte[] EighthBlock = new byte[] { 0x43, 0x4C, 0x4E, 0x54 };
		internal static readonly byte[] NinthBlock = new byte[] { 0x53, 0x52, 0x56, 0x52 };

		internal static byte[] ConcatTwo(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Array.Copy(first, 0, result, 0, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		internal static byte[] ConcatThree(byte[] first, byte[] second, byte[] third)
		{
			return ConcatTwo(ConcatTwo(first, second), third);
		}

		/// <summary>Whether the byte is a TLS record type (change cipher spec, alert, handshake, application data).</summary>
		internal static bool IsSeparatorByte(byte contentType)
		{
			return contentType >= 20 && contentType <= 23;
		}

		/// <summary>The name of a TLS alert.</summary>
		internal static string LookupToken(byte description)
		{
			switch (description)
			{
				case 0: return "close_notify";
				case 10: return "unexpected_message";
				case 20: return "bad_record_mac";
				case 21: return "decryption_failed";
				case 22: return "record_overflow";
				case 30: return "decompression_failure";
				case 40: return "handshake_failure";
				case 41: return "no_certificate";
				case 42: return "bad_certificate";
				case 43: return "unsupported_certificate";
				case 44: return "certificate_revoked";
				case 45: return "certificate_expired";
				case 46: return "certificate_unknown";
				case 47: return "illegal_parameter";
				case 48: return "unknown_ca";
				case 49: return "access_denied";
				case 50: return "decode_error";
				case 51: return "decrypt_error";
				case 60: return "export_restriction";
				case 70: return "protocol_version";
				case 71: return "insufficient_security";
				case 80: return "internal_error";
				case 90: return "user_canceled";
				case 100: return "no_renegotiation";
				default: return "unknown alert " + description;
			}
		}

		/// <summary>Whether the certificate's subject names the host (its CN, "*." matching one label).</summary>
		internal static bool ContainsEntry(string subject, string host)
		{
			if (subject == null || host == null)
			{
				return false;
			}
			foreach (string part in subject.Split(','))
			{
				string entry = part.Trim();
				if (!entry.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string name = entry.Substring(3).Trim().Trim('"');
				if (string.Equals(name, host, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				if (name.StartsWith("*.") && host.IndexOf('.') > 0 && string.Equals(name.Substring(1), host.Substring(host.IndexOf('.')), StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
