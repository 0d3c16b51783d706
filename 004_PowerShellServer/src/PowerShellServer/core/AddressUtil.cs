/*
 * Builds connection identifiers and completes addresses that lack an '@'. GenerateId mixes the
 * connection's hash code with ArrayCopier.a() and runs the result through ByteUtilities.d twice,
 * while NormalizeAddress takes its suffix from a reference string.
 */
using System;

namespace PowerShellServer.core
{
	internal class AddressUtil
	{
		public static string GenerateId(ConnectionBase connection)
		{
			string hash = string.Empty + connection.GetHashCode();
			long seed = ArrayCopier.a() + hash.GetHashCode();
			return ByteUtilities.d(8, ByteUtilities.d(6, hash + seed));
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		public static string NormalizeAddress(string address, string reference)
		{
			if (reference.IndexOf("<") >= 0)
			{
				int start = reference.IndexOf("<") + 1;
				if (start > 0)
				{
					int end = reference.IndexOf(">", start);
					if (end > start)
					{
						reference = ByteUtilities.a(reference, start, end);
					}
					else
					{
						reference = ByteUtilities.a(reference, start);
					}
				}
			}
			// Only an address without '@' is changed, and the suffix is appended at most once
			// because an address already containing it is left alone.
			if (address.IndexOf("@") < 0)
			{
				int atIndex = reference.IndexOf("@");
				if (atIndex > 0)
				{
					reference = ByteUtilities.a(reference, atIndex);
				}
				else
				{
					reference = "@" + reference;
				}
				if (address.IndexOf(reference) < 0)
				{
					address += reference;
				}
			}
			return address;
		}
	}
}
