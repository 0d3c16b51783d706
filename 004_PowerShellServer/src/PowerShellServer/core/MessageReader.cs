/*
 * Turns a log of "|"-separated Name=Value lines into a list of packets. A line carrying
 * DataChunkSize is followed by that many raw bytes, kept as kind 1 when the method is EndReceive
 * and as kind 2 otherwise.
 */
using System;
using System.Collections;
using System.IO;

namespace PowerShellServer.core
{
	internal class MessageReader : StreamConnection
	{
		internal MessageReader(Stream stream) : base(stream)
		{
		}

		internal ArrayList ReadDataChunks()
		{
			ArrayList chunks = new ArrayList();
			for (;;)
			{
				string line = this.Parser.ReadLine();
				if (line == null)
				{
					break;
				}
				string[] parameters = line.Split(this.separators);
				string method = StreamConnection.GetParameterValue("Method", parameters);
				// The first Connect or BeginConnect line that reports an Exception is let through;
				// any later one ends reading, and the packets gathered so far are returned.
				if ((method.Equals("Connect") || method.Equals("BeginConnect")) && StreamConnection.GetParameterValue("Exception", parameters) != null)
				{
					if (!this.allowConnectError)
					{
						break;
					}
					this.allowConnectError = false;
				}
				string chunkSize = StreamConnection.GetParameterValue("DataChunkSize", parameters);
				if (chunkSize != null)
				{
					byte[] data = new byte[int.Parse(chunkSize)];
					this.BaseStream.Read(data, 0, data.Length);
					this.BaseStream.Seek(2L, SeekOrigin.Current);
					chunks.Add(new Packet("EndReceive".Equals(method) ? 1 : 2, data));
				}
			}
			return chunks;
		}

		private readonly char[] separators = "|".ToCharArray();

		private bool allowConnectError = true;
	}
}
