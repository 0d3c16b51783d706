using System.Runtime.CompilerServices;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Maps algorithm names to fixed byte counts. Each method tries its name groups in order and
	/// throws on no match, so a newly supported algorithm must be added here or lookups for it
	/// fail.
	/// </summary>
	internal sealed class ProtocolCodeMapper
	{
		/// <summary>
		/// Returns 16 for the AES CBC names and 8 for the triple DES CBC names, which equal the AES
		/// and triple DES block sizes in bytes.
		/// </summary>
		public static int MapSslProtocol(string value)
		{
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES256_CBC, 713, 642)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES256_CBC_OPENSSH_COM, 765, 694)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES192_CBC, 26, 81)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES192_CBC_OPENSSH_COM, 293, 366)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES128_CBC, 985, 914)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES128_CBC_OPENSSH_COM, 246, 189))
			{
				return 16;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.TRIPLEDES_CBC, 482, 425)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.TRIPLEDES_CBC_OPENSSH_COM, 418, 489))
			{
				return 8;
			}
			// Any other value ends in a CodecException with code 1005 whose message includes
			// value.
			string message = StringDecryptor.DecodeString2(838501724) + value + StringDecryptor.DecryptString(1421193872);
			throw new CodecException(1005, message);
		}

		/// <summary>
		/// Returns the key length in bytes: 32, 24 or 16 for AES-256, AES-192 and AES-128, and 24
		/// for triple DES, which uses three 8-byte keys.
		/// </summary>
		public static int MapSslCipher(string value)
		{
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES256_CBC, 493, 422)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES256_CBC_OPENSSH_COM, 491, 416))
			{
				return 32;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES192_CBC, 491, 416)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES192_CBC_OPENSSH_COM, 233, 162))
			{
				return 24;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES128_CBC, 369, 314)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.AES128_CBC_OPENSSH_COM, 579, 520))
			{
				return 16;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.TRIPLEDES_CBC, 145, 218)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, AlgorithmNames.TRIPLEDES_CBC_OPENSSH_COM, 1009, 954))
			{
				// Triple DES maps to 24 like AES-192, so the result alone does not identify the
				// cipher.
				return 24;
			}
			string message = StringDecryptor.DecryptString2(2062723113) + value + StringDecryptor.GetText(1768585088);
			throw new CodecException(1005, message);
		}

		/// <summary>
		/// HMAC_SHA1 gives 20, the SHA-1 digest length in bytes, or 16 when alternate is true.
		/// HMAC_MD5 gives 16, the MD5 digest length, whatever alternate is.
		/// </summary>
		public static int MapDialFlag(string value, bool alternate)
		{
			if (nsoftware.Sys.Internal.Public.RasDialFunc.Q(value, AlgorithmNames.HMAC_SHA1, 361, 261))
			{
				return alternate ? 16 : 20;
			}
			if (nsoftware.Sys.Internal.Public.RasDialFunc.Q(value, AlgorithmNames.HMAC_MD5, 828, 848))
			{
				return 16;
			}
			// Unmatched names throw CodecException 1005, as in the other two methods.
			string message = HelperElement.Concatenate(StringDecryptor.DecryptString(1421193779), value, StringDecryptor.DecryptString3(1537393792), 922, 913);
			throw new CodecException(1005, message);
		}
	}
}
