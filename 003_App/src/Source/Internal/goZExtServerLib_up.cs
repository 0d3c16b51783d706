using System.Runtime.CompilerServices;

namespace App.Text
{
	internal sealed class ProtocolCodeMapper
	{
		public static int MapSslProtocol(string value)
		{
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.I, 713, 642)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.g, 765, 694)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.N, 26, 81)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.m, 293, 366)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.v, 985, 914)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.s, 246, 189))
			{
				return 16;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.akh, 482, 425)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.z, 418, 489))
			{
				return 8;
			}
			string message = StringDecryptor.DecodeString2(838501724) + value + StringDecryptor.DecryptString(1421193872);
			throw new CodecException(1005, message);
		}

		public static int MapSslCipher(string value)
		{
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.I, 493, 422)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.g, 491, 416))
			{
				return 32;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.N, 491, 416)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.m, 233, 162))
			{
				return 24;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.v, 369, 314)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.s, 579, 520))
			{
				return 16;
			}
			if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.akh, 145, 218)
				|| nsoftware.Sys.Internal.Public.SSLSockFilter.Q(value, ResourceStrings.z, 1009, 954))
			{
				return 24;
			}
			string message = StringDecryptor.DecryptString2(2062723113) + value + StringDecryptor.GetText(1768585088);
			throw new CodecException(1005, message);
		}

		public static int MapDialFlag(string value, bool alternate)
		{
			if (nsoftware.Sys.Internal.Public.RasDialFunc.Q(value, ResourceStrings.JJ, 361, 261))
			{
				return alternate ? 16 : 20;
			}
			if (nsoftware.Sys.Internal.Public.RasDialFunc.Q(value, ResourceStrings.Ja, 828, 848))
			{
				return 16;
			}
			string message = HelperElement.Concatenate(StringDecryptor.DecryptString(1421193779), value, StringDecryptor.DecryptString3(1537393792), 922, 913);
			throw new CodecException(1005, message);
		}
	}
}
