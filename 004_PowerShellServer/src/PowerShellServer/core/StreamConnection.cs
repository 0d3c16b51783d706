/*
 * Pairs a stream with a LineReader over it and looks up named values in lists of Name=Value
 * fields.
 */
using System;
using System.IO;

namespace PowerShellServer.core
{
	internal class StreamConnection
	{
		internal StreamConnection(Stream stream)
		{
			this.BaseStream = stream;
			this.Parser = new LineReader(stream);
		}

		internal void Close()
		{
			this.BaseStream.Close();
		}

		/// <summary>
		/// Returns the text after "name=" in the first field that starts with it, or null if no
		/// field does.
		/// </summary>
		internal static string GetParameterValue(string name, string[] parameters)
		{
			name += "=";
			foreach (string text in parameters)
			{
				if (text.StartsWith(name))
				{
					return text.Substring(name.Length);
				}
			}
			return null;
		}

		internal Stream BaseStream;

		internal LineReader Parser;
	}
}
