using System;
using System.IO;

namespace PowerShellServer.core
{
	/// <summary>
	/// Encoder/decoder of MIME encoded words: format 1 = base64, 2 = quoted-printable.
	/// </summary>
	internal class Base64Converter
	{
		private int format = 1;
		private bool lineBreaks = true;
		private byte[] decodedData = new byte[0];
		private byte[] encodedData = new byte[0];

		internal Base64Converter(object sink, object syncRoot)
		{
		}

		internal int Format
		{
			get { return format; }
			set { format = value; }
		}

		internal void SetFormat(int value)
		{
			format = value;
		}

		internal void SetLineBreaks(bool value)
		{
			lineBreaks = value;
		}

		internal void SetDecodedData(byte[] data)
		{
			decodedData = data;
		}

		internal byte[] GetDecodedData()
		{
			return decodedData;
		}

		internal void SetEncodedData(byte[] data)
		{
			encodedData = data;
		}

		internal byte[] GetEncodedData()
		{
			return encodedData;
		}

		internal void Encode()
		{
			if (format == 2)
			{
				MemoryStream output = new MemoryStream();
				foreach (byte b in decodedData)
				{
					if (b >= 33 && b <= 126 && b != '=' && b != '?' && b != '_')
						output.WriteByte(b);
					else
					{
						byte[] hex = System.Text.Encoding.ASCII.GetBytes("=" + b.ToString("X2"));
						output.Write(hex, 0, hex.Length);
					}
				}
				encodedData = output.ToArray();
				return;
			}
			encodedData = a(decodedData, lineBreaks);
		}

		/// <summary>The base64 text of data, in lines (true) or in one line.</summary>
		internal static byte[] a(byte[] data, bool lineBreaks)
		{
			return System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(data,
				lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
		}

		internal void Decode()
		{
			Decode(0);
		}

		/// <summary>The byte of the two hex digits at data[offset].</summary>
		internal static byte HexToByte(byte[] data, int offset)
		{
			return Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, offset, 2), 16);
		}

		internal void Decode(int mode)
		{
			if (format == 2)
			{
				MemoryStream output = new MemoryStream();
				for (int i = 0; i < encodedData.Length; i++)
				{
					if (encodedData[i] == '=' && i + 2 < encodedData.Length)
					{
						output.WriteByte(HexToByte(encodedData, i + 1));
						i += 2;
					}
					else
						output.WriteByte(encodedData[i]);
				}
				decodedData = output.ToArray();
				return;
			}
			decodedData = Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(encodedData));
		}
	}
}
