using System;
using System.Net;

namespace PowerShellServer.core
{
	/// <summary>
	/// Host name to address resolution for the ASN.1 writer.
	/// </summary>
	internal class HostAddressHelper
	{
		internal static IPAddress ResolveHost(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
				return address;
			try
			{
				return Dns.GetHostAddresses(host)[0];
			}
			catch (Exception ex)
			{
				throw new UnknownHostException(host, ex);
			}
		}

		internal static byte[] ToBytes(IPAddress address)
		{
			return address.GetAddressBytes();
		}
	}

	internal class UnknownHostException : Exception
	{
		internal UnknownHostException(string host, Exception inner) : base("Unknown host: " + host, inner)
		{
		}
	}
}
