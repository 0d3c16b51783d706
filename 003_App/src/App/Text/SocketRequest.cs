using System;
using System.Text;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's encoder: 004's Base64Converter (format 1 base64, 2 quoted-printable) with the hex
	/// format (8) and the PEM line length that 003 uses.
	/// </summary>
	internal class SocketRequest : Base64Converter
	{
		private int lineLength;
		private bool lineBreaks = true;

		internal SocketRequest(object sink, object syncRoot) : base(sink, syncRoot)
		{
		}

		internal void SetEncodeOption(bool value)
		{
			lineBreaks = value;
			SetLineBreaks(value);
		}

		internal void SetDecodeOption(bool value)
		{
		}

		internal void SetLineLength(int value)
		{
			lineLength = value;
		}

		internal void SetDecodedInput(byte[] data, int offset, int count)
		{
			SetDecodedData(BinaryCodec.Slice(data, offset, count));
		}

		internal void SetEncodedInput(byte[] data, int offset, int count)
		{
			SetEncodedData(BinaryCodec.Slice(data, offset, count));
		}

		internal byte[] GetEncodedOutput()
		{
			return GetEncodedData();
		}

		internal byte[] GetDecodedOutput()
		{
			return GetDecodedData();
		}

		internal new void Encode()
		{
			if (Format == 8)
			{
				SetEncodedData(EncodeBytes(GetDecodedData(), false));
			}
			else if (Format == 1 && lineLength > 0)
			{
				string text = Convert.ToBase64String(GetDecodedData());
				StringBuilder lines = new StringBuilder();
				for (int i = 0; i < text.Length; i += lineLength)
				{
					lines.Append(text, i, Math.Min(lineLength, text.Length - i));
					if (lineBreaks && i + lineLength < text.Length)
					{
						lines.Append("\r\n");
					}
				}
				SetEncodedData(Encoding.ASCII.GetBytes(lines.ToString()));
			}
			else
			{
				base.Encode();
			}
		}

		internal void Decode()
		{
			try
			{
				if (Format == 8)
				{
					string text = Encoding.ASCII.GetString(GetEncodedData());
					byte[] data = new byte[text.Length / 2];
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
					}
					SetDecodedData(data);
				}
				else
				{
					base.Decode(0);
				}
			}
			catch (FormatException e)
			{
				throw new CodecException(e);
			}
		}

		/// <summary>the hex text of data, in upper or lower case</summary>
		internal static byte[] EncodeBytes(byte[] data, bool upperCase)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in data)
			{
				text.Append(b.ToString(upperCase ? "X2" : "x2"));
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}
	}
}
