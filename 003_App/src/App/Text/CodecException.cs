using System;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's exception: 004's ServerException (code and message) under the name 003 uses.
	/// </summary>
	internal partial class CodecException : ServerException
	{
		public CodecException(Exception inner, int code, string message) : base(inner, code, message)
		{
		}

		public CodecException(int code, string message) : base(code, message)
		{
		}

		public CodecException(string message) : base(message)
		{
		}

		public CodecException(Exception inner) : base(inner)
		{
		}

		public int GetCode()
		{
			return ErrorCode();
		}
	}
}
