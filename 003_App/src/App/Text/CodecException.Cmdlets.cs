using System;

namespace App.Text
{
	/// <summary>The members of CodecException that the cmdlets and the encrypting streams use: message, code, an exception's message.</summary>
	internal partial class CodecException
	{
		/// <summary>The message text.</summary>
		internal string Js()
		{
			return GetMessageText();
		}

		/// <summary>The error code.</summary>
		internal int Jm()
		{
			return ErrorCode();
		}

		internal static string FormatMessage(Exception exception)
		{
			return exception.Message;
		}
	}
}
