/*
 * Exception that carries a numeric error code next to its message, plus helpers that derive both
 * from any exception. A ServerException keeps its own code, a SocketException gives its socket
 * error code, and anything else gets SystemErrorCode.
 */
using System;
using System.Net.Sockets;

namespace PowerShellServer.core
{
	internal class ServerException : Exception
	{
		public const int UnknownErrorCode = -1;
		public const int NoErrorCode = 0;
		public const int InternalErrorCode = 699;
		public const int SystemErrorCode = 700;

		public static string GetMessage(Exception error)
		{
			return error.Message;
		}

		public static int GetErrorCode(Exception error)
		{
			return ResolveErrorCode(error);
		}

		private static int ResolveErrorCode(Exception error)
		{
			if(error is ServerException){
				return ((ServerException)error).ErrorCode();
			} else if(error is SocketException){
				return ((SocketException)error).ErrorCode;
			} else {
				return SystemErrorCode;
			}
		}

		private static string ResolveMessage(Exception error)
		{
			if(error is ServerException){
				return ((ServerException)error).GetMessageText();
			} else {
				return "System error: " + GetMessage(error);
			}
		}

		private int errorCode = 0;

		public ServerException(Exception inner, int errorCode, string message) : base(message, inner)
		{
			this.errorCode = errorCode;
		}

		public ServerException(int errorCode, string message) : this(null, errorCode, message)
		{
		}

		public ServerException(string message) : this(NoErrorCode, message)
		{
		}

		/// <summary>
		/// A null inner exception falls to the last case and yields SystemErrorCode.
		/// </summary>
		public ServerException(Exception inner, string message) : this(inner, ResolveErrorCode(inner), message)
		{
		}

		/// <summary>
		/// Wrapping an IOException with message x gives code 700 and message 'System error: x';
		/// wrapping a ServerException copies its code and message text.
		/// </summary>
		public ServerException(Exception inner) : this(inner, ResolveMessage(inner))
		{
		}

		public virtual int ErrorCode()
		{
			return this.errorCode;
		}

		public virtual string GetMessageText()
		{
			return Message;
		}
	}
}
