/*
 * Opens a file for reading as the base stream, from a path or from the string a CryptBlockReader
 * yields, and adds static socket and RSA helpers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace App.Text
{
	internal sealed class FileReadStream : BufferedStreamBase
	{
		internal FileReadStream(CryptBlockReader reader) : this(reader.Xo())
		{
		}

		internal FileReadStream(string path)
		{
			try
			{
				// FileShare.Read lets other readers open the file meanwhile but refuses writers.
				base.Q = CryptBlockReader.F(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (Exception e)
			{
				// Any failure while opening, whatever its type, is rethrown as an IOException with
				// the original kept as inner exception, so callers catch one type.
				throw new IOException(HelperElement.ExceptionMessage(e, 146, 167), e);
			}
		}

		internal static EndPoint GetRemoteEndPoint(Socket socket, int seed, int check)
		{
			return socket.RemoteEndPoint;
		}

		internal static void ImportRsaParameters(RSA rsa, RSAParameters parameters, int seed, int check)
		{
			rsa.ImportParameters(parameters);
		}
	}
}
